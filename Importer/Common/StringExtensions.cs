/*
 * Adds an IsImage check on file names that is true only for a .jpg or .jpeg extension, compared
 * case-insensitively. Names with no extension return false.
 */
using System.IO;

namespace DorneRen.Common
{
    public static class StringExtensions
    {
        public static bool IsImage(this string fileName)
        {
            string extension = Path.GetExtension(fileName);
            if(string.IsNullOrWhiteSpace(extension)) return false;
            
            return Path.GetExtension(fileName).ToUpperInvariant() == ".JPG" ||
                    Path.GetExtension(fileName).ToUpperInvariant() == ".JPEG";
        }

    }
}
