/*
 * Window code-behind that, whenever the mouse button or a key is released over a slider,
 * explicitly pushes that slider's bound Value back to its source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AmpMonitor.Features.DspChannel
{
    /// <summary>
    ///   Interaction logic for View.xaml
    /// </summary>
    public partial class View : Window
    {
        public View()
        {
            this.InitializeComponent();
        }

        private void HandleLeftMouseButtonReleasedEvent(object sender, MouseButtonEventArgs e)
        {
            HandleSliderValueChanged(sender);
        }

        private void HandlePreviewKeyReleasedEvent(object sender, KeyEventArgs e)
        {
            HandleSliderValueChanged(sender);
        }
        /// <summary>
        /// The sender must be a Slider with a binding on Value; otherwise the cast throws, or
        /// GetBindingExpression returns null and UpdateSource throws.
        /// </summary>
        private void HandleSliderValueChanged(object sender)
        {
            var slider = (Slider)sender;
            slider.GetBindingExpression(Slider.ValueProperty).UpdateSource();
        }
    }
}
