/*
 * Implements the installer custom actions: each wraps the Windows Installer session in
 * SessionMessages, hands the work to a helper and turns the helper's result into Success or
 * Failure. UninstallUnconfigure reads the PASSWORD and UILevel session properties directly.
 * UninstallDelete and IntelUpdateManagerRegistration take their inputs from CustomActionData. Only
 * UninstallUnconfigure shows message boxes, and only when the UI level is not the silent one.
 */
using InWindowsInstaller = Microsoft.Deployment.WindowsInstaller;

namespace CustomAction
{
    public class CustomActions
    {
        /// <summary>
        /// Windows Installer UILevel value for no user interface; it is compared with the session's
        /// UILevel to decide whether error message boxes may be shown.
        /// </summary>
        private const int MsiUiLevelNoneSilent = 2;
        private const int MsiUiLevelBasicErrorOnly = 3;

        [InWindowsInstaller.CustomAction]
        public static InWindowsInstaller.ActionResult InstallSslCerts(InWindowsInstaller.Session session)
        {
            session.Log("Begin InstallSslCerts");
            // A false result means the helper caught and logged an exception, so the action
            // reports Failure to Windows Installer.
            if(!SslCertificateHelper.InstallSslCertificateSupprt(new SessionMessages(session)))
            {
                return InWindowsInstaller.ActionResult.Failure;
            }

            return InWindowsInstaller.ActionResult.Success;
        }

        [InWindowsInstaller.CustomAction]
        public static InWindowsInstaller.ActionResult UninstallUnconfigure(InWindowsInstaller.Session session)
        {
            session.Log("Begin Uninstall Unconfigure");
            var messages = new SessionMessages(session);

            string password;
            int uiLevel;
            // If UILevel is missing or not numeric, int.Parse throws and the catch falls back to
            // an empty password and UI level 0. Because 0 differs from 2, the UI is then treated
            // as shown.
            try
            {
                password = session["PASSWORD"];
                uiLevel = int.Parse(session["UILevel"]);

                // Only the presence of the password goes to the log, not its value.
                session.Log("Password is: " + (string.IsNullOrEmpty(password) ? "<empty>" : "<set>"));
                session.Log("uiLevel is: " + uiLevel);
            } 
            catch (System.Exception)
            {
                session.Log("error getting password");
                password = string.Empty;
                uiLevel = 0;
            }

            // For example, UILevel 5 gives true and UILevel 2 gives false.
            bool showUi = uiLevel != MsiUiLevelNoneSilent;
            session.Log("showUI = " + showUi);
            var result = UninstallHelper.UninstallUnconfigure(messages, password, showUi);

            if (result == SbaCommon.Consts.ErrorCodes.NoError)
            {
                return InWindowsInstaller.ActionResult.Success;
            }
            else
            {
                // In silent mode the failure is returned with no message box. The two known codes
                // get their own localized text, and any other non-NoError code gets the generic
                // unconfigure failure message.
                if (uiLevel != MsiUiLevelNoneSilent)
                {
                    switch (result)
                    {
                        case SbaCommon.Consts.ErrorCodes.PasswordDecryptionError:
                            messages.ErrorMessageBox(SbaCommon.Localization.LocalizedUtils.GetMessage(
                                SbaCommon.Localization.LocalizedMessagesId.PasswordDecryptionError));
                            break;
                        case SbaCommon.Consts.ErrorCodes.EncStrNullOrEmpty:
                            messages.ErrorMessageBox(SbaCommon.Localization.LocalizedUtils.GetMessage(
                                SbaCommon.Localization.LocalizedMessagesId.EncryptionStringNullOrEmpty));
                            break;
                        default:
                            messages.ErrorMessageBox(SbaCommon.Localization.LocalizedUtils.GetMessage(
                                SbaCommon.Localization.LocalizedMessagesId.UnconfigureFailure));
                            break;
                    }
                }

                return InWindowsInstaller.ActionResult.Failure;
            }
        }

        [InWindowsInstaller.CustomAction]
        public static InWindowsInstaller.ActionResult UninstallDelete(InWindowsInstaller.Session session)
        {
            session.Log("Begin Uninstall Delete");
            // Inputs come from CustomActionData rather than from session properties, because that
            // is how Windows Installer passes values to deferred actions.
            var domainIdFolder = session.CustomActionData["DomainIDFolder"];
            var messages = new SessionMessages(session);
            var result = UninstallHelper.UninstallDelete(messages, domainIdFolder);

            if (result)
            {
                return InWindowsInstaller.ActionResult.Success;
            }
            else
            {
                return InWindowsInstaller.ActionResult.Failure;
            }
        }

        [InWindowsInstaller.CustomAction]
        public static InWindowsInstaller.ActionResult IntelUpdateManagerRegistration(InWindowsInstaller.Session session)
        {
            session.Log("Begin Intel Update Manager Registration");
            var domainIdFolder = session.CustomActionData["DomainIDFolder"];
            var assetIdFile = session.CustomActionData["AssetIDFile"];
            var iumRegistryFolder = session.CustomActionData["IUMRegistryFolder"];
            var version = session.CustomActionData["Version"];
            var iumVersion = session.CustomActionData["IUMVersion"];
            var messages = new SessionMessages(session);

            // The && short-circuits: the XML file is written only after the registry folder step
            // returns true, and permissions are set only when both steps return true.
            if (IumHelper.CreateIumRegistryFolder(messages, domainIdFolder) && IumHelper.CreateIumXmlFile(messages, domainIdFolder, assetIdFile, version))
            {
                IumHelper.SetRegistryPermissions(messages, iumRegistryFolder, iumVersion);
            }

            // Success is returned whatever the helpers returned, so a registration problem never
            // fails the installation; the helpers' own messages are its only trace.
            return InWindowsInstaller.ActionResult.Success;
        }
    }
}
