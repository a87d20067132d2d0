using System;
using System.IO;

namespace SettingUtilImpl.IO
{
    /// <summary>A fresh temporary file, deleted on Dispose.</summary>
    public class TempFileManager : IDisposable
    {
        /// <summary>
        /// Path.GetTempFileName already creates the empty file when the object is built.
        /// </summary>
        public string FileName { get; } = Path.GetTempFileName();

        public void Dispose()
        {
            try
            {
                File.Delete(FileName);
            }
            catch (Exception)
            {
            }
        }
    }
}
