/*
 * Abstracts opening streams, checking path types, deleting files, creating directories and writing
 * text so callers can substitute them.
 */
using System.IO;

namespace LandaTia.Core.IO
{
    public interface IFileSystem
    {
        Stream Open(string path, FileMode mode, FileAccess access, FileShare share);
        bool IsFile(string path);
        bool IsDirectory(string path);
        void DeleteFile(string path);
        void CreateDirectory(string path);
        void WriteAllText(string path, string text);
    }
}
