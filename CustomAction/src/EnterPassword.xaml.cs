/*
 * A WPF password dialog whose state and OK/Cancel handling live in EnterPasswordViewModel. The
 * window only supplies the typed password on request, and it exposes the view model's token and
 * result after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using SbaCommon.Consts;


namespace CustomAction
{
    public partial class EnterPassword : Window
    {
        private readonly EnterPasswordViewModel _viewModel;

        public EnterPassword()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            _viewModel = new EnterPasswordViewModel();
            DataContext = _viewModel;
            // PasswordBox.Password cannot be data-bound, so the view model raises HarvestPassword
            // and this handler fills in the typed text at the moment OK runs.
            _viewModel.HarvestPassword += (sender, args) => args.Password = Password.Password;
        }

        public string LoginToken
        {
            get { return _viewModel.LoginToken; }
        }

        public ErrorCodes Result
        {
            get { return _viewModel.Result; }
        }
        
        private void Password_OnLoaded(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox != null)
                passwordBox.Focus();
        }
    }
}
