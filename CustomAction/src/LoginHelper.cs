/*
 * Gates uninstall on the service's admin password. It asks the service whether a password is
 * configured, then logs in with a SHA-256 hex hash of the password. When allowed, it falls back to
 * a modal dialog on its own thread, and finally asks the service to uninstall using the login
 * token. Each service call opens a fresh channel, closes it on success or aborts it on failure,
 * and maps any exception to SbaServiceFailed. The instance fields carry the token and the dialog
 * result back from the dialog thread.
 */
using System;
using System.ServiceModel;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using SbaCommon.Consts;
using SbaServiceCore;
using SbaServiceCore.AdminSettings;


namespace CustomAction
{
    public class LoginHelper
    {
        private string _loginToken;
        private ErrorCodes _formResult;

        /// <summary>
        /// Returns NoError only when the uninstall call succeeded. Cancelling the dialog yields
        /// FormResultNoResultIntialValue, and a failed login yields the service's code.
        /// </summary>
        public ErrorCodes UnconfigureSbaService(IMesssages messages, string password, bool showUi)
        {
            var result = IsSbaConfigured();

            switch (result)
            {
                case ErrorCodes.AdministrationIsConfigured:
                    {
                        messages.LogMessage("SBA is configured, need password for uninstall");

                        // try login first with password from gui
                        result = LoginSba(password, out _loginToken);
                        // When the supplied password fails and UI is allowed, the dialog lets the
                        // user retry, and the dialog's own login result replaces this one.
                        if (result != ErrorCodes.NoError)
                        {
                            if (!showUi)
                                return result;

                            // WPF windows need an STA thread. Join blocks until the dialog closes,
                            // so _loginToken and _formResult are set before they are read.
                            var thread = new Thread(DisplayFormThread);
                            thread.SetApartmentState(ApartmentState.STA);
                            thread.Start();
                            thread.Join();

                            if (_formResult != ErrorCodes.NoError)
                            {
                                messages.LogMessage("login not successful, error code: " + _formResult);
                                return _formResult;
                            }
                        }
                    }
                    break;

                case ErrorCodes.AdministrationNotConfigured:
                    // No password is set, so no login happens and the uninstall goes ahead with
                    // whatever _loginToken holds.
                    break;

                default:
                    return result;
            }

            messages.LogMessage("login successful, going to uninstall");
            result = UnconfigureSba(messages, _loginToken);

            // allow sba service a little time to finish before removing the folder
            Thread.Sleep(2000);
            return result;
        }

        private void DisplayFormThread()
        {
            try
            {
                var frm = new EnterPassword();
                frm.ShowDialog();

                // get results after form is closed
                _loginToken = frm.LoginToken;
                _formResult = frm.Result;
            }
            catch (Exception)
            {
                _loginToken = string.Empty;
                // Any failure in creating or showing the window is reported as
                // FormResultServiceDisconnected with an empty token.
                _formResult = ErrorCodes.FormResultServiceDisconnected;
            }
        }

        private static ErrorCodes IsSbaConfigured()
        {
            IAdminUserSettings client = null;

            try
            {
                client = ChannelFactory<IAdminUserSettings>.CreateChannel(
                    AdminUserSettingsPipeConsts.GetBinding(), new EndpointAddress(AdminUserSettingsPipeConsts.Address));

                var response = client.IsAdminPasswordConfigured();
                ((ICommunicationObject)client).Close();

                return response ? ErrorCodes.AdministrationIsConfigured : ErrorCodes.AdministrationNotConfigured;
            }
            catch (Exception)
            {
                if (client != null)
                    ((ICommunicationObject)client).Abort();

                // A failed query counts as SbaServiceFailed, not as unconfigured, so
                // UnconfigureSbaService returns it through the default case instead of
                // uninstalling.
                return ErrorCodes.SbaServiceFailed;
            }
        }


        public static ErrorCodes LoginSba(string password, out string loginToken)
        {
            var sha256 = SHA256.Create();
            var encoding = new UTF8Encoding();
            // The service receives the password only as a lowercase hex SHA-256 digest of its
            // UTF-8 bytes, which is always 64 characters. An empty password still hashes to a full
            // digest.
            var hash = sha256.ComputeHash(encoding.GetBytes(password));

            var sb = new StringBuilder();
            foreach (var b in hash)
            {
                sb.AppendFormat("{0:x2}", b);
            }
            var passwordHex = sb.ToString();

            IAdminUserSettings client = null;
            try
            {
                client = ChannelFactory<IAdminUserSettings>.CreateChannel(
                    AdminUserSettingsPipeConsts.GetBinding(), new EndpointAddress(AdminUserSettingsPipeConsts.Address));

                var response = client.Login(passwordHex);
                ((ICommunicationObject)client).Close();

                loginToken = response.LoginToken;
                // The service's numeric status code is cast straight to ErrorCodes, so both sides
                // must share the same numbering.
                return (ErrorCodes)response.StatusCode;
            }
            catch (Exception)
            {
                if (client != null)
                    ((ICommunicationObject)client).Abort();

                loginToken = string.Empty;
                return ErrorCodes.SbaServiceFailed;
            }
        }


        private static ErrorCodes UnconfigureSba(IMesssages messages, string loginToken)
        {
            IUninstallUnconfigure client = null;
            try
            {
                client = ChannelFactory<IUninstallUnconfigure>.CreateChannel(
                    UninstallUnconfigureConsts.GetBinding(), new EndpointAddress(UninstallUnconfigureConsts.Address));

                // Only a thrown exception counts as failure; nothing returned by Uninstall is
                // examined.
                client.Uninstall(loginToken);
                ((ICommunicationObject)client).Close();

                return ErrorCodes.NoError;
            }
            catch (Exception e)
            {
                if (client != null)
                    ((ICommunicationObject)client).Abort();

                messages.LogMessage("Error uninstalling service, error message: " + e.Message);
                return ErrorCodes.SbaServiceFailed;
            }
        }
    }
}
