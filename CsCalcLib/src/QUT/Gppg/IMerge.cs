namespace QUT.Gppg
{
	// Interface required for tokens that undergo merges via '%merge resolver'.
	public interface IMerge<TSpan>
	{
		/// <summary>
		/// Combines this span with the last one when tokens are merged.
		/// </summary>
		TSpan Merge(TSpan last);
	}
}
