using System.Runtime.InteropServices;

namespace Brinevex.Pos.Print.Helpers
{
    // The document information contains printer information
    // as well as information about the document to be printed.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DOCINFO
    {
        /// <summary>
        /// Unicode layout; the field order must stay as it is for native marshalling.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDocName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pOutputFile;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pDataType;
    }
}
