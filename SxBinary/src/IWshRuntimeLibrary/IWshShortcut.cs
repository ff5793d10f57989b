/*
 * Declares a COM interop interface for a shell shortcut object, exposing only its full name and
 * its read-write target path.
 */
#pragma warning disable CS1591
namespace IWshRuntimeLibrary
{
    /// <summary>
    /// ComImport with TypeIdentifier lets the runtime treat this local declaration as the same COM
    /// interface that the Guid identifies.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.TypeIdentifier]
    [System.Runtime.InteropServices.Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [System.Reflection.DefaultMember("FullName")]
    public interface IWshShortcut
    {
        /// <summary>
        /// Dispatch id 0, together with DefaultMember, makes FullName the default member.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0)]
        string FullName { [System.Runtime.InteropServices.DispId(0)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// This placeholder fills nine vtable slots so that TargetPath's accessors land at their
        /// real positions in the COM interface, and removing it would shift them.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        void _VtblGap1_9();
        /// <summary>
        /// The string is marshaled as a BSTR when read and when written.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1005)]
        string TargetPath { [System.Runtime.InteropServices.DispId(1005)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; [System.Runtime.InteropServices.DispId(1005)] [param: System.Runtime.InteropServices.In] [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] set; }
    }
}
#pragma warning restore CS1591
