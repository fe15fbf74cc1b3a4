using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Ralveto.Imaging;

namespace Ralveto.Controls
{
    /// <summary>
    /// A Control that allows the user to visualize a RawImage, as well as Zoom In and Zoom Out it.
    /// </summary>
    public class DisplayAdapter : ScrollableControl
    {
        /// <summary>
        /// Null until DrawImage is first called with a non-null image; every zoom, paint and
        /// hit-test path checks for that.
        /// </summary>
        private RawImage image;
        private ZoomState zoom;
        /// <summary>
        /// Screen DPI read once at construction; at the maximum zoom each image pixel becomes a
        /// dpiX by dpiY cell, e.g. 96 screen pixels per image pixel at 96 DPI.
        /// </summary>
        private int dpiX;
        private int dpiY;
        private bool inHexFormat;


        public DisplayAdapter()
        {
            // OptimizedDoubleBuffer with AllPaintingInWmPaint avoids flicker, since every paint
            // redraws the whole visible canvas.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer, true);
            
            // Get the screen settings for dpiX, dpiY

            using (Graphics gUnit = CreateGraphics())
            {
                this.dpiX = (int)gUnit.DpiX;
                this.dpiY = (int)gUnit.DpiY;
            }

            // AutoScroll must be on so that setting AutoScrollMinSize in
            // UpdateScrollSizeAndPosition shows and sizes the scroll bars.
            AutoScroll = true;
            // Starts at one screen pixel per image pixel, not FitToCanvas.
            zoom = ZoomState.x1;
            inHexFormat = false;                        
        }

        /// <summary>
        /// Gets the image the user is viewing.
        /// </summary>
        [Browsable(false)]
        public RawImage Image { get { if (this.IsDisposed) throw new ObjectDisposedException("DisplayAdapter"); else return image; } }

        /// <summary>
        /// Gets or sets if the control must show/draw the pixels in hexadecimal format.
        /// Indicated in 'true' whether the pixels must be showed in hexadecimal form, 
        /// when the control is at its maximum zoom level.
        /// </summary>
        [DefaultValue(false)]
        [Browsable(true)]
        public bool DisplayAsHexValues
        {
            get
            {
                if (this.IsDisposed) throw new ObjectDisposedException("DisplayAdapter");
                else return this.inHexFormat;
            }
            set
            {
                if (this.IsDisposed) throw new ObjectDisposedException("DisplayAdapter");
                else
                    if (this.inHexFormat != value)
                    {
                        this.inHexFormat = value;
                        Invalidate();
                    }
            }
        }

        /// <summary>
        /// Gets or sets whether the control shows enable scroll bars when necessary.
        /// This is always the default value.
        /// </summary>
        [DefaultValue(true)]
        [Browsable(true)]
        public override bool AutoScroll
        {
            get { return base.AutoScroll; }
            set { base.AutoScroll = value; }
        }

        /// <summary>
        /// Gets or sets the text. Leave this property.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        private float WidthFactor
        {
            get
            {
                if (this.IsDisposed) throw new ObjectDisposedException("DisplayAdapter");
                // FitToCanvas scales to fit the client area and keeps the image aspect ratio, so
                // the two factors are computed to match each other.
                if (this.zoom == ZoomState.FitToCanvas)
                {
                    if (this.image == null) return 1;
                    // calculate width factor according to client rectangle aspect ratio and image aspect ratio.
                    float src = (float)this.ClientRectangle.Width / (float)this.ClientRectangle.Height;
                    float dst = (float)this.image.Width / (float)this.image.Height;
                    // Image wider than the client area in aspect: width is the limiting side. E.g.
                    // a 400x200 client and an 800x200 image give a factor of 0.5 on both axes.
                    if (dst > src)
                        return (float)this.ClientRectangle.Width / (float)this.image.Width;
                    else
                        return ((this.ClientRectangle.Height) * dst) / this.image.Width;
                }
                else if (this.zoom == ZoomState.OnePixelPerInch)
                    return this.dpiX;
                else
                    return (int)this.zoom;
            }
        }
        private float HeightFactor
        {
            get
            {
                if (this.IsDisposed) throw new ObjectDisposedException("DisplayAdapter");
                if (this.zoom == ZoomState.FitToCanvas)
                {
                    if (this.image == null) return 1;
                    // calculate height factor according to client rectangle aspect ratio and image aspect ratio.
                    float src = (float)this.ClientRectangle.Width / (float)this.ClientRectangle.Height;
                    float dst = (float)this.image.Width / (float)this.image.Height;
                    // Same test as in WidthFactor, so the two branches always pair up and keep the
                    // aspect ratio.
                    if (dst > src)
                        return (float)this.ClientRectangle.Width / dst / this.image.Height;
                    else
                        return (float)this.ClientRectangle.Height / (float)this.image.Height;
                }
                else if (this.zoom == ZoomState.OnePixelPerInch)
                    return this.dpiY;
                else
                    return (int)this.zoom;
            }
        }

