// Stand-in for Java.IO.File (Mono.Android): a path on the device's file system.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public File(File parent, string name)
        {
            path = System.IO.Path.Combine(parent.path, name);
        }

        public File(string parent, string name)
        {
            path = System.IO.Path.Combine(parent, name);
        }

        public string AbsolutePath { get { return System.IO.Path.GetFullPath(path); } }

        public string Path { get { return path; } }

        public string Name { get { return System.IO.Path.GetFileName(path); } }

        public bool Exists() { return System.IO.File.Exists(path) || System.IO.Directory.Exists(path); }

        /// <summary>
        /// The file's size in bytes, 0 when it does not exist.
        /// </summary>
        public long Length()
        {
            return System.IO.File.Exists(path) ? new System.IO.FileInfo(path).Length : 0;
        }

        public bool Mkdirs()
        {
            System.IO.Directory.CreateDirectory(path);
            return true;
        }

        public bool Delete()
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return AbsolutePath;
        }
    }
}
