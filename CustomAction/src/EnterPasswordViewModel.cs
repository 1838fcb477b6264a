/*
 * Backs the password dialog. OK pulls the password from the view through HarvestPassword, logs in
 * through LoginHelper.LoginSba, and then either shows an inline error or closes the window.
 * LoginToken and Result keep the outcome for the caller to read after the window closes. Both
 * commands expect the window itself as their parameter.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SbaCommon.Consts;


namespace CustomAction
{
    public class EnterPasswordViewModel : ViewModelBase
    {
        public string LoginToken { get; private set; }
        public ErrorCodes Result { get; private set; }

        public EnterPasswordViewModel()
        {
            // Cancel also leaves this value, as does a login that has not been decided, so a
            // caller treats anything other than NoError as failure.
            Result = ErrorCodes.FormResultNoResultIntialValue;
            LoginToken = string.Empty;
        }


        private Visibility _errorVisable = Visibility.Hidden;
        public Visibility ErrorVisable
        {
            get { return _errorVisable; }
            set
            {
                _errorVisable = value;
                NotifyPropertyChanged("ErrorVisable");
            }
        }

        private ICommand _okCommand;

        public ICommand OkCommand
        {
            // The command parameter is cast to Window, so the binding must pass the dialog; any
            // other object throws InvalidCastException.
            get { return _okCommand ?? (_okCommand = new RelayCommand(param => OkClick((Window) param))); }
        }

        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(param => CancelClick((Window) param))); }
        }

        public event EventHandler<HarvestPasswordEventArgs> HarvestPassword;

        private void OkClick(Window window)
        {
            ErrorVisable = Visibility.Hidden;
            var eventArgs = new HarvestPasswordEventArgs();
            HarvestPassword(this, eventArgs);

            string loginToken;
            Result = LoginHelper.LoginSba(eventArgs.Password, out loginToken);

            // This result keeps the dialog open with the error shown so the user can retry. Any
            // other failure closes the dialog with an empty token.
            if (Result == ErrorCodes.FormResultNoResultIntialValue)
            {
                ErrorVisable = Visibility.Visible;
            }
            else if (Result != ErrorCodes.NoError)
            {
                LoginToken = String.Empty;
                window.Close();
            }
            else
            {
                LoginToken = loginToken;
                window.Close();
            }
        }

        private void CancelClick(Window window)
        {
            Result = ErrorCodes.FormResultNoResultIntialValue;
            LoginToken = String.Empty;
            window.Close();
        }
    }

    public class HarvestPasswordEventArgs : EventArgs
    {
        public string Password;
    }
}
