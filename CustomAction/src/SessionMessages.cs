/*
 * Routes IMesssages calls to the Windows Installer session. Log text goes to the installer log,
 * and errors appear as an OK-only dialog through Session.Message.
 */
using Microsoft.Deployment.WindowsInstaller;


namespace CustomAction
{
    public class SessionMessages : IMesssages
    {
        private readonly Session _session;

        public SessionMessages(Session session)
        {
            _session = session;
        }


        public void LogMessage(string mesage)
        {
            _session.Log(mesage);
        }


        public void ErrorMessageBox(string errorMessage)
        {
            var record = new Record {FormatString = errorMessage};
            _session.Message(InstallMessage.Error, record, MessageButtons.OK, MessageIcon.Error, MessageDefaultButton.Button1);
        }
    }
}
