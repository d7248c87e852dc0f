// Stand-in for MvvmLight (GalaSoft.MvvmLight): observable objects, relay commands, SimpleIoc, and the Android
// binding helpers (SetBinding that follows the source path's property changes, GetAdapter over a list or collection).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Host;
using Android.Views;
using Android.Widget;

namespace GalaSoft.MvvmLight
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// MvvmLight's ViewModelBase adds members such as Cleanup, MessengerInstance and
    /// IsInDesignMode, but this one adds nothing to ObservableObject.
    /// </summary>
    public abstract class ViewModelBase : ObservableObject { }
}

namespace GalaSoft.MvvmLight.Command
{
    /// <summary>
    /// Unlike MvvmLight's RelayCommand and RelayCommand&lt;T&gt;, neither command class here
    /// implements ICommand, and neither has a CanExecuteChanged event or a RaiseCanExecuteChanged
    /// method.
    /// </summary>
    public class RelayCommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;
        public RelayCommand(Action execute, Func<bool> canExecute = null) { this.execute = execute ?? throw new ArgumentNullException(nameof(execute)); this.canExecute = canExecute; }
        public bool CanExecute(object parameter) => canExecute == null || canExecute();
        public virtual void Execute(object parameter) { if (CanExecute(parameter)) execute(); }
    }

    public class RelayCommand<T>
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null) { this.execute = execute ?? throw new ArgumentNullException(nameof(execute)); this.canExecute = canExecute; }

        public bool CanExecute(object parameter)
        {
            if (canExecute == null) return true;
            if (parameter == null || parameter is T) return canExecute(parameter == null ? default : (T)parameter);
            return false;
        }

        public virtual void Execute(object parameter)
        {
            var value = parameter;
            if (parameter != null && !(parameter is T) && parameter is IConvertible) value = Convert.ChangeType(parameter, typeof(T), null);
            if (CanExecute(value)) execute(value == null ? default : (T)value);
        }
    }
}

namespace GalaSoft.MvvmLight.Ioc
{
    /// <summary>A container of singletons: each registered class is made once, its constructor's parameters resolved from the container.</summary>
    public class SimpleIoc : CommonServiceLocator.IServiceLocator
    {
        private readonly Dictionary<Type, Type> classes = new Dictionary<Type, Type>();
        /// <summary>
        /// Nothing in this stub fills factories, so only classes registered by type can be
        /// resolved. MvvmLight's SimpleIoc also has Register overloads that take a factory.
        /// </summary>
        private readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        public static SimpleIoc Default { get; } = new SimpleIoc();

        public void Register<TClass>() where TClass : class => Register<TClass, TClass>();
        public void Register<TInterface, TClass>() where TInterface : class where TClass : class, TInterface
        {
            lock (classes)
            {
                if (classes.TryGetValue(typeof(TInterface), out var known) && known == typeof(TClass)) return;
                if (classes.ContainsKey(typeof(TInterface)) || factories.ContainsKey(typeof(TInterface))) throw new InvalidOperationException("There is already a class registered for " + typeof(TInterface).FullName);
                classes[typeof(TInterface)] = typeof(TClass);
            }
        }
        public void Unregister<TClass>() where TClass : class { lock (classes) { classes.Remove(typeof(TClass)); factories.Remove(typeof(TClass)); instances.Remove(typeof(TClass)); } }

