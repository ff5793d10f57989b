// Stands in for cssys.OldC from the author's cssys library (not in the repository).
// Written from its callers in SxBinary (Notifies, SBErrorException): C-style formatting of
// %s, %d and %x, with %% for a percent sign.
using System.Globalization;
using System.Text;

namespace cssys;

public static class OldC
{
    /// <summary>
    /// Replaces each %s, %d and %x with the next argument, in order. Any other '%' and a
    /// conversion with no argument left are kept as written.
    /// </summary>
    public static string sprintf(string format, params object[] args)
    {
        var sb = new StringBuilder();
        int next = 0;
        for (int i = 0; i < format.Length; i++)
        {
            char c = format[i];
            if (c != '%' || i + 1 >= format.Length)
            {
                sb.Append(c);
                continue;
            }
            char conv = format[i + 1];
            if (conv == '%')
            {
                sb.Append('%');
                i++;
                continue;
            }
            if ((conv != 's' && conv != 'd' && conv != 'x') || args == null || next >= args.Length)
            {
                sb.Append(c);
                continue;
            }
            object arg = args[next++];
            switch (conv)
            {
                case 's':
                    sb.Append(arg);
                    break;
                case 'd':
                    sb.Append(Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                    break;
                case 'x':
                    sb.Append(Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString("x", CultureInfo.InvariantCulture));
                    break;
            }
            i++;
        }
        return sb.ToString();
    }
}
