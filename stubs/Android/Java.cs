// Stand-in for Java.Lang / Java.Util and the Xamarin runtime glue: plain managed objects.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public IntPtr Handle => IntPtr.Zero;
        public virtual void Dispose() { }
        public T JavaCast<T>() where T : class => this as T;
        public Class Class => Class.FromType(GetType());
        public static implicit operator Object(string value) => new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(double value) => new Double(value);
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator bool(Object value) => ((Value<bool>)value).Item;
        public static explicit operator int(Object value) => ((Value<int>)value).Item;
        public static explicit operator long(Object value) => ((Value<long>)value).Item;
        public static explicit operator float(Object value) => ((Value<float>)value).Item;
        public static explicit operator double(Object value) => ((Value<double>)value).Item;
    }

    public class Value<T> : Object
    {
        public T Item { get; }
        public Value(T item) { Item = item; }
        public override string ToString() => Convert.ToString(Item, System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Value<T> other && Equals(Item, other.Item);
        public override int GetHashCode() => Item?.GetHashCode() ?? 0;
    }

    public interface ICharSequence { }
    public sealed class String : Value<string>, ICharSequence { public String(string value) : base(value) { } }
    public sealed class Integer : Value<int> { public Integer(int value) : base(value) { } public int IntValue() => Item; public static implicit operator Integer(int value) => new Integer(value); }
    public sealed class Boolean : Value<bool> { public Boolean(bool value) : base(value) { } public bool BooleanValue() => Item; public static implicit operator Boolean(bool value) => new Boolean(value); }
    public sealed class Float : Value<float> { public Float(float value) : base(value) { } public float FloatValue() => Item; }
    public sealed class Long : Value<long> { public Long(long value) : base(value) { } public long LongValue() => Item; }
    public sealed class Double : Value<double> { public Double(double value) : base(value) { } public double DoubleValue() => Item; }

    public class Class : Object
    {
        public Type Type { get; }
        private Class(Type type) { Type = type; }
        public static Class FromType(Type type) => new Class(type);
        public string Name => Type.FullName;
        public override bool Equals(object obj) => obj is Class c && c.Type == Type;
        public override int GetHashCode() => Type.GetHashCode();
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public void PrintStackTrace() => Android.Host.Phone.Log("W", "System.err", ToString());
    }
    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }
    public class RuntimeException : Exception { public RuntimeException(string message) : base(message) { } }
    public class IllegalStateException : RuntimeException { public IllegalStateException(string message) : base(message) { } }

    public interface IRunnable { void Run(); }
    public class Runnable : Object, IRunnable
    {
        private readonly Action action;
        public Runnable(Action action) { this.action = action; }
        public void Run() => action();
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) { Name = name; }
        public string Name { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

    public enum GeneratedEnum { }

    public static class Extensions
    {
        public static T JavaCast<T>(this object instance) where T : class => instance as T;
    }

    public class JavaList<T> : List<T>
    {
        public JavaList() { }
        public JavaList(IEnumerable<T> items) : base(items) { }
    }
}
