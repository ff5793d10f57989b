namespace QUT.Gppg
{
  /* Merge data structure
   */
  public interface IMerge<TSpan>
  {
    /// <summary>
    /// Combines this span with the later span passed in and returns the span covering both.
    /// </summary>
    TSpan Merge(TSpan last);
  }

}
