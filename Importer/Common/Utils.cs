/*
 * File and setting helpers for saving photos: names are made fit for the file system, and photo
 * numbering carries on from the files already in a folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreLibrary;

namespace DorneRen.Common
{
    public static class Utils
    {
        /// <summary>
        /// Adds the reserved characters to the platform's list, so they are replaced even if that
        /// list leaves some of them out.
        /// </summary>
        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*").ToArray();

        public static string MakeValidFileName(string name)
        {
            // Each bad character becomes "_", so "AB/12" becomes "AB_12" and the length stays the
            // same.
            return new string(name.Select(c => InvalidFileNameChars.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary> The MiscFieldOrder setting as indexes: "0,2" gives [0, 2] </summary>
        public static List<int> ProcessMiscFieldOrder()
        {
            var result = new List<int>();
            foreach (var part in GlobalInst.Config.ReadSetting("MiscFieldOrder", "").Split(','))
            {
                int index;
                // Parts that are not whole numbers are skipped, so "0, x,2" gives [0, 2] and an
                // empty setting gives an empty list.
                if (int.TryParse(part.Trim(), out index))
                {
                    result.Add(index);
                }
            }
            return result;
        }

        /// <summary> The highest number after the prefix among the folder's files that match the pattern, or the default </summary>
        public static int ExtractLastImageIndex(string folder, string prefix, string pattern, int defaultIndex)
        {
            if (!Directory.Exists(folder))
            {
                return defaultIndex;
            }

            var result = defaultIndex;
            foreach (var file in Directory.GetFiles(folder, pattern))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                int index;
                // Only names whose text after the prefix is a whole number count, and only above
                // the current best. With prefix "" and default 0, the files 0003.jpg and notes.txt
                // give 3.
                if (name.StartsWith(prefix) && int.TryParse(name.Substring(prefix.Length), out index) && index > result)
                {
                    result = index;
                }
            }
            return result;
        }

        public static void WriteMemoryStream(string path, MemoryStream stream)
        {
            File.WriteAllBytes(path, stream.ToArray());
        }
    }
}