        /// <summary>
        /// Paints the background of the control.
        /// </summary>
        /// <param name="e">A System.Windows.Forms.PaintEventArgs object that constains
        /// the event data.</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            using (Brush background = new SolidBrush(this.BackColor))
                e.Graphics.FillRectangle(background, this.ClientRectangle);

            // Paint a little decorator when at design mode
            if (this.DesignMode)
            {
                Rectangle r = ClientRectangle;
                r.Inflate(-1, -1);
                using (Pen p = new Pen(Color.DimGray) { DashStyle = DashStyle.Dash })
                    e.Graphics.DrawRectangle(p, r);
            }
        }

        /// <summary>
        /// Handles the DisplayAdapter.Paint event and calls the DisplayAdapter.OnPaint method.
        /// </summary>
        /// <param name="e">A System.Windows.Forms.PaintEventArgs containing the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.image == null) return;

            // Save and restore the graphics state so the scroll translation in PaintCanvas does
            // not carry into base.OnPaint.
            GraphicsState state = e.Graphics.Save();
            e.Graphics.SmoothingMode = SmoothingMode.HighSpeed;
            // Only the maximum zoom draws per-pixel cells with value text; all other levels draw
            // one scaled bitmap.
            if (zoom == ZoomState.OnePixelPerInch)
                PaintCanvasAtMaxZoom(e.Graphics);
            else
                PaintCanvas(e.Graphics);
            e.Graphics.Restore(state);

