/*
 * Draws a crimson vertical bar at a chosen character offset of a TextView, and while blinking is
 * started toggles that bar on and off every 500 ms. Every constructor calls Init, which builds a
 * main-looper Handler and a runnable that reposts itself. StartBlinking posts the runnable and
 * StopBlinking removes it and hides the bar. Each toggle invalidates the view so OnDraw repaints,
 * and touches or SetCursorPosition move the offset that OnDraw resolves through the text Layout.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace QuaviRix
{
    public class BlinkingCursorTextView : TextView
    {
        private bool _showCursor;
        private Handler _handler;
        private Java.Lang.IRunnable _cursorRunnable;
        private const int CursorBlinkInterval = 500; // Blinking interval in milliseconds
        private int _cursorPosition;
        public bool cursorState = false;
        
        public BlinkingCursorTextView(Context context) : base(context)
        {
            Init();
        }

        public BlinkingCursorTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public BlinkingCursorTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        protected BlinkingCursorTextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }
        
        private void Init()
        {
            // The runnable reposts itself, so once posted it keeps toggling until StopBlinking
            // removes it; callers such as the keypad's click handler check cursorState first so
            // only one chain runs.
            _handler = new Handler(Looper.MainLooper);
            _cursorRunnable = new Java.Lang.Runnable(() =>
            {
                _showCursor = !_showCursor;
                Invalidate();
                _handler.PostDelayed(_cursorRunnable, CursorBlinkInterval);
            });
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            if (_showCursor && Layout != null)
            {
                var line = Layout.GetLineForOffset(_cursorPosition);
                // The bar sits 8 dp right of the glyph edge at the offset, and its size comes from
                // a fixed 24 dp rather than from the font metrics.
                var x = Layout.GetPrimaryHorizontal(_cursorPosition) + TypedValue.ApplyDimension(ComplexUnitType.Dip, 8, Resources.DisplayMetrics);
                var textHeight = TypedValue.ApplyDimension(ComplexUnitType.Dip, 24, Resources.DisplayMetrics);
                var baseline = Layout.GetLineBaseline(line) - textHeight * 0.3f;
                var height = textHeight * 0.8f;
                // With T = 24 dp the baseline moves up 7.2 dp, the height is 19.2 dp and y moves
                // up a further 2.4 dp, so the bar runs from 9.6 dp above to 9.6 dp below the
                // line's baseline.
                var y = baseline - ((height - textHeight * 0.6f) / 2);

                Paint paint = new Paint { Color = Color.Crimson, StrokeWidth = 4 };
                canvas.DrawLine(x, y, x, y + height, paint);
            }
        }

        public void StartBlinking()
        {
            _showCursor = true;
            this.cursorState = true;
            _handler.Post(_cursorRunnable);
        }

        public void StopBlinking()
        {
            cursorState = false;
            _showCursor = false;
            _handler.RemoveCallbacks(_cursorRunnable);
            Invalidate();
        }

        public int CursorPosition
        {
            get => _cursorPosition;
            private set => _cursorPosition = value;
        }
        public void SetCursorPosition(int position)
        {
            // Offsets outside 0..Text.Length are ignored and the old position stays.
            if (position >= 0 && position <= Text.Length)
            {
                _cursorPosition = position;
                Invalidate();
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Down and Move both place the cursor, so dragging moves it; the event still goes to
            // the base view so click and long-click handlers keep firing.
            if (e.Action == MotionEventActions.Down || e.Action == MotionEventActions.Move)
            {
                if (Layout != null)
                {
                    var line = Layout.GetLineForVertical((int)e.GetY());
                    var offset = Layout.GetOffsetForHorizontal(line, e.GetX());
                    SetCursorPosition(offset);
                }
            }
            return base.OnTouchEvent(e);
        }
    }
}
