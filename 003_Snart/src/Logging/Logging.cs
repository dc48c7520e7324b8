using System;
using System.Collections.Concurrent;

namespace Snart.Logging
{
	// logging filter levels
	public enum LogLevel : byte
	{
		/// <summary>
		/// Member order sets the numeric value, and a lower value means more severe. Log passes
		/// levels &lt;= the filter, so a FATAL_0 filter passes only FATAL_0, while TRACE_7 passes
		/// everything.
		/// </summary>
		FATAL_0,
		FATAL_1,
		FATAL_2,
		FATAL_3,
		FATAL_4,
		FATAL_5,
		FATAL_6,
		FATAL_7,
		
		ERR_0,
		ERR_1,
		ERR_2,
		ERR_3,
		ERR_4,
		ERR_5,
		ERR_6,
		ERR_7,
		
		WARN_0,
		WARN_1,
		WARN_2,
		WARN_3,
		WARN_4,
		WARN_5,
		WARN_6,
		WARN_7,
		
		INFO_0,
		INFO_1,
		INFO_2,
		INFO_3,
		INFO_4,
		INFO_5,
		INFO_6,
		INFO_7,
		
		DEBUG_0,
		DEBUG_1,
		DEBUG_2,
		DEBUG_3,
		DEBUG_4,
		DEBUG_5,
		DEBUG_6,
		DEBUG_7,
		
		TRACE_0,
		TRACE_1,
		TRACE_2,
		TRACE_3,
		TRACE_4,
		TRACE_5,
		TRACE_6,
		TRACE_7
	}
	
	
	// individual log entries
	public struct LogTuple : IEquatable<LogTuple>
	{
		public string Category;
		public LogLevel Level;
		public string Message;
		
		
		// the equals implementation is for "lossy logging"
		// the idea is to not repeat duplicate log messages, if they are contiguously logged
		public bool Equals(LogTuple other) =>
		  ((Category == other.Category) &&
		   (Level == other.Level) &&
		   (Message == other.Message));
		   
		
		/// <summary>
		/// A null category prints as "NULL".
		/// </summary>
		public override string ToString() =>
		  $"[{LogUtils.LogLevelStr(Level)}]<{Category ?? "NULL"}> {Message}";
	}
	
	
	// logging utility functions
	public static class LogUtils
	{
		// get the string representation of the log level
		public static string LogLevelStr(LogLevel l)
		{
			// All eight sublevels of a group share one label. Values cast from outside the defined
			// range fall to default and print as their number.
			switch (l) {
				case LogLevel.FATAL_0:
				case LogLevel.FATAL_1:
				case LogLevel.FATAL_2:
				case LogLevel.FATAL_3:
				case LogLevel.FATAL_4:
				case LogLevel.FATAL_5:
				case LogLevel.FATAL_6:
				case LogLevel.FATAL_7:
					return "FATAL";
					
				case LogLevel.ERR_0:
				case LogLevel.ERR_1:
				case LogLevel.ERR_2:
				case LogLevel.ERR_3:
				case LogLevel.ERR_4:
				case LogLevel.ERR_5:
				case LogLevel.ERR_6:
				case LogLevel.ERR_7:
					return "ERR";
					
				case LogLevel.WARN_0:
				case LogLevel.WARN_1:
				case LogLevel.WARN_2:
				case LogLevel.WARN_3:
				case LogLevel.WARN_4:
				case LogLevel.WARN_5:
				case LogLevel.WARN_6:
				case LogLevel.WARN_7:
					return "WARN";
					
				case LogLevel.INFO_0:
				case LogLevel.INFO_1:
				case LogLevel.INFO_2:
				case LogLevel.INFO_3:
				case LogLevel.INFO_4:
				case LogLevel.INFO_5:
				case LogLevel.INFO_6:
				case LogLevel.INFO_7:
					return "INFO";
					
				case LogLevel.DEBUG_0:
				case LogLevel.DEBUG_1:
				case LogLevel.DEBUG_2:
				case LogLevel.DEBUG_3:
				case LogLevel.DEBUG_4:
				case LogLevel.DEBUG_5:
				case LogLevel.DEBUG_6:
				case LogLevel.DEBUG_7:
					return "DEBUG";
					
				case LogLevel.TRACE_0:
				case LogLevel.TRACE_1:
				case LogLevel.TRACE_2:
				case LogLevel.TRACE_3:
				case LogLevel.TRACE_4:
				case LogLevel.TRACE_5:
				case LogLevel.TRACE_6:
				case LogLevel.TRACE_7:
					return "TRACE";
					
				default:
					return l.ToString();
			}
		}
		
