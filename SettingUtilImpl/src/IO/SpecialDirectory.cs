using System;

namespace SettingUtilImpl.IO
{
    /// <summary>The folders the settings live in, and this tool's own folder.</summary>
    public interface ISpecialDirectory
    {
        string SettingUtilDirectory { get; }
        string PublicPath { get; }
        string AppdataPath { get; }
        string LocalPath { get; }
    }

    public class SpecialDirectory : ISpecialDirectory
    {
        /// <summary>Where the launcher finds SettingUtil.exe.</summary>
        public string SettingUtilDirectory => Elysium.SettingUtility.PathResolver.Directory;

        /// <summary>All users (user 0).</summary>
        public string PublicPath => Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

        /// <summary>The roaming user (user 1).</summary>
        public string AppdataPath => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>The local user (user 2).</summary>
        public string LocalPath => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    }
}
