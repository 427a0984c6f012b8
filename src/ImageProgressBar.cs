/*
 * Draws a WinForms progress bar from two images: the frame image is stretched over the whole
 * control, then a left-aligned slice of the fill image is drawn over it. SetValue clamps the value
 * and requests a repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelreZo
{
    public class ImageProgressBar : Control
    {
        public int Minimum { get; set; } = 0;
        public int Maximum { get; set; } = 100;
        public int Value { get; set; } = 0;

        public Image? FrameImage { get; set; }
        public Image? FillImage { get; set; }

        public ImageProgressBar()
        {
            DoubleBuffered = true; // Prevent flickering
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            
            if (FrameImage != null)
            {
                e.Graphics.DrawImage(FrameImage, new Rectangle(0, 0, Width, Height));
            }

            
            if (FillImage != null && Maximum > 0)
            {
                // We need to calculate how much of the fill image to show based on progress
                float percentage = (float)(Value - Minimum) / (Maximum - Minimum);
                // With Minimum 0, Maximum 100, Value 25 and Width 200, the fraction is 0.25 and 50
                // pixels of fill are drawn.
                int fillWidth = (int)(Width * percentage);

                // The source and destination rectangles are the same, so the fill image is cropped
                // from its left edge instead of stretched.
                Rectangle sourceRect = new Rectangle(0, 0, fillWidth, Height);
                Rectangle destRect = new Rectangle(0, 0, fillWidth, Height);

                e.Graphics.DrawImage(FillImage, destRect, sourceRect, GraphicsUnit.Pixel);
            }
        }

        public void SetValue(int val)
        {
            // Invalidate makes OnPaint run again with the clamped value.
            Value = Math.Max(Minimum, Math.Min(Maximum, val));
            Invalidate();
        }
    }
}
