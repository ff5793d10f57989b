/*
 * Declares one method, Merge, which takes a span named last and returns a span.
 */
namespace QUT.Gppg;
public interface IMerge<TSpan>
{
    TSpan Merge( TSpan last );
}
