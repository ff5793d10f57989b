#pragma warning disable CS1591
namespace IWshRuntimeLibrary
{
    /// <summary>
    /// COM interop type for the Windows Script Host shell (WScript.Shell), declared as its default
    /// interface up to CreateShortcut. "new WshShell()" creates the WshShellClass coclass; this
    /// works only on Windows.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("41904400-BE18-11D3-A28B-00104BD35090")]
    [System.Runtime.InteropServices.CoClass(typeof(WshShellClass))]
    public interface WshShell
    {
        /// <summary>
        /// Fills the four vtable slots before CreateShortcut (SpecialFolders, Environment, Run,
        /// Popup), so CreateShortcut lands at its real position.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void _VtblGap1_4();
        /// <summary>
        /// Returns the shortcut object (IWshShortcut for a .lnk path).
        /// </summary>
        [System.Runtime.InteropServices.DispId(1002)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        object CreateShortcut([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string PathLink);
    }

    /// <summary>
    /// The WScript.Shell coclass.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class WshShellClass
    {
    }
}
#pragma warning restore CS1591
