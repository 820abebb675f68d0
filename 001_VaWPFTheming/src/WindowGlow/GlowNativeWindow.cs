/*
 * Keeps four glow windows placed around a native owner window whose messages it intercepts. The
 * constructor attaches to the owner's handle, creates one GlowForm for each of the first four
 * Position values, makes each form owned by the owner, and places them at once only when the owner
 * starts in the normal state. From then on the owner's messages drive everything: activation
 * changes switch between the active and inactive colour and weights, position changes re-place the
 * forms, and cursor and left-button messages on the owner's own edges go to the first form's hit
 * logic and the matching side's drag. On WM_DESTROY the forms are disposed and the handle
 * released, after which IsValid is false.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace VaWPFTheming.WindowGlow
{
    /// <summary>
    /// Sits on the owner window's handle and keeps the four GlowForms around it: places them on
    /// move and size, shows the active or inactive glow, hides them while the owner is hidden,
    /// minimised or maximised, and starts resizing from the owner's edges.
    /// </summary>
    public class GlowNativeWindow : NativeWindow
    {
        public enum InitialState
        {
            Normal,
            Minimized,
            Maximized,
        }

        /// <summary>
        /// The side being dragged; internal, so other code in the assembly can read or set it, and
        /// UpdatePlacement passes it to every form's GetPlacement.
        /// </summary>
        internal GlowForm.DragPos _actualDrag = GlowForm.DragPos.None;
        /// <summary>
        /// When set, WndProc writes each message it receives to the debug output.
        /// </summary>
        internal bool _traceMessages;

        private readonly Color _activeColor, _inactiveColor;
        private readonly int _activeWeight, _activeBorderWeight, _inactiveWeight, _inactiveBorderWeight;
        /// <summary>
        /// Follows the owner's activation: read from GetActiveWindow at construction, then taken
        /// from WM_NCACTIVATE's wParam.
        /// </summary>
        private bool _active;
        private GlowForm[] _forms; // indexed by GlowForm.Position

        public GlowNativeWindow(IntPtr owner, Color activeColor, int activeWeight, int activeBorderWeight,
            Color inactiveColor, int inactiveWeight, int inactiveBorderWeight, Point cornerSizerWeight,
            bool allowResize, InitialState state, bool roundCorners)
        {
            _activeColor = activeColor;
            _activeWeight = activeWeight;
            _activeBorderWeight = activeBorderWeight;
            _inactiveColor = inactiveColor;
            _inactiveWeight = inactiveWeight;
            _inactiveBorderWeight = inactiveBorderWeight;

            AssignHandle(owner);
            _active = WinGlowAPI.GetActiveWindow() == owner;
            _forms = new GlowForm[4];
            // Index i is cast to GlowForm.Position, so the array order matches the Position
            // values, as GetDragFormPosition's result is later used to index it.
            for (int i = 0; i < _forms.Length; i++)
            {
                _forms[i] = new GlowForm(this, _active ? activeColor : inactiveColor, (GlowForm.Position)i,
                    _active ? activeWeight : inactiveWeight, _active ? activeBorderWeight : inactiveBorderWeight,
                    roundCorners ? GlowForm.CornerCup.Round : GlowForm.CornerCup.Miter, cornerSizerWeight, allowResize);
                // The form's handle must exist before SetWindowLong can give it an owner.
                _forms[i].EnsureHandle();
                WinGlowAPI.SetWindowLong(_forms[i].Handle, -8, (int)owner.ToInt64()); // GWL_HWNDPARENT: owned by the owner window
            }
            // A minimised or maximised owner is not placed here; the forms wait for a later
            // message that calls UpdatePlacement.
            if (state == InitialState.Normal)
                UpdatePlacement();
        }

        public bool IsValid { get { return Handle != IntPtr.Zero && _forms != null; } }

        private void UpdatePlacement()
        {
            WinGlowAPI.RECT rect;
            // Any of these states hides all four forms instead of placing them; a failed
            // GetWindowRect is treated the same.
            if (!WinGlowAPI.IsWindowVisible(Handle) || WinGlowAPI.IsIconic(Handle) || WinGlowAPI.IsZoomed(Handle) ||
                !WinGlowAPI.GetWindowRect(Handle, out rect))
            {
                foreach (GlowForm form in _forms)
                    WinGlowAPI.SetWindowPos(form.Handle, IntPtr.Zero, 0, 0, 0, 0, 0x0097); // SWP_HIDEWINDOW | SWP_NOACTIVATE | SWP_NOZORDER | SWP_NOMOVE | SWP_NOSIZE
                return;
            }
            foreach (GlowForm form in _forms)
            {
                WinGlowAPI.RECT place = form.GetPlacement(rect, _actualDrag);
                // Compared before SetWindowPos changes the form's size, so UpdateGlow learns
                // whether this placement resized it.
                bool sized = place.Width != form.Width || place.Height != form.Height;
                WinGlowAPI.SetWindowPos(form.Handle, IntPtr.Zero, place.X, place.Y, place.Width, place.Height, 0x0054); // SWP_SHOWWINDOW | SWP_NOACTIVATE | SWP_NOZORDER
                form.UpdateGlow(_active ? _activeColor : _inactiveColor, _active ? _activeWeight : _inactiveWeight,
                    _active ? _activeBorderWeight : _inactiveBorderWeight, sized);
            }
        }

        /// <summary>
        /// Default and any other value give null, which WndProc reads as leaving the cursor to the
        /// owner.
        /// </summary>
        private static Cursor ToCursor(GlowForm.CursorType type)
        {
            switch (type)
            {
                case GlowForm.CursorType.SizeNS: return Cursors.SizeNS;
                case GlowForm.CursorType.SizeWE: return Cursors.SizeWE;
                case GlowForm.CursorType.SizeNWSE: return Cursors.SizeNWSE;
                case GlowForm.CursorType.SizeNESW: return Cursors.SizeNESW;
            }
            return null;
        }

        protected override void WndProc(ref Message m)
        {
            if (_traceMessages)
                Debug.WriteLine(m.ToString());
            switch (m.Msg)
            {
                case 0x0086: // WM_NCACTIVATE
                    // No return here, so the message still reaches base.WndProc after the glow is
                    // updated.
                    _active = m.WParam != IntPtr.Zero;
                    UpdatePlacement();
                    break;
                case 0x0047: // WM_WINDOWPOSCHANGED
                    // Default handling runs first, so the owner's new rectangle is in place before
                    // the forms are moved to it.
                    base.WndProc(ref m);
                    UpdatePlacement();
                    return;
                case 0x0020: // WM_SETCURSOR: the owner's edges show the resize cursors, unless it is maximised
                    Cursor cursor = WinGlowAPI.IsZoomed(Handle) ? null : ToCursor(_forms[0].GetResizeCursor(false));
                    if (cursor != null)
                    {
                        Cursor.Current = cursor;
                        // Returning 1 without base handling keeps the owner from resetting the
                        // cursor to its own.
                        m.Result = (IntPtr)1;
                        return;
                    }
                    break;
                case 0x0201: // WM_LBUTTONDOWN: a press on the owner's edge drags that side
                    GlowForm.Position pos = _forms[0].GetDragFormPosition();
                    // A drag starts only when a side is found, the owner is not maximised and the
                    // hit gives a resize cursor; the message is then swallowed.
                    if (pos != GlowForm.Position.None && !WinGlowAPI.IsZoomed(Handle) && _forms[0].GetResizeCursor(false) != GlowForm.CursorType.Default)
                    {
                        _forms[(int)pos].StartDragResize();
                        return;
                    }
                    break;
                case 0x0002: // WM_DESTROY
                    // The owner is destroyed first; then _forms becomes null and the handle is
                    // released, so IsValid turns false and no later message reaches this object.
                    base.WndProc(ref m);
                    foreach (GlowForm form in _forms)
                        form.Dispose();
                    _forms = null;
                    ReleaseHandle();
                    return;
            }
            base.WndProc(ref m);
        }
    }
}
