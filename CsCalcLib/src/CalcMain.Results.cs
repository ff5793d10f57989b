/*
 * Typed views of the last Result, each of them null when no expression has produced one. The
 * numeric properties forward to Result's own conversions. The date and string views repeat
 * Calculate's span rule using the flag Calculate stored, so they describe the most recent
 * Calculate call. ResultDateTime and ResultDate turn conversion exceptions into null, while
 * ResultString also records the failure in Error.
 */
#pragma warning disable 1591

namespace CsCalcLib
{
  public partial class CalcMain
  {
    // about result value type
    public Types? ResultType => Result?.Type;

    // about result value
    public long? ResultLong => Result?.Long;
    public ulong? ResultULong => Result?.ULong;
    /// <summary>
    /// Converted from the decimal value, so digits beyond double precision are rounded away.
    /// </summary>
    public double? ResultDouble => (double?)Result?.Decimal;
    public decimal? ResultDecimal => Result?.Decimal;

    // about assigned date value
    public System.DateTime? ResultDateTime
    {
      // Null for non-date results, for spans unless the stored from-now flag was set, and whenever
      // conversion throws; no message is recorded in Error.
      get
      {
        if (Result == null)
          return null;

        if (Result.Type == Types.Date)
        {
          if (Result.Date.IsFullDate == false)
          {
            if (_fromNowWhenDateIsSpan)
            {
              try
              {
                return (new cssys.SDate() + Result.Date).Date;
              }
              catch (System.Exception)
              {
                return null;
              }
            }
            else
            {
              return null;
            }
          }
          else
          {
            try
            {
              return Result.Date.Date;
            }
            catch (System.Exception)
            {
              return null;
            }
          }
        }
        else
          return null;
      }
    }

    public cssys.SDate ResultDate
    {
      get
      {
        try
        {
          // Any exception thrown while reading Date yields null.
          return Result?.Date;
        }
        catch (System.Exception)
        {
          return null;
        }
      }
    }

    public string ResultString
    {
      // Unlike the other views, failures here are written to Error, so reading this getter can
      // change Error.
      get
      {
        if (Result == null)
          return null;

        if (Result.Type == Types.Date)
        {
          if (Result.Date.IsFullDate == false)
          {
            if (_fromNowWhenDateIsSpan)
            {
              try
              {
                // A span read with the from-now flag set is formatted as the full date obtained by
                // adding it to a new cssys.SDate.
                return (new cssys.SDate() + Result.Date).ToString();
              }
              catch (System.Exception)
              {
                OutError("A date value convert error.");
                return null;
              }
            }
            else
            {
              try
              {
                return Result.String;
              }
              catch (System.Exception)
              {
                OutError("A date value convert error.");
                return null;
              }
            }
          }
          else
          {
            try
            {
              return Result.String;
            }
            catch (System.Exception)
            {
              OutError("A date value convert error.");
              return null;
            }
          }
        }
        else
          return Result.String;
      }
    }
  }
}
#pragma warning restore 1591
