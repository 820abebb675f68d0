/*
 * Draws a translucent glow strip along one side of an owner window as a separate layered WinForms
 * window, and lets the user resize the owner by dragging that strip. The owner, a
 * GlowNativeWindow, is held weakly, while its captured handle drives the Win32 calls for geometry,
 * activation and moves. GetPlacement and CalcGlowPlacement turn the owner rectangle into this
 * strip's bounds; UpdateGlow then paints the side gradient plus, for top and bottom strips, two
 * cached corner bitmaps, and pushes the result with per-pixel alpha through UpdateLayeredWindow.
 * Mouse down, move and up form one drag sequence: StartDragResize snapshots the cursor and owner
 * rectangle, each move applies a clamped delta to that snapshot, and mouse up clears it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Drawing.Drawing2D;
using System.Security.Permissions;

namespace VaWPFTheming.WindowGlow
{
    [PermissionSet(SecurityAction.Demand, Name="FullTrust")]
    internal class GlowForm : Form
    {
        #region Private Fields
        /// <summary>
        /// Weak so this form does not keep the owner alive; OwnerGlow returns null once it is
        /// collected, while _ownerHandle keeps working for Win32 calls.
        /// </summary>
        private WeakReference _ownerWeakRef;

        private Color _innerColor;
        private Color _outerColor;
        private Position _pos;
        private int _weight;
        /// <summary>
        /// X and Y extents of the corner zones that GetDragPosition measures inward from the
        /// owner's edges.
        /// </summary>
        private Point _cornerSizerWeight;

        internal static IntPtr _defaultParent = IntPtr.Zero;
        private IntPtr _ownerHandle;
        /// <summary>
        /// Gates all drag and resize-cursor behaviour; when false, mouse handlers do nothing beyond
        /// the base calls and GetResizeCursor returns Default.
        /// </summary>
        private bool _dragResize;

        /// <summary>
        /// Width in pixels of the solid band next to the owner; divided by _weight it gives
        /// BorderBlendPos, the blend position where the fade starts.
        /// </summary>
        private int _borderWeight;
        #endregion

        #region drag private
        private Point _dragPoint;
        private DragPos _dragPosition;

        /// <summary>
        /// Cached gradient blend, reset to null by UpdateGlow(Color, ...) whenever weight, colour
        /// or border weight change.
        /// </summary>
        private ColorBlend _borderBlend;
        #endregion

        public enum CornerCup
        {
            Miter = 0,      // The default - corners are miter (sharp and clean)
            Round = 1,      // Rounded corners
        }
        private CornerCup _cornerCup;

        /// <summary>
        /// Stores the settings only; nothing is drawn until UpdateGlow runs. The handle is read
        /// from owner here, so owner must already have one.
        /// </summary>
        public GlowForm(GlowNativeWindow owner, Color innerColor, Color outerColor, Position position, int weight, int borderWeight, CornerCup cornerCup, Point cornerSizerWeight, bool allowResize)
        {
            _ownerHandle = owner.Handle;
            _ownerWeakRef = new WeakReference(owner);

            InitializeComponent();

            _outerColor = outerColor;
            _innerColor = innerColor;
            _pos = position;
            _weight = weight;
            _cornerSizerWeight = cornerSizerWeight;
            _dragResize = allowResize;
            _borderWeight = borderWeight;

            _dragPoint = new Point();
            _dragPosition = DragPos.None;
            _dragOwnerRect = new WinGlowAPI.RECT();

            _cornerCup = cornerCup;
        }
        /// <summary>
        /// Passes Color.Transparent as the outer colour, which makes GetColorBlend build the
        /// multi-step alpha fade from GetGlowColors instead of a two-colour gradient.
        /// </summary>
        public GlowForm(GlowNativeWindow owner, Color color, Position position, int weight, int borderWeight, CornerCup cornerCup, Point cornerSizerWeight, bool resize = true) :
            this(owner, color, Color.Transparent, position, weight, borderWeight, cornerCup, cornerSizerWeight, resize)
        {

        }

        #region Form events
        /// <summary>
        /// Borderless, zero-sized, hidden from the taskbar and placed manually, so size and
        /// position come only from the caller and UpdateLayeredWindow.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.StartPosition = FormStartPosition.Manual;
            this.FormBorderStyle = FormBorderStyle.None;
            this.ClientSize = new Size(0, 0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GlowForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);

        }

        #region Mouse drag logic
        /// <summary>
        /// Maps the cursor's zone to the glow side that owns it; corner zones map to Top or Bottom
        /// because those strips extend over the corners in CalcGlowPlacement.
        /// </summary>
        internal Position GetDragFormPosition()
        {
            Point point = Cursor.Position;
            DragPos dragPos = GetDragPosition(point.X, point.Y);
            switch (dragPos)
            {
                case DragPos.Left:
                    return Position.Left;
                case DragPos.Right:
                    return Position.Right;
                case DragPos.Top:
                case DragPos.LeftTop:
                case DragPos.RightTop:
                    return Position.Top;
                case DragPos.Bottom:
                case DragPos.LeftBottom:
                case DragPos.RightBottom:
                    return Position.Bottom;
            }
            return Position.None;
        }
        /// <summary>
        /// With specificForThis set, a resize cursor is returned only when the cursor zone belongs
        /// to this form's side, so Left and Right accept only their exact edge while Top and Bottom
        /// also accept their two corners; otherwise any zone's cursor is returned.
        /// </summary>
        internal CursorType GetResizeCursor(bool specificForThis = true)
        {
            if (_dragResize)
            {
                Point point = Cursor.Position;
                DragPos dragPos = GetDragPosition(point.X, point.Y);

                if (!specificForThis)
                    return GetResizeCursor(dragPos);

                switch (_pos)
                {
                    case Position.Left:
                        if (dragPos == DragPos.Left)
                            return GetResizeCursor(dragPos);
                        break;
                    case Position.Top: 
                        if (dragPos == DragPos.Top || dragPos == DragPos.LeftTop || dragPos == DragPos.RightTop)
                            return GetResizeCursor(dragPos);
                        break;
                    case Position.Right:
                        if (dragPos == DragPos.Right)
                            return GetResizeCursor(dragPos);
                        break;
                    case Position.Bottom:
                        if (dragPos == DragPos.Bottom || dragPos == DragPos.LeftBottom || dragPos == DragPos.RightBottom)
                            return GetResizeCursor(dragPos);
                        break;
                }
                
                    
            }
            return CursorType.Default;
        }
        /// <summary>
        /// Opposite edges share a two-way cursor, and diagonal corners share one: LeftTop and
        /// RightBottom give NWSE, RightTop and LeftBottom give NESW; None gives Default.
        /// </summary>
        internal static CursorType GetResizeCursor(DragPos pos)
        {
            switch (pos)
            {
                case DragPos.Left:
                case DragPos.Right:
                    return CursorType.SizeWE;
                case DragPos.Top:
                case DragPos.Bottom:
                    return CursorType.SizeNS;
                case DragPos.LeftTop:
                case DragPos.RightBottom:
                    return CursorType.SizeNWSE;
                case DragPos.RightTop:
                case DragPos.LeftBottom:
                    return CursorType.SizeNESW;
            }
            return CursorType.Default;
        }
        
        #region Mouse events
        /// <summary>
        /// Snapshots the cursor and the owner rectangle so OnMouseMove can measure total movement
        /// from this start rather than adding up steps.
        /// </summary>
        internal void StartDragResize()
        {
            if (_dragResize)
            {
                _dragPoint = Cursor.Position;
                _dragPosition = GetDragPosition(_dragPoint.X, _dragPoint.Y);

                GlowNativeWindow owner = this.OwnerGlow;
                if (owner != null)
                    owner._actualDrag = _dragPosition;

                WinGlowAPI.GetWindowRect(_ownerHandle, out _dragOwnerRect);

                // Activation goes to the owner because WndProc keeps this form from activating on
                // click.
                WinGlowAPI.SetActiveWindow(_ownerHandle);
                // Capture keeps mouse moves coming to this form even after the cursor leaves the
                // thin strip.
                this.Capture = true;
                switch (GetResizeCursor(_dragPosition))
                {
                    case GlowForm.CursorType.SizeNS:
                        this.Cursor = Cursors.SizeNS;
                        // The WPF override cursor is set alongside the WinForms one so the same
                        // resize cursor shows while over WPF content; OnMouseUp clears it.
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeNS;
                        break;
                    case GlowForm.CursorType.SizeWE:
                        this.Cursor = Cursors.SizeWE;
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeWE;
                        break;
                    case GlowForm.CursorType.SizeNWSE:
                        this.Cursor = Cursors.SizeNWSE;
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeNWSE;
                        break;
                    case GlowForm.CursorType.SizeNESW:
                        this.Cursor = Cursors.SizeNESW;
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeNESW;
                        break;
                }
            }
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            StartDragResize();
        }
        /// <summary>
        /// Ends the drag: releases capture and the WPF cursor override, resets the snapshot to
        /// empty values, clears the owner's _actualDrag and reactivates the owner.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_dragResize)
            {
                this.Capture = false;
                System.Windows.Input.Mouse.OverrideCursor = null;
                _dragPoint = new Point();
                _dragPosition = DragPos.None;
                _dragOwnerRect = new WinGlowAPI.RECT();
                GlowNativeWindow owner = this.OwnerGlow;
                if (owner != null)
                    owner._actualDrag = _dragPosition;

                WinGlowAPI.SetActiveWindow(_ownerHandle);
            }
        }
        /// <summary>
        /// While a drag is active this resizes the owner; otherwise it only updates the hover
        /// cursor for whatever zone the pointer is in.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragResize)
            {
                Point point = Cursor.Position;

                if (_dragPosition != DragPos.None)
                {
                    WinGlowAPI.MINMAXINFO minMax;
                    WinGlowAPI.RECT ownerRect;
                    if (WinGlowAPI.GetMinMaxInfo(_ownerHandle, out minMax) &&
                        WinGlowAPI.GetWindowRect(_ownerHandle, out ownerRect))
                    {
                        // Delta from the drag start, applied to the rectangle saved at drag start,
                        // so repeated moves do not accumulate rounding or clamping.
                        Point dragDelta = new Point(point.X - _dragPoint.X, point.Y - _dragPoint.Y);
                        if (!dragDelta.IsEmpty)
                        {
                            WinGlowAPI.RECT newRect = _dragOwnerRect;

                            // Flags let a corner drag move one vertical and one horizontal edge.
                            // The moving edge is clamped between the min and max track sizes,
                            // keeping the opposite edge fixed. Example: top 100, bottom 400, min
                            // track height 200, max 1000, dy +150 gives top+dy 250, capped at
                            // 400-200 = 200, so the height stays 200.
                            if (_dragPosition.HasFlag(DragPos.Top))
                                newRect.Top = Math.Max(newRect.Bottom - minMax.ptMaxTrackSize.y, Math.Min(newRect.Bottom - minMax.ptMinTrackSize.y, newRect.Top + dragDelta.Y));
                            else if (_dragPosition.HasFlag(DragPos.Bottom))
                                newRect.Bottom = Math.Min(newRect.Top + minMax.ptMaxTrackSize.y, Math.Max(newRect.Top + minMax.ptMinTrackSize.y, newRect.Bottom + dragDelta.Y));

                            if (_dragPosition.HasFlag(DragPos.Left))
                                newRect.Left = Math.Max(newRect.Right - minMax.ptMaxTrackSize.x, Math.Min(newRect.Right - minMax.ptMinTrackSize.x, newRect.Left + dragDelta.X));
                            else if (_dragPosition.HasFlag(DragPos.Right))
                                newRect.Right = Math.Min(newRect.Left + minMax.ptMaxTrackSize.x, Math.Max(newRect.Left + minMax.ptMinTrackSize.x, newRect.Right + dragDelta.X));

                            // Skips MoveWindow when clamping leaves the owner where it already is.
                            if (!ownerRect.Equals(newRect))
                            {
                                WinGlowAPI.MoveWindow(_ownerHandle, newRect.X, newRect.Y, newRect.Width, newRect.Height, true);
                                WinGlowAPI.UpdateWindow(_ownerHandle);
                            }
                        }
                    }
                }
                else
                {
                    // Hover feedback: picks a cursor for any zone, not only this form's side, and
                    // leaves the cursor unchanged for None.
                    switch (GetDragPosition(point.X, point.Y))
                    {
                        case DragPos.Left:
                        case DragPos.Right:
                            this.Cursor = Cursors.SizeWE;
                            break;
                        case DragPos.Top:
                        case DragPos.Bottom:
                            this.Cursor = Cursors.SizeNS;
                            break;
                        case DragPos.LeftTop:
                        case DragPos.RightBottom:
                            this.Cursor = Cursors.SizeNWSE;
                            break;
                        case DragPos.RightTop:
                        case DragPos.LeftBottom:
                            this.Cursor = Cursors.SizeNESW;
                            break;
                    }
                }
            }
        }
        #endregion

        #endregion
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
        }
        /// <summary>
        /// Corner bitmaps depend on this form's size and colours; dropping them here makes
        /// DrawCorner rebuild them on the next paint.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);

            if (_cornerBitmapLeft != null)
            {
                _cornerBitmapLeft.Dispose();
                _cornerBitmapLeft = null;
            }
            if (_cornerBitmapRight != null)
            {
                _cornerBitmapRight.Dispose();
                _cornerBitmapRight = null;
            }
        }

        #endregion

        #region private properties

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // A layered window is required for UpdateLayeredWindow in UpdateGlow to set the
                // per-pixel alpha image.
                cp.ExStyle |= 0x00080000; //WS_EX_LAYERED
                return cp;
            }
        }
        internal GlowNativeWindow OwnerGlow
        {
            get
            {
                if (_ownerWeakRef != null)
                    return _ownerWeakRef.Target as GlowNativeWindow;
                return null;
            }
        }
        /// <summary>
        /// Sets the owner's _traceMessages flag; does nothing once the owner has been collected.
        /// </summary>
        private void EnableOwnerMessageTracing(bool enable)
        {
            GlowNativeWindow owner = OwnerGlow;
            if (owner != null)
                owner._traceMessages = enable;
        }

        #endregion

        #region internal utils

        /// <summary>
        /// Linear blend of each ARGB channel, with fraction the share of frontColor. Example:
        /// fraction 0.25 of black onto white gives about 191 per colour channel. Exactly 0 or 1
        /// returns an input unchanged.
        /// </summary>
        private static Color InterpolateColor(Color backColor, float fraction, Color frontColor)
        {
            if (fraction == 1)
                return frontColor;
            if (fraction == 0)
                return backColor;

            float backPercent = 1 - fraction;
            int a = (int)(backColor.A * backPercent + frontColor.A * fraction);
            int r = (int)(backColor.R * backPercent + frontColor.R * fraction);
            int g = (int)(backColor.G * backPercent + frontColor.G * fraction);
            int b = (int)(backColor.B * backPercent + frontColor.B * fraction);
            return Color.FromArgb(a, r, g, b);
        }
        /// <summary>
        /// Ten stops: the base colour twice at its own alpha, then alphas falling from 65 to 2 with
        /// the same RGB. Reversed order puts the faint end first.
        /// </summary>
        private static Color[] GetGlowColors(Color baseColor, bool reversed)
        {
            Color[] glowColors =
            {
                baseColor,
                baseColor,
                Color.FromArgb(65, baseColor),
                Color.FromArgb(46, baseColor),
                Color.FromArgb(30, baseColor),
                Color.FromArgb(19, baseColor),
                Color.FromArgb(11, baseColor),
                Color.FromArgb(8, baseColor),
                Color.FromArgb(5, baseColor),
                Color.FromArgb(2, baseColor),
            };

            if (reversed)
                Array.Reverse(glowColors);

            return glowColors;
        }
        /// <summary>
        /// Builds gradient stops for a fade from c0 to c1. If either colour is Transparent, the
        /// other gets the ten-step glow fade; otherwise a plain two-stop blend. power scales every
        /// alpha when it is not 1.
        /// </summary>
        private static ColorBlend GetColorBlend(Color c0, Color c1, float border, bool inverted, float power = 1.0f)
        {
            ColorBlend colorBlend = new ColorBlend();
            
            if (Color.Transparent.Equals(c0))
                colorBlend.Colors = GetGlowColors(c1, true);
            else if (Color.Transparent.Equals(c1))
                colorBlend.Colors = GetGlowColors(c0, false);
            else
                colorBlend.Colors = new Color[] { c0, c1 };

            if (power != 1.0f)
            {
                for (int i = 0; i < colorBlend.Colors.Length; i++)
                    colorBlend.Colors[i] = Color.FromArgb((int)(colorBlend.Colors[i].A * power), colorBlend.Colors[i]);
            }

            // Stops 0 and 1 hold the solid band, reaching the border fraction; the rest share the
            // remaining length evenly. Example with ten colours and border 0.25: stop 2 sits next
            // to 0.25, segment is 0.75/9, about 0.083, so stops 3..8 run about 0.333 to 0.75, and
            // the last is forced to 1.
            float[] colorPositions = new float[colorBlend.Colors.Length];
            colorPositions[0] = 0.0f;
            colorPositions[1] = border + float.Epsilon;
            if (colorPositions.Length > 2) // two opaque colours: positions 0 and 1 only
                colorPositions[2] = colorPositions[1] + float.Epsilon;
            // With only two colours this value goes unused, because the loop does not run and the
            // last stop is overwritten with 1.
            float segmentSize = (1f - colorPositions[Math.Min(2, colorPositions.Length - 1)]) / (colorPositions.Length - 1);
            for (int i = 3; i < colorPositions.Length - 1; i++)
            {
                colorPositions[i] = segmentSize + colorPositions[i - 1];
            }
            colorPositions[colorPositions.Length - 1] = 1.0f;

            // Mirrors the spacing while keeping positions ascending, so the solid band ends up at
            // the far end instead of the start; the colour order itself is not changed.
            if (inverted)
            {
                for (int i = 0; i < colorPositions.Length; i++)
                    colorPositions[i] = 1.0f - colorPositions[i];
                Array.Reverse(colorPositions);
            }

            colorBlend.Positions = colorPositions;

            return colorBlend;
        }
        /// <summary>
        /// Returns the midpoint of the given side; any other Position, including None, throws.
        /// </summary>
        private static Point GetRectSidePoint(Rectangle r, Position pos)
        {
            switch (pos)
            {
                case Position.Left:
                    return new Point(r.Left, r.Top + r.Height / 2);
                case Position.Top:
                    return new Point(r.Left + r.Width / 2, r.Top);
                case Position.Right:
                    return new Point(r.Right, r.Top + r.Height / 2);
                case Position.Bottom:
                    return new Point(r.Left + r.Width / 2, r.Bottom);
                default:
                    throw new InvalidOperationException("Not supported position!");
            }
        }
        /// <summary>
        /// Draws from the cached bitmaps when they exist; otherwise builds them once from the
        /// current colours and weight, then calls itself again to draw from the cache.
        /// </summary>
        private void DrawCorner(Graphics gr, Corner corner)
        {
            if (_cornerBitmapLeft != null && _cornerBitmapRight != null)
            {
                Rectangle client = this.ClientRectangle;
                switch (corner)
                {
                    case Corner.LT:
                        gr.DrawImageUnscaled(_cornerBitmapLeft, client.Location);
                        break;
                    case Corner.RT:
                        // Right-hand corners sit in the last _weight columns of the strip; bottom
                        // corners in this form are placed from the bottom edge.
                        client.X = client.Right - _weight;
                        gr.DrawImage(_cornerBitmapRight, client.Location);
                        break;
                    case Corner.RB:
                        client.Y = client.Bottom - _weight;
                        client.X = client.Right - _weight;
                        gr.DrawImageUnscaled(_cornerBitmapRight, client.Location);
                        break;
                    case Corner.LB:
                        client.Y = client.Bottom - _weight;
                        gr.DrawImageUnscaled(_cornerBitmapLeft, client.Location);
                        break;
                }
            }
            else
            {
                using (GraphicsPath gp = new GraphicsPath())
                {
                    Rectangle r = this.ClientRectangle;
                    r.Width = _weight * 2;
                    r.Height = _weight * 2;
                    // A quarter pie from 180 to 270 degrees in a 2*weight square centred on the
                    // bitmap's bottom-right corner, which is the owner's corner.
                    gp.AddPie(r, 180, 90);

                    if (_cornerCup == GlowForm.CornerCup.Miter)
                        gp.Flatten(new Matrix(), _weight / 2);

                    using (PathGradientBrush pgGlow = new PathGradientBrush(gp))
                    {
                        pgGlow.CenterPoint = new PointF(r.X + r.Width / 2, r.Y + r.Height / 2);
                        pgGlow.CenterColor = _innerColor;
                        pgGlow.SurroundColors = new Color[] { _outerColor };
                        // Same stops as the side strips, so the corner fade meets the straight
                        // gradient. The centre at (weight, weight) keeps the solid part next to
                        // the owner's corner.
                        pgGlow.InterpolationColors = GetColorBlend(_outerColor, _innerColor, this.BorderBlendPos, true, 1.0f);

                        _cornerBitmapLeft = new Bitmap(_weight, _weight);

                        using (Graphics grPath = Graphics.FromImage(_cornerBitmapLeft))
                        {
                            grPath.PixelOffsetMode = PixelOffsetMode.Half;
                            grPath.FillPath(pgGlow, gp);
                            using (Brush brush = this.CreateSolidBrush(_innerColor))
                            {
                                // Fills the borderWeight square at the owner corner solidly so the
                                // border band joins across the corner.
                                grPath.FillRectangle(brush, _weight - _borderWeight, _weight - _borderWeight, _borderWeight, _borderWeight);
                            }
                        }

                        // The right corner is the left one mirrored horizontally; for a bottom
                        // strip both are then flipped vertically so the arcs point downward.
                        _cornerBitmapRight = _cornerBitmapLeft.Clone() as Bitmap;
                        _cornerBitmapRight.RotateFlip(RotateFlipType.RotateNoneFlipX);

                        if (_pos == Position.Bottom)
                        {
                            _cornerBitmapLeft.RotateFlip(RotateFlipType.Rotate180FlipX);
                            _cornerBitmapRight.RotateFlip(RotateFlipType.Rotate180FlipX);
                        }

                        DrawCorner(gr, corner);
                    }
                }
            }
        }

        #endregion

        #region public utils
        public Color InnerColor
        {
            get
            {
                return _innerColor;
            }
        }
        public Color OuterColor
        {
            get
            {
                return _outerColor;
            }
        }
        public int Weight
        {
            get
            {
                return _weight;
            }
        }

        /// <summary>
        /// Redraws only when something changed or the caller reports a size change. Cached blend
        /// and corner bitmaps are discarded first because they were built from the old weight,
        /// colour and border. The outer colour is left unchanged.
        /// </summary>
        public void UpdateGlow(Color newColor, int newWeight, int newBorderWeight, bool sizeChanged)
        {
            if (sizeChanged || _weight != newWeight || _innerColor != newColor || _borderWeight != newBorderWeight)
            {
                _weight = newWeight;
                _innerColor = newColor;
                _borderWeight = newBorderWeight;
                _borderBlend = null;
                if (_cornerBitmapLeft != null)
                {
                    _cornerBitmapLeft.Dispose();
                    _cornerBitmapLeft = null;
                }
                if (_cornerBitmapRight != null)
                {
                    _cornerBitmapRight.Dispose();
                    _cornerBitmapRight = null;
                }
                this.UpdateGlow();
            }
        }

        /// <summary>
        /// Forces handle creation so Handle-based calls such as UpdateLayeredWindow have a window
        /// to act on even before the form is shown.
        /// </summary>
        public void EnsureHandle()
        {
            if (!this.IsHandleCreated)
                this.CreateHandle();
        }

        /// <summary>
        /// A 1x1 bitmap with the colour, tiled by a TextureBrush; the caller disposes the brush.
        /// </summary>
        Brush CreateSolidBrush(Color c)
        {
            Brush brush;
            using (Bitmap tmp = new Bitmap(1, 1))
            {
                tmp.SetPixel(0, 0, c);
                brush = new TextureBrush(tmp);
            }
            return brush;
        }
        /// <summary>
        /// Blend position of the solid band's edge. Example: borderWeight 2 and weight 8 give 0.25.
        /// It is float division, so weight 0 yields infinity or NaN rather than throwing.
        /// </summary>
        float BorderBlendPos
        {
            get
            {
                return (float)_borderWeight / _weight;
            }
        }

        /// <summary>
        /// Updates the form with the given size, location and contents 
        /// </summary>
        public void UpdateGlow()
        {
            // The screen DC and a compatible memory DC are needed by UpdateLayeredWindow; the
            // finally block releases both whatever happens.
            IntPtr screenDc = WinGlowAPI.GetDC(IntPtr.Zero);
            IntPtr memDc = WinGlowAPI.CreateCompatibleDC(screenDc);
            IntPtr hBitmap = IntPtr.Zero;
            IntPtr hOldBitmap = IntPtr.Zero;
            try
            {
                // new Bitmap throws for zero width or height, so the form must be sized through
                // its placement before this runs.
                using (Bitmap finalGlow = new Bitmap(this.Width, this.Height))
                {
                    using (Graphics grGlow = Graphics.FromImage(finalGlow))
                    {
                        Rectangle r = this.ClientRectangle;

                        grGlow.PixelOffsetMode = PixelOffsetMode.Half;
                        switch (_pos)
                        {
                            case Position.Left:
                                using (LinearGradientBrush lgBrushGlowLeftRight = new LinearGradientBrush(r, _outerColor, _innerColor, LinearGradientMode.Horizontal))
                                {
                                    // Only this case stores the computed blend in _borderBlend;
                                    // the other sides compute it again whenever the cache is null.
                                    lgBrushGlowLeftRight.InterpolationColors = _borderBlend ?? (_borderBlend = GetColorBlend(_outerColor, _innerColor, this.BorderBlendPos, true, 1.0f));
                                    grGlow.FillRectangle(lgBrushGlowLeftRight, r);
                                }
                                break;
                            case Position.Top:
                                // Top and bottom strips are 2*weight wider than the owner, so the
                                // straight gradient skips a weight-wide square at each end for the
                                // corner bitmaps.
                                r.X += _weight;
                                r.Width -= 2 * _weight;
                                using (LinearGradientBrush lgBrushGlowTopBottom = new LinearGradientBrush(r, _outerColor, _innerColor, LinearGradientMode.Vertical))
                                {
                                    lgBrushGlowTopBottom.InterpolationColors = _borderBlend ?? GetColorBlend(_outerColor, _innerColor, this.BorderBlendPos, true, 1.0f);
                                    grGlow.FillRectangle(lgBrushGlowTopBottom, r);
                                }
                                DrawCorner(grGlow, Corner.LT);
                                DrawCorner(grGlow, Corner.RT);
                                break;
                            case Position.Right:
                                // Colours and the inverted flag are swapped relative to Left so
                                // the solid band sits on the left of this strip, next to the
                                // owner.
                                using (LinearGradientBrush lgBrushGlowRightLeft = new LinearGradientBrush(r, _innerColor, _outerColor, LinearGradientMode.Horizontal))
                                {
                                    lgBrushGlowRightLeft.InterpolationColors = _borderBlend ?? GetColorBlend(_innerColor, _outerColor, this.BorderBlendPos, false, 1.0f);
                                    grGlow.FillRectangle(lgBrushGlowRightLeft, r);
                                }
                                break;
                            case Position.Bottom:
                                r.X += _weight;
                                r.Width -= 2 * _weight;
                                using (LinearGradientBrush lgBrushGlowBottomTop = new LinearGradientBrush(r, _innerColor, _outerColor, LinearGradientMode.Vertical))
                                {
                                    lgBrushGlowBottomTop.InterpolationColors = _borderBlend ?? GetColorBlend(_innerColor, _outerColor, this.BorderBlendPos, false, 1.0f);
                                    grGlow.FillRectangle(lgBrushGlowBottomTop, r);
                                }
                                DrawCorner(grGlow, Corner.LB);
                                DrawCorner(grGlow, Corner.RB);
                                break;
                        }
                    }

                    // Converts the painted bitmap to a GDI bitmap selected into the memory DC; the
                    // old selection is kept so it can be restored before deletion.
                    hBitmap = finalGlow.GetHbitmap(Color.FromArgb(0x00000000));
                    hOldBitmap = WinGlowAPI.SelectObject(memDc, hBitmap);

                    WinGlowAPI.SIZE size = new WinGlowAPI.SIZE(this.Width, this.Height);
                    WinGlowAPI.POINT pointSource = new WinGlowAPI.POINT(0, 0);
                    WinGlowAPI.POINT topPos = new WinGlowAPI.POINT(this.Left, this.Top);
                    WinGlowAPI.BLENDFUNCTION blend = new WinGlowAPI.BLENDFUNCTION();
                    blend.BlendOp = 0; //AC_SRC_OVER
                    blend.BlendFlags = 0;
                    blend.SourceConstantAlpha = 255;
                    // Source-over with full constant alpha and the bitmap's own per-pixel alpha,
                    // so each pixel's transparency comes from the gradient.
                    blend.AlphaFormat = 1; //AC_SRC_ALPHA

                    // Position and size come from the form's current bounds, so placement must be
                    // applied before calling this.
                    WinGlowAPI.UpdateLayeredWindow(this.Handle, screenDc, ref topPos, ref size, memDc, ref pointSource, 0, ref blend, 2); //ULW_ALPHA
                }
            }
            finally
            {
                WinGlowAPI.ReleaseDC(IntPtr.Zero, screenDc);
                // Restores the original selection before deleting, since a bitmap still selected
                // into a DC is not deleted by DeleteObject.
                if (hBitmap != IntPtr.Zero)
                {
                    WinGlowAPI.SelectObject(memDc, hOldBitmap);
                    WinGlowAPI.DeleteObject(hBitmap);
                }
                WinGlowAPI.DeleteDC(memDc);
            }
        }

        #endregion

        #region private fields
        private enum Corner
        {
            LT = 0,
            RT,
            RB,
            LB,
        }
        public enum CursorType
        {
            Default = 0,
            SizeNS,
            SizeWE,
            SizeNESW,
            SizeNWSE,
        }

        /// <summary>
        /// Flag values: each corner is the sum of two disjoint edge bits, so HasFlag(Top) is true
        /// for Top, LeftTop and RightTop.
        /// </summary>
        [Flags]
        public enum DragPos
        {
            None = 0,
            Left = 0x1,
            Right = 0x2,
            Top = 0x4,
            Bottom = 0x8,
            LeftTop = Left + Top,
            RightTop = Right + Top,
            LeftBottom = Left + Bottom,
            RightBottom = Right + Bottom,
        }
        public enum Position
        {
            None = -1,
            Left = 0,
            Top,
            Right,
            Bottom
        }
        #endregion

        #region Windows messages
        /// <summary>
        /// Mouse activation returns MA_NOACTIVATE so clicking the glow never takes focus; the mouse
        /// handlers activate the owner instead.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x0021: //WM_MOUSEACTIVATE
                    m.Result = new IntPtr(3); //MA_NOACTIVATE
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }
        #endregion

        private Bitmap _cornerBitmapLeft, _cornerBitmapRight;
        WinGlowAPI.RECT _dragOwnerRect;

        /// <summary>
        /// Corners are tested first against the unshrunk owner rectangle. Example: owner left 100,
        /// top 100, corner weights (10, 10), cursor (95, 105) gives LeftTop because 95 &lt; 110 and
        /// 105 &lt; 110. Edges are tested after Deflate, and any failure of GetWindowRect returns
        /// None.
        /// </summary>
        private DragPos GetDragPosition(int x, int y)
        {
            WinGlowAPI.RECT ownerRect;
            if (WinGlowAPI.GetWindowRect(_ownerHandle, out ownerRect))
            {
                if (x < ownerRect.Left + _cornerSizerWeight.X && y < ownerRect.Top + _cornerSizerWeight.Y)
                    return DragPos.LeftTop;
                if (x > ownerRect.Right - _cornerSizerWeight.X && y < ownerRect.Top + _cornerSizerWeight.Y)
                    return DragPos.RightTop;
                if (x < ownerRect.Left + _cornerSizerWeight.X && y > ownerRect.Bottom - _cornerSizerWeight.Y)
                    return DragPos.LeftBottom;
                if (x > ownerRect.Right - _cornerSizerWeight.X && y > ownerRect.Bottom - _cornerSizerWeight.Y)
                    return DragPos.RightBottom;

                ownerRect.Deflate(_cornerSizerWeight.X, _cornerSizerWeight.Y);

                if (x < ownerRect.Left)
                    return DragPos.Left;
                if (x > ownerRect.Right)
                    return DragPos.Right;
                if (y < ownerRect.Top)
                    return DragPos.Top;
                if (y > ownerRect.Bottom)
                    return DragPos.Bottom;
            }
            return DragPos.None;
        }

        /// <summary>
        /// Returns where this strip belongs for the given owner rectangle. While another glow drags
        /// the opposite side, this strip keeps its current extent along the drag axis instead of
        /// taking the computed one.
        /// </summary>
        public WinGlowAPI.RECT GetPlacement(WinGlowAPI.RECT rect, DragPos actualDrag = DragPos.None)
        {
            CalcGlowPlacement(ref rect, _pos, _weight);
            WinGlowAPI.RECT glowSizeRect = this.Bounds;


            // The check against _dragPosition exempts the form that is itself being dragged.
            if (actualDrag != DragPos.None && _dragPosition != actualDrag)
            {
                if ((_pos == Position.Left && actualDrag.HasFlag(DragPos.Right)) || (_pos == Position.Right && actualDrag.HasFlag(DragPos.Left)))
                {
                    rect.X = glowSizeRect.Left;
                    rect.Width = glowSizeRect.Width;
                }
                else if ((_pos == Position.Top && actualDrag.HasFlag(DragPos.Bottom)) || (_pos == Position.Bottom && actualDrag.HasFlag(DragPos.Top)))
                {
                    rect.Y = glowSizeRect.Top;
                    rect.Height = glowSizeRect.Height;
                }
            }
            return rect;
        }

       
        /// <summary>
        /// Turns the owner rectangle into a weight-thick strip outside the given side; top and
        /// bottom also grow by weight at both ends to cover the corners. Example: owner (100, 100,
        /// 500, 400) with weight 8 gives a top strip of (92, 92, 508, 100). Position.None leaves
        /// the rectangle unchanged.
        /// </summary>
        private static void CalcGlowPlacement(ref WinGlowAPI.RECT rect, Position pos, int weight)
        {
            switch (pos)
            {
                case Position.Left:
                    rect.Left -= weight;
                    rect.Right = rect.Left + weight;
                    break;
                case Position.Top:
                    rect.Top -= weight;
                    rect.Bottom = rect.Top + weight;
                    rect.Left -= weight;
                    rect.Right += weight;
                    break;
                case Position.Right:
                    rect.Right += weight;
                    rect.Left = rect.Right - weight;
                    break;
                case Position.Bottom:
                    rect.Top = rect.Bottom;
                    rect.Bottom = rect.Top + weight;
                    rect.Left -= weight;
                    rect.Right += weight;
                    break;
            }
        }
    }
}
