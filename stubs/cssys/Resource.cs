// Stands in for cssys.Resource from the author's cssys library (not in the repository).
// Written from its callers: CalcTextBox (CalcTextBox.OnLoaded) and SxBinary (MainWindow.Window_Loaded),
// which name the WPF resources built into an assembly.
using System.Collections;
using System.Resources;
using System.Text;

namespace cssys;

public static class Resource
{
    /// <summary>
    /// The pack URI of a resource of the named assembly. The "pack" scheme is registered by WPF, so the
    /// URI is made inside a WPF application.
    /// </summary>
    public static Uri Uri(string assemblyName, string path)
    {
        return new Uri("pack://application:,,,/" + assemblyName + ";component/" + path);
    }

    /// <summary>
    /// The text of a WPF resource (a Resource build item) of the type's assembly, read in the named
    /// encoding; null when the assembly has no such resource. WPF keeps these resources in the
    /// manifest resource "&lt;assembly name&gt;.g.resources", keyed by the lower-case path.
    /// </summary>
    public static string ReadTextResource(string path, string encodingName, Type type)
    {
        var assembly = type.Assembly;
        using var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources");
        if (stream == null)
            return null;
        using var reader = new ResourceReader(stream);
        string key = path.ToLowerInvariant();
        foreach (DictionaryEntry entry in reader)
        {
            if ((string)entry.Key == key)
            {
                using var text = new StreamReader((Stream)entry.Value, Encoding.GetEncoding(encodingName));
                return text.ReadToEnd();
            }
        }
        return null;
    }
}
