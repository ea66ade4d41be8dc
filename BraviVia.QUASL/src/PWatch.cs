/*
 * Measures wall-clock time from construction and writes it through PTrace.WriteLineDirect on each
 * WriteLine call and once more on Dispose, so a using block reports its total duration. Its own
 * TraceSwitch named "PWatch" decides whether lines are written, apart from the PTrace switch.
 */
using System;
using System.Diagnostics;

namespace BraviVia.QUASL
{
	/// <summary>
	/// This class provides timing utilities for local scope sections of code.
	/// </summary>
	public sealed class PWatch : IDisposable
	{
		#region Data Members

		private string m_Name;
		private TraceSwitch m_Switch = new TraceSwitch("PWatch", "PWatch Switch");
		/// <summary>
		/// The start time begins at construction and the last-report time before it, so the first
		/// report shows no last interval.
		/// </summary>
		private DateTime m_Time = DateTime.Now;
		private DateTime m_Last = DateTime.MinValue;

		#endregion

		#region .ctor

		public PWatch(string name)
		{
			m_Name = name;
		}

		public PWatch(string name, TraceLevel level)
		{
			m_Name = name;
			Level = level;
		}

		#endregion

		#region Properties

		public TraceLevel Level
		{
			get { return m_Switch.Level; }
			set { m_Switch.Level = value; }
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			WriteLine();
		}

		#endregion

		#region WriteLine

		[Conditional("TRACE")]
		public void WriteLine()
		{
			WriteLine(null);
		}

		[Conditional("TRACE")]
		public void WriteLine(string message)
		{
			string info = string.Empty;
			// A null or empty message adds nothing; "parse" yields a line starting "[name (parse)]
			// elapsed time =".
			if (message != null && message != string.Empty)
			{
				info = string.Format(" ({0})", message);
			}
			DateTime now = DateTime.Now;
			TimeSpan dt = now - m_Time;
			string msg = string.Format("[{0}{1}] elapsed time = {2}", m_Name, info, ToString(dt));
			// True only after the first report, as m_Last starts at MinValue; later reports add
			// the time since the previous report, and m_Last is updated even when output is Off.
			if (m_Last > m_Time)
			{
				dt = now - m_Last;
				msg += string.Format(" (last interval = {0})", ToString(dt));
			}
			m_Last = now;
			if (Level != TraceLevel.Off)
			{
				PTrace.WriteLineDirect("{0}", msg);
			}
		}

		#region Private Implementation

		private string ToString(TimeSpan dt)
		{
			// Builds hh:mm:ss.fff from the span's Hours, Minutes, Seconds and Milliseconds fields,
			// so 1.25 seconds gives 00:00:01.250.
			return String.Format("{0}:{1}:{2}.{3}", 
				dt.Hours.ToString("D").PadLeft(2, '0'),
				dt.Minutes.ToString("D").PadLeft(2, '0'),
				dt.Seconds.ToString("D").PadLeft(2, '0'),
				dt.Milliseconds.ToString("D").PadLeft(3, '0'));
		}
		#endregion
		#endregion
	}
}
