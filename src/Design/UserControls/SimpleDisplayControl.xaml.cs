/*
 * Code-behind for a control that pairs a string label with a TriStateEnum value. Both are
 * dependency properties so XAML can bind them, and the CLR properties only wrap GetValue and
 * SetValue.
 */
namespace AmpMonitor.Design.UserControls
{
    public partial class SimpleDisplayControl
    {
        /// <summary>
        /// Unlike DisplayControl, the name here defaults to "---".
        /// </summary>
        public static readonly System.Windows.DependencyProperty DisplayNameProperty =
            System.Windows.DependencyProperty.Register("DisplayName", typeof (string), typeof (SimpleDisplayControl),
                                                       new System.Windows.UIPropertyMetadata("---"));

        /// <summary>
        /// Defaults to Off, so an unbound control shows the Off state.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty =
            System.Windows.DependencyProperty.Register("Value", typeof (AmpMonitor.Model.TriStateEnum),
                                                       typeof (SimpleDisplayControl),
                                                       new System.Windows.UIPropertyMetadata(AmpMonitor.Model.TriStateEnum.Off));

        /// <summary>
        /// Loads the XAML markup for this partial class before any named element is used.
        /// </summary>
        public SimpleDisplayControl()
        {
            InitializeComponent();
        }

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

        public AmpMonitor.Model.TriStateEnum Value
        {
            get
            {
                return (AmpMonitor.Model.TriStateEnum)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
    }
}
