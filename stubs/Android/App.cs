// Stand-in for Android.App: the application, activities with their lifecycle, dialogs and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Label { get; set; }
        public string Name { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; internal set; }
    }

    public class ContextThemeWrapper : ContextWrapper { }

    public class Activity : ContextThemeWrapper
    {
        private string title;
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public bool IsResumed { get; private set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public Menu OptionsMenu { get; private set; }
        public virtual string Title { get => title; set => title = value; }
        public MenuInflater MenuInflater => new MenuInflater(this);
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public ViewGroup Content { get; private set; }

        public void SetContentView(int layoutResId) { Content = new Android.Widget.FrameLayout(this); LayoutInflater.Inflate(layoutResId, Content, true); Attach(); }
        public void SetContentView(View view) { Content = new Android.Widget.FrameLayout(this); Content.AddView(view); Attach(); }
        private void Attach() { Content.Parent = Window.DecorRoot; Window.DecorView = Content; }
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById(id) as T;
        /// <summary>
        /// Always queued, even when called on the UI thread, whereas Android runs the action at
        /// once in that case.
        /// </summary>
        public void RunOnUiThread(Action action) => Phone.Ui.Post(_ => action(), null);
        public virtual void Finish() { IsFinishing = true; Phone.Ui.Post(_ => FinishNow(), null); }
        public void InvalidateOptionsMenu() => OptionsMenu = null;
        public void RequestPermissions(string[] permissions, int requestCode) => Phone.RequestPermissions(this, permissions, requestCode);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRestart() { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        // The lifecycle as the system drives it.
        internal protected virtual void DispatchCreate() { OnCreate(null); }
        internal protected virtual void DispatchStart() { OnStart(); }
        internal protected virtual void DispatchResume() { OnResume(); OnPostResume(); }
        internal protected virtual void DispatchPause() { OnPause(); }
        internal protected virtual void DispatchStop() { OnStop(); }
        internal protected virtual void DispatchDestroy() { OnDestroy(); }
        internal protected virtual bool DispatchOptionsItemSelected(IMenuItem item) => OnOptionsItemSelected(item);
        internal protected virtual void DispatchCreateOptionsMenu(Menu menu) => OnCreateOptionsMenu(menu);

        public bool IsStopped { get; private set; }
        public void PerformCreate() { DispatchCreate(); DispatchStart(); PerformResume(); }
        public void PerformResume()
        {
            if (IsResumed) return;
            if (IsStopped) { IsStopped = false; OnRestart(); DispatchStart(); }
            IsResumed = true;
            DispatchResume();
        }
        public void PerformPause() { if (!IsResumed) return; IsResumed = false; DispatchPause(); }
        public void PerformStop() { PerformPause(); if (IsStopped) return; IsStopped = true; DispatchStop(); }

        /// <summary>Builds the options menu as the action bar shows it.</summary>
        public Menu GetOptionsMenu()
        {
            if (OptionsMenu == null) { OptionsMenu = new Menu(); DispatchCreateOptionsMenu(OptionsMenu); }
            return OptionsMenu;
        }
        public bool SelectOptionsItem(IMenuItem item) => DispatchOptionsItemSelected(item);

        public void FinishNow()
        {
            if (IsDestroyed) return;
            IsFinishing = true;
            bool wasCurrent = Phone.CurrentActivity == this;
            PerformStop();
            DispatchDestroy();
            IsDestroyed = true;
            Phone.Activities.Remove(this);
            foreach (var d in Phone.Dialogs.Where(d => d.Context == this).ToList()) Phone.Dialogs.Remove(d);
            if (wasCurrent) Phone.CurrentActivity?.PerformResume();
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private readonly List<IDialogInterfaceOnDismissListener> dismissListeners = new List<IDialogInterfaceOnDismissListener>();
        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public Window Window { get; } = new Window();
        public View ContentView { get; private set; }
        public string Title { get; private set; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        public void SetContentView(View view) { ContentView = view; view.Parent = Window.DecorRoot; }
        public void SetTitle(string title) => Title = title;
        /// <summary>
        /// Ignored here; Android dismisses a dialog on an outside touch when this is set.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }
        /// <summary>
        /// Adds to a list, so every listener set fires on dismiss; Android's Dialog keeps only the
        /// last listener set.
        /// </summary>
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListeners.Add(listener);
        public virtual void Show()
        {
            if (IsShowing) return;
            // OnCreate runs on every show here, while Android's Dialog calls it only the first
            // time the dialog is shown.
            OnCreate(null);
            IsShowing = true;
            Phone.Dialogs.Add(this);
            OnStart();
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Phone.Dialogs.Remove(this);
            foreach (var l in dismissListeners.ToList()) l.OnDismiss(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        /// <summary>The dialog's button of that kind, if it has one (alert dialogs).</summary>
        public virtual bool PressButton(DialogButtonType which) => false;
    }
}