            base.OnPaint(e);
        }

        /// <summary>
        /// Responsible for drawing the canvas using a physical unit. According to the physical unit zoom level, 
        /// all zoom levels use this implementation, except the maximum one.
        /// </summary>
        private void PaintCanvas(Graphics gUnit)
        {
            RectangleF rectangle = new RectangleF(0, 0, image.Width * WidthFactor, image.Height * HeightFactor);

            // Shift by the scroll offset, which is zero or negative, so the scrolled part of the
            // image ends up in view.
            gUnit.TranslateTransform(this.AutoScrollPosition.X, this.AutoScrollPosition.Y);

            // Each paint converts the image anew, so that bitmap is released once drawn.
            using (Bitmap bitmap = image.ConvertToBitmap())
                gUnit.DrawImage(bitmap, rectangle);
        }

        /// <summary>
        /// Responsible for drawing the canvas using a pixel unit (one image pixel per screen inch).
        /// </summary>
        private void PaintCanvasAtMaxZoom(Graphics gUnit)
        {
            using (var bitmap = new Bitmap(Width, Height, gUnit))
            using (var offGraphics = Graphics.FromImage(bitmap))
            using (var format = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            })
            {
                // Number of whole cells that fit, plus two to cover partly visible cells at each
                // edge, e.g. 500 px at 96 DPI gives 5 + 2 = 7 columns.
                var viewableW = Width / dpiX + 2;
                var viewableH = Height / dpiY + 2;
                // First visible image column, and below it the pixel offset into that column. E.g.
                // a scroll of 200 at 96 DPI gives column 2, offset 8.
                var x = HorizontalScroll.Value / dpiX;
                var y = VerticalScroll.Value / dpiY;
                var dx0 = HorizontalScroll.Value % dpiX;
                var dy0 = VerticalScroll.Value % dpiY;

                for (var dx = 0; dx < viewableW; dx++)
                {
                    // Stop at the image edge; viewableW can go past it.
                    if (x + dx >= image.Width) break;
                    for (var dy = 0; dy < viewableH; dy++)
                    {
                        if (y + dy >= image.Height) break;
                        var pixelRect = new Rectangle(dpiX * dx - dx0, dpiY * dy - dy0, dpiX, dpiY);
                        if (image is ColorImage)
                        {
                            // The Color.FromArgb(int) overload reads val as packed ARGB, so the
                            // same int feeds both the cell fill and the byte extraction below.
                            var val = image[y + dy, x + dx];
                            var c = Color.FromArgb(val);

                            using (var b = new SolidBrush(c))
                                offGraphics.FillRectangle(b, pixelRect);
                            var text = string.Format(inHexFormat 
                                ? "[{0}, {1}]\nR: 0x{2:X2}\nG: 0x{3:X2}\nB: 0x{4:X2}" 
                                : "[{0}, {1}]\nR: {2:D3}\nG: {3:D3}\nB: {4:D3}", y + dy, x + dx,
                                (byte)((uint)val/0x00010000), (byte)((uint)val /0x00000100),(byte)val );
                            Pen p;
                            // Blue hues near 240 degrees look dark even when their brightness is
                            // high, so they always get white text.
                            if (Math.Abs(c.GetHue() - 240) < 60) // Blues
                                p = Pens.White;
                            else
                                p = c.GetBrightness()>=0.5f ? Pens.Black : Pens.White;

                            offGraphics.DrawRectangle(p, pixelRect);
                            offGraphics.DrawString(text, this.Font,
                                p.Brush, pixelRect, format);
                        }
                        else
                        {
                            // Scale to 0-255 by multiplying before dividing, so integer division
                            // does not drop to zero. E.g. 1023 at 10 bits gives 1023*255/1023 =
                            // 255.
                            var grayVal = image[y + dy, x + dx]*255;
                            grayVal /= (1<<image.BitsPerPixel) - 1;
                            var back = new SolidBrush(Color.FromArgb(grayVal, grayVal, grayVal));
                            
                            offGraphics.FillRectangle(back, pixelRect);
                            back.Dispose();
                            
                            Pen p;
                            // Outline and text colour go from light to dark as the gray level
                            // rises, so the value stays readable on its own cell.
                            if(grayVal < 100)
                                p = Pens.GhostWhite;
                            else 
                                if (grayVal < 180)
                                    p = Pens.WhiteSmoke;
                                else   
                                    if(grayVal < 200)
                                        p = Pens.Ivory;
                                    else
                                        if(grayVal < 225)
                                            p = Pens.DimGray;
                                        else
                                            p = Pens.Black;
                    
                            offGraphics.DrawRectangle(p, pixelRect);
                            var text = string.Format(
                                inHexFormat ? "[{0}, {1}]\n 0x{2:X4}" : "[{0}, {1}]\n {2:D2}",
                                y + dy, x + dx, image[y + dy, x + dx]);
                            offGraphics.DrawString(text, Font, p.Brush, pixelRect, format);
                        }
                    }
                }
                
                // Everything is drawn off screen first and copied in one step, so cells do not
                // appear one at a time.
                gUnit.DrawImageUnscaled(bitmap, 0, 0);
            }
        }

        private void UpdateScrollSizeAndPosition()
        {
            Size oldValue = this.AutoScrollMinSize;
            Size newValue = new Size()
            {
                Width = (int)(this.image.Width * WidthFactor),
                Height = (int)(this.image.Height * HeightFactor)
            };

            // Check changes to determine if it must updates the AutoScrollMinSize and others dependent properties
            if (oldValue == newValue)
                return;

            // Only update the AutoScrollMinSize if it really necessary
            if (newValue.Width > this.ClientRectangle.Width || newValue.Height > this.ClientRectangle.Height)
            {
                // save old scoll offsets
                int oldX = this.HorizontalScroll.Value;
                int oldY = this.VerticalScroll.Value;

                this.AutoScrollMinSize = newValue;

                // handle the case where the current canvas size can't preserve the ImageSize/CanvasSize factor
                if (oldValue.Width % this.image.Width != 0 || oldValue.Height % this.image.Height != 0)
                {
                    this.AutoScrollPosition = Point.Empty;
                    return; // no way to guarantee correctness of the AutoScrollPosition
                }

                // Old zoom factor as a whole number, e.g. 400 px over a 100 px image gives 4. A
                // zero old size gives 0, which is why X and Y check for it before dividing.
                int factorX = oldValue.Width / this.image.Width;
                int factorY = oldValue.Height / this.image.Height;

                this.AutoScrollPosition = new Point()
                {
                    X = oldValue.Width == 0 ? 0 : (int)(this.WidthFactor * (oldX / factorX)),
                    Y = oldValue.Height == 0 ? 0 : (int)(this.HeightFactor * (oldY / factorY))
                };
            }
            else
                this.AutoScrollMinSize = Size.Empty;

         /*                         
            including AutoScroll = true in the constructor will ensure that when ClientSize  > DisplaySize the scroll bars are not shown and AutoScroll = false
            when ClientSize < DisplaySize the scrollbars will appear and ensure that the  ScollBar sizes are updated, the new scrollbar values 
            configured and the AutoScroll property is inferred by the algorithm. */
        }

        /// <summary>
        /// Draws any Ralveto Image.
        /// </summary>
        /// <param name="image">The <see cref="Ralveto.Imaging.RawImage"/> to be drawn.</param>
        public virtual void DrawImage(RawImage image)
        {
            if (this.IsDisposed) throw new ObjectDisposedException("DisplayAdapter");
            // A null image is ignored, so the current image stays displayed.
            if (image == null) return;

            this.image = image;

            // Must run after the field is set, since the scroll size is computed from the new
            // image.
            UpdateScrollSizeAndPosition();

            this.Invalidate();
        }

        /// <summary>
        /// Handles the translation from client coordinates to a cartesian pair coordinate in the image. Useful for
        /// small zoom levels.
        /// </summary>
        /// <param name="e">Mouse coordinates.</param>
        /// <param name="row">Cartesian pixel query.</param>
        /// <param name="col">Cartesian pixel query.</param>
        public bool HitTestPixel(Point e, out int row, out int col)
        {
            if (this.IsDisposed) throw new ObjectDisposedException("DisplayAdapter");

            // Undo scrolling and then scaling to get image coordinates. row and col are set even
            // when the method returns false.
            col = (int)((e.X + this.HorizontalScroll.Value) / WidthFactor);
            row = (int)((e.Y + this.VerticalScroll.Value) / HeightFactor);
            if (this.image != null)
            {
                RectangleF imageRectangle = new RectangleF(0, 0, this.image.Width * WidthFactor, this.image.Height * HeightFactor);
                return this.ClientRectangle.Contains(e) && imageRectangle.Contains(e);
            }
            else
                return false;
        }

        /// <summary>
        /// Zoom in this image engine.
        /// </summary>
        public void ZoomIn()
        {
            if (this.IsDisposed) throw new ObjectDisposedException("DisplayAdapter");
            if (image == null) return;
            switch (zoom)
            {
                // FitToCanvas is 0, so adding 1 lands on x1; doubling would leave it at 0.
                case ZoomState.FitToCanvas:
                    zoom += 1;
                    break;
                case ZoomState.OnePixelPerInch:
                    return;
                default:
                    // x8 doubled is 16, which is OnePixelPerInch, the highest level.
                    zoom = (ZoomState)((int)zoom * 2);
                    break;
            }

            UpdateScrollSizeAndPosition();

            this.Invalidate();
        }

        /// <summary>
        /// Zoom in the current image.
        /// </summary>
        /// <param name="pixelCoordinates">Middle reference coordinates for this op.</param>
        public void ZoomIn(Point pixelCoordinates)
        {
            if (this.IsDisposed) throw new ObjectDisposedException("DisplayAdapter");
            if (image == null) return;

            bool checkCoordinates = 0 <= pixelCoordinates.X && pixelCoordinates.X < image.Width;
            checkCoordinates &= 0 <= pixelCoordinates.Y && pixelCoordinates.Y < image.Height;
            if (!checkCoordinates)
                throw new ArgumentException("Invalid pixel coordinates");

            // Zoom first so the factors below use the new level; the point is then centred in the
            // client area.
            this.ZoomIn();
            AutoScrollPosition = new Point()
                {
                    X = (int)(pixelCoordinates.X * WidthFactor) - ClientRectangle.Width / 2,
                    Y = (int)(pixelCoordinates.Y * HeightFactor) - ClientRectangle.Height / 2
                };
        }

        /// <summary>
        /// Zoom out this image engine.
        /// </summary>
        public void ZoomOut()
        {
            if (this.IsDisposed) throw new ObjectDisposedException("DisplayAdapter");
            if (image == null) return;
            switch (zoom)
            {
                case ZoomState.FitToCanvas:
                    return;

                case ZoomState.x1:
                    Rectangle realSize = new Rectangle(0, 0, image.Width, image.Height);
                    // Going below x1 to FitToCanvas is only allowed when the image is larger than
                    // the client area, since fitting a smaller image would enlarge it.
                    if (this.ClientRectangle.Contains(realSize))
                        return;
                    zoom = zoom - 1;
                    break;
                default:
                    // Halving OnePixelPerInch (16) gives x8.
                    zoom = (ZoomState)((int)zoom / 2);
                    break;
            }

            UpdateScrollSizeAndPosition();

            this.Invalidate();
        }

        /// <summary>
        /// Zoom out the current image.
        /// </summary>
        /// <param name="pixelCoordinates">Middle reference coordinates for this op.</param>
        public void ZoomOut(Point pixelCoordinates)
        {
            if (this.IsDisposed) throw new ObjectDisposedException("DisplayAdapter");
            if (image == null) return;

            bool checkCoordinates = 0 <= pixelCoordinates.X && pixelCoordinates.X < image.Width;
            checkCoordinates &= 0 <= pixelCoordinates.Y && pixelCoordinates.Y < image.Height;
            if (!checkCoordinates)
                throw new ArgumentException("Invalid pixel coordinates");

            this.ZoomOut();
            AutoScrollPosition = new Point()
            {
                X = (int)(pixelCoordinates.X * WidthFactor) - ClientRectangle.Width / 2,
                Y = (int)(pixelCoordinates.Y * HeightFactor) - ClientRectangle.Height / 2
            };
        }

        private enum ZoomState
        {
            /// <summary>
            /// The values matter: ZoomIn and ZoomOut double and halve them, and WidthFactor uses
            /// them as scale factors.
            /// </summary>
            FitToCanvas = 0, x1 = 1, x2 = 2, x4 = 4, x8 = 8, OnePixelPerInch = 16
        }
    }
}
