/*
 * Code-behind for a user control that shows a named reading with its value, minimum and maximum.
 * Each is a string dependency property so XAML can bind and style it. The CLR properties only wrap
 * GetValue and SetValue. WPF bindings set the dependency property directly, so logic added to
 * these wrappers would not run on bound updates.
 */
namespace AmpMonitor.Design.UserControls
{
    public partial class DisplayControl
    {
        /// <summary>
        /// The name defaults to "N/A", while the three readings default to "---" until something
        /// sets them.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DisplayNameProperty =
            System.Windows.DependencyProperty.Register("DisplayName", typeof (string), typeof (DisplayControl),
                                                       new System.Windows.UIPropertyMetadata("N/A"));

        public static readonly System.Windows.DependencyProperty MaximumProperty =
            System.Windows.DependencyProperty.Register("Maximum", typeof (string), typeof (DisplayControl),
                                                       new System.Windows.UIPropertyMetadata("---"));

        public static readonly System.Windows.DependencyProperty ValueProperty =
            System.Windows.DependencyProperty.Register("Value", typeof (string), typeof (DisplayControl),
                                                       new System.Windows.UIPropertyMetadata("---"));

        public static readonly System.Windows.DependencyProperty MinimumProperty =
            System.Windows.DependencyProperty.Register("Minimum", typeof (string), typeof (DisplayControl),
                                                       new System.Windows.UIPropertyMetadata("---"));

        /// <summary>
        /// Loads the XAML half of this partial class; named elements from the markup are usable
        /// only after this call.
        /// </summary>
        public DisplayControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wrapper only; bindings to DisplayName go straight to DisplayNameProperty.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return (string)GetValue(DisplayNameProperty);
            }
            set
            {
                SetValue(DisplayNameProperty, value);
            }
        }

        public string Maximum
        {
            get
            {
                return (string)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        public string Value
        {
            get
            {
                return (string)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public string Minimum
        {
            get
            {
                return (string)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }
    }
}
