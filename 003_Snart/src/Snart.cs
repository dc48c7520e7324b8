using System;
using System.Text;
using System.Security.Cryptography;

namespace Snart
{
	
	// package-accessible storage for the Executor-related services

	internal static class Internal
	{
		
		/// <summary>
		/// Shared factory behind Executors.DefaultFactory, so every caller draws names from one
		/// pool and thread counter.
		/// </summary>
		public static Threading.DefaultThreadFactory ThreadFactory =
		  new Threading.DefaultThreadFactory();
		
		
		/// <summary>
		/// Shared service behind Executors.ThreadPoolExecutorService.
		/// </summary>
		public static Threading.ThreadPoolExecutorService ExecutorService =
		  new Threading.ThreadPoolExecutorService();
	}
	
	
	public static class SnartAlgo
	{
		
		// swap a and b (trivial, but I don't have a good place to put this routine)
		public static void Swap<T>(ref T a, ref T b)
		{
			T c = a;
			a = b;
			b = c;
		}
		
		// get a random number in [0, 1] as the ratio of two random 64-bit values
		public static double NormalRandom(RandomNumberGenerator rng)
		{
			// Sixteen bytes give two separate 64-bit values, read from offsets 0 and 8.
			var bytes = new byte[16];
            rng.GetBytes(bytes);
			
			var u64 = BitConverter.ToUInt64(bytes, 0);
			var u64_2 = BitConverter.ToUInt64(bytes, 8);
			
			// Dividing the smaller by the larger keeps the result within [0, 1]; for example 1 and
			// 4 give 0.25, and equal values give 1.
			return (double)Math.Min(u64, u64_2) / Math.Max(u64, u64_2);
		}
	}

	public static class RuntimeAssert
	{
		
		public static void NotNull<T>(T o, string msg = null)
		{
			// For a non-nullable value type T this test is never true, so the call never throws.
			if (o is null) {
				// The default message names the static type, for example "String != null".
				throw new SnartAssertException(msg ?? typeof(T).Name + " != null");
			}
		}
		
		public static void Null<T>(T o, string msg = null)
		{
			// Any non-null value matches, including value types, so a non-nullable value type
			// always throws here.
			if (o is object) {
				throw new SnartAssertException(msg ?? typeof(T).Name + " == null");
			}
		}
	}

	public class SnartAssertException : Exception
	{
		public SnartAssertException() :
		  base()
		{}
		
		public SnartAssertException(string message) :
		  base(message)
		{}
		
		
		public SnartAssertException(string message, Exception cause) :
		  base(message, cause)
		{}
	}
	
	/// <summary>
	/// The wrap helpers use %, so the result keeps the input's sign: WrapDegree(-370) is -10, not
	/// 350. Clamp checks min first, so when min &gt; max a value below min returns min.
	/// </summary>
	public static class SnartMath
	{
		
		// determine whether the double is finite
		public static bool IsFinite(double x) =>
		  (!double.IsInfinity(x)) && (!double.IsNaN(x));
		  
		// determine whether the float is finite
		public static bool IsFinite(float x) =>
		  (!float.IsInfinity(x)) && (!float.IsNaN(x));
		  
		
		// clamp a double between min and max
		public static double Clamp(double min, double max, double v) =>
		  (min > v) ? min : ((max < v) ? max : v);
		  
		// clamp a float between min and max
		public static float Clamp(float min, float max, float v) =>
		  (min > v) ? min : ((max < v) ? max : v);
		  
		
		// convert the angle into radians
		public static double ToRadian(double deg) => deg * 0.017453292519943295;
		
		// convert the angle into radians
		public static float ToRadian(float deg) => deg * 0.017453292f;
		
		// convert the angle to degrees
		public static double ToDegree(double rad) => rad * 57.29577951308232;
		
		// convert the angle to degrees
		public static float ToDegree(float rad) => rad * 57.29578f;
		
		// wrap a radian value to within one turn (the sign is kept)
		public static float WrapRadian(float r) => r % 6.2831853071795864769f;
		
		// wrap a radian value to within one turn (the sign is kept)
		public static double WrapRadian(double r) => r % 6.2831853071795864769;
		
		// wrap the degree value to within one turn (the sign is kept)
		public static float WrapDegree(float r) => r % 360.0f;
		
		// wrap the degree value to within one turn (the sign is kept)
		public static double WrapDegree(double r) => r % 360.0;
	}

	/// <summary>
	/// Insert repeats the tab level times, so level 3 gives three tabs and level 0 gives an empty
	/// string. A level above int.MaxValue turns negative in the cast and Insert throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public static class SnartString
	{
		// produce indentation
		public static string Indent(uint level, string tab = "\t") =>
		  new StringBuilder().Insert(0, tab, (int)level).ToString();
	}
	
	
	/// <summary>
	/// Each method matches only the exact boxed type. A boxed int is not accepted by
	/// EmbraceUnsigned even when non-negative, and sbyte matches none of them.
	/// </summary>
	public static class SnartType
	{
		
		// get the floating point value, or null
		public static double? EmbraceFloat(object v)
		{
			switch (v) {
				case double vd:
					return vd;
					
				case float vf:
					// The float widens to double without loss.
					return vf;
					
				default:
					return null;
			}
		}
		
		// get the unsigned integer value, or null
		public static ulong? EmbraceUnsigned(object v)
		{
			switch (v) {
				case byte u8:
					return u8;
					
				case ushort u16:
					return u16;
					
				case uint u32:
					return u32;
					
				case ulong u64:
					return u64;
					
				default:
					return null;
			}
		}
		
		// get the signed integer value, or null
		public static long? EmbraceSigned(object v)
		{
			switch (v) {
				// char is an unsigned 16-bit code, so its code value is returned; 'A' gives 65.
				case char c16:
					return c16;
					
				case short s16:
					return s16;
					
				case int s32:
					return s32;
					
				case long s64:
					return s64;
					
				default:
					return null;
			}
		}
		
	}
	
	
	/// <summary>
	/// A wait of -1 ms is Timeout.Infinite for Task.WaitAll and Task.WaitAny.
	/// </summary>
	public static class ThreadingUtils
	{
		
		// wait "forever", if no wait-time is given
		public static TimeSpan DefaultWait(TimeSpan? t) =>
		  t ?? TimeSpan.FromMilliseconds(-1);
	}
}
