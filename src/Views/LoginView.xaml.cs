/*
 * Code-behind for a login dialog. It holds the user name and password as dependency properties and
 * focuses the user-name box once loaded. The dialog closes with a true result only when both input
 * boxes validate, whether the login is triggered by the button or by the Return key.
 */
using System.Windows;
using System.Windows.Input;

namespace CloudConnector.Views
{
    public partial class LoginView
    {
        #region Fields

        /// <summary>
        /// These are registered under the names "UserName" and "Password" with a null default, so
        /// XAML can bind to the wrapper properties below.
        /// </summary>
        private static readonly DependencyProperty UserNameProperty =
            DependencyProperty.Register("UserName", typeof (string), typeof (LoginView), new PropertyMetadata(null));

        private static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof (string), typeof (LoginView), new PropertyMetadata(null));

        #endregion

        #region Constructor

        public LoginView()
        {
            InitializeComponent();
            // Focusing waits for Loaded so that the box is part of the displayed window.
            Loaded += (d, e) => UserNameBox.Focus();
        }

        #endregion

        #region Properties

        public string Password
        {
            get { return (string) GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public string UserName
        {
            get { return (string) GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }

        #endregion

        #region Methods

        private void Login_OnClick(object sender, RoutedEventArgs e)
        {
            Login();
        }

        private void LoginView_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Because this is a preview event, Return pressed anywhere in the view reaches here
            // before the focused control handles it.
            if (e.Key == Key.Return)
            {
                Login();
            }
        }

        private void Login()
        {
            // The || short-circuits, so if the user-name box fails validation, the password box is
            // not validated.
            if (!UserNameBox.Validate() || !PasswordBox.Validate())
            {
                return;
            }
            DialogResult = true;
            Close();
        }

        #endregion
    }
}
