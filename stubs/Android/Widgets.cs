// Stand-in for Android.Widget, AndroidX widgets and Material views: views that keep their text, checked state,
// images and adapters, popups, toasts and menus.
using System;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Vertical = 1 }
    public enum ToastLength { Long = 1 }

    public class FrameLayout : ViewGroup { public FrameLayout(Context c) : base(c) { } public FrameLayout(Context c, IAttributeSet a) : base(c, a) { } }
    public class RelativeLayout : ViewGroup { public RelativeLayout(Context c, IAttributeSet a) : base(c, a) { } }
    public class ScrollView : FrameLayout { public ScrollView(Context c, IAttributeSet a) : base(c, a) { } }

    public class LinearLayout : ViewGroup, IInflatable
    {
        public LinearLayout(Context c) : base(c) { }
        public LinearLayout(Context c, IAttributeSet a) : base(c, a) { }
        public LinearLayout(Context c, IAttributeSet a, int defStyle) : base(c, a) { }
        public Orientation Orientation { get; set; }
        public virtual void ApplyAttributes(AttributeSet attrs) { if (attrs.Get("orientation") == "vertical") Orientation = Orientation.Vertical; }
    }

    public class TextView : View, IInflatable
    {
        private string text = "";
        public TextView(Context c) : base(c) { }
        public TextView(Context c, IAttributeSet a) : base(c, a) { }
        /// <summary>
        /// TextChanged is raised only when the new text differs from the old; Android notifies its
        /// text watchers on every SetText, even when the text is equal.
        /// </summary>
        public virtual string Text { get => text; set { var old = text; text = value ?? ""; if (old != text) TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text)); } }
        public string Hint { get; set; }
        public int CurrentTextColor { get; private set; } = unchecked((int)0xFF000000);
        public Android.Graphics.Typeface Typeface { get; set; }
        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
        public void SetTextColor(Android.Graphics.Color color) => CurrentTextColor = color.ToArgb();
        /// <summary>
        /// The style argument is ignored, so bold or italic is not recorded; Android applies the
        /// style to the typeface it sets.
        /// </summary>
        public void SetTypeface(Android.Graphics.Typeface typeface, Android.Graphics.TypefaceStyle style) => Typeface = typeface;
        public virtual void ApplyAttributes(AttributeSet attrs)
        {
            if (attrs.Text("text") is string t) text = t;
            if (attrs.Text("hint") is string h) Hint = h;
        }
        public override string Describe() => Text.Length > 0 ? "\"" + Text.Replace("\n", "\\n") + "\"" : (Hint != null ? "hint \"" + Hint + "\"" : null);
    }

    public class EditText : TextView
    {
        public EditText(Context c, IAttributeSet a) : base(c, a) { }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context c, IAttributeSet a) : base(c, a) { }
        public IListAdapter Adapter { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context c, IAttributeSet a) : base(c, a) { Clickable = true; }
    }

    public class CompoundButton : Button
    {
        private bool isChecked;
        public CompoundButton(Context c, IAttributeSet a) : base(c, a) { }
        public virtual bool Checked
        {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); (Parent as RadioGroup)?.ChildChecked(this); }
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public void Toggle() => Checked = !Checked;
        public override bool PerformClick() { if (!Enabled) return false; if (!(this is RadioButton && Checked)) Toggle(); base.PerformClick(); return true; }
        public override void ApplyAttributes(AttributeSet attrs) { base.ApplyAttributes(attrs); if (attrs.Get("checked") == "true") isChecked = true; }
        public override string Describe() => (Checked ? "[x] " : "[ ] ") + base.Describe();
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; } public bool IsChecked { get; } }
    }

    public class RadioButton : CompoundButton { public RadioButton(Context c, IAttributeSet a) : base(c, a) { } }
    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context c, IAttributeSet a) : base(c, a) { }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context c, IAttributeSet a) : base(c, a) { }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        internal void ChildChecked(CompoundButton button)
        {
            if (!button.Checked) return;
            foreach (var other in Children.OfType<RadioButton>().Where(r => r != button)) other.Checked = false;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
        }
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(int id) { CheckedId = id; } public int CheckedId { get; } }
    }

    public class ImageView : View, IInflatable
    {
        public ImageView(Context c) : base(c) { }
        public ImageView(Context c, IAttributeSet a) : base(c, a) { }
        public int ImageResource { get; private set; }
        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public void SetImageResource(int resId) { ImageResource = resId; Drawable = new Android.Graphics.Drawables.Drawable(resId); }
        public virtual void ApplyAttributes(AttributeSet attrs) { if (attrs.Get("src") is string src && src.StartsWith("@")) SetImageResource(Phone.Resources.Resolve(src)); }
        public override string Describe() => Drawable?.ToString();
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context c) : base(c) { Clickable = true; }
        public ImageButton(Context c, IAttributeSet a) : base(c, a) { Clickable = true; }
        public ImageButton(Context c, IAttributeSet a, int defStyle) : base(c, a) { Clickable = true; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context c, IAttributeSet a) : base(c, a) { }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; }
        public override string Describe() => Indeterminate ? null : Progress + "/" + Max;
    }

    public class TimePicker : FrameLayout
    {
        private int hour, minute;
        public TimePicker(Context c, IAttributeSet a) : base(c, a) { }
        public int Hour { get => hour; set { hour = value; TimeChanged?.Invoke(this, new TimeChangedEventArgs(hour, minute)); } }
        public int Minute { get => minute; set { minute = value; TimeChanged?.Invoke(this, new TimeChangedEventArgs(hour, minute)); } }
        public Java.Lang.Integer CurrentHour { get => new Java.Lang.Integer(Hour); set => Hour = value.IntValue(); }
        public Java.Lang.Integer CurrentMinute { get => new Java.Lang.Integer(Minute); set => Minute = value.IntValue(); }
        public bool Is24HourView { get; private set; }
        public void SetIs24HourView(Java.Lang.Boolean is24) => Is24HourView = is24.BooleanValue();
        public event EventHandler<TimeChangedEventArgs> TimeChanged;
        public override string Describe() => $"{hour:00}:{minute:00}";
        public class TimeChangedEventArgs : EventArgs { public TimeChangedEventArgs(int h, int m) { HourOfDay = h; Minute = m; } public int HourOfDay { get; } public int Minute { get; } }
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;
        private Toast(string text) { this.text = text; }
        /// <summary>
        /// The duration is ignored, and Show only records the text in Phone.Toasts; Android uses
        /// the length to decide how long the toast stays on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.Resources.GetString(resId));
        public void Show() => Phone.Toasts.Add(text);
    }

    public class PopupMenu : Java.Lang.Object
    {
        public PopupMenu(Context context, View anchor) { Context = context; Anchor = anchor; }
        /// <summary>
        /// The gravity is ignored here; Android uses it to align the menu against its anchor.
        /// </summary>
        public PopupMenu(Context context, View anchor, GravityFlags gravity) : this(context, anchor) { }
        public Context Context { get; }
        public View Anchor { get; }
        public IMenu Menu { get; } = new Android.Views.Menu();
        public MenuInflater MenuInflater => new MenuInflater(Context);
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<DismissEventArgs> DismissEvent;
        public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, Menu);
        public void Show() { if (!Phone.PopupMenus.Contains(this)) Phone.PopupMenus.Add(this); }
        public void Dismiss() { if (Phone.PopupMenus.Remove(this)) DismissEvent?.Invoke(this, new DismissEventArgs()); }
        /// <summary>Picks an item as a tap on it does: the menu closes, then the item's click is raised.</summary>
        public bool Pick(IMenuItem item)
        {
            if (!item.IsEnabled) return false;
            Dismiss();
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
            return true;
        }
        public class MenuItemClickEventArgs : EventArgs { public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; } public bool Handled { get; set; } public IMenuItem Item { get; } }
        public class DismissEventArgs : EventArgs { }
    }

    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow() { }
        public PopupWindow(View contentView, int width, int height) { ContentView = contentView; Width = width; Height = height; }
        public View ContentView { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool OutsideTouchable { get; set; }
        public bool IsShowing => Phone.Popups.Contains(this);
        public event EventHandler DismissEvent;
        public Android.Graphics.Drawables.Drawable Background { get; private set; }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable background) => Background = background;
        /// <summary>
        /// The parent, gravity and offsets are ignored, so no position is kept; Android places the
        /// window at that gravity and offset within the parent's window.
        /// </summary>
        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) => Show();
        /// <summary>Shows the content in a window of its own, inside a background view when there is a background.</summary>
        private void Show()
        {
            if (IsShowing) return;
            Phone.Popups.Add(this);
            var decor = new FrameLayout(ContentView.Context) { LayoutParameters = new WindowManagerLayoutParams() };
            decor.Parent = new Window.Root();
            (ContentView.Parent as ViewGroup)?.RemoveView(ContentView);
            if (Background != null) { var background = new FrameLayout(ContentView.Context); decor.AddView(background); background.AddView(ContentView); }
            else decor.AddView(ContentView);
        }
        public void Dismiss() { if (Phone.Popups.Remove(this)) DismissEvent?.Invoke(this, EventArgs.Empty); }
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs { public TextChangedEventArgs(string text) { Text = text; } public string Text { get; } }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context c, IAttributeSet a) : base(c, a) { Height = 56; }
        public string Title { get; set; }
        public override string Describe() => Title == null ? null : "\"" + Title + "\"";
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : Android.Widget.FrameLayout
    {
        public CardView(Context c, IAttributeSet a) : base(c, a) { }
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    public class CoordinatorLayout : Android.Views.ViewGroup { public CoordinatorLayout(Context c, IAttributeSet a) : base(c, a) { } }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : global::Android.Widget.ImageButton
    {
        public FloatingActionButton(Context c, IAttributeSet a) : base(c, a) { }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : global::Android.Widget.LinearLayout
    {
        public TextInputLayout(Context c, IAttributeSet a) : base(c, a) { }
        public string Hint { get; set; }
        public override void ApplyAttributes(AttributeSet attrs) { base.ApplyAttributes(attrs); Hint = attrs.Text("hint"); }
        public override string Describe() => Hint == null ? null : "hint \"" + Hint + "\"";
    }
}
