// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which cannot be had off Windows.
// It holds only what ProgramFolders calls: a shortcut's target. Here a shortcut is a text file whose
// first line is the path it points to.
using System.IO;
using System.Linq;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; }
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly string _pathLink;

            public WshShortcut(string pathLink)
            {
                _pathLink = pathLink;
            }

            public string TargetPath
            {
                get { return File.Exists(_pathLink) ? File.ReadLines(_pathLink).FirstOrDefault()?.Trim() ?? "" : ""; }
            }
        }
    }
}
