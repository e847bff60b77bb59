// Stand-in for the .NET Framework's Microsoft.VisualBasic assembly, which Debian's Mono lacks
// (it ships only the reference assembly). It holds only what Allavo.Controls calls.
using System;

namespace Microsoft.VisualBasic.FileIO
{
    public static class SpecialDirectories
    {
        public static string Desktop
        {
            // An empty folder path is returned as is here, unlike the Visual Basic class, which
            // throws DirectoryNotFoundException.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Desktop); }
        }
    }
}
