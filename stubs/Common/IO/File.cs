// A small working replacement for the outside library's file wrapper: the calls the editor makes.
using System.IO;

namespace com.garvilin.Common.IO
{
    /// <summary>
    /// A file on disk, named by its path.
    /// </summary>
    public class File
    {
        public string Path { get; private set; }

        public File(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Creates the file, or empties it when it exists.
        /// </summary>
        public static File Create(string path)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            System.IO.File.Create(path).Dispose();
            return new File(path);
        }

        public bool IsExist()
        {
            return System.IO.File.Exists(Path);
        }

        /// <summary>
        /// Throws when the file cannot be removed.
        /// </summary>
        public void Delete()
        {
            if (!IsExist())
            {
                throw new FileNotFoundException(Path);
            }
            System.IO.File.Delete(Path);
        }

        public void Rename(string newPath)
        {
            System.IO.File.Move(Path, newPath);
            Path = newPath;
        }
    }
}
