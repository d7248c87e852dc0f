// Stand-in for list views: AdapterView/ListView/Spinner with their adapters, and AndroidX RecyclerView with its
// adapter, view holders and ItemTouchHelper. Rows are laid out for every adapter position.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.Util;
using Android.Views;

namespace Android.Database
{
    public class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
    }
}

namespace Android.Widget
{
    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }
    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        private readonly List<Android.Database.DataSetObserver> observers = new List<Android.Database.DataSetObserver>();
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() { foreach (var o in observers.ToList()) o.OnChanged(); }
        public void RegisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Add(observer);
        public void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Remove(observer);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object ?? new Java.Lang.Value<T>(this[position]);
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly Context context;
        private readonly int resource;
        private readonly List<T> items;
        public ArrayAdapter(Context context, int resource, IList<T> objects) { this.context = context; this.resource = resource; items = objects.ToList(); }
        public ArrayAdapter(Context context, int resource, T[] objects) : this(context, resource, (IList<T>)objects) { }
        public ArrayAdapter(Context context, int resource) : this(context, resource, new List<T>()) { }
        public override int Count => items.Count;
        public override T this[int position] => items[position];
        public override long GetItemId(int position) => position;
        public void AddAll(ICollection<T> collection) { items.AddRange(collection); NotifyDataSetChanged(); }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
            // Uses the row itself or its first direct TextView child and leaves the row untouched
            // when there is none; Android's ArrayAdapter throws when the row is not a TextView and
            // no text field id was given.
            var text = view as TextView ?? (view as ViewGroup)?.Children.OfType<TextView>().FirstOrDefault();
            if (text != null) text.Text = items[position]?.ToString();
            return view;
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context c, IAttributeSet a) : base(c, a) { }
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
        public class ItemSelectedEventArgs : ItemClickEventArgs { public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { } }
        public class ItemLongClickEventArgs : ItemClickEventArgs { public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; } public bool Handled { get; set; } }
    }

    /// <summary>An adapter view that shows a row for every position of its adapter.</summary>
    public class AbsListView : AdapterView
    {
        private IListAdapter adapter;
        private readonly Observer observer;
        public AbsListView(Context c, IAttributeSet a) : base(c, a) { observer = new Observer(this); }
        public IListAdapter Adapter
        {
            get => adapter;
            set { adapter?.UnregisterDataSetObserver(observer); adapter = value; adapter?.RegisterDataSetObserver(observer); Populate(); }
        }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public int Count => adapter?.Count ?? 0;

        public void Populate()
        {
            var old = Children.ToList();
            RemoveAllViews();
            for (int i = 0; i < Count; i++) AddView(adapter.GetView(i, i < old.Count ? old[i] : null, this));
        }

        public bool PerformItemClick(int position)
        {
            var view = GetChildAt(position);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, adapter.GetItemId(position)));
            return ItemClick != null;
        }
        public bool PerformItemLongClick(int position)
        {
            var view = GetChildAt(position);
            ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(true, this, view, position, adapter.GetItemId(position)));
            return ItemLongClick != null;
        }

        private sealed class Observer : Android.Database.DataSetObserver
        {
            private readonly AbsListView list;
            public Observer(AbsListView list) { this.list = list; }
            public override void OnChanged() => list.Populate();
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context c, IAttributeSet a) : base(c, a) { }
        public int DividerHeight { get; set; }
    }

    public class Spinner : AdapterView, IInflatable
    {
        private ISpinnerAdapter adapter;
        private int selected;
        public Spinner(Context c, IAttributeSet a) : base(c, a) { }
        public ISpinnerAdapter Adapter { get => adapter; set { adapter = value; Show(); } }
        public Java.Lang.Object SelectedItem => adapter?.Count > selected ? adapter.GetItem(selected) : null;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        /// <summary>
        /// Fires ItemSelected at once on every call, even for the position already selected, and
        /// setting Adapter fires nothing; Android's Spinner reports a selection later, on layout,
        /// only when it changes, including the first item once laid out.
        /// </summary>
        public void SetSelection(int position)
        {
            selected = position;
            Show();
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), position, position));
        }
        private void Show()
        {
            RemoveAllViews();
            if (adapter != null && adapter.Count > selected) AddView(adapter.GetView(selected, null, this));
        }
        public void ApplyAttributes(AttributeSet attrs)
        {
            if (attrs.Get("entries") is string entries)
                Adapter = new ArrayAdapter<string>(Context, Phone.Resources.IdOf("Layout", "support_simple_spinner_dropdown_item"), Phone.Resources.Array(Phone.Resources.Resolve(entries)));
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        private Adapter adapter;
        private readonly List<ViewHolder> holders = new List<ViewHolder>();
        private bool layoutPosted;
        public RecyclerView(Context c) : base(c) { }
        public RecyclerView(Context c, IAttributeSet a) : base(c, a) { }

        public Adapter GetAdapter() => adapter;
        private LayoutManager layoutManager;
        public void SetLayoutManager(LayoutManager manager) => layoutManager = manager;
        public void SetAdapter(Adapter newAdapter)
        {
            adapter?.Detach(this);
            adapter = newAdapter;
            foreach (var h in holders) RemoveView(h.ItemView);
            holders.Clear();
            adapter?.Attach(this);
            LayoutNow();
        }
        public ItemTouchHelper TouchHelper { get; internal set; }

        public int GetChildAdapterPosition(View child) => holders.FindIndex(h => h.ItemView == child);
        /// <summary>
        /// Lays out pending changes first, and every position has a holder; Android's RecyclerView
        /// does not force a layout here, returns only holders that are laid out and can give null
        /// while an update is pending.
        /// </summary>
        public ViewHolder FindViewHolderForAdapterPosition(int position) { LayoutNow(); return position >= 0 && position < holders.Count ? holders[position] : null; }

        internal void PostLayout()
        {
            if (layoutPosted) return;
            layoutPosted = true;
            Phone.Ui.Post(_ => LayoutNow(), null);
        }

        /// <summary>A changed item is bound to a fresh holder, as the default item animator does for its change animation.</summary>
        internal void Rebind(int position)
        {
            if (position < 0 || position >= holders.Count || position >= adapter.ItemCount) { PostLayout(); return; }
            var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(position));
            RemoveView(holders[position].ItemView);
            holders[position].Position = -1;
            holders[position] = holder;
            AddView(holder.ItemView, position);
            Bind(holder, position);
        }

        internal void Move(int from, int to)
        {
            if (from < 0 || to < 0 || from >= holders.Count || to >= holders.Count) return;
            var h = holders[from];
            holders.RemoveAt(from);
            holders.Insert(to, h);
            RemoveView(h.ItemView);
            AddView(h.ItemView, to);
            for (int i = 0; i < holders.Count; i++) holders[i].Position = i;
        }

        /// <summary>Binds a row for every adapter position, reusing the holders there are.</summary>
        public void LayoutNow()
        {
            layoutPosted = false;
            if (adapter == null) return;
            int count = adapter.ItemCount;
            while (holders.Count > count) { RemoveView(holders[^1].ItemView); holders.RemoveAt(holders.Count - 1); }
            for (int i = 0; i < count; i++)
            {
                if (i == holders.Count)
                {
                    var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
                    holders.Add(holder);
                    AddView(holder.ItemView);
                }
                Bind(holders[i], i);
            }
        }

        private void Bind(ViewHolder holder, int position)
        {
            holder.Position = position;
            holder.ItemView.Top = position * holder.ItemView.Height;
            adapter.OnBindViewHolder(holder, position);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<RecyclerView> views = new List<RecyclerView>();
            internal void Attach(RecyclerView view) => views.Add(view);
            internal void Detach(RecyclerView view) => views.Remove(view);
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public void NotifyDataSetChanged() { foreach (var v in views) v.PostLayout(); }
            public void NotifyItemChanged(int position) { foreach (var v in views) v.Rebind(position); }
            public void NotifyItemMoved(int from, int to) { foreach (var v in views) v.Move(from, to); }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            internal int Position = -1;
            public int BindingAdapterPosition => Position;
        }

        public abstract class LayoutManager : Java.Lang.Object { }
        public abstract class ItemDecoration : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Vertical = 1;
        public LinearLayoutManager(Context context) { }
        /// <summary>
        /// reverseLayout is ignored here, while Android's LinearLayoutManager lays items out from
        /// the end when it is true.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }
        public int Orientation { get; set; } = Vertical;
    }

    /// <summary>Drives a callback as a finger does: swipes draw the row past an offset then lift; drags move then clear.</summary>
    public class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Up = 1, Down = 2, Left = 4, Right = 8;
        public const int ActionStateSwipe = 1, ActionStateDrag = 2;
        private readonly Callback callback;
        public ItemTouchHelper(Callback callback) { this.callback = callback; }
        public RecyclerView RecyclerView { get; private set; }
        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            RecyclerView = recyclerView;
            recyclerView.TouchHelper = this;
        }

        /// <summary>A finger moving the row by dX (negative: to the left), past a third of its width, then lifting.</summary>
        public void Swipe(int position, float dX)
        {
            var holder = RecyclerView.FindViewHolderForAdapterPosition(position);
            if (holder == null || (callback.GetMovementFlags(RecyclerView, holder) >> 8 & (dX > 0 ? Right : Left)) == 0) return;
            var canvas = new Android.Graphics.Canvas();
            callback.OnChildDraw(canvas, RecyclerView, holder, 0, 0, ActionStateSwipe, true);
            callback.OnChildDraw(canvas, RecyclerView, holder, dX / 4, 0, ActionStateSwipe, true);
            callback.OnChildDraw(canvas, RecyclerView, holder, dX, 0, ActionStateSwipe, true);
            RecyclerView.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 0, 0));
            // The converted direction is thrown away and OnSwiped is never called, so the callback
            // sees only the draws, the up event and ClearView; Android's ItemTouchHelper calls
            // OnSwiped once a released swipe passes the threshold.
            callback.ConvertToAbsoluteDirection(dX > 0 ? Right : Left, 0);
            callback.OnChildDraw(canvas, RecyclerView, holder, 0, 0, ActionStateSwipe, false);
            callback.ClearView(RecyclerView, holder);
        }

        public void Drag(int from, int to)
        {
            var holder = RecyclerView.FindViewHolderForAdapterPosition(from);
            if (holder == null || from == to) return;
            var canvas = new Android.Graphics.Canvas();
            int step = to > from ? 1 : -1;
            int current = from;
            while (current != to)
            {
                var target = RecyclerView.FindViewHolderForAdapterPosition(current + step);
                callback.OnChildDraw(canvas, RecyclerView, holder, 0, step * holder.ItemView.Height, ActionStateDrag, true);
                callback.OnMove(RecyclerView, holder, target);
                current += step;
            }
            callback.ClearView(RecyclerView, holder);
        }

        public abstract class Callback : Java.Lang.Object
        {
            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            /// <summary>
            /// Swipe flags go to bits 8 to 15 and drag flags to bits 16 to 23 as on Android, but
            /// the low byte stays empty, while Android also puts the combined swipe and drag flags
            /// there for the idle state.
            /// </summary>
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) => swipeFlags << 8 | dragFlags << 16;
            public virtual int ConvertToAbsoluteDirection(int flags, int layoutDirection) => flags;
            public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) { viewHolder.ItemView.TranslationX = 0; viewHolder.ItemView.TranslationY = 0; }
            public virtual void OnChildDraw(Android.Graphics.Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
            { viewHolder.ItemView.TranslationX = dX; viewHolder.ItemView.TranslationY = dY; }
        }
    }
}
