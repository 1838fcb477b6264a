namespace SbaServiceCore.PlatformDetection
{
    /// <summary>
    /// AppInfo Struct populated by LegacySbaDetector
    /// </summary>
    public struct AppInfo
    {
        /// <summary>
        /// IsAppInstalled
        /// True - Specified application IS installed
        /// False - Specified application is NOT installed
        /// </summary>
        public bool IsAppInstalled;

        /// <summary>
        /// app Install Directory
        /// </summary>
        public string AppInstallDirectory;

        /// <summary>
        /// app Path
        /// </summary>
        public string AppPath;
    }

    /// <summary>
    /// Defines interface platform detection needs
    /// to detect legacy SBA build 
    /// </summary>
    public interface ILegacySbaDetector
    {
        /// <summary>
        /// Returns Installed state of legacy build of SBA
        /// </summary>
        AppInfo GetLegacySbaAppInfo();
    }
}
