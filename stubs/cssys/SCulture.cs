// Stands in for cssys.SCulture from the author's cssys library (not in the repository).
// Written from its caller in SxBinary (MainWindow's constructor), which shows English only for "en".
using System.Globalization;

namespace cssys;

public static class SCulture
{
    /// <summary>
    /// The language of the user interface: "ja" under a Japanese culture, "en" otherwise.
    /// </summary>
    public static string GetRegionCode()
    {
        return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? "ja" : "en";
    }
}
