// Stand-in for Android.Animation, AndroidX.Core compat helpers, ViewPager and Material tabs,
// Android.Provider.Settings, Android.Text.Style and Android.Manifest.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.Util;
using Android.Views;

namespace Android.Animation
{
    public class Animator : Java.Lang.Object
    {
        public event EventHandler AnimationStart;
        public event EventHandler AnimationEnd;
        public long Duration { get; protected set; }
        public bool IsRunning { get; protected set; }
        public virtual Animator SetDuration(long duration) { Duration = duration; return this; }
        /// <summary>
        /// The interpolator is ignored in this stub, unlike Android, which uses it to shape the
        /// values over the duration.
        /// </summary>
        public void SetInterpolator(ITimeInterpolator interpolator) { }
        /// <summary>Starts the animation; it runs to its end (its updates, then its end event) on the next turn of the UI queue.</summary>
        public virtual void Start()
        {
            IsRunning = true;
            AnimationStart?.Invoke(this, EventArgs.Empty);
            // Duration is never waited for here: the whole animation runs on the next posted turn,
            // unlike Android, which spreads its updates over the duration.
            Phone.Ui.Post(_ => { if (IsRunning) Finish(); }, null);
        }
        internal void Finish()
        {
            IsRunning = true;
            Run();
            IsRunning = false;
            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }
        protected virtual void Run() { }
        /// <summary>
        /// This only clears IsRunning, so the posted finish is skipped and no update or end event
        /// follows; unlike Android, there is no Resume to carry on.
        /// </summary>
        public void Pause() => IsRunning = false;
    }

    public interface ITimeInterpolator { }

    public class ValueAnimator : Animator
    {
        private readonly float[] floats;
        private readonly int[] ints;
        protected ValueAnimator(float[] floats, int[] ints) { this.floats = floats; this.ints = ints; }
        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator(null, values);
        public Java.Lang.Object AnimatedValue { get; private set; }
        public event EventHandler<AnimatorUpdateEventArgs> Update;
        public override Animator SetDuration(long duration) { Duration = duration; return this; }
        protected override void Run()
        {
            // Each given value yields exactly one update, so OfInt(0, 10) reports 0 then 10, with
            // none of the in-between values Android reports on each frame.
            int count = floats?.Length ?? ints.Length;
            for (int i = 0; i < count; i++)
            {
                AnimatedValue = floats != null ? (Java.Lang.Object)floats[i] : ints[i];
                Apply();
                Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
            }
        }
        protected virtual void Apply() { }
        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation) { Animation = animation; }
            public ValueAnimator Animation { get; }
        }
    }

    public class ObjectAnimator : ValueAnimator
    {
        private readonly View target;
        private readonly string property;
        private ObjectAnimator(View target, string property, float[] values) : base(values, null) { this.target = target; this.property = property; }
        public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) => new ObjectAnimator(target as View, propertyName, values);
        public new ObjectAnimator SetDuration(long duration) { Duration = duration; return this; }
        protected override void Apply()
        {
            float v = (float)AnimatedValue;
            // Any other property name is ignored here, unlike Android, which calls a matching
            // setter on the target for any property.
            switch (property)
            {
                case "scaleX": target.ScaleX = v; break;
                case "scaleY": target.ScaleY = v; break;
                case "alpha": target.Alpha = v; break;
                case "translationX": target.TranslationX = v; break;
                case "translationY": target.TranslationY = v; break;
            }
        }
    }

    public class AnimatorSet : Animator
    {
        private readonly List<Animator> animators = new List<Animator>();
        public void PlayTogether(params Animator[] items) => animators.AddRange(items);
        public override Animator SetDuration(long duration) { Duration = duration; return this; }
        /// <summary>
        /// Children finish one by one without their start events or the set's duration, unlike
        /// Android, where playTogether starts each child and a set's duration overrides theirs.
        /// </summary>
        protected override void Run() { foreach (var a in animators) a.Finish(); }
    }
}

namespace Android.Views.Animations
{
    public class LinearInterpolator : Java.Lang.Object, Android.Animation.ITimeInterpolator { }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.Text
{
    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string text;
        public SpannableString(string text) { this.text = text; }
        public List<(Java.Lang.Object Span, int Start, int End)> Spans { get; } = new List<(Java.Lang.Object, int, int)>();
        public int Length() => text.Length;
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => Spans.Add((what, start, end));
        public override string ToString() => text;
    }
    public enum SpanTypes { ExclusiveExclusive = 33 }
}

namespace Android.Text.Style
{
    public class StyleSpan : Java.Lang.Object
    {
        public StyleSpan(Android.Graphics.TypefaceStyle style) { Style = style; }
        public Android.Graphics.TypefaceStyle Style { get; }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => Phone.Resources.Color(id);
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => new Android.Graphics.Drawables.Drawable(id);
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => Phone.Permission(permission);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public static class DrawableCompat
    {
        public static void SetTint(Android.Graphics.Drawables.Drawable drawable, int tint) => drawable.SetTint(tint);
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        internal abstract View Page(ViewPager pager, int position);
    }

    /// <summary>Shows the adapter's current page.</summary>
    public class ViewPager : ViewGroup
    {
        private PagerAdapter adapter;
        private int current;
        public ViewPager(Context c, IAttributeSet a) : base(c, a) { }
        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public PagerAdapter Adapter { get => adapter; set { adapter = value; current = 0; Show(); } }
        /// <summary>
        /// An out-of-range index is ignored here, and reselecting the current page still raises
        /// PageSelected, unlike Android, which clamps the index into range and reports nothing when
        /// the page is unchanged.
        /// </summary>
        public int CurrentItem { get => current; set { if (adapter == null || value < 0 || value >= adapter.Count) return; current = value; Show(); PageSelected?.Invoke(this, new PageSelectedEventArgs(value)); } }
        private void Show()
        {
            RemoveAllViews();
            if (adapter != null && adapter.Count > current) { var page = adapter.Page(this, current); if (page != null && page.Parent == null) AddView(page); }
        }
        public class PageSelectedEventArgs : EventArgs { public PageSelectedEventArgs(int position) { Position = position; } public int Position { get; } }
    }
}

namespace AndroidX.Fragment.App
{
    public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        private readonly FragmentManager manager;
        private Fragment shown;
        protected FragmentPagerAdapter(FragmentManager fm) { manager = fm; }
        public abstract Fragment GetItem(int position);
        internal override View Page(AndroidX.ViewPager.Widget.ViewPager pager, int position)
        {
            if (shown != null) manager.Remove(shown);
            shown = GetItem(position);
            manager.AddTo(shown, pager, "page:" + position);
            return shown.View;
        }
    }
}

namespace Google.Android.Material.Tabs
{
    /// <summary>Tabs made from a view pager's pages; each tab is a child view carrying the layout's id.</summary>
    public class TabLayout : global::Android.Widget.LinearLayout
    {
        public TabLayout(Context c, IAttributeSet a) : base(c, a) { }
        public void SetupWithViewPager(AndroidX.ViewPager.Widget.ViewPager pager)
        {
            RemoveAllViews();
            for (int i = 0; i < pager.Adapter.Count; i++)
            {
                int page = i;
                var tab = new global::Android.Widget.TextView(Context) { Id = Id, Text = pager.Adapter.GetPageTitleFormatted(i)?.ToString() ?? (i + 1).ToString() };
                tab.Click += (s, e) => pager.CurrentItem = page;
                AddView(tab);
            }
        }
    }
}
