// Stand-in for AndroidX.Fragment, AndroidX.AppCompat and Material dialogs: fragments with their lifecycle,
// transactions with a back stack, dialog fragments and alert dialogs with their buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        public Bundle Arguments { get; set; }
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.Content.Res.Resources.Instance;
        public View View { get; internal set; }
        public string Tag { get; internal set; }
        public int ContainerId { get; internal set; }
        public bool HasOptionsMenu { get; set; }
        public bool IsAdded => Activity != null;
        public bool IsResumed { get; private set; }
        public FragmentManager FragmentManager => Activity?.SupportFragmentManager;
        /// <summary>
        /// In this stub, child fragments share the activity's view lookup, so their containers are
        /// found in the activity rather than in the parent fragment's view. They also get no
        /// resume, pause or destroy calls from the parent, unlike AndroidX.
        /// </summary>
        public FragmentManager ChildFragmentManager => childManager ??= new FragmentManager(Activity);
        private FragmentManager childManager;
        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnLowMemory() { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        // The lifecycle as the fragment manager drives it.
        internal virtual void PerformCreate(FragmentActivity activity, ViewGroup container)
        {
            Activity = activity;
            OnAttach(activity);
            // Every bundle passed through this lifecycle is null in this stub, so state written in
            // OnSaveInstanceState is never handed back as it would be on Android.
            OnCreate(null);
            var view = OnCreateView(LayoutInflater.From(activity), container, null);
            View = view;
            if (view != null) container?.AddView(view);
            if (view != null) OnViewCreated(view, null);
            OnActivityCreated(null);
            OnStart();
            activity.InvalidateOptionsMenu();
        }
        internal void PerformResume() { if (IsResumed) return; IsResumed = true; OnResume(); }
        internal void PerformPause() { if (!IsResumed) return; IsResumed = false; OnPause(); }
        internal virtual void PerformDestroy()
        {
            PerformPause();
            OnStop();
            if (View != null) { OnDestroyView(); (View.Parent as ViewGroup)?.RemoveView(View); View = null; }
            OnDestroy();
            OnDetach();
            Activity?.InvalidateOptionsMenu();
            Activity = null;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity activity;
        private readonly List<Fragment> added = new List<Fragment>();
        private readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        private readonly Queue<FragmentTransaction> pending = new Queue<FragmentTransaction>();
        public FragmentManager(FragmentActivity activity) { this.activity = activity; }

        public IList<Fragment> Fragments => added.ToList();
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public bool ExecutePendingTransactions() { bool any = pending.Count > 0; while (pending.Count > 0) Run(pending.Dequeue(), false); return any; }
        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (backStack.Count == 0) return false;
            var transaction = backStack[^1];
            backStack.RemoveAt(backStack.Count - 1);
            Run(transaction, true);
            return true;
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            pending.Enqueue(transaction);
            Phone.Ui.Post(_ => ExecutePendingTransactions(), null);
        }

        private void Run(FragmentTransaction transaction, bool reverse)
        {
            var ops = reverse ? transaction.Ops.AsEnumerable().Reverse() : transaction.Ops;
            foreach (var op in ops)
            {
                bool add = op.Kind == FragmentTransaction.OpKind.Add ^ reverse;
                if (op.Kind == FragmentTransaction.OpKind.Replace && !reverse)
                {
                    op.Removed = added.Where(f => f.ContainerId == op.ContainerId).ToList();
                    // In this stub, replaced fragments are fully destroyed and detached, and
                    // popping the back stack attaches and creates them again. AndroidX instead
                    // keeps a replaced back-stack fragment alive and only destroys and rebuilds
                    // its view.
                    foreach (var f in op.Removed) Remove(f);
                    Add(op.Fragment, op.ContainerId, op.Tag);
                }
                else if (op.Kind == FragmentTransaction.OpKind.Replace)
                {
                    Remove(op.Fragment);
                    foreach (var f in op.Removed) Add(f, f.ContainerId, f.Tag);
                }
                else if (add) Add(op.Fragment, op.ContainerId, op.Tag);
                else Remove(op.Fragment);
            }
            if (transaction.BackStackName != null && !reverse) backStack.Add(transaction);
        }

        internal void Add(Fragment fragment, int containerId, string tag)
        {
            fragment.ContainerId = containerId;
            fragment.Tag = tag;
            // There is no already-added check in this stub, so adding the same fragment twice
            // lists and creates it twice, where AndroidX throws.
            added.Add(fragment);
            fragment.PerformCreate(activity, containerId == 0 ? null : activity.FindViewById<ViewGroup>(containerId));
            if (activity.IsResumed) fragment.PerformResume();
        }

        internal void AddTo(Fragment fragment, ViewGroup container, string tag)
        {
            fragment.Tag = tag;
            added.Add(fragment);
            fragment.PerformCreate(activity, container);
            (fragment.View?.Parent as ViewGroup)?.RemoveView(fragment.View);
            if (activity.IsResumed) fragment.PerformResume();
        }

        internal void Remove(Fragment fragment)
        {
            if (!added.Remove(fragment)) return;
            fragment.PerformDestroy();
        }

        internal void DispatchResume() { foreach (var f in added.ToList()) f.PerformResume(); }
        internal void DispatchPause() { foreach (var f in added.ToList()) f.PerformPause(); }
        internal void DispatchDestroy() { foreach (var f in added.ToList()) Remove(f); }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal enum OpKind { Add, Remove, Replace }
        internal sealed class Op { public OpKind Kind; public Fragment Fragment; public int ContainerId; public string Tag; public List<Fragment> Removed = new List<Fragment>(); }
        private readonly FragmentManager manager;
        internal readonly List<Op> Ops = new List<Op>();
        internal string BackStackName;
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { Ops.Add(new Op { Kind = OpKind.Add, Fragment = fragment, ContainerId = containerViewId, Tag = tag }); return this; }
        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) { Ops.Add(new Op { Kind = OpKind.Replace, Fragment = fragment, ContainerId = containerViewId, Tag = tag }); return this; }
        public FragmentTransaction Remove(Fragment fragment) { Ops.Add(new Op { Kind = OpKind.Remove, Fragment = fragment, ContainerId = fragment.ContainerId, Tag = fragment.Tag }); return this; }
        public FragmentTransaction AddToBackStack(string name) { BackStackName = name ?? ""; return this; }
        /// <summary>
        /// Always returns 0 in this stub, whereas AndroidX returns the back stack entry id when
        /// AddToBackStack was called and a negative number otherwise.
        /// </summary>
        public int Commit() { manager.Enqueue(this); return 0; }
    }

    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManager fragments;
        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this);

        internal protected override void DispatchResume() { base.DispatchResume(); SupportFragmentManager.DispatchResume(); }
        internal protected override void DispatchPause() { SupportFragmentManager.DispatchPause(); base.DispatchPause(); }
        internal protected override void DispatchDestroy() { SupportFragmentManager.DispatchDestroy(); base.DispatchDestroy(); }
        internal protected override void DispatchCreateOptionsMenu(Menu menu)
        {
            base.DispatchCreateOptionsMenu(menu);
            foreach (var f in SupportFragmentManager.Fragments.Where(f => f.HasOptionsMenu)) f.OnCreateOptionsMenu(menu, MenuInflater);
        }
        internal protected override bool DispatchOptionsItemSelected(IMenuItem item) =>
            base.DispatchOptionsItemSelected(item) || SupportFragmentManager.Fragments.Where(f => f.HasOptionsMenu).Any(f => f.OnOptionsItemSelected(item));

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate()) base.OnBackPressed();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // In this stub every added fragment receives every result, not just the fragment whose
            // request it answers.
            foreach (var f in SupportFragmentManager.Fragments) f.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnDismissListener
    {
        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public virtual void OnDismiss(IDialogInterface dialog) { }
        public void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();
        public virtual void Dismiss()
        {
            if (Dialog != null && Dialog.IsShowing) Dialog.Dismiss();
            else FragmentManager?.BeginTransaction().Remove(this).Commit();
        }

        internal override void PerformCreate(FragmentActivity activity, ViewGroup container)
        {
            Activity = activity;
            OnAttach(activity);
            OnCreate(null);
            Dialog = OnCreateDialog(null);
            var view = OnCreateView(LayoutInflater.From(activity), null, null);
            View = view;
            if (view != null) { Dialog.SetContentView(view); OnViewCreated(view, null); }
            OnActivityCreated(null);
            Dialog.SetOnDismissListener(this);
            Dialog.Show();
            OnStart();
        }

        internal override void PerformDestroy()
        {
            if (Dialog != null && Dialog.IsShowing) { Dialog.Dismiss(); return; }
            base.PerformDestroy();
        }

        void IDialogInterfaceOnDismissListener.OnDismiss(IDialogInterface dialog)
        {
            OnDismiss(dialog);
            FragmentManager?.Remove(this);
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar(toolbar);
        public override string Title { get => SupportActionBar?.Title ?? base.Title; set { if (SupportActionBar != null) SupportActionBar.Title = value; base.Title = value; } }
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly AndroidX.AppCompat.Widget.Toolbar toolbar;
        public ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { this.toolbar = toolbar; }
        public string Title { get => toolbar.Title; set => toolbar.Title = value; }
        public int Height => toolbar.Height;
    }

    /// <summary>An alert dialog: title, message, view and up to three buttons.</summary>
    public class AlertDialog : Dialog
    {
        internal readonly Dictionary<DialogButtonType, (string Text, Action<IDialogInterface, int> Handler)> Buttons = new Dictionary<DialogButtonType, (string, Action<IDialogInterface, int>)>();
        public AlertDialog(Context context) : base(context) { }
        public string Message { get; internal set; }
        public override bool PressButton(DialogButtonType which)
        {
            if (!Buttons.TryGetValue(which, out var button)) return false;
            button.Handler?.Invoke(this, (int)which);
            Dismiss();
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            protected readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetView(View view) { dialog.SetContentView(view); return this; }
            private Builder Button(DialogButtonType which, string text, Action<IDialogInterface, int> handler) { dialog.Buttons[which] = (text, handler); return this; }
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => Button(DialogButtonType.Positive, text, (d, w) => listener?.OnClick(d, w));
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => Button(DialogButtonType.Negative, text, (d, w) => listener?.OnClick(d, w));
            public Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => Button(DialogButtonType.Neutral, text, (d, w) => listener?.OnClick(d, w));
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, text, (d, w) => handler?.Invoke(d, new DialogClickEventArgs(w)));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, text, (d, w) => handler?.Invoke(d, new DialogClickEventArgs(w)));
            /// <summary>
            /// Returns the same dialog on each call, while Android's builder makes a new dialog
            /// every time.
            /// </summary>
            public AlertDialog Create() => dialog;
        }
    }
}

namespace Android.App
{
    public class AlertDialog : AndroidX.AppCompat.App.AlertDialog
    {
        public AlertDialog(Context context) : base(context) { }
        public new class Builder : AndroidX.AppCompat.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(context) { }
        }
    }
}

namespace Google.Android.Material.Dialog
{
    public class MaterialAlertDialogBuilder : AndroidX.AppCompat.App.AlertDialog.Builder
    {
        /// <summary>
        /// The theme override is ignored in this stub.
        /// </summary>
        public MaterialAlertDialogBuilder(Context context, int overrideThemeResId) : base(context) { }
    }
}
