using System.ServiceModel;
using SbaCommon;
using SbaCommon.Consts;
using SbaServiceCore.AdminSettings;

namespace SbaServiceCore
{
    /// <summary>
    /// Unconfigures the service before it is uninstalled.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class UninstallUnconfigure : IUninstallUnconfigure
    {
        private readonly AdminUserSettings _adminUserSettings;

        public UninstallUnconfigure(AdminUserSettings adminUserSettings)
        {
            _adminUserSettings = adminUserSettings;
        }

        /// <summary>
        /// While a password is set the token must be valid; then the admin settings are cleared.
        /// </summary>
        public int Uninstall(string loginToken)
        {
            if (_adminUserSettings.IsAdminPasswordConfigured() && !_adminUserSettings.IsLoginTokenValid(loginToken))
                return (int)ErrorCodes.InvalidLoginToken;

            _adminUserSettings.ClearSettings();
            Logger.WriteDebug("admin settings cleared for uninstall");
            return (int)ErrorCodes.NoError;
        }
    }
}
