// Stand-in for Java.Lang / Java.Util and the Xamarin runtime glue: plain managed objects.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Does nothing here; in Xamarin, Dispose releases the object's Java peer.
        /// </summary>
        public virtual void Dispose() { }
        /// <summary>
        /// A mismatch gives null here, whereas Xamarin's JavaCast throws InvalidCastException.
        /// </summary>
        public T JavaCast<T>() where T : class => this as T;
        public static implicit operator Object(string value) => new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(float value) => new Float(value);
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator bool(Object value) => ((Value<bool>)value).Item;
        public static explicit operator int(Object value) => ((Value<int>)value).Item;
        public static explicit operator float(Object value) => ((Value<float>)value).Item;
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
    public sealed class Float : Value<float> { public Float(float value) : base(value) { } }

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
        public Throwable(string message) : base(message) { }
        public void PrintStackTrace() => Android.Host.Phone.Log("W", "System.err", ToString());
    }
    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
