// Stands in for the Android platform: Java.IO (files and output streams on the phone's storage).
using System;
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public File(string parent, string child)
        {
            // A rooted child replaces the parent here, as Path.Combine does; Java's File(parent,
            // child) joins both, so "/a" with "/b" gives "/a/b".
            Path = System.IO.Path.Combine(parent, child);
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists()
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }

        public bool Delete()
        {
            if (System.IO.File.Exists(Path))
            {
                // System.IO.File.Delete throws when the file cannot be removed, where Java's
                // File.delete only returns false.
                System.IO.File.Delete(Path);
                return true;
            }

            // Like Java, only an empty folder is deleted.
            if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0)
            {
                Directory.Delete(Path);
                return true;
            }

            return false;
        }

        /// <summary>Creates this folder only; fails when it exists or its parent is missing.</summary>
        public bool Mkdir()
        {
            string parent = System.IO.Path.GetDirectoryName(AbsolutePath);
            if (Exists() || parent == null || !Directory.Exists(parent))
            {
                return false;
            }

            Directory.CreateDirectory(Path);
            return true;
        }

        public override string ToString()
        {
            return Path;
        }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    public class OutputStream : Java.Lang.Object
    {
        private readonly Stream stream;

        protected OutputStream(Stream stream)
        {
            this.stream = stream;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }

        public void Flush()
        {
            stream.Flush();
        }

        public void Close()
        {
            stream.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                stream.Dispose();
            }

            base.Dispose(disposing);
        }
    }

    public class FileOutputStream : OutputStream
    {
        public FileOutputStream(string name) : base(Open(name))
        {
        }

        public FileOutputStream(File file) : base(Open(file.Path))
        {
        }

        private static Stream Open(string name)
        {
            try
            {
                return new FileStream(name, FileMode.Create, FileAccess.Write);
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new FileNotFoundException(name + ": open failed: " + e.Message);
            }
        }
    }
}
