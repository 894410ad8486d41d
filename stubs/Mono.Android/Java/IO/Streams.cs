// Stand-in for Java.IO.FileInputStream and FileOutputStream (Mono.Android): a file read or
// written through a .NET FileStream.
using System.IO;

namespace Java.IO
{
    public class FileInputStream : Java.Lang.Object
    {
        private readonly FileStream stream;

        public FileInputStream(File file)
        {
            stream = new FileStream(file.AbsolutePath, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Reads up to count bytes; returns how many were read, or -1 at the end of the file.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            int read = stream.Read(buffer, offset, count);
            return read == 0 && count > 0 ? -1 : read;
        }

        public void Close()
        {
            stream.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            stream.Dispose();
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private readonly FileStream stream;

        /// <summary>
        /// Opens the file for writing; an existing file is replaced.
        /// </summary>
        public FileOutputStream(File file)
        {
            stream = new FileStream(file.AbsolutePath, FileMode.Create, FileAccess.Write);
        }

        public void Write(byte[] buffer)
        {
            stream.Write(buffer, 0, buffer.Length);
        }

        public void Close()
        {
            stream.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            stream.Dispose();
        }
    }
}
