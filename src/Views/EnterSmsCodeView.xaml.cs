/*
 * Dialog that collects an SMS code into the SmsCode property. The Login button and the Return key
 * both go through Login, which sets a true dialog result and closes only when the code box
 * validates.
 */
using System.Windows;
using System.Windows.Input;

namespace CloudConnector.Views
{
    public partial class EnterSmsCodeView
    {
        /// <summary>
        /// Registered with a null default, so SmsCode stays null until a value is set.
        /// </summary>
        private static readonly DependencyProperty SmsCodeProperty =
            DependencyProperty.Register("SmsCode", typeof (string), typeof (EnterSmsCodeView), new PropertyMetadata(null));

        public EnterSmsCodeView()
        {
            InitializeComponent();
            // Focus moves to the code box on Loaded, so the code can be typed at once.
            Loaded += (d, e) => SmsCodeBox.Focus();
        }

        public string SmsCode
        {
            get { return (string) GetValue(SmsCodeProperty); }
            set { SetValue(SmsCodeProperty, value); }
        }

        private void Login_OnClick(object sender, RoutedEventArgs e)
        {
            Login();
        }

        /// <summary>
        /// A preview handler on the view, so Return is caught whichever child has focus.
        /// </summary>
        private void EnterSmsCodeView_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Login();
            }
        }

        private void Login()
        {
            if (!SmsCodeBox.Validate())
            {
                return;
            }
            DialogResult = true;
            Close();
        }
    }
}
