namespace Norsanex.CustomControls
{
    /// <summary>
    /// Layout of the native directory API that DirectoryAPIWrapper calls through its api pointer:
    /// the listing functions and the counts they leave behind.
    /// </summary>
    internal unsafe struct DirectoryAPI
    {
        public delegate* unmanaged[Cdecl]<sbyte*, sbyte**> getFiles;
        public delegate* unmanaged[Cdecl]<sbyte*, sbyte**> getDirectories;
        public delegate* unmanaged[Cdecl]<sbyte*, bool> directoryExists;
        public int ndirectoryFileCount;
        public int ndirectorySubdirCount;
    }
}
