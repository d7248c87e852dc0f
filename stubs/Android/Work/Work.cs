// Stand-in for AndroidX WorkManager and futures: keeps enqueued requests (in the data folder, as WorkManager keeps its
// database) and runs their workers when the Device says work is due.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using Google.Common.Util.Concurrent;
using Newtonsoft.Json;

namespace Google.Common.Util.Concurrent
{
    public interface IListenableFuture
    {
        bool IsDone { get; }
        Java.Lang.Object Get();
    }
}

namespace AndroidX.Concurrent.Futures
{
    public sealed class CallbackToFutureAdapter
    {
        public interface IResolver { Java.Lang.Object AttachCompleter(Completer completer); }

        public sealed class Completer : Java.Lang.Object
        {
            internal readonly Future Future = new Future();
            public bool Set(Java.Lang.Object value) => Future.Done.TrySetResult(value);
        }

        public static IListenableFuture GetFuture(IResolver resolver)
        {
            var completer = new Completer();
            try { resolver.AttachCompleter(completer); }
            catch (Exception ex) { completer.Future.Done.TrySetException(ex); }
            return completer.Future;
        }

        internal sealed class Future : Java.Lang.Object, IListenableFuture
        {
            internal readonly TaskCompletionSource<Java.Lang.Object> Done = new TaskCompletionSource<Java.Lang.Object>(TaskCreationOptions.RunContinuationsAsynchronously);
            public bool IsDone => Done.Task.IsCompleted;
            /// <summary>
            /// A failed future rethrows the worker's own exception here. Java's Future.get wraps it
            /// in an ExecutionException.
            /// </summary>
            public Java.Lang.Object Get() => Done.Task.GetAwaiter().GetResult();
        }
    }
}

namespace AndroidX.Work
{
    public enum ExistingWorkPolicy { Replace, Keep, Append }
    public enum ExistingPeriodicWorkPolicy { Keep }
    public enum NetworkType { NotRequired, Connected }

    public sealed class Data : Java.Lang.Object
    {
        public static readonly Data Empty = new Data(new Dictionary<string, object>());
        internal readonly Dictionary<string, object> Values;
        internal Data(Dictionary<string, object> values) { Values = values; }
        /// <summary>
        /// Any stored number is converted, which also covers ints that come back from the JSON file
        /// as longs. AndroidX's getInt returns the default unless the value is an Integer.
        /// </summary>
        public int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) ? Convert.ToInt32(v) : defaultValue;

