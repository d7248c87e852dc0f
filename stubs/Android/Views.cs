// Stand-in for Android.Views: views that keep their state and raise their events, view groups, the layout
// inflater that builds view trees from the app's layout XML, menus and touch events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public interface IViewParent
    {
        IViewParent Parent { get; }
        void RequestLayout();
    }


    public class View : Java.Lang.Object, IViewParent
    {
        private ViewStates visibility;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { Attributes = attrs; }

        public Context Context { get; }
        public IAttributeSet Attributes { get; }
        public int Id { get; set; }
        public IViewParent Parent { get; internal set; }
        public virtual ViewStates Visibility { get => visibility; set => visibility = value; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public float Alpha { get; set; } = 1;
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public void SetX(float x) => TranslationX = x - Left;
        public void SetY(float y) => TranslationY = y - Top;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        /// <summary>
        /// Every view starts at 1080 by 150 pixels here, and no layout pass changes that; on
        /// Android a view reports 0 width and height until it is laid out.
        /// </summary>
        public int Width { get; set; } = 1080;
        public int Height { get; set; } = 150;
        public int Bottom => Top + Height;
        public int Right => Left + Width;
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public Graphics.Drawables.Drawable Background { get; set; }
        public bool HasOnClickListeners => Click != null;
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>
        /// Each call adds one more handler to Touch, so earlier listeners keep running; Android's
        /// setOnTouchListener replaces the previous listener.
        /// </summary>
        public void SetOnTouchListener(IOnTouchListener listener) => Touch += (s, e) => e.Handled = listener.OnTouch(this, e.Event);
        public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }
        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public virtual void RequestLayout() => Parent?.RequestLayout();
        /// <summary>
        /// Redraws at once; Android's invalidate only schedules a later draw.
        /// </summary>
        public void Invalidate() => Draw();
        /// <summary>
        /// Measure and ForceLayout do nothing here, so MeasuredWidth and MeasuredHeight just echo
        /// Width and Height; Android's measure runs onMeasure and sets the measured size.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }
        public void ForceLayout() { }
        public bool SaveEnabled { get; set; } = true;
        public bool SaveFromParentEnabled { get; set; } = true;

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        public virtual View FindViewById(int id) => Id == id && id != 0 ? this : null;
        public virtual View FindViewWithTag(Java.Lang.Object tag) => Equals(Tag, tag) ? this : null;

        /// <summary>Draws the view on the stand-in canvas, which keeps what is drawn.</summary>
        public Graphics.Canvas Drawn { get; private set; }
        public void Draw()
        {
            var canvas = new Graphics.Canvas();
            OnDraw(canvas);
            DispatchDraw(canvas);
            Drawn = canvas;
        }
        protected virtual void OnDraw(Graphics.Canvas canvas) { }
        protected virtual void DispatchDraw(Graphics.Canvas canvas) { }
        protected virtual void OnFinishInflate() { }
        internal void FinishInflate() => OnFinishInflate();
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public virtual bool PerformClick()
        {
            // A disabled view returns false here; Android's performClick calls the click listener
            // whatever the enabled state.
            if (!Enabled) return false;
            if (Click == null) return false;
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            // The enabled check is the stub's own; Android's performLongClick does not test it.
            if (!Enabled || LongClick == null) return false;
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // The touch handlers run even on a disabled view; Android's dispatchTouchEvent calls
            // the touch listener only while the view is enabled.
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled) return true;
            }
            return OnTouchEvent(e);
        }

        /// <summary>What the screen shows for this view after its id and class.</summary>
        public virtual string Describe() => null;

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
        public static class MeasureSpec
        {
            /// <summary>
            /// Returns the size alone and drops the mode, unlike Android, which packs the mode into
            /// the spec's top two bits.
            /// </summary>
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => size;
        }
    }

    public enum DescendantFocusability { BlockDescendants = 393216 }

    public enum MeasureSpecMode { Unspecified = 0 }

    public class ViewTreeObserver : Java.Lang.Object
    {
        /// <summary>
        /// Nothing in this class raises GlobalLayout, so its handlers never run here; Android
        /// raises it after layout passes.
        /// </summary>
        public event EventHandler GlobalLayout;
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public DescendantFocusability DescendantFocusability { get; set; }
        public IReadOnlyList<View> Children => children;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            // A child that already has a parent is moved out of it; Android throws
            // IllegalStateException for such a child.
            if (child.Parent is ViewGroup old) old.RemoveView(child);
            // An index past the end appends here, where Android throws IndexOutOfBoundsException;
            // no layout request follows either.
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
            child.Parent = this;
        }
        public virtual void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }
        public virtual void RemoveAllViews() { foreach (var c in children.ToList()) RemoveView(c); }

        public override View FindViewById(int id)
        {
            if (Id == id && id != 0) return this;
            foreach (var child in children) { var found = child.FindViewById(id); if (found != null) return found; }
            return null;
        }
        public override View FindViewWithTag(Java.Lang.Object tag)
        {
            if (Equals(Tag, tag)) return this;
            foreach (var child in children) { var found = child.FindViewWithTag(tag); if (found != null) return found; }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Cancel = 3 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; X = x; Y = y; }
        public MotionEventActions Action { get; }
        public float X { get; }
        public float Y { get; }
    }

    [Flags]
    public enum GravityFlags { NoGravity = 0, Center = 17 }

    public class Window : Java.Lang.Object
    {
        /// <summary>The top of a window's view tree.</summary>
        public sealed class Root : Java.Lang.Object, IViewParent
        {
            public IViewParent Parent => null;
            public void RequestLayout() { }
        }
        public Root DecorRoot { get; } = new Root();
        public IWindowManager WindowManager => Manager;
        public static readonly IWindowManager Manager = new WindowManagerImpl();
        private sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
            public void UpdateViewLayout(View view, ViewGroup.LayoutParams layoutParams) => view.LayoutParameters = layoutParams;
        }
        public View DecorView { get; set; }
        /// <summary>
        /// SetLayout, SetGravity and RequestFeature ignore their arguments, unlike Android's
        /// window, which applies them.
        /// </summary>
        public void SetLayout(int width, int height) { }
        public void SetGravity(GravityFlags gravity) { }
        public void RequestFeature(WindowFeatures feature) { }
    }

    public enum WindowFeatures { NoTitle = 1 }
    [Flags] public enum WindowManagerFlags { DimBehind = 2 }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(-1, -1) { }
        public WindowManagerFlags Flags { get; set; }
        public float DimAmount { get; set; }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
        void UpdateViewLayout(View view, ViewGroup.LayoutParams layoutParams);
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Always reports a fixed 1080 by 1920 screen.
        /// </summary>
        public void GetSize(Graphics.Point size) { size.X = 1080; size.Y = 1920; }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetEnabled(bool enabled);
        bool IsEnabled { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        int Size();
    }

    public sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int groupId, int itemId, int order, string title) { GroupId = groupId; ItemId = itemId; Order = order; TitleFormatted = title; }
        public int ItemId { get; }
        public int GroupId { get; }
        public int Order { get; }
        public string TitleFormatted { get; private set; }
        public bool IsEnabled { get; private set; } = true;
        public bool IsVisible { get; private set; } = true;
        public int IconRes { get; private set; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetIcon(int iconRes) { IconRes = iconRes; return this; }
    }

    public sealed class Menu : Java.Lang.Object, IMenu
    {
        public List<MenuItem> Items { get; } = new List<MenuItem>();
        public IMenuItem Add(int groupId, int itemId, int order, string title) { var item = new MenuItem(groupId, itemId, order, title); Items.Add(item); return item; }
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public int Size() => Items.Count;
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }
        /// <summary>Adds the items of a menu XML file to the menu.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            var ns = Host.ResourceTable.AndroidNs;
            foreach (var item in Phone.Resources.File("menu", menuRes).Descendants("item"))
            {
                // Every item gets group 0 and an order equal to its position so far; Android takes
                // the group from an enclosing group element and the order from orderInCategory.
                var added = (MenuItem)menu.Add(0, Phone.Resources.Resolve((string)item.Attribute(ns + "id")), menu.Size(), Phone.Resources.Text((string)item.Attribute(ns + "title")));
                if ((string)item.Attribute(ns + "enabled") == "false") added.SetEnabled(false);
                if ((string)item.Attribute(ns + "visible") == "false") added.SetVisible(false);
                if (item.Attribute(ns + "icon") != null) added.SetIcon(Phone.Resources.Resolve((string)item.Attribute(ns + "icon")));
            }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context context;
        private LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Builds the view tree of a layout XML file, as Android's inflater does.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = Phone.Resources.File("layout", resource).Root;
            // Merge children go to root even when root is null or attachToRoot is false; Android's
            // inflater throws InflateException in both cases.
            if (element.Name.LocalName == "merge")
            {
                foreach (var child in element.Elements()) Build(child, root);
                return root;
            }
            var view = Create(element, root);
            BuildChildren(element, view);
            view.FinishInflate();
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }

        private void Build(XElement element, ViewGroup parent)
        {
            if (element.Name.LocalName == "include")
            {
                var included = Inflate(Phone.Resources.Resolve((string)element.Attribute("layout")), parent, false);
                // Only the include tag's id reaches the included view; Android also applies its
                // layout size and visibility.
                var id = (string)element.Attribute(ResourceTable.AndroidNs + "id");
                if (id != null) included.Id = Phone.Resources.Resolve(id);
                parent.AddView(included);
                return;
            }
            var view = Create(element, parent);
            parent?.AddView(view);
            BuildChildren(element, view);
            view.FinishInflate();
        }

        private void BuildChildren(XElement element, View view)
        {
            if (view is ViewGroup group)
                foreach (var child in element.Elements()) Build(child, group);
        }

        private View Create(XElement element, ViewGroup parent)
        {
            var attrs = new AttributeSet(element);
            var type = ViewTypes.Find(element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName);
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            View view;
            try
            {
                view = ctor != null ? (View)ctor.Invoke(new object[] { context, attrs }) : (View)Activator.CreateInstance(type, context);
            }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
            ViewTypes.Apply(view, attrs);
            return view;
        }
    }

    /// <summary>Finds view classes by the names layout XML uses, and applies the XML's common attributes.</summary>
    public static class ViewTypes
    {
        private static Dictionary<string, List<Type>> bySimpleName;

        public static Type Find(string name)
        {
            if (bySimpleName == null)
            {
                bySimpleName = new Dictionary<string, List<Type>>(StringComparer.OrdinalIgnoreCase);
                var referenced = Phone.AppAssembly.GetReferencedAssemblies().Select(n => { try { return Assembly.Load(n); } catch (System.IO.IOException) { return null; } }).Where(a => a != null);
                foreach (var assembly in new[] { typeof(View).Assembly, Phone.AppAssembly }.Concat(referenced).Distinct())
                {
                    Type[] types;
                    try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types.Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract))
                    {
                        if (!bySimpleName.TryGetValue(t.Name, out var list)) bySimpleName[t.Name] = list = new List<Type>();
                        list.Add(t);
                    }
                }
            }
            var simple = name.Substring(name.LastIndexOf('.') + 1);
            if (!bySimpleName.TryGetValue(simple, out var candidates)) throw new InvalidOperationException("Binary XML: Error inflating class " + name);
            return candidates.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                ?? (name.Contains('.') ? candidates.FirstOrDefault(t => !t.Namespace.StartsWith("Android.")) : null)
                ?? candidates.FirstOrDefault(t => t.Namespace == "Android.Widget" || t.Namespace == "Android.Views")
                ?? candidates.First();
        }

        public static void Apply(View view, AttributeSet attrs)
        {
            var table = Phone.Resources;
            string Get(string name) => attrs.Get(name);
            if (Get("id") is string id) view.Id = table.Resolve(id);
            switch (Get("visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            if (Get("enabled") == "false") view.Enabled = false;
            if (Get("clickable") == "true") view.Clickable = true;
            if (Get("background") is string bg) view.Background = bg.StartsWith("#") ? new Graphics.Drawables.ColorDrawable(new Graphics.Color(table.ColorValue(bg))) : new Graphics.Drawables.Drawable(table.Resolve(bg));
            view.LayoutParameters = new ViewGroup.MarginLayoutParams(Size(Get("layout_width")), Size(Get("layout_height")));
            if (view is IInflatable inflatable) inflatable.ApplyAttributes(attrs);
        }

        /// <summary>
        /// A dimension keeps only its leading number, so "16dp" and "16sp" both give 16; Android
        /// converts units by screen density.
        /// </summary>
        private static int Size(string value) => value switch { null => -2, "match_parent" => -1, "fill_parent" => -1, "wrap_content" => -2, _ => (int)float.Parse(new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()), System.Globalization.CultureInfo.InvariantCulture) };
    }

    /// <summary>A view class that reads its own attributes from layout XML.</summary>
    public interface IInflatable { void ApplyAttributes(AttributeSet attrs); }

    public sealed class AttributeSet : Java.Lang.Object, IAttributeSet
    {
        private readonly XElement element;
        public AttributeSet(XElement element) { this.element = element; }
        /// <summary>An android: or app: attribute's value.</summary>
        public string Get(string name) => (string)element.Attribute(ResourceTable.AndroidNs + name) ?? (string)element.Attribute(ResourceTable.AppNs + name);
        public string Text(string name) => Phone.Resources.Text(Get(name));
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1;
    }

    public static class Log
    {
        /// <summary>
        /// Returns 0 here, where Android's Log returns the number of bytes written.
        /// </summary>
        public static int Debug(string tag, string msg) { Phone.Log("D", tag, msg); return 0; }
        public static int Info(string tag, string msg) { Phone.Log("I", tag, msg); return 0; }
    }
}