        public object GetInstance(Type serviceType)
        {
            lock (classes)
            {
                if (instances.TryGetValue(serviceType, out var existing)) return existing;
                object made;
                if (factories.TryGetValue(serviceType, out var factory)) made = factory();
                else if (classes.TryGetValue(serviceType, out var type))
                {
                    // This takes the constructor with the fewest parameters. MvvmLight's SimpleIoc
                    // instead uses the single public constructor or the one marked
                    // PreferredConstructor, and it throws an ActivationException when there are
                    // several and none is marked.
                    var ctor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).First();
                    made = ctor.Invoke(ctor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray());
                }
                else throw new CommonServiceLocator.ActivationException("Type not found in cache: " + serviceType.FullName);
                instances[serviceType] = made;
                return made;
            }
        }
        public object GetService(Type serviceType) => GetInstance(serviceType);
        /// <summary>
        /// The key is ignored here, so every key gives the one instance made for the type.
        /// MvvmLight's SimpleIoc keeps a separate instance for each key.
        /// </summary>
        public object GetInstance(Type serviceType, string key) => GetInstance(serviceType);
        public IEnumerable<object> GetAllInstances(Type serviceType) { lock (classes) return instances.Where(i => serviceType.IsInstanceOfType(i.Value)).Select(i => i.Value).ToList(); }
        public TService GetInstance<TService>() => (TService)GetInstance(typeof(TService));
        public TService GetInstance<TService>(string key) => (TService)GetInstance(typeof(TService));
        public IEnumerable<TService> GetAllInstances<TService>() => GetAllInstances(typeof(TService)).Cast<TService>();
    }
}

namespace GalaSoft.MvvmLight.Helpers
{
    /// <summary>
    /// OneWay, which MvvmLight's BindingMode has, is missing here. Default acts one way: it hooks
    /// the source but not the target.
    /// </summary>
    public enum BindingMode { Default = 0, OneTime = 1, TwoWay = 3 }

    public abstract class Binding
    {
        public BindingMode Mode { get; protected set; }
        public abstract void Detach();
        public abstract void ForceUpdateValueFromSourceToTarget();
        public abstract void ForceUpdateValueFromTargetToSource();

        /// <summary>Runs on the UI thread: now when already there (or no phone is booted), else posted to its queue.</summary>
        internal static void OnUi(Action action)
        {
            var ui = Phone.Ui;
            if (ui == null || Thread.CurrentThread == ui.Thread) action(); else ui.Post(_ => action(), null);
        }
    }

    /// <summary>A member path such as () => Vm.ActualSegment.Address.AddressString: a root, then members read one after another.</summary>
    internal sealed class PropertyPath
    {
        private readonly Func<object> root;
        private readonly MemberInfo[] members;
        public PropertyPath(LambdaExpression expression)
        {
            var body = expression.Body;
            while (body is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked)) body = u.Operand;
            var chain = new List<MemberInfo>();
            while (body is MemberExpression m) { chain.Insert(0, m.Member); body = m.Expression; }
            if (chain.Count == 0) throw new ArgumentException("A binding needs a property path: " + expression);
            if (body == null) root = () => null;
            else if (body is ConstantExpression c) root = () => c.Value;
            else { var compiled = Expression.Lambda<Func<object>>(Expression.Convert(body, typeof(object))).Compile(); root = compiled; }
            members = chain.ToArray();
        }
        public string Leaf => members[^1].Name;

        private static object Get(MemberInfo member, object owner) => member is PropertyInfo p ? p.GetValue(owner) : ((FieldInfo)member).GetValue(owner);
        private static bool IsStatic(MemberInfo member) => member is PropertyInfo p ? p.GetMethod.IsStatic : ((FieldInfo)member).IsStatic;

        /// <summary>The objects that own each member (null where the path breaks); complete is false when an owner is missing.</summary>
        public object[] Owners(out bool complete)
        {
            var owners = new object[members.Length];
            object current = root();
            complete = true;
            for (int i = 0; i < members.Length; i++)
            {
                if (current == null && !IsStatic(members[i])) { complete = false; break; }
                owners[i] = current;
                if (i < members.Length - 1) current = Get(members[i], current);
            }
            return owners;
        }

        public bool TryGet(out object value)
        {
            var owners = Owners(out var complete);
            value = complete ? Get(members[^1], owners[^1]) : null;
            return complete;
        }

        public void Set(object value)
        {
            var owners = Owners(out var complete);
            if (!complete) return;
            if (members[^1] is PropertyInfo p) p.SetValue(owners[^1], value); else ((FieldInfo)members[^1]).SetValue(owners[^1], value);
        }

