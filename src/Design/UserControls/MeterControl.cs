/*
 * Draws a fixed-size vertical level meter: a frozen vertical gradient is clipped to a rounded
 * rectangle, and a mask bitmap drawn over it darkens the rows above the current level while
 * leaving a two-row peak marker clear. Level, Peak, MinimumValue and MaximumValue are dependency
 * properties that force a re-render. Each OnRender pass calls Update, which locks the
 * WriteableBitmap, writes every row's colour from GetColor and marks the whole bitmap dirty.
 * GetPosition maps a value to a fraction of the range, and GetColor turns that fraction into row
 * indices.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AmpMonitor.Design.UserControls
{
    public class MeterControl : FrameworkElement
    {
        /// <summary>
        /// The size is fixed at 36 by 115 whatever the layout gives. The mask bitmap is 4 pixels
        /// smaller each way (32 by 111) and is stretched to the full control size when drawn.
        /// </summary>
        public MeterControl()
        {
            double h = 115;
            double w = 36;

            const double ImageTrim = 4.0;

            double bitmapHeight = h - ImageTrim;
            double bitmapWidth = w - ImageTrim;
            mControlSize = new Size(w, h);
            
            // An angle of 90 makes the gradient run vertically, so offset 0 is one end of the
            // meter and offset 1 the other.
            mControlBrush = new LinearGradientBrush(
                new GradientStopCollection
                {
                    new GradientStop(Color.FromRgb(0xff, 0xba, 0x01), 0.0),
                    new GradientStop(Color.FromRgb(0xff, 0xea, 0x00), 0.14),
                    new GradientStop(Color.FromRgb(0x00, 0xff, 0x18), 0.33),
                    new GradientStop(Color.FromRgb(0x03, 0xff, 0xea), 0.44),
                    new GradientStop(Color.FromRgb(0x00, 0x1E, 0xff), 1.0)
                },
                90);
            
            // Frozen objects cannot be changed, so a subclass that wants a visible outline must
            // assign a new Pen to mSelectedPen rather than alter this one.
            mControlBrush.Freeze();
            mSelectedPen.Freeze();
            
            // With Bgra32 each pixel is one uint with alpha in the top byte, which is how
            // SetBitmapLine and GetColor write it.
            mBitmap = new WriteableBitmap((int)bitmapWidth, (int)bitmapHeight, 72.0, 72.0, PixelFormats.Bgra32, null);
        }

        /// <summary>
        /// AffectsRender on all four properties means any change schedules OnRender, the only place
        /// the mask is rebuilt. With the defaults (Level, Peak and MinimumValue at -40,
        /// MaximumValue at 12) the meter starts fully dimmed.
        /// </summary>
        public static readonly DependencyProperty LevelProperty =
            DependencyProperty.Register("Level",
                                        typeof(double), typeof(MeterControl),
                                        new FrameworkPropertyMetadata(
                                        -40.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public virtual double Level
        {
            get { return (double)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }
    
        public static readonly DependencyProperty PeakProperty =
            DependencyProperty.Register("Peak",
                                        typeof(double), typeof(MeterControl),
                                        new FrameworkPropertyMetadata(
                                        -40.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public virtual double Peak
        {
            get { return (double)GetValue(PeakProperty); }
            set { SetValue(PeakProperty, value); }
        }
    
        public static readonly DependencyProperty MaximumValueProperty =
            DependencyProperty.Register("MaximumValue",
                                        typeof(double), typeof(MeterControl),
                                        new FrameworkPropertyMetadata(
                                        12.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public virtual double MaximumValue
        {
            get { return (double)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }
    
        public static readonly DependencyProperty MinimumValueProperty =
            DependencyProperty.Register("MinimumValue",
                                        typeof(double), typeof(MeterControl),
                                        new FrameworkPropertyMetadata(
                                        -40.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public virtual double MinimumValue
        {
            get { return (double)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }
        
        /// <summary>
        /// Gradient and mask are drawn inside the same rounded clip. The selection rectangle is
        /// drawn after Pop, so its outline is not cut by the corners.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            const double shim = 2.0;
            // The 2-pixel inset on each side narrows the gradient inside the full-width selection
            // rectangle.
            Rect controlRect = new Rect(shim, 0, mControlSize.Width - (2.0 * shim), mControlSize.Height);
            dc.PushClip(new RectangleGeometry(controlRect, 3.0, 3.0));
            dc.DrawRectangle(mControlBrush, null, controlRect);
            dc.DrawImage(mBitmap, new Rect(new Point(0.0, 0.0), mControlSize));
            dc.Pop();

            dc.DrawRectangle(mSelectedBrush, mSelectedPen, new Rect(new Point(0.0, 0.0), mControlSize));
            // Update rewrites the bitmap object that the DrawImage call above refers to, using the
            // current Level and Peak.
            Update();            
        }

        /// <summary>
        /// Lock gives exclusive access to BackBuffer, and the finally block makes sure Unlock runs
        /// even if writing throws. Marking the whole area dirty lets WPF pick up the new pixels.
        /// </summary>
        private unsafe void Update()
        {
            try
            {
                mBitmap.Lock();
                var buffer = (uint*)mBitmap.BackBuffer.ToPointer();
                
                for (int lineIndex = 0; lineIndex < mBitmap.PixelHeight; lineIndex++)
                {
                    SetBitmapLine(buffer, lineIndex, GetColor(lineIndex));
                }

                mBitmap.AddDirtyRect(new Int32Rect(0, 0, mBitmap.PixelWidth, mBitmap.PixelHeight));
            }
            finally
            {
                mBitmap.Unlock();
            }
        }

        /// <summary>
        /// Example with Minimum -40, Maximum 12 (range 52) and height 111: Level -14 gives 0.5, so
        /// lvTop = (int)(55.5 + 0.5) = 56; rows 56 to 110 stay clear and rows 0 to 55 are dimmed. A
        /// Peak of 0 gives about 0.769, so pkTop = (int)(25.6 + 0.5) = 26, and rows 26 and 27 are
        /// clear.
        /// </summary>
        private uint GetColor(int line)
        {
            int h = mBitmap.PixelHeight;
            float lv = (float)GetPosition(Level);
            // Taking the larger of Level and Peak keeps the marker at or above the top of the
            // level bar.
            float pk = (float)GetPosition(Math.Max(Level, Peak));
            
            const uint clear = 0x00000000;
            // clear lets the gradient show unchanged; dimmed is black at alpha 0xbb laid over it.
            const uint dimmed = 0xbb000000;

            int lvTop = (int)(((1.0 - lv) * h) + 0.5);
            int pkTop = (int)(((1.0 - pk) * h) + 0.5);

            // When the level is outside the range, pkTop falls outside 0 to 110 and matches no
            // row, so no marker is drawn.
            if (line == pkTop || line == (pkTop + 1))
            {
                return clear;
            }
            else if (line >= lvTop)
            {
                return clear;
            }

            return dimmed;
        }

        private unsafe void SetBitmapLine(uint* buffer, 
                                                   int lineIndex, 
                                                   uint color)
        {
            // BackBufferStride is in bytes and may exceed PixelWidth * 4. Rows are therefore
            // addressed by the stride in uint units, not by the width.
            int stride = mBitmap.BackBufferStride / 4;
            int w = mBitmap.PixelWidth;

            for (int x = 0; x < w; x++)
            {
                buffer[lineIndex * stride + x] = color;
            }
        }

        /// <summary>
        /// Returns 0 at MinimumValue and 1 at MaximumValue. Values beyond the range push lvTop past
        /// either end, making the whole meter clear (above the maximum) or dimmed (below the
        /// minimum).
        /// </summary>
        private double GetPosition(double value)
        {
            double range = MaximumValue - MinimumValue;
            return (value - MinimumValue) / range;
        }

        /// <summary>
        /// Both default to transparent, so no frame shows unless a subclass replaces them.
        /// </summary>
        protected Brush mSelectedBrush = Brushes.Transparent;
        protected Pen mSelectedPen = new Pen(Brushes.Transparent, 1.0);
        private static LinearGradientBrush mControlBrush;
        private Size mControlSize;
        private readonly WriteableBitmap mBitmap;
    }
}
