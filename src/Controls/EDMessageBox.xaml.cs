/*
 * A modal message box with up to three buttons that reports which button closed it as an integer.
 * Show builds the window, fills in the texts, works out whether the second and third buttons have
 * content, and gives exactly one button the highlight color. It then blocks in ShowDialog. Each
 * click handler records its zero-based index and closes the window. The constructor starts the
 * result at -1, so any close that does not come from a button returns -1.
 */
namespace CloudConnector.Controls
{
    using System.Windows;
    using System.Windows.Media;

    using CloudConnector.Utilities;

    public partial class EDMessageBox : Window
    {
        /// <summary>
        /// Result codes written to MessageBoxResult. The button indexes are zero-based and follow
        /// the order of the content arguments of Show.
        /// </summary>
        private const int FirstButtonClicked = 0;
        private const int SecondButtonClicked = 1;
        private const int ThirdButtonClicked = 2;
        private const int WindowClosed = -1;

        /// <summary>
        /// Default background for all three buttons through their property metadata; every button
        /// Show does not highlight keeps it.
        /// </summary>
        public static readonly Color Black10PercentColor = ColorUtility.FromString("#e5e5e5");

        /// <summary>
        /// Highlight color that Show assigns to exactly one button, chosen by which contents are
        /// empty.
        /// </summary>
        public static readonly Color SelectionBlue100PercentColor = new Color
        {
            A = 255,
            R = 115,
            G = 190,
            B = 231
        };

        /// <summary>
        /// Typed as Color? but given a non-null default, so the getter returns the neutral color
        /// until Show overrides it.
        /// </summary>
        private static readonly DependencyProperty FirstButtonBackgroundColorProperty =
            DependencyProperty.Register(
                "FirstButtonBackgroundColor",
                typeof(Color?),
                typeof(EDMessageBox),
                new PropertyMetadata(Black10PercentColor));

        private static readonly DependencyProperty SecondButtonBackgroundColorProperty =
            DependencyProperty.Register(
                "SecondButtonBackgroundColor",
                typeof(Color?),
                typeof(EDMessageBox),
                new PropertyMetadata(Black10PercentColor));

        private static readonly DependencyProperty ThirdButtonBackgroundColorProperty =
            DependencyProperty.Register(
                "ThirdButtonBackgroundColor",
                typeof(Color?),
                typeof(EDMessageBox),
                new PropertyMetadata(Black10PercentColor));

        /// <summary>
        /// Defaults to false; Show sets it only when the first button is the sole button with
        /// content.
        /// </summary>
        private static readonly DependencyProperty IsFirstButtonDefaultProperty =
            DependencyProperty.Register(
                "IsFirstButtonDefault",
                typeof(bool),
                typeof(EDMessageBox),
                new PropertyMetadata(false));

        public string Message { get; set; }

        public string FirstButtonContent { get; set; }

        public string SecondButtonContent { get; set; }

        public string ThirdButtonContent { get; set; }

        public Color? FirstButtonBackgroundColor
        {
            get => (Color?)GetValue(FirstButtonBackgroundColorProperty);

            set => SetValue(FirstButtonBackgroundColorProperty, value);
        }

        public Color? SecondButtonBackgroundColor
        {
            get => (Color?)GetValue(SecondButtonBackgroundColorProperty);

            set => SetValue(SecondButtonBackgroundColorProperty, value);
        }

        public Color? ThirdButtonBackgroundColor
        {
            get => (Color?)GetValue(ThirdButtonBackgroundColorProperty);

            set => SetValue(ThirdButtonBackgroundColorProperty, value);
        }

        public bool IsFirstButtonDefault
        {
            get => (bool)GetValue(IsFirstButtonDefaultProperty);
            set => SetValue(IsFirstButtonDefaultProperty, value);
        }

        /// <summary>
        /// Holds one of the four codes above; Show reads it after ShowDialog returns.
        /// </summary>
        public int MessageBoxResult { get; set; }

        /// <summary>
        /// Private setters: only Show sets these flags, and it does so before the DataContext is
        /// assigned.
        /// </summary>
        public bool IsSecondButtonContentEmpty { get; private set; }

        public bool IsThirdButtonContentEmpty { get; private set; }

        public EDMessageBox()
        {
            InitializeComponent();
            // Any close that bypasses the three button handlers leaves this value in place, which
            // is how -1 is reported.
            MessageBoxResult = WindowClosed;
        }

        private void FirstButton_OnClick(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = FirstButtonClicked;
            // The result is stored before Close, so it is already set when ShowDialog returns in
            // Show.
            Close();
        }

        private void SecondButton_OnClick(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = SecondButtonClicked;
            Close();
        }

        private void ThirdButton_OnClick(object sender, RoutedEventArgs e)
        {
            MessageBoxResult = ThirdButtonClicked;
            Close();
        }

        /// <summary>
        /// Blocks until the window closes and returns 0, 1 or 2 for the clicked button, or -1 when
        /// it was closed otherwise. A null first content shows GeneralStrings.Ok, and a null or empty
        /// content marks the second or third button as empty. The box is owned by the main window,
        /// centered on it and kept topmost.
        /// </summary>
        public static int Show(
            string message,
            string caption,
            string firstButtonContent = null,
            string secondButtonContent = null,
            string thirdButtonContent = null)
        {
            var box = new EDMessageBox
            {
                Title = caption,
                Message = message,
                FirstButtonContent = firstButtonContent ?? GeneralStrings.Ok,
                SecondButtonContent = secondButtonContent,
                ThirdButtonContent = thirdButtonContent,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Topmost = true
            };

            // Null and empty are treated alike, so passing an empty string hides the button the
            // same way null does.
            if (string.IsNullOrEmpty(secondButtonContent))
            {
                box.IsSecondButtonContentEmpty = true;
            }
            else
            {
                box.IsSecondButtonContentEmpty = false;
            }

            if (string.IsNullOrEmpty(thirdButtonContent))
            {
                box.IsThirdButtonContentEmpty = true;
            }
            else
            {
                box.IsThirdButtonContentEmpty = false;
            }

            // Highlights the last button with content, judged by the third then the second.
            // Show(m, c) highlights the first button and makes it default. Show(m, c, "Yes", "No")
            // highlights the second. Show(m, c, "A", null, "C") highlights the third even though
            // the second is empty.
            if (box.IsThirdButtonContentEmpty && box.IsSecondButtonContentEmpty)
            {
                box.FirstButtonBackgroundColor = SelectionBlue100PercentColor;
                box.IsFirstButtonDefault = true;
            }
            else if (box.IsThirdButtonContentEmpty)
            {
                box.SecondButtonBackgroundColor = SelectionBlue100PercentColor;
            }
            else
            {
                box.ThirdButtonBackgroundColor = SelectionBlue100PercentColor;
            }

            // Bindings in the markup resolve against this window's own properties. Set last, so they
            // read the contents set above, which are plain properties that raise no change.
            box.DataContext = box;
            // Blocks until one of the click handlers or the user closes the window.
            box.ShowDialog();
            return box.MessageBoxResult;
        }
    }
}