        public sealed class Builder : Java.Lang.Object
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();
            public Builder PutInt(string key, int value) { values[key] = value; return this; }
            public Data Build() => new Data(new Dictionary<string, object>(values));
        }
    }

    public sealed class Constraints : Java.Lang.Object
    {
        public NetworkType RequiredNetworkType { get; private set; } = NetworkType.NotRequired;

        public sealed class Builder : Java.Lang.Object
        {
            private readonly Constraints constraints = new Constraints();
            public Builder SetRequiredNetworkType(NetworkType type) { constraints.RequiredNetworkType = type; return this; }
            /// <summary>
            /// Build hands back the same instance, so later calls on this builder change
            /// Constraints that were already built. AndroidX builds a new object each time.
            /// </summary>
            public Constraints Build() => constraints;
        }
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        internal Type Worker;
        internal Data Input = Data.Empty;
        internal Constraints Constraints = new Constraints();
        internal TimeSpan Interval;

        public abstract class Builder<TBuilder, TRequest> : Java.Lang.Object where TBuilder : Builder<TBuilder, TRequest> where TRequest : WorkRequest, new()
        {
            protected readonly TRequest Request = new TRequest();
            protected Builder(Type workerClass) { Request.Worker = workerClass; }
            public TBuilder SetConstraints(Constraints constraints) { Request.Constraints = constraints; return (TBuilder)this; }
            public TBuilder SetInputData(Data data) { Request.Input = data; return (TBuilder)this; }
            public TRequest Build() => Request;
        }
    }

    public sealed class OneTimeWorkRequest : WorkRequest
    {
        public sealed class Builder : Builder<Builder, OneTimeWorkRequest>
        {
            public Builder(Type workerClass) : base(workerClass) { }
        }
    }

    public sealed class PeriodicWorkRequest : WorkRequest
    {
        private static readonly TimeSpan MinPeriodicInterval = TimeSpan.FromMinutes(15);

        public sealed class Builder : Builder<Builder, PeriodicWorkRequest>
        {
            public Builder(Type workerClass, TimeSpan repeatInterval) : base(workerClass) { Request.Interval = repeatInterval < MinPeriodicInterval ? MinPeriodicInterval : repeatInterval; }
        }
    }

    public sealed class WorkerParameters : Java.Lang.Object
    {
        internal WorkerParameters(Data inputData) { InputData = inputData; }
        public Data InputData { get; }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        private readonly WorkerParameters parameters;
        protected ListenableWorker(Context appContext, WorkerParameters workerParams) { ApplicationContext = appContext; parameters = workerParams; }
        public Context ApplicationContext { get; }
        public Data InputData => parameters.InputData;
        public abstract IListenableFuture StartWork();
        public virtual void OnStopped() { }

        public sealed class Result : Java.Lang.Object
        {
            private readonly string kind;
            private Result(string kind) { this.kind = kind; }
            public static Result InvokeSuccess() => new Result("Success");
            public static Result InvokeFailure() => new Result("Failure");
            public override string ToString() => kind;
        }
    }

    /// <summary>One enqueued request as WorkManager's database keeps it.</summary>
    internal sealed class WorkSpec
    {
        public string Name;
        public string Worker;
        public long IntervalMinutes;
        public Dictionary<string, object> Input;
    }

    public sealed class WorkManager : Java.Lang.Object
    {
        /// <summary>
        /// A worker is stopped after 60 seconds here. WorkManager allows about ten minutes of
        /// execution.
        /// </summary>
        private static readonly TimeSpan WorkerTimeout = TimeSpan.FromSeconds(60);
        private static readonly PerBoot<WorkManager> instance = new PerBoot<WorkManager>(() => new WorkManager());
        private readonly string file = Path.Combine(Phone.DataDir, "databases", "androidx.work.workdb.json");
        private readonly List<WorkSpec> specs;

        private WorkManager() { specs = File.Exists(file) ? JsonConvert.DeserializeObject<List<WorkSpec>>(File.ReadAllText(file)) : new List<WorkSpec>(); }
        internal static WorkManager Instance => instance.Value;
        public static WorkManager GetInstance(Context context) => Instance;

        public void EnqueueUniqueWork(string uniqueWorkName, ExistingWorkPolicy policy, OneTimeWorkRequest request) => Add(uniqueWorkName, request, policy);
        public void EnqueueUniquePeriodicWork(string uniqueWorkName, ExistingPeriodicWorkPolicy policy, PeriodicWorkRequest request) =>
            Add(uniqueWorkName, request, policy == ExistingPeriodicWorkPolicy.Keep ? ExistingWorkPolicy.Keep : ExistingWorkPolicy.Replace);

        private void Add(string name, WorkRequest request, ExistingWorkPolicy policy)
        {
            lock (specs)
            {
                bool exists = name != null && specs.Any(s => s.Name == name);
                if (exists && policy == ExistingWorkPolicy.Keep) return;
                // Append only adds a second independent spec, which runs in list order whatever
                // the first one's result. In WorkManager, appended work waits for the existing
                // work and fails if that work fails.
                if (exists && policy != ExistingWorkPolicy.Append) specs.RemoveAll(s => s.Name == name);
                // Constraints are not stored, so work runs whenever RunEnqueued is called, with or
                // without a network. WorkManager holds the work back until its constraints are
                // met.
                specs.Add(new WorkSpec { Name = name, Worker = request.Worker.FullName, IntervalMinutes = (long)request.Interval.TotalMinutes, Input = request.Input.Values });
                Save();
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(specs, Formatting.Indented));
        }

        /// <summary>Runs every enqueued request once (periodic ones are due whenever the Device says so); a line per run.</summary>
        internal string RunEnqueued()
        {
            List<WorkSpec> due;
            lock (specs) due = specs.ToList();
            if (due.Count == 0) return "no work enqueued";
            var lines = new List<string>();
            foreach (var spec in due)
            {
                var result = Run(spec);
                lines.Add($"{spec.Worker.Split('.').Last()}: {result}");
                lock (specs)
                {
                    if (spec.IntervalMinutes == 0 && result != "Retry") specs.Remove(spec);
                    Save();
                }
            }
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>Creates the worker, starts it and waits for its future, pumping the UI thread meanwhile.</summary>
        private static string Run(WorkSpec spec)
        {
            var type = Phone.AppAssembly.GetType(spec.Worker);
            if (type == null) return "Failure (no class " + spec.Worker + ")";
            Interlocked.Increment(ref Phone.Busy);
            try
            {
                var worker = (ListenableWorker)Activator.CreateInstance(type, Phone.Application, new WorkerParameters(new Data(spec.Input)));
                var future = worker.StartWork();
                var end = DateTime.UtcNow + WorkerTimeout;
                while (!future.IsDone && DateTime.UtcNow < end) Phone.Ui.Pump(TimeSpan.FromMilliseconds(20));
                if (!future.IsDone) { worker.OnStopped(); return "Failure (stopped after " + WorkerTimeout.TotalSeconds + " s)"; }
                return future.Get() is ListenableWorker.Result result ? result.ToString() : "Failure";
            }
            catch (Exception ex)
            {
                Phone.Log("E", "WM-WorkerWrapper", $"Work [ {spec.Worker} ] failed: {(ex as System.Reflection.TargetInvocationException)?.InnerException ?? ex}");
                return "Failure";
            }
            finally
            {
                Interlocked.Decrement(ref Phone.Busy);
                Phone.Ui.Pump(TimeSpan.Zero);
            }
        }
    }

    /// <summary>State that belongs to one boot of the phone (a new Phone.Application starts it afresh).</summary>
    internal sealed class PerBoot<T> where T : class
    {
        private readonly Func<T> make;
        private object application;
        private T value;
        public PerBoot(Func<T> make) { this.make = make; }
        public T Value
        {
            get { lock (this) { if (application != Phone.Application) { application = Phone.Application; value = make(); } return value; } }
        }
    }
}
