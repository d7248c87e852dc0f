/*
 * Image button with a press effect. Every constructor builds one scale animation, kept for reuse,
 * and registers the button as its own touch listener. Each finger-down then starts that animation.
 */
using Android.Animation;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Traffic_Assistant
{
    public class RoundButton : ImageButton, View.IOnTouchListener
    {
        AnimatorSet animatorSet;
        public RoundButton(Context context) : base(context) { Initialize(); }
        public RoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
        public RoundButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

        private void Initialize()
        {
            animatorSet = buttonAnimation(this);
            this.SetOnTouchListener(this);
        }
        public bool OnTouch(View view, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    animatorSet.Start();
                    break;
                case MotionEventActions.Up:
                    break;
            }
            // Returning false leaves the touch unconsumed, so the ImageButton's normal handling,
            // including click callbacks, still runs after the animation starts.
            return false;
        }
        private AnimatorSet buttonAnimation(View view)
        {
            // Both axes start at 80% and grow back to full size over 100 ms. Played together, the
            // two animators shrink the button evenly and let it spring back.
            ObjectAnimator objectScaleX = ObjectAnimator.OfFloat(view, "scaleX", new float[] { 0.8f, 1f });
            objectScaleX.SetDuration(100);

            ObjectAnimator objectScaleY = ObjectAnimator.OfFloat(view, "scaleY", new float[] { 0.8f, 1f });
            objectScaleY.SetDuration(100);

            AnimatorSet animatorSet = new AnimatorSet();
            animatorSet.PlayTogether(objectScaleX, objectScaleY);
            return animatorSet;
        }
    }
}
