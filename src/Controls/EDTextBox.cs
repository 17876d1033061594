/*
 * TextBox that tracks whether its text still equals a default value, validates its text on request
 * and can raise a delayed change event once typing pauses. Validate runs each enabled check, joins
 * the messages of the failed ones, and sets ValidationErrorMessage and IsValidationError. Once the
 * box is in the error state, every text change revalidates it, so the error clears as soon as the
 * text becomes valid. IsDefault is recomputed from DefaultText and Text on each change, and its
 * callback raises ChangedToDefault or ChangedFromDefault. The error flag is copied to
 * PlaceholderTextBox when one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CloudConnector.Utilities;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Threading;

namespace CloudConnector.Controls
{
    public class EDTextBox : TextBox, IDefaultAwareControl, IValidationAwareControl
    {

        /// <summary>
        /// Defaults to an empty string, so default tracking stays on unless DefaultText is set to
        /// null.
        /// </summary>
        internal static readonly DependencyProperty DefaultTextProperty =
            DependencyProperty.Register("DefaultText", typeof(string), typeof(EDTextBox), new FrameworkPropertyMetadata(string.Empty, OnDefaultTextPropertyChanged));

        /// <summary>
        /// Binds two-way and updates its source on every change, so a bound view model sees the
        /// default state without waiting for lost focus.
        /// </summary>
        internal static readonly DependencyProperty IsDefaultProperty =
            DependencyProperty.Register("IsDefault", typeof(bool), typeof(EDTextBox), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnIsDefaultPropertyChanged) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        /// <summary>
        /// Two-way like IsDefault; its callback copies each new value onto PlaceholderTextBox.
        /// </summary>
        internal static readonly DependencyProperty IsValidationErrorProperty =
            DependencyProperty.Register("IsValidationError", typeof(bool), typeof(EDTextBox), new FrameworkPropertyMetadata(false, OnValidationErrorPropertyChanged) { BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        /// <summary>
        /// OnApplyTemplate and OnTextChanged keep this equal to string.IsNullOrEmpty(Text).
        /// </summary>
        internal static readonly DependencyProperty IsEmptyProperty =
            DependencyProperty.Register("IsEmpty", typeof(bool), typeof(EDTextBox), new PropertyMetadata(false));

        /// <summary>
        /// When unset, MinLength is 0, which turns the length check off.
        /// </summary>
        private static readonly DependencyProperty MinLengthProperty =
            DependencyProperty.Register("MinLength", typeof(int), typeof(EDTextBox));

        private static readonly DependencyProperty MinLengthErrorMessageProperty =
            DependencyProperty.Register("MinLengthErrorMessage", typeof(string), typeof(EDTextBox));

        /// <summary>
        /// A null pattern, the default, turns the pattern check off.
        /// </summary>
        private static readonly DependencyProperty RegexpProperty =
            DependencyProperty.Register("Regexp", typeof(string), typeof(EDTextBox));

        private static readonly DependencyProperty IsDateProperty =
            DependencyProperty.Register("IsDate", typeof(bool), typeof(EDTextBox));

        private static readonly DependencyProperty IsEmailProperty =
            DependencyProperty.Register("IsEmail", typeof(bool), typeof(EDTextBox));

        private static readonly DependencyProperty IsTelProperty =
           DependencyProperty.Register("IsTel", typeof(bool), typeof(EDTextBox));

        private static readonly DependencyProperty IsTelErrorMessageProperty =
            DependencyProperty.Register("IsTelErrorMessage", typeof(string), typeof(EDTextBox));

        private static readonly DependencyProperty RegexpErrorMessageProperty =
            DependencyProperty.Register("RegexpErrorMessage", typeof(string), typeof(EDTextBox));

        private static readonly DependencyProperty IsDateErrorMessageProperty =
            DependencyProperty.Register("IsDateErrorMessage", typeof(string), typeof(EDTextBox));

        private static readonly DependencyProperty IsEmailErrorMessageProperty =
            DependencyProperty.Register("IsEmailErrorMessage", typeof(string), typeof(EDTextBox));

        private static readonly DependencyProperty BindingErrorMessageProperty =
            DependencyProperty.Register("BindingErrorMessage", typeof(string), typeof(EDTextBox));

        private static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(EDTextBox), new FrameworkPropertyMetadata(new CornerRadius(0, 0, 0, 0)));

        /// <summary>
        /// set Text if you want the ValidationError message to be visible
        /// </summary>
        private static readonly DependencyProperty ValidationErrorMessageProperty =
           DependencyProperty.Register("ValidationErrorMessage", typeof(string), typeof(EDTextBox), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Specify interval between each text change in ms only when a DeferredTextChanged event is provided.
        /// </summary>
        private static readonly DependencyProperty DeferredTextChangeWaitProperty =
            DependencyProperty.Register("DeferredTextChangeWait", typeof(int), typeof(EDTextBox), new FrameworkPropertyMetadata(0));

        /// <summary>
        /// permet de retirer le bordure du control si il est en mode ReadOnly, dans le but de faire comme une textContainer
        /// </summary>
        private static readonly DependencyProperty RemoveBordersOnReadOnlyProperty =
            DependencyProperty.Register("RemoveBordersOnReadOnly", typeof(bool), typeof(EDTextBox), new PropertyMetadata(false));

        public bool RemoveBordersOnReadOnly
        {
            get { return (bool)GetValue(RemoveBordersOnReadOnlyProperty); }
            set { SetValue(RemoveBordersOnReadOnlyProperty, value); }
        }

        public bool IsTel
        {
            get { return (bool)GetValue(IsTelProperty); }
            set { SetValue(IsTelProperty, value); }
        }

        public string IsTelErrorMessage
        {
            get { return (string)GetValue(IsTelErrorMessageProperty); }
            set { SetValue(IsTelErrorMessageProperty, value); }
        }

        /// <summary>
        /// Milliseconds to wait after the last change before raising DeferredTextChange. A value of
        /// 0 or less turns the delayed event off.
        /// </summary>
        public int DeferredTextChangeWait
        {
            get { return (int)GetValue(DeferredTextChangeWaitProperty); }
            set { SetValue(DeferredTextChangeWaitProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public bool IsDefault
        {
            get { return (bool)GetValue(IsDefaultProperty); }
            set { SetValue(IsDefaultProperty, value); }
        }

        public virtual string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        public bool IsValidationError
        {
            get { return (bool)GetValue(IsValidationErrorProperty); }
            set { SetValue(IsValidationErrorProperty, value); }
        }

        public string ValidationErrorMessage
        {
            get { return (string)GetValue(ValidationErrorMessageProperty); }
            set { SetValue(ValidationErrorMessageProperty, value); }
        }

        public int MinLength
        {
            get { return (int)GetValue(MinLengthProperty); }
            set { SetValue(MinLengthProperty, value); }
        }

        public string MinLengthErrorMessage
        {
            get { return (string)GetValue(MinLengthErrorMessageProperty); }
            set { SetValue(MinLengthErrorMessageProperty, value); }
        }

        public string Regexp
        {
            get { return (string)GetValue(RegexpProperty); }
            set { SetValue(RegexpProperty, value); }
        }

        public bool IsDate
        {
            get { return (bool)GetValue(IsDateProperty); }
            set { SetValue(IsDateProperty, value); }
        }


        public string IsDateErrorMessage
        {
            get { return (string)GetValue(IsDateErrorMessageProperty); }
            set { SetValue(IsDateErrorMessageProperty, value); }
        }

        public string RegexpErrorMessage
        {
            get { return (string)GetValue(RegexpErrorMessageProperty); }
            set { SetValue(RegexpErrorMessageProperty, value); }
        }

        /// <summary>
        /// IsEmail pour les adresses courriels
        /// </summary>
        public bool IsEmail
        {
            get { return (bool)GetValue(IsEmailProperty); }
            set { SetValue(IsEmailProperty, value); }
        }

        /// <summary>
        /// Spécificiez le messge d'erreur pour les adresses courriels
        /// </summary>
        public string IsEmailErrorMessage
        {
            get { return (string)GetValue(IsEmailErrorMessageProperty); }
            set { SetValue(IsEmailErrorMessageProperty, value); }
        }

        public string BindingErrorMessage
        {
            get { return (string)GetValue(BindingErrorMessageProperty); }
            set { SetValue(BindingErrorMessageProperty, value); }
        }

        private static readonly DependencyProperty ShowValidationErrorImageProperty =
            DependencyProperty.Register("ShowValidationErrorImage", typeof(bool), typeof(EDTextBox), new PropertyMetadata(true));

        public bool ShowValidationErrorImage
        {
            get { return (bool)GetValue(ShowValidationErrorImageProperty); }
            set { SetValue(ShowValidationErrorImageProperty, value); }
        }

        private static readonly DependencyProperty SelectAllOnGotKeyboardFocusProperty =
            DependencyProperty.Register("SelectAllOnGotKeyboardFocus", typeof(bool), typeof(EDTextBox), new PropertyMetadata(false));

        public bool SelectAllOnGotKeyboardFocus
        {
            get { return (bool)GetValue(SelectAllOnGotKeyboardFocusProperty); }
            set { SetValue(SelectAllOnGotKeyboardFocusProperty, value); }
        }

        public bool IsEmpty
        {
            get { return (bool)GetValue(IsEmptyProperty); }
            set { SetValue(IsEmptyProperty, value); }
        }

        /// <summary>
        /// Raised during validation to allow additional custom checks.
        /// </summary>
        public event Action<CustomValidationArguments> CustomValidation = d => { };

        /// <summary>
        /// Both events start with an empty handler so they can be invoked without a null check.
        /// </summary>
        public event EventHandler ChangedFromDefault = (d, e) => { };

        public event EventHandler ChangedToDefault = (d, e) => { };

        /// <summary>
        /// Another EDTextBox that receives a copy of IsValidationError; when null, nothing is
        /// copied.
        /// </summary>
        internal EDTextBox PlaceholderTextBox { get; set; }

        public event TextChangedEventHandler DeferredTextChange
        {
            // Handlers are stored as routed-event handlers, so the event bubbles to ancestors as
            // well.
            add { AddHandler(DeferredTextChangedEvent, value); }
            remove { RemoveHandler(DeferredTextChangedEvent, value); }
        }

        public EDTextBox()
        {
            // Disabling the control clears any error being shown; enabling it again does not
            // revalidate.
            IsEnabledChanged += (d, e) =>
            {
                if (!IsEnabled)
                    IsValidationError = false;
            };
        }

        #region static Event handling

        internal static RoutedEvent DeferredTextChangedEvent;

        static EDTextBox()
        {
            // Makes style lookup use a style keyed by EDTextBox instead of the TextBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EDTextBox),
              new FrameworkPropertyMetadata(typeof(EDTextBox)));
            // Text binds two-way by default, as in TextBox, and pushes to the source on every
            // keystroke rather than on lost focus.
            TextProperty.OverrideMetadata(typeof(EDTextBox), new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true,
                Journal = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });

            // Registered once for the type, with bubbling and the TextChanged handler signature.
            DeferredTextChangedEvent = EventManager.RegisterRoutedEvent("DeferredTextChange", RoutingStrategy.Bubble, typeof(TextChangedEventHandler), typeof(EDTextBox));
        }

        private static void OnDefaultTextPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            EDTextBox textBox = sender as EDTextBox;

            if (textBox == null)
                return;

            var text = args.NewValue as string;
            // && binds tighter than ||, so IsDefault becomes true when the new default is null or
            // equals the current text. For example, DefaultText "abc" gives true with Text "abc"
            // and false with Text "ab".
            textBox.IsDefault = (text != null && text == textBox.Text || text == null);
        }

        private static void OnValidationErrorPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            EDTextBox textBox = sender as EDTextBox;
            if (textBox != null && textBox.PlaceholderTextBox != null)
                textBox.PlaceholderTextBox.IsValidationError = (bool)args.NewValue;
        }

        private static void OnIsDefaultPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            EDTextBox textBox = sender as EDTextBox;

            // No event is raised while DefaultText is null. The callback runs only when the value
            // actually changes, so each event fires once per transition.
            if (textBox == null || textBox.DefaultText == null)
                return;

            if ((bool)args.NewValue)
                textBox.ChangedToDefault(textBox, new EventArgs());
            else
                textBox.ChangedFromDefault(textBox, new EventArgs());
        }

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Sets the empty flag for text that was assigned before the template was applied.
            IsEmpty = string.IsNullOrEmpty(Text);
        }

        /// <summary>
        /// Incremented on each text change, and each timer keeps the value current when it started.
        /// A timer raises the delayed event only if no later change has happened.
        /// </summary>
        private volatile int textChangedCounter;
        void DeferredTextChangeTick(object sender, EventArgs args)
        {
            DispatcherTimer timer = sender as DispatcherTimer;

            if (timer == null)
                return;

            // Example with a 300 ms wait: changes at 0 ms and 100 ms start timers tagged 1 and 2.
            // The first fires at 300 ms, sees the counter at 2 and does nothing; the second fires
            // at 400 ms and raises the event.
            if ((int)timer.Tag == textChangedCounter)
            {
                // The args carry no individual changes, so handlers should read Text.
                TextChangedEventArgs eArg = new TextChangedEventArgs(DeferredTextChangedEvent, UndoAction.None,new List<TextChange>());
                RaiseEvent(eArg);
            }

            // Each timer fires at most once, whether or not it raised the event.
            timer.Stop();
            timer.IsEnabled = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (DeferredTextChangeWait > 0)
            {
                // Resets before incrementing, so after int.MaxValue the next tag is 1 and the
                // increment never overflows.
                if (textChangedCounter == int.MaxValue)
                    textChangedCounter = 0;

                textChangedCounter++;

                // A new timer is created for every change. Older timers are not cancelled; the
                // counter check makes them do nothing.
                DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Input);
                timer.Tick += DeferredTextChangeTick;
                timer.Interval = TimeSpan.FromMilliseconds(DeferredTextChangeWait);
                timer.Tag = textChangedCounter;
                timer.Start();
            }

            // Recomputing IsDefault here fires ChangedToDefault or ChangedFromDefault whenever the
            // state flips.
            if (DefaultText != null)
                IsDefault = Text == DefaultText;

            // Only a box that has already failed revalidates while the user types; a valid box
            // waits for an explicit Validate call.
            if (IsValidationError)
                Validate();

            base.OnTextChanged(e);
            // Updated after the base handler, so TextChanged handlers still see the previous
            // IsEmpty value.
            IsEmpty = string.IsNullOrEmpty(Text);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // A triple click selects all the text; single and double clicks keep the normal
            // TextBox behaviour.
            if (e.ClickCount == 3)
                SelectAll();

            base.OnPreviewMouseDown(e);
        }

        public virtual bool Validate()
        {
            //if the control is not visible, just ignore this and do not show any error
            if (Visibility != System.Windows.Visibility.Visible)
                return true;

            // Stays null when every check passes, so a successful validation clears
            // ValidationErrorMessage.
            string errorMsg = null;
            bool valid = true;


            // Every check runs even after one fails, so each failing rule adds its message through
            // the AppendLine helper, in this order.
            if (!ValidateRegexp())
            {
                valid = false;
                errorMsg = errorMsg.AppendLine(RegexpErrorMessage);
            }

            if (!ValidateMinLength())
            {
                valid = false;
                errorMsg = errorMsg.AppendLine(MinLengthErrorMessage);
            }

            if (!ValidateIsTel())
            {
                valid = false;
                errorMsg = errorMsg.AppendLine(IsTelErrorMessage);
            }

            if (!ValidateIsDate())
            {
                valid = false;
                errorMsg = errorMsg.AppendLine(IsDateErrorMessage);
            }

            if (!ValidateIsEmail())
            {
                valid = false;
                errorMsg = errorMsg.AppendLine(IsEmailErrorMessage);
            }

            // Pushes the text to the bound source first, so errors raised by the source's
            // validation count.
            bool hasDataBindingError = HasDataBindingError();

            if (hasDataBindingError)
            {
                valid = false;
                errorMsg = errorMsg.AppendLine(BindingErrorMessage);
            }


            // Handlers receive the current text and report failure by setting Invalid and
            // ErrorMessage. All handlers share this one argument object.
            CustomValidationArguments customValidationArg = new CustomValidationArguments();
            customValidationArg.Value = Text;
            CustomValidation(customValidationArg);

            if (customValidationArg.Invalid)
            {
                valid = false;
                errorMsg = errorMsg.AppendLine(customValidationArg.ErrorMessage);
            }

            ValidationErrorMessage = errorMsg;
            // Setting this also copies the flag to PlaceholderTextBox through the property
            // callback.
            IsValidationError = !valid;

            return valid;
        }

        private bool ValidateIsEmail()
        {
            // Blank or whitespace-only text passes, so an empty field is not flagged; the date and
            // phone checks work the same way.
            if (!IsEmail || Text.Trim() == string.Empty)
                return true;

            return TextUtility.IsValidEmailAddress(Text);
        }

        private bool ValidateRegexp()
        {
            if (Regexp == null)
                return true;

            // IsMatch accepts a match anywhere in the text unless the pattern is anchored, so "\d"
            // accepts "a1". An invalid pattern throws here.
            return Regex.IsMatch(Text, Regexp);
        }

        private bool ValidateMinLength()
        {
            if (MinLength == 0)
                return true;

            // Counts characters, so with MinLength 3 the text "ab" fails. Unlike the format
            // checks, empty text also fails whenever MinLength is above 0.
            return Text.Count() >= MinLength;
        }

        private bool ValidateIsDate()
        {
            if (!IsDate || Text.Trim() == string.Empty)
                return true;

            DateTime date;
            // TryParse uses the current culture, so the accepted date formats follow the regional
            // settings.
            return DateTime.TryParse(Text, out date);
        }

        private bool ValidateIsTel()
        {
            if (!IsTel || Text.Trim() == string.Empty)
                return true;

            return TextUtility.IsValidTelefoneNumber(Text);
        }


        private bool HasDataBindingError()
        {

            // whole thing to deal with 'error on bound datasource'
            BindingExpression expression = GetBindingExpression(TextProperty);
            if (expression != null)
                expression.UpdateSource();

            // Validation.HasError reports an error on any binding of this element, not only the
            // one on Text.
            return Validation.GetHasError(this);
        }


        /// <summary>
        /// Set the DefaultText value to the current value.
        /// </summary>
        public void SetCurrentToDefault()
        {
            // Assigning DefaultText makes its callback set IsDefault to true, because the new
            // default equals Text.
            if (DefaultText != null)
                DefaultText = Text;

            IsValidationError = false;
        }

        /// <summary>
        /// Reset the value of the EDTextBox to the default value.
        /// </summary>
        public virtual void ResetDefaultValue()
        {
            // Setting Text goes through OnTextChanged, which may revalidate. The flag is cleared
            // afterwards so the reset ends with no error shown.
            if (DefaultText != null)
                Text = DefaultText;

            IsValidationError = false;
        }
    }
}
