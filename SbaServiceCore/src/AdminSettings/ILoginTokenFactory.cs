namespace SbaServiceCore.AdminSettings
{
    /// <summary>
    /// provides ILoginToken factory interface
    /// </summary>
    public interface ILoginTokenFactory
    {
        /// <summary>
        /// Returns a login token factory instance
        /// </summary>
        /// <returns>ILoginToken</returns>
        ILoginToken GetLoginToken();
    }
}
