/*
 * A templated password input that mirrors the PasswordBox found in its template into a bindable
 * Password property. It also tracks whether the value equals a DefaultText baseline, shows
 * placeholder text as an adorner while the box is empty, and runs a minimum-length check followed
 * by custom validation. OnApplyTemplate finds PART_PasswordBox, copies Password into it and hooks
 * its events. From then on, typing flows back into Password, and the Password change callback
 * syncs the inner box, recomputes IsDefault, refreshes the watermark and raises PasswordChanged.
 * The placeholder is a single read-only EDTextBox, created on first use and wrapped in a new
 * adorner each time it is shown.
 */
namespace CloudConnector.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Media;

    using CloudConnector.Controls.Utilities;
    using CloudConnector.Utilities;

    public class EDPasswordBox : Control, IDefaultAwareControl, IValidationAwareControl
    {
        /// <summary>
        /// Registered as attached so GetPlaceholderAdorner can also bind it on the placeholder
        /// EDTextBox. The change callback does nothing for other owners and, on this control,
        /// pushes the value to the placeholder's own IsValidationError.
        /// </summary>
        internal static readonly DependencyProperty IsValidationErrorProperty =
            DependencyProperty.RegisterAttached(
                "IsValidationError",
                typeof(bool),
                typeof(EDPasswordBox),
                new FrameworkPropertyMetadata(false, OnIsValidationErrorPropertyChanged)
                {
                    BindsTwoWayByDefault = true,
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

        private static readonly DependencyProperty ValidationErrorMessageProperty =
            DependencyProperty.Register(
                "ValidationErrorMessage",
                typeof(string),
                typeof(EDPasswordBox),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// No metadata is given, so the default is 0 and Validate's length check cannot fail until
        /// a value is set.
        /// </summary>
        private static readonly DependencyProperty MinLengthProperty =
            DependencyProperty.Register("MinLength", typeof(int), typeof(EDPasswordBox));

        private static readonly DependencyProperty MinLengthErrorMessageProperty =
            DependencyProperty.Register("MinLengthErrorMessage", typeof(string), typeof(EDPasswordBox));

        private static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register(
                "PlaceholderText",
                typeof(string),
                typeof(EDPasswordBox),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Two-way by default, so a plain binding on Password receives typed text without naming a
        /// Mode.
        /// </summary>
        private static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register(
                "Password",
                typeof(string),
                typeof(EDPasswordBox),
                new FrameworkPropertyMetadata(
                    null,
                    OnPasswordPropertyChanged)
                {
                    BindsTwoWayByDefault = true
                });

        internal static readonly DependencyProperty IsDefaultProperty = DependencyProperty.Register(
            "IsDefault",
            typeof(bool),
            typeof(EDPasswordBox),
            new FrameworkPropertyMetadata(true, OnIsDefaultPropertyChanged));

        /// <summary>
        /// Changes run OnDefaultTextPropertyChanged, which recomputes IsDefault against the current
        /// Password.
        /// </summary>
        internal static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register(
            "DefaultText",
            typeof(string),
            typeof(EDPasswordBox),
            new FrameworkPropertyMetadata(string.Empty, OnDefaultTextPropertyChanged));

        static EDPasswordBox()
        {
            // Points the control at its default style keyed by this type; that style's template
            // must supply PART_PasswordBox.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EDPasswordBox),
                new FrameworkPropertyMetadata(typeof(EDPasswordBox)));
        }

        /// <summary>
        /// Each event starts with an empty handler, so the class raises them without null checks.
        /// </summary>
        public event Action<CustomValidationArguments> CustomValidation =
            d =>
                {
                };

        public event EventHandler ChangedFromDefault =
            (d, e) =>
                {
                };

        public event EventHandler ChangedToDefault =
            (d, e) =>
                {
                };

        public event Action<string> PasswordChanged =
            d =>
                {
                };

        public EDPasswordBox()
        {
            // Re-adds the watermark so it reflects the new enabled state, and clears any error
            // when the control is disabled.
            IsEnabledChanged += (d, e) =>
                {
                    RemoveWatermark();
                    AddWatermark();
                    if (!IsEnabled)
                    {
                        IsValidationError = false;
                    }
                };
        }

        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        public bool IsValidationError
        {
            get => (bool)GetValue(IsValidationErrorProperty);
            set => SetValue(IsValidationErrorProperty, value);
        }

        public string ValidationErrorMessage
        {
            get => (string)GetValue(ValidationErrorMessageProperty);
            set => SetValue(ValidationErrorMessageProperty, value);
        }

        public int MinLength
        {
            get => (int)GetValue(MinLengthProperty);
            set => SetValue(MinLengthProperty, value);
        }

        public string MinLengthErrorMessage
        {
            get => (string)GetValue(MinLengthErrorMessageProperty);
            set => SetValue(MinLengthErrorMessageProperty, value);
        }

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        private PasswordBox InternalPasswordBox { get; set; }

        /// <summary>
        /// Created once by GetPlaceholderAdorner and reused for every later watermark.
        /// </summary>
        private EDTextBox PlaceholderTextBox { get; set; }

        public bool IsDefault
        {
            get => (bool)GetValue(IsDefaultProperty);
            set => SetValue(IsDefaultProperty, value);
        }

        /// <summary>
        /// Through this setter null becomes empty. The null checks elsewhere only matter for values
        /// set directly on the dependency property, for example by a binding.
        /// </summary>
        public virtual string DefaultText
        {
            get => (string)GetValue(DefaultTextProperty);
            set => SetValue(DefaultTextProperty, value ?? string.Empty);
        }

        private static void OnIsValidationErrorPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var control = sender as EDPasswordBox;
            if (control != null && control.PlaceholderTextBox != null)
            {
                control.PlaceholderTextBox.IsValidationError = (bool)args.NewValue;
            }
        }

        private static void OnPasswordPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var control = sender as EDPasswordBox;
            if (control == null)
            {
                return;
            }

            // IsDefault is recomputed only once the template part exists. For example, with
            // DefaultText "abc", setting Password to "abc" makes IsDefault true, which raises
            // ChangedToDefault if it was false.
            if (control.InternalPasswordBox != null && control.DefaultText != null)
            {
                control.IsDefault = (control.Password == control.DefaultText);
            }

            // Skips writing back the value that the inner box itself just reported through
            // PasswordBoxPasswordChanged.
            if (control.InternalPasswordBox != null && control.InternalPasswordBox.Password != (string)args.NewValue)
            {
                control.InternalPasswordBox.Password = (string)args.NewValue;
            }

            // A non-empty box gets no placeholder. An empty one is cleared and re-added, so at
            // most one placeholder adorner exists.
            if (control.InternalPasswordBox != null && !string.IsNullOrEmpty(control.InternalPasswordBox.Password))
            {
                control.RemoveWatermark();
            }
            else
            {
                if (control.InternalPasswordBox != null)
                {
                    control.RemoveWatermark();
                    control.AddWatermark();
                }
            }

            // Raised on every Password change, including changes made before the template is
            // applied.
            control.PasswordChanged(control.Password);
        }

        private static void OnIsDefaultPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as EDPasswordBox;
            if (control == null || control.DefaultText == null)
            {
                return;
            }

            // Callbacks only run when the value actually changes, so each event marks a real
            // transition.
            if ((bool)e.NewValue)
            {
                control.ChangedToDefault(control, new EventArgs());
            }
            else
            {
                control.ChangedFromDefault(control, new EventArgs());
            }
        }

        private static void OnDefaultTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as EDPasswordBox;
            if (control == null)
            {
                return;
            }

            var newValue = e.NewValue as string;
            // A null baseline counts as default. For example, if Password is "x" and DefaultText
            // changes to "x", IsDefault becomes true.
            control.IsDefault = (newValue != null && newValue == control.Password) || (newValue == null);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            HorizontalAlignment = HorizontalAlignment.Stretch;
            // FindName returns null when the template lacks the part; the control then skips the
            // hooks and the watermark.
            InternalPasswordBox = Template.FindName("PART_PasswordBox", this) as PasswordBox;

            if (InternalPasswordBox != null)
            {
                // Copies a Password set before the template was applied. This runs before
                // PasswordChanged is hooked, so the copy is not echoed back into Password.
                InternalPasswordBox.Password = Password;
                InternalPasswordBox.GotFocus += PasswordBoxGotFocus;
                InternalPasswordBox.LostFocus += PasswordBoxLostFocus;
                InternalPasswordBox.PasswordChanged += PasswordBoxPasswordChanged;
                AddWatermark();
            }
        }

        private void PasswordBoxPasswordChanged(object sender, RoutedEventArgs args)
        {
            // Sends typed text into the dependency property, which triggers
            // OnPasswordPropertyChanged and any two-way binding.
            Password = InternalPasswordBox.Password;
        }

        private void PasswordBoxGotFocus(object sender, RoutedEventArgs args)
        {
            RemoveWatermark();
        }

        private void PasswordBoxLostFocus(object sender, RoutedEventArgs args)
        {
            // Removing first keeps re-adding from stacking a second placeholder.
            RemoveWatermark();
            AddWatermark();
        }

        internal void AddWatermark()
        {
            if (InternalPasswordBox == null)
            {
                return;
            }

            // Shows a placeholder only for an empty box with placeholder text. GetAdornerLayer
            // returns null when no adorner layer is found above the box, and nothing is added
            // then.
            if (InternalPasswordBox.Password == string.Empty && PlaceholderText != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(InternalPasswordBox);
                if (layer != null)
                {
                    layer.Add(GetPlaceholderAdorner());
                }
            }
        }

        internal void RemoveWatermark()
        {
            if (InternalPasswordBox == null)
            {
                return;
            }

            var adornerLayer = AdornerLayer.GetAdornerLayer(InternalPasswordBox);
            if (adornerLayer != null)
            {
                // GetAdorners returns null when the element has no adorners.
                var adorners = adornerLayer.GetAdorners(InternalPasswordBox);
                if (adorners == null)
                {
                    return;
                }

                foreach (var adorner in adorners)
                {
                    // Only placeholder adorners are removed; any other adorners on the box stay.
                    if (adorner is PlaceholderAdorner)
                    {
                        adorner.Visibility = Visibility.Hidden;
                        adornerLayer.Remove(adorner);
                    }
                }
            }
        }

        virtual internal PlaceholderAdorner GetPlaceholderAdorner()
        {
            if (PlaceholderTextBox == null)
            {
                // Every setting below is copied once at creation, so later changes to
                // PlaceholderText, Height or the alignments do not reach the placeholder.
                PlaceholderTextBox = new EDTextBox();
                PlaceholderTextBox.Foreground = new SolidColorBrush(Colors.Silver);
                PlaceholderTextBox.IsReadOnly = true;
                PlaceholderTextBox.DefaultText = null;
                PlaceholderTextBox.Height = Height;
                PlaceholderTextBox.ShowValidationErrorImage = false;
                PlaceholderTextBox.VerticalContentAlignment = VerticalAlignment.Center;
                PlaceholderTextBox.VerticalAlignment = VerticalAlignment;
                PlaceholderTextBox.BorderThickness = new Thickness(0);
                PlaceholderTextBox.HorizontalAlignment = HorizontalAlignment;
                PlaceholderTextBox.HorizontalContentAlignment = HorizontalContentAlignment;
                PlaceholderTextBox.Text = PlaceholderText;

                // The target property's metadata binds two-way by default, so this binding also
                // runs two-way between this control and the placeholder.
                Binding binding = new Binding("IsValidationError")
                {
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Source = this
                };
                PlaceholderTextBox.SetBinding(IsValidationErrorProperty, binding);

                // Keeps the placeholder's enabled state tied to this control's, in both
                // directions.
                Binding isEnabledBinding = new Binding
                {
                    Path = new PropertyPath(IsEnabledProperty),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    Source = this
                };
                BindingOperations.SetBinding(PlaceholderTextBox, IsEnabledProperty, isEnabledBinding);
            }

            // Every call builds a new adorner around the same shared text box.
            return new PlaceholderAdorner(InternalPasswordBox, PlaceholderTextBox, null);
        }

        public bool Validate()
        {
            // Controls that are hidden or collapsed pass validation and keep their current error
            // state.
            if (Visibility != Visibility.Visible)
            {
                return true;
            }

            string errorMessage = null;
            var isValid = true;

            // Measures the inner box, not Password. For example, with MinLength 8 and "abc", 8 > 3
            // fails and the message becomes MinLengthErrorMessage.
            if (MinLength > InternalPasswordBox.Password.Length)
            {
                isValid = false;
                errorMessage = MinLengthErrorMessage;
            }

            var arguments = new CustomValidationArguments
            {
                Value = Password
            };
            // Custom validation runs even after a length failure, and both messages are then
            // joined with TextUtility.AppendLine.
            CustomValidation(arguments);
            if (arguments.Invalid)
            {
                errorMessage = TextUtility.AppendLine(errorMessage, arguments.ErrorMessage);
                isValid = false;
            }

            // On success the flag is cleared, but the previous ValidationErrorMessage is left as
            // it is.
            IsValidationError = !isValid;
            if (IsValidationError)
            {
                ValidationErrorMessage = errorMessage;
                RemoveWatermark();
                // Rebuilds the watermark after a failure so the placeholder reflects the new error
                // state.
                AddWatermark();
            }

            return isValid;
        }

        public void SetCurrentToDefault()
        {
            if (DefaultText != null)
            {
                // Makes the current password the new baseline. The DefaultText callback then sees
                // it equal Password and sets IsDefault to true.
                DefaultText = Password;
            }

            IsValidationError = false;
        }

        public void ResetDefaultValue()
        {
            if (DefaultText != null)
            {
                // Reverts to the baseline. The Password callback then updates the inner box,
                // IsDefault and the watermark.
                Password = DefaultText;
            }

            IsValidationError = false;
        }
    }
}
