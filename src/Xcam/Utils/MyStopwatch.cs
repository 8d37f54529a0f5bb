/*
 * Times code spans with one shared static stopwatch: Start begins timing, and each Stop overload
 * reads the elapsed milliseconds, resets the watch to zero and returns the count.
 */
using System;
using System.Diagnostics;

namespace Xcam.Utils
{
	public static class MyStopwatch
	{
		public static void Start (){
			_watch.Start ();
		}
		public static int Stop ()	{
			long time = _watch.ElapsedMilliseconds;
			// Reset comes after the read because it zeroes the elapsed time, so the next Start
			// counts from zero.
			_watch.Reset ();
			return (int)time;
		}
		public static int Stop (string p)	{
			long time = _watch.ElapsedMilliseconds;
			_watch.Reset ();
                     Console.Write(p);
			Console.WriteLine(time);
			return (int)time;
		}
		private static Stopwatch _watch = new Stopwatch ();
	}
}