        /// <summary>Listens to PropertyChanged of every owner along the path for the member read from it; returns the unhooking.</summary>
        public Action Hook(Action changed)
        {
            var owners = Owners(out _);
            var undo = new List<Action>();
            for (int i = 0; i < members.Length; i++)
            {
                if (!(owners[i] is INotifyPropertyChanged source)) continue;
                var name = members[i].Name;
                PropertyChangedEventHandler handler = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) changed(); };
                source.PropertyChanged += handler;
                undo.Add(() => source.PropertyChanged -= handler);
            }
            return () => undo.ForEach(u => u());
        }
    }

    /// <summary>Keeps a target property (or a callback) up to date with a source path; TwoWay also writes the target's changes back.</summary>
    public class Binding<TSource, TTarget> : Binding
    {
        private readonly PropertyPath source, target;
        private Func<TSource, TTarget> toTarget;
        private Action unhookSource, unhookTarget;
        private bool detached, updating;

        public TSource FallbackValue { get; set; }
        public TSource TargetNullValue { get; set; }
        public TSource Value { get; private set; }
        public event EventHandler ValueChanged;

        public Binding(Expression<Func<TSource>> sourcePropertyExpression, Expression<Func<TTarget>> targetPropertyExpression, BindingMode mode, TSource fallbackValue, TSource targetNullValue)
        {
            source = new PropertyPath(sourcePropertyExpression);
            target = targetPropertyExpression == null ? null : new PropertyPath(targetPropertyExpression);
            Mode = mode;
            FallbackValue = fallbackValue;
            TargetNullValue = targetNullValue;
            if (mode != BindingMode.OneTime) HookSource();
            if (mode == BindingMode.TwoWay && target != null) HookTarget();
            Update();
        }

        private void HookSource() => unhookSource = source.Hook(() => OnUi(() => { if (detached) return; unhookSource?.Invoke(); HookSource(); Update(); }));

        private void HookTarget()
        {
            var owners = target.Owners(out var complete);
            if (!complete) return;
            var owner = owners[^1];
            Action back = () => OnUi(() => { if (!detached && !updating) ForceUpdateValueFromTargetToSource(); });
            if (owner is INotifyPropertyChanged inpc)
            {
                PropertyChangedEventHandler h = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == target.Leaf) back(); };
                inpc.PropertyChanged += h; unhookTarget = () => inpc.PropertyChanged -= h;
            }
            else if (owner is CompoundButton button && target.Leaf == nameof(CompoundButton.Checked))
            {
                EventHandler<CompoundButton.CheckedChangeEventArgs> h = (s, e) => back();
                button.CheckedChange += h; unhookTarget = () => button.CheckedChange -= h;
            }
            else if (owner is TextView text && target.Leaf == nameof(TextView.Text))
            {
                EventHandler<Android.Text.TextChangedEventArgs> h = (s, e) => back();
                text.TextChanged += h; unhookTarget = () => text.TextChanged -= h;
            }
        }

        private void Update()
        {
            if (detached) return;
            Value = !source.TryGet(out var raw) ? FallbackValue : raw == null ? TargetNullValue : (TSource)raw;
            if (target != null && TryConvert(Value, out var converted))
            {
                updating = true;
                try { target.Set(converted); } finally { updating = false; }
            }
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool TryConvert(TSource value, out TTarget converted)
        {
            converted = default;
            if (toTarget != null) { converted = toTarget(value); return true; }
            if (value == null || value is TTarget) { converted = value == null ? default : (TTarget)(object)value; return true; }
            if (typeof(TTarget) == typeof(string)) { converted = (TTarget)(object)Convert.ToString(value); return true; }
            try { converted = (TTarget)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(TTarget)) ?? typeof(TTarget)); return true; }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException) { return false; }
        }

        /// <summary>
        /// MvvmLight's Binding also has ConvertTargetToSource and WhenSourceChanges. Here this is
        /// the only converter, and TwoWay writes back to the source through a direct cast, ToString
        /// or Convert.ChangeType.
        /// </summary>
        public Binding<TSource, TTarget> ConvertSourceToTarget(Func<TSource, TTarget> convert) { toTarget = convert; ForceUpdateValueFromSourceToTarget(); return this; }

        public override void ForceUpdateValueFromSourceToTarget() => Update();

        public override void ForceUpdateValueFromTargetToSource()
        {
            if (detached || target == null || !target.TryGet(out var raw)) return;
            var value = raw == null ? default : (TTarget)raw;
            object back = value is TSource s ? s : typeof(TSource) == typeof(string) ? Convert.ToString(value) : Convert.ChangeType(value, typeof(TSource));
            source.Set(back);
        }

        public override void Detach()
        {
            detached = true;
            unhookSource?.Invoke(); unhookSource = null;
            unhookTarget?.Invoke(); unhookTarget = null;
        }
    }

    /// <summary>
    /// Neither overload uses its source argument, and the first also ignores its target argument,
    /// so each path's root comes from its own expression. MvvmLight passes these objects on to the
    /// Binding it creates.
    /// </summary>
    public static class BindingExtensions
    {
        /// <summary>Binds the source path (read from the object it is set on) to the target's property.</summary>
        public static Binding<TSource, TTarget> SetBinding<TSource, TTarget>(this object source, Expression<Func<TSource>> sourcePropertyExpression, object target,
            Expression<Func<TTarget>> targetPropertyExpression, BindingMode mode = BindingMode.Default, TSource fallbackValue = default, TSource targetNullValue = default) =>
            new Binding<TSource, TTarget>(sourcePropertyExpression, targetPropertyExpression, mode, fallbackValue, targetNullValue);

        public static Binding<TSource, TTarget> SetBinding<TSource, TTarget>(this object source, Expression<Func<TSource>> sourcePropertyExpression,
            Expression<Func<TTarget>> targetPropertyExpression, BindingMode mode = BindingMode.Default, TSource fallbackValue = default, TSource targetNullValue = default) =>
            new Binding<TSource, TTarget>(sourcePropertyExpression, targetPropertyExpression, mode, fallbackValue, targetNullValue);
    }

    /// <summary>What a Java-side adapter hands out for a managed item (Xamarin's JavaObject): the item is in Instance.</summary>
    public sealed class JavaObjectHolder : Java.Lang.Object
    {
        public JavaObjectHolder(object instance) { Instance = instance; }
        public object Instance { get; }
    }

    /// <summary>A list adapter over a list or collection whose rows come from a template delegate; follows the collection's changes.</summary>
    public class ObservableAdapter<T> : BaseAdapter<T>
    {
        private IList<T> dataSource;
        public Func<int, T, View, View> GetTemplateDelegate { get; set; }

        public IList<T> DataSource
        {
            get => dataSource;
            set
            {
                if (dataSource is INotifyCollectionChanged oldList) oldList.CollectionChanged -= OnCollectionChanged;
                dataSource = value;
                if (dataSource is INotifyCollectionChanged newList) newList.CollectionChanged += OnCollectionChanged;
                Binding.OnUi(NotifyDataSetChanged);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Binding.OnUi(NotifyDataSetChanged);

        public override int Count => dataSource?.Count ?? 0;
        public override T this[int position] => dataSource[position];
        public override long GetItemId(int position) => position;
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object ?? new JavaObjectHolder(this[position]);
        public override View GetView(int position, View convertView, ViewGroup parent) => GetTemplateDelegate?.Invoke(position, dataSource[position], convertView);
    }

    public static class ExtensionsAndroid
    {
        public static ObservableAdapter<T> GetAdapter<T>(this IList<T> list, Func<int, T, View, View> getTemplateDelegate) =>
            new ObservableAdapter<T> { DataSource = list, GetTemplateDelegate = getTemplateDelegate };
    }
}
