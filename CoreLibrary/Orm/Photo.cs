/*
 * Holds a photo's file name and the stream of its bytes, stored as passed.
 */
using System.IO;

namespace CoreLibrary.Orm
{
    public class Photo
    {
        public string FileName;
        public MemoryStream Data;

        public Photo(MemoryStream data, string fileName)
        {
            Data = data;
            FileName = fileName;
        }
    }
}
