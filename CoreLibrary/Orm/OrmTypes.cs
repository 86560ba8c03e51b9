/*
 * Plain data for ORM requests: a search result that starts out as a success, and the text fields
 * and files of a multipart form.
 */
namespace CoreLibrary.Orm
{
    public class OrmSearchOut
    {
        public bool Success = true;
        public string ErrorDesc;
        public string JobId;
        public string ReqId;
    }

    /// <summary>
    /// One field of a multipart form: a text value or a file.
    /// </summary>
    public class PostParam
    {
        public string Name;
        public string Value;
        /// <summary>
        /// Each constructor fills only one of Value and File, so the other stays null, and that is
        /// what tells a text field from a file.
        /// </summary>
        public FileParameter File;

        public PostParam(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public PostParam(string name, FileParameter file)
        {
            Name = name;
            File = file;
        }
    }

    public class FileParameter
    {
        public byte[] File;
        public string FileName;
        public string ContentType;

        public FileParameter(byte[] file, string fileName, string contentType)
        {
            File = file;
            FileName = fileName;
            ContentType = contentType;
        }
    }
}
