using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Snart.Threading
{
	
	// thread management class
	// functions like ThreadExecutorPoolFactory in Android
	public interface IThreadFactory
	{
		
		// produce a thread (do not start)
		Thread Spawn(System.Action a);
	}
	
	// executor class
	public interface IExecutor
	{
		// execute a task at a future time
		void Execute(System.Action a);
	}
	
	// executor service class
	// similar to android.os.Handle on Android (or rather, ThreadExecutorPool)
	public interface IExecutorService : IExecutor
	{
		// get shutdown status
		bool IsShutdown { get; }
		// get termination status
		bool IsTerminated { get; }
		
		// blocks thread until all terminate, shutdown request, or timeout
		bool AwaitTermination(TimeSpan timeout);

		// invoke actions and block for completion
		List<Task> InvokeAll(IEnumerable<System.Action> actions,
		  TimeSpan? timeout = null);
		  
		// invoke functions and block for completion
		List<Task<T>> InvokeAll<T>(IEnumerable<Func<T>> funcs,
		  TimeSpan? timeout = null);

		// invoke any action and block for completion of at least one task
		Task InvokeAny(IEnumerable<System.Action> actions,
		  TimeSpan? timeout = null);
		  
		// invoke any function and block for completion of at least one task
		Task<T> InvokeAny<T>(IEnumerable<Func<T>> funcs,
		  TimeSpan? timeout = null);
		  
		// request shutdown
		void Shutdown();
		
		// forcefully terminate all tasks (cancellation)
		List<Task> ShutdownNow();
		
		// submit an action
		Task Submit(System.Action action);
		
		// submit a function
		Task<T> Submit<T>(Func<T> func);
	}
	
	// the default thread factory
	internal class DefaultThreadFactory : IThreadFactory
	{
		// the pool thread number
		protected uint __nrPool;
		// the thread number
		protected uint __nrThread;

		// the object for locking
		protected readonly object __lock;
		
		// create a default pool
		public DefaultThreadFactory()
		{
			__nrPool = 0;
			__nrThread = 0;
			
			__lock = new object();
		}

		/// <summary>
		/// These are read without the lock, so they can lag a concurrent Spawn.
		/// </summary>
		public uint PoolNumber =>__nrPool;
		public uint ThreadNumber => __nrThread;

		// increment the pool number and reset thread number
		public void IncrementPoolNumber()
		{
			lock (__lock)
			{
				// Thread numbers restart at 0 under the new pool number.
				__nrPool += 1;
				__nrThread = 0;
			}
		}
		
		public Thread Spawn(System.Action a)
		{
			Thread th;
			
			// The lock keeps naming and incrementing together, so concurrent calls never share a
			// name: pool-0-thread-0, then pool-0-thread-1.
			lock (__lock)
			{
				// The thread is returned unstarted.
				th = new Thread(new ThreadStart(a))
				{
					Name = $"pool-{__nrPool}-thread-{__nrThread}"
				};
				
				__nrThread += 1;
			}
			
			return th;
		}
	}
	
	// main executors class
	public static class Executors
	{
		// the default thread factory, just a static reference to Internal.ThreadFactory
		public static IThreadFactory DefaultFactory => Internal.ThreadFactory;
		
		// the default executor service, just a static reference to Internal.ExecutorService
		public static IExecutorService ThreadPoolExecutorService => Internal.ExecutorService;
	}
	
	// a completely managed executor service
	internal class ThreadPoolExecutorService : IExecutorService
	{
		
		// not implemented: always false
		public bool IsShutdown => false;
				
		// not implemented: always false
		public bool IsTerminated => false;
		
		// not supported, throws exception
		public bool AwaitTermination(TimeSpan timeout) =>
		  throw new NotSupportedException();

		// execute a task
		public void Execute(System.Action a) => Task.Run(a);

		// run all tasks and block
		public List<Task> InvokeAll(IEnumerable<System.Action> actions,
		  TimeSpan? timeout = null)
		{
			// Every task is started before any waiting, so they all run concurrently.
			var ts = new List<Task>();
			
			foreach (var a in actions) {
				ts.Add(Task.Run(a));
			}
			
			// On timeout the list is returned with tasks that may still be running. If any task
			// faulted, WaitAll throws AggregateException.
			Task.WaitAll(ts.ToArray(), ThreadingUtils.DefaultWait(timeout));
			
			return ts;
		}
		
		// run all tasks and block
		public List<Task<T>> InvokeAll<T>(IEnumerable<Func<T>> funcs,
		  TimeSpan? timeout = null)
		{
			var ts = new List<Task<T>>();
			
			foreach (var f in funcs) {
				ts.Add(Task.Run(f));
			}

			// List<Task<T>>.ToArray gives Task<T>[], which array covariance lets stand as Task[].
			Task[] all = ts.ToArray();
			
			Task.WaitAll(all, ThreadingUtils.DefaultWait(timeout));
			
			return ts;
		}
		
		// run any task and block
		public Task InvokeAny(IEnumerable<System.Action> actions,
		  TimeSpan? timeout = null)
		{
			var ts = new List<Task>();
			
			foreach (var f in actions) {
				ts.Add(Task.Run(f));
			}

			// WaitAny returns -1 on timeout, which is signalled with TimeoutException. An empty
			// sequence makes WaitAny throw ArgumentException.
			var completed = Task.WaitAny(ts.ToArray(), ThreadingUtils.DefaultWait(timeout));
			if (completed < 0) throw new TimeoutException();
			
			return ts[completed];
		}

		// run any task and block
		public Task<T> InvokeAny<T>(IEnumerable<Func<T>> funcs,
		  TimeSpan? timeout = null)
		{
			var ts = new List<Task<T>>();
			
			foreach (var f in funcs) {
				ts.Add(Task.Run(f));
			}

			Task[] all = ts.ToArray();
			
			// The timeout and empty-input behaviour matches the non-generic InvokeAny.
			var completed = Task.WaitAny(all, ThreadingUtils.DefaultWait(timeout));
			if (completed < 0) throw new TimeoutException();
			
			return ts[completed];
		}

		// not supported, throws exception
		public void Shutdown() => throw new NotSupportedException();
		
		// not supported, throws exception
		public List<Task> ShutdownNow() => throw new NotSupportedException();
		
		// submit an Action
		public Task Submit(System.Action action) => Task.Run(action);

		// submit a Func
		public Task<T> Submit<T>(Func<T> func) => Task.Run(func);
	}
}
