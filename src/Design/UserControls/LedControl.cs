/*
 * Draws a fixed 14 by 14 status lamp whose colour follows the State dependency property. State is
 * registered with AffectsRender, so setting it makes WPF invalidate the visual and call OnRender
 * again. OnRender picks a colour, lays a faint shadow and a dark slate base, adds a translucent
 * halo of the same hue and paints the lit core on top.
 */
using System.Windows;
using System.Windows.Media;
using AmpMonitor.Model;

namespace AmpMonitor.Design.UserControls
{
    public class LedControl : FrameworkElement
    {
        /// <summary>
        /// Defaults to Off, so a new lamp shows only its dark base until a state is set.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof (TriStateEnum), typeof (LedControl),
                new FrameworkPropertyMetadata(TriStateEnum.Off, FrameworkPropertyMetadataOptions.AffectsRender));

        private static SolidColorBrush mControlBrush;
        protected Brush mSelectedBrush = Brushes.Transparent;
        protected Pen mSelectedPen = new Pen(Brushes.Transparent, 1);
        private Size mControlSize;

        public LedControl()
        {
            const double controlHeight = 14;
            const double controlWidth = 14;
            mControlSize = new Size(controlWidth, controlHeight);

            // Black at alpha 32 is used for the soft outer shadow; freezing makes it unmodifiable
            // so WPF can skip change tracking for it.
            mControlBrush = new SolidColorBrush(Color.FromArgb(32, 0, 0, 0));
            mControlBrush.Freeze();
            mSelectedPen.Freeze();
        }

        public TriStateEnum State
        {
            get { return (TriStateEnum) GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Always asks for the fixed 14 by 14 size, whatever space the parent offers.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return mControlSize;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }

        protected override void OnRender(DrawingContext dc)
        {
            Color ledColor;
            switch (State)
            {
                case TriStateEnum.Green:
                    ledColor = Color.FromRgb(0, 255, 0);
                    break;
                case TriStateEnum.Yellow:
                    ledColor = Color.FromRgb(255, 255, 0);
                    break;
                case TriStateEnum.Red:
                    ledColor = Color.FromRgb(255, 0, 0);
                    break;
                // Off and any unlisted value use a fully transparent colour, so the halo and core
                // below draw nothing visible and the dark base shows through.
                case TriStateEnum.Off:
                default:
                    ledColor = Color.FromArgb(0, 0, 255, 0);
                    break;
            }

            double width = mControlSize.Width;
            double height = mControlSize.Height;
            // Centre of the 14 by 14 box, (7, 7), shared by every ellipse drawn below.
            Point p = new Point(width/2, height/2);

            // Radii 6 and 4: the shadow ring sits one unit in from the edge and the base two units
            // further in.
            dc.DrawEllipse(mControlBrush, null, p, width/2 - 1, height/2 - 1);
            dc.DrawEllipse(Brushes.DarkSlateGray, null, p, width/2 - 3, height/2 - 3);

            // Halo alpha is one eighth of the lamp's: 255 / 8 gives 31 for a lit colour, and 0 / 8
            // gives 0 for Off, so an Off lamp has no halo.
            Brush glowBrush = new SolidColorBrush(
                Color.FromArgb(
                    (byte) (ledColor.A/8),
                    ledColor.R,
                    ledColor.G,
                    ledColor.B
                    ));
            glowBrush.Freeze();
            // Three stacked passes at radii 6, 7 and 8 build up opacity toward the centre and fade
            // outward; the radius 8 pass reaches one unit beyond the measured box.
            dc.DrawEllipse(glowBrush, null, p, width/2 - 1, height/2 - 1);
            dc.DrawEllipse(glowBrush, null, p, width/2, height/2);
            dc.DrawEllipse(glowBrush, null, p, width/2 + 1, height/2 + 1);
            // The core repeats the base's radius 4 so it covers the base fully; the transparent
            // pen adds no visible outline.
            dc.DrawEllipse(new SolidColorBrush(ledColor), mSelectedPen, p, width/2 - 3, height/2 - 3);
        }
    }
}
