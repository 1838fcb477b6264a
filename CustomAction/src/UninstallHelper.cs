using System;
using System.IO;
using SbaCommon.Consts;

namespace CustomAction
{
    public static class UninstallHelper
    {
        /// <summary>
        /// Unconfigures the local service, logging in with the password first when one is set.
        /// </summary>
        public static ErrorCodes UninstallUnconfigure(IMesssages messages, string password, bool showUi)
        {
            return new LoginHelper().UnconfigureSbaService(messages, password, showUi);
        }

        /// <summary>
        /// Removes the SSL certificate support and the Intel Update Manager folder. A failed SSL
        /// removal is logged by SslCertificateHelper; only a folder that can't be deleted gives false.
        /// </summary>
        public static bool UninstallDelete(IMesssages messages, string domainIdFolder)
        {
            SslCertificateHelper.UninstallSslCertificateSupport(messages);

            try
            {
                if (Directory.Exists(domainIdFolder))
                {
                    Directory.Delete(domainIdFolder, true);
                }

                return true;
            }
            catch (Exception e)
            {
                messages.LogMessage("Error deleting Intel Update Manager directory, error message: " + e.Message);
                return false;
            }
        }
    }
}
