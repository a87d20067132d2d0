using System;
using System.IO;

namespace SettingUtilImpl.IO
{
    /// <summary>Result of a file time lookup; Success is false when the file does not exist.</summary>
    public class DateTimeResult
    {
        public bool Success { get; set; }
        public DateTime DateTime { get; set; }
    }

    public enum DeleteResult
    {
        Deleted,
        NotFound,
        Failure,
    }

    /// <summary>The file operations of the settings use cases.</summary>
    public interface IFileSystemAccessor
    {
        DateTimeResult GetLastWriteTime(string path);
        string ReadAllText(string path);
        bool Copy(string sourceFileName, string destinationFileName);
        DeleteResult Delete(string path);
        bool CreateDirectory(string path);
        bool Write(string path, string contents);
    }

    /// <summary>
    /// Stateless; only ReadAllText throws (its callers catch), the rest report failure.
    /// </summary>
    public class FileSystemAccessor : IFileSystemAccessor
    {
        public DateTimeResult GetLastWriteTime(string path)
        {
            return File.Exists(path)
                ? new DateTimeResult { Success = true, DateTime = File.GetLastWriteTime(path) }
                : new DateTimeResult { Success = false };
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>Overwrites the destination and creates its folder; false when the source is missing or the copy fails.</summary>
        public bool Copy(string sourceFileName, string destinationFileName)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destinationFileName));
                File.Copy(sourceFileName, destinationFileName, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public DeleteResult Delete(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return DeleteResult.NotFound;
                }
                File.Delete(path);
                return DeleteResult.Deleted;
            }
            catch (Exception)
            {
                return DeleteResult.Failure;
            }
        }

        /// <summary>True when the directory exists or was made.</summary>
        public bool CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Write(string path, string contents)
        {
            try
            {
                File.WriteAllText(path, contents);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