		// try to create a unique category
		public static string CategorizeObject(string name, object obj) =>
		  $"{name}@0x{(uint)obj.GetHashCode():X8}";
		
	}
	
	
	// the main logger
	public class Logger : IDisposable
	{
		
		// log event delegate definition
		public delegate void LogEvent(LogTuple lt);
		
		// log event
		public event LogEvent OnLog;
		
		// dispose event
		public event Action OnDispose;
		
		// filtering log level
		public LogLevel __filterLevel;
		
		public LogLevel FilterLevel
		{
			get => __filterLevel;
			
			set
			{
				// The pending repeat count is flushed first, so its summary is published and the
				// next message is not collapsed against one logged under the old level.
				if (value != __filterLevel) {
					__flushLastLog();
				}
				
				__filterLevel = value;
			}
		}
		
		// the logger category
		protected string __category;
		
		public string Category => __category;
		
		// is the logger disposed?
		protected bool __disposed;
		
		// the last log message
		protected LogTuple? __lastLog;
		
		// the number of times the last log message was last logged
		protected uint __lastLogCount;
		
		
		// create a Logger
		public Logger()
		{
			// The empty handler keeps OnLog from being null when raised with no subscribers.
			OnLog += lt => {};
			// Disposing publishes any pending repeat summary.
			OnDispose += __flushLastLog;
			
			__filterLevel = LogLevel.INFO_0;
			// The name comes from the hash code, for example hash 255 gives "Logger@0x000000FF".
			// Hash codes can repeat, so the name is not guaranteed unique.
			__category = LogUtils.CategorizeObject("Logger", this);
			__disposed = false;
			
			__lastLog = null;
			__lastLogCount = 0;
		}
		
		
		// log a message
		public void Log(string cat, LogLevel level, string msg)
		{
			// After Dispose every call throws ObjectDisposedException.
			__throwIfDisposed();
			
			// the filter level works one-way
			
			if (level <= __filterLevel) {
				var thisLog = new LogTuple
				{
					Category = cat,
					Level = level,
					Message = msg
				};
				
				// if there was a last log, we need to check it
				if (__lastLog != null) {
					// A contiguous duplicate is only counted. Its summary goes out when a
					// different message arrives, the filter level changes, or the logger is
					// disposed.
					if (__lastLog.Value.Equals(thisLog)) {
						__lastLogCount += 1;
						
						return;
					}
					else {
						// publish the old last log message
						__flushLastLog();
					}
				}
				
				
				// search for logging sinks and publish there
				// because this isn't always the same log
				__log(thisLog);
				
				
				// set the last log
				__lastLog = thisLog;
				// A count of zero means the stored message was published once and has no repeats
				// yet.
				__lastLogCount = 0;
			}
		}
		
		
		// dispose the logger
		public void Dispose()
		{
			// The handlers run before the flag is set, so they can still call Log. A second
			// Dispose runs them again.
			OnDispose();
			
			__disposed = true;
		}
		
		
		protected void __log(LogTuple lt) => OnLog(lt);
		
		protected void __flushLastLog()
		{
			if (__lastLogCount > 0) {
				// The summary uses the logger's own category but the repeated message's level, for
				// example "Last message repeated 3 times."
				__log(new LogTuple
				{
					Category = __category,
					Level = __lastLog.Value.Level,
					Message = $"Last message repeated {__lastLogCount} {((__lastLogCount == 1) ? "time" : "times")}."
				});
			}
			
			// The last message is cleared even when the count is zero, so the next message is
			// always published.
			__lastLogCount = 0;
			__lastLog = null;
		}
		
		protected void __throwIfDisposed()
		{
			if (__disposed) {
				throw new ObjectDisposedException(GetType().Name);
			}
		}

	}
	
	
	// a stateful logging context object
	public class LoggingContext
	{
		
		// log level
		public LogLevel Level = LogLevel.INFO_0;
		
		
		// a context has an admin category (the object itself)
		protected string __category;
		
		// and a logger
		protected Logger __logger;
		
		
		// create a log context
		public LoggingContext(Logger logger, string cat = null)
		{
			// The logger is not checked here; a null one fails only on the first Log.
			__logger = logger;
			__category = cat;
		}
		
		
		public void Log(LogLevel level, string msg) =>
		  __logger.Log(__category, level, msg);

		// log using the log level stored in this context
		public void Log(string msg) => __logger.Log(__category, Level, msg);
	}
}
