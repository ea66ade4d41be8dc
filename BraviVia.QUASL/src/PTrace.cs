/*
 * Formats trace lines and writes them through System.Diagnostics.Trace, filtered by a TraceSwitch
 * named "PTrace". The DERR, DW, D1 and D2 families map to the Error, Warning, Info and Verbose
 * levels. Their overloads format any arguments and default the module to null, then funnel into
 * one overload per family that checks Level and hands off to __WriteLine. __WriteLine builds each
 * line from optional columns (time, level, calling type and method, thread), then the shared
 * indent prefix, then the message, and passes a module's Name as the trace category. Indent and
 * Unindent change one static indent used by every thread, and the static constructor loads the
 * Show* options from the application config before first use.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Collections;
using System.Configuration;
using System.Reflection;
using System.Threading;

namespace BraviVia.QUASL
{
	/// <summary>
	/// Encapsulates static access to tracing mechanism.
	/// </summary>
	public sealed class PTrace
	{
		#region Data Members

		// Variables
		private static TraceSwitch m_Switch = new TraceSwitch("PTrace", "PTrace Switch");
		/// <summary>
		/// Current indent in spaces, shared by all callers; it moves in steps of Trace.IndentSize
		/// and __WriteLine writes it ahead of each message.
		/// </summary>
		private static int m_IndentSize = 0;

		// Options
		private static bool m_ShowCaller = true;
		private static bool m_ShowMethod = true;
		private static bool m_ShowThread = false;
		private static bool m_ShowLevel = true;
		private static bool m_ShowTime = true;
		/// <summary>
		/// Off by default, so exceptions are traced as a one-line type name and message unless
		/// config or a caller turns this on.
		/// </summary>
		private static bool m_ShowExceptionStackTrace = false;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the trace level.
		/// </summary>
		public static TraceLevel Level
		{
			// Reads and writes the switch directly, so a value set here replaces whatever level
			// the TraceSwitch took from the system.diagnostics switches configuration.
			get { return m_Switch.Level; }
			set { m_Switch.Level = value; }
		}

		/// <summary>
		/// Determines whether caller is displayed.
		/// </summary>
		public static bool ShowCaller
		{
			get { return m_ShowCaller; }
			set { m_ShowCaller = value; }
		}

		/// <summary>
		/// Determines whether method name is displayed.
		/// </summary>
		public static bool ShowMethod
		{
			get { return m_ShowMethod; }
			set { m_ShowMethod = value; }
		}

		/// <summary>
		/// Determines whether current thread is displayed.
		/// </summary>
		public static bool ShowThread
		{
			get { return m_ShowThread; }
			set { m_ShowThread = value; }
		}

		/// <summary>
		/// Determines whether tracing level is displayed.
		/// </summary>
		public static bool ShowLevel
		{
			get { return m_ShowLevel; }
			set { m_ShowLevel = value; }
		}

		/// <summary>
		/// Determines whether trace time is displayed.
		/// </summary>
		public static bool ShowTime
		{
			get { return m_ShowTime; }
			set { m_ShowTime = value; }
		}

		/// <summary>
		/// Determines whether tracing stack trace is displayed on exceptions.
		/// </summary>
		public static bool ShowExceptionStackTrace
		{
			get { return m_ShowExceptionStackTrace; }
			set { m_ShowExceptionStackTrace = value; }
		}

		#endregion

		#region Error Tracing

		/// <summary>
		/// Conditional("TRACE") drops calls to these methods, arguments included, from any calling
		/// code built without TRACE defined; the #define at the top keeps the calls made inside
		/// this class.
		/// </summary>
		[Conditional("TRACE")]
		public static void DERR(Exception e)
		{
			DERR(null, e);
		}

		[Conditional("TRACE")]
		public static void DERR(PTraceModule module, Exception e)
		{
			// With ShowExceptionStackTrace the full Exception.ToString() text is written,
			// including inner exceptions and the stack trace; otherwise only a summary such as
			// "System.IO.IOException: Disk full".
			if (ShowExceptionStackTrace)
			{
				DERR(module, e.ToString());
			}
			else
			{
				DERR(module, string.Format("{0}: {1}", e.GetType().FullName, e.Message));
			}
		}

		[Conditional("TRACE")]
		public static void DERR(string message)
		{
			DERR(null, message);
		}

		[Conditional("TRACE")]
		public static void DERR(string format, params object[] args)
		{
			DERR(null, string.Format(format, args));
		}

		[Conditional("TRACE")]
		public static void DERR(PTraceModule module, string format, params object[] args)
		{
			DERR(module, string.Format(format, args));
		}

		[Conditional("TRACE")]
		public static void DERR(PTraceModule module, string message)
		{
			// TraceLevel rises from Off(0) through Error, Warning and Info to Verbose(4), so a
			// switch set to Warning passes DERR and DW but drops D1 and D2.
			if (Level >= TraceLevel.Error)
			{
				__WriteLine(module, message, TraceLevel.Error);
			}
		}

		[Conditional("TRACE")]
		public static void DW(string message)
		{
			DW(null, message);
		}

		[Conditional("TRACE")]
		public static void DW(string format, params object[] args)
		{
			DW(null, string.Format(format, args));
		}

		[Conditional("TRACE")]
		public static void DW(PTraceModule module, string format, params object[] args)
		{
			DW(module, string.Format(format, args));
		}

		[Conditional("TRACE")]
		public static void DW(PTraceModule module, string message)
		{
			if (Level >= TraceLevel.Warning)
			{
				__WriteLine(module, message, TraceLevel.Warning);
			}
		}

		[Conditional("TRACE")]
		public static void D1(string message)
		{
			D1(null, message);
		}

		[Conditional("TRACE")]
		public static void D1(string format, params object[] args)
		{
			D1(null, string.Format(format, args));
		}

		[Conditional("TRACE")]
		public static void D1(PTraceModule module, string format, params object[] args)
		{
			D1(module, string.Format(format, args));
		}

		[Conditional("TRACE")]
		public static void D1(PTraceModule module, string message)
		{
			if (Level >= TraceLevel.Info)
			{
				__WriteLine(module, message, TraceLevel.Info);
			}
		}

		[Conditional("TRACE")]
		public static void D2(string message)
		{
			D2(null, message);
		}

		[Conditional("TRACE")]
		public static void D2(string format, params object[] args)
		{
			D2(null, string.Format(format, args));
		}

		[Conditional("TRACE")]
		public static void D2(PTraceModule module, string format, params object[] args)
		{
			D2(module, string.Format(format, args));
		}

		[Conditional("TRACE")]
		public static void D2(PTraceModule module, string message)
		{
			if (Level >= TraceLevel.Verbose)
			{
				__WriteLine(module, message, TraceLevel.Verbose);
			}
		}

		#endregion

		#region WriteLine

		[Conditional("TRACE")]
		public static void WriteLine(string message, TraceLevel level)
		{
			if (m_Switch.Level >= level)
			{
				// A level of Off passes the first check at any switch setting, so this second
				// check is what stops Off-level lines when the switch itself is Off.
				if (m_Switch.Level != TraceLevel.Off)
				{
					__WriteLine(null, message, level);
				}
			}
		}

		[Conditional("TRACE")]
		public static void WriteLine(PTraceModule module, string message, TraceLevel level)
		{
			if (m_Switch.Level >= level)
			{
				if (m_Switch.Level != TraceLevel.Off)
				{
					__WriteLine(module, message, level);
				}
			}
		}

		[Conditional("TRACE")]
		public static void WriteLine(string message)
		{
			if (m_Switch.Level != TraceLevel.Off)
			{
				// Lines without a level are written at every switch setting except Off and get a
				// blank level column, because __GetLevelString maps Off to an empty string.
				__WriteLine(null, message, TraceLevel.Off);
			}
		}

		[Conditional("TRACE")]
		public static void WriteLine(PTraceModule module, string message)
		{
			if (m_Switch.Level != TraceLevel.Off)
			{
				__WriteLine(module, message, TraceLevel.Off);
			}
		}

		[Conditional("TRACE")]
		public static void WriteLine(string format, params object[] args)
		{
			WriteLine(null, string.Format(format, args));
		}

		[Conditional("TRACE")]
		public static void WriteLine(PTraceModule module, string format, params object[] args)
		{
			WriteLine(module, string.Format(format, args));
		}

		[Conditional("TRACE")]
		public static void WriteLineDirect(string format, params object[] args)
		{
			WriteLineDirect(null, format, args);
		}

		[Conditional("TRACE")]
		public static void WriteLineDirect(PTraceModule module, string format, params object[] args)
		{
			// No switch check at all, so the line is written even when the PTrace switch is Off;
			// PWatch calls this only after checking its own switch.
			__WriteLine(module, string.Format(format, args), TraceLevel.Off);
		}

		#endregion

		#region Utility

		[Conditional("TRACE")]
		public static void Flush()
		{
			Trace.Flush();
		}

		[Conditional("TRACE")]
		public static void Indent()
		{
			// Each call adds one Trace.IndentSize step and should be paired with Unindent, as
			// PTraceIndent and PTraceBlock do in their constructors and Dispose.
			m_IndentSize += Trace.IndentSize;
		}

		[Conditional("TRACE")]
		public static void Unindent()
		{
			// A step is removed only while a full step remains, so surplus Unindent calls leave
			// the indent at zero instead of making it negative.
			if (m_IndentSize >= Trace.IndentSize)
			{
				m_IndentSize -= Trace.IndentSize;
			}
		}

		[Conditional("TRACE")]
		public static void DumpAssemblies()
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

			foreach (Assembly assembly in assemblies)
			{
				WriteLine(assembly.FullName);
			}
		}

		// Call Stack
		[Conditional("TRACE")]
		public static void DumpCallStack()
		{
			StackTrace st = new StackTrace();

			// Starts at frame 1 to skip DumpCallStack's own frame; each remaining frame is written
			// as declaring type and method name, nearest caller first.
			for (int i = 1; i < st.FrameCount; ++i)
			{
				StackFrame sf = st.GetFrame(i);
				MethodBase method = sf.GetMethod();
				WriteLine("{0}.{1}", method.DeclaringType, method.Name);
			}
		}
		#endregion

		#region Private Implementation

		[Conditional("TRACE")]
		private static void __WriteLine(PTraceModule module, string message, TraceLevel level)
		{
			// Optional information
			string traceText = String.Empty;

			if (ShowTime)
			{
				DateTime tm = DateTime.Now;
				// The stamp is the long time string plus milliseconds padded to three digits, so 7
				// ms shows as ".007"; the column is then padded to 15 characters.
				string s = String.Format("{0}.{1}", tm.ToLongTimeString(), tm.Millisecond.ToString("D").PadLeft(3, '0'));
				traceText += s.PadRight(15);
			}

			if (ShowLevel)
			{
				// The level column is 10 characters wide; Off-level lines get a column of spaces
				// only.
				traceText += __GetLevelString(level).PadRight(10);
			}

			// Let's filter out all frames from within this namespace
			if (ShowCaller || ShowMethod)
			{
				string ns = typeof(PTrace).Namespace;
				// Walks outward from this method and uses the first frame whose declaring type is
				// outside this class's namespace, so frames in PTrace, PTraceBlock, PWatch and any
				// other type in this namespace are skipped and the application caller is shown.
				StackTrace st = new StackTrace();
				for (int i = 0; i < st.FrameCount; ++i)
				{
					StackFrame sf = st.GetFrame(i);
					Type t = sf.GetMethod().DeclaringType;
					if (t.Namespace != ns)
					{
						if (ShowCaller)
						{
							// Type and method names are padded or cut to 25 characters each by
							// __PadString so the columns line up.
							traceText += __PadString(t.Name, 25);
						}
						if (ShowMethod)
						{
							traceText += __PadString(sf.GetMethod().Name, 25);
						}
						break;
					}
				}
			}

			if (ShowThread)
			{
				if (Thread.CurrentThread != null)
				{
					string s = Thread.CurrentThread.Name;
					if (s == null)
						s = "<no name>";
					// Shows the OS thread id in hex, right-aligned in four places, then the name,
					// e.g. "[ 1A4] <no name>" for an unnamed thread, then pads or cuts that to 25
					// characters.
					s = string.Format("[{0,4}] {1}", AppDomain.GetCurrentThreadId().ToString("X").ToUpper(), s);
					traceText += __PadString(s, 25);
				}
			}

			// Indentation
			// Padding an empty string to m_IndentSize yields exactly that many spaces.
			traceText += String.Empty.PadRight(m_IndentSize, ' ');

			// Message
			traceText += message;

			// Show
			if (module != null)
			{
				// The module's Name becomes the Trace category, which the standard listeners write
				// ahead of the text.
				Trace.WriteLine(traceText, module.Name);
			}
			else
			{
				Trace.WriteLine(traceText);
			}
		}

		private static string __PadString(string str, int len)
		{
			if (str.Length >= len)
			{
				// A string at or over the width is cut to len - 3 characters plus "...", so a
				// 30-character name with len 25 becomes 22 characters and the ellipsis; shorter
				// ones are padded with spaces to exactly len.
				str = str.Substring(0, len - 3) + "...";
			}
			return str.PadRight(len);
		}

		private static string __GetLevelString(TraceLevel level)
		{
			// Off gives an empty label for unlevelled lines, Error is spelled in capitals, and
			// every other level uses its enum name such as Warning or Verbose.
			if (level == TraceLevel.Off)
			{
				return "";
			}
			else if (level == TraceLevel.Error)
			{
				return "ERROR";
			}
			return level.ToString();
		}
		#endregion

		#region .cctor

		// Read PTrace settings from .config file
		static PTrace()
		{
			// Any failure, such as a value bool.Parse rejects, is swallowed; options assigned
			// before the failing one keep their config values and the rest keep their field
			// defaults.
			try
			{
				// The config system builds this object through PTraceSectionHandler.Create for the
				// registered section; if the section is missing, every option keeps the default
				// from its field initializer.
				PTraceSection section = ConfigurationSettings.GetConfig("BraviVia.QUASL.PTrace") as PTraceSection;
				if (section != null)
				{
					// Note: don't change the Level from .config
					ShowCaller = __GetOption(section, "ShowCaller", m_ShowCaller);
					ShowMethod = __GetOption(section, "ShowMethod", m_ShowMethod);
					ShowThread = __GetOption(section, "ShowThread", m_ShowThread);
					ShowLevel = __GetOption(section, "ShowLevel", m_ShowLevel);
					ShowTime = __GetOption(section, "ShowTime", m_ShowTime);
					ShowExceptionStackTrace = __GetOption(section, "ShowExceptionStackTrace", m_ShowExceptionStackTrace);
				}
			}
			catch (Exception)
			{
			}
		}

		private static bool __GetOption(PTraceSection section, string name, bool def)
		{
			// A missing attribute yields def; a present one must read true or false in any letter
			// case, or bool.Parse throws into the static constructor's catch.
			string s = section.GetValue("PTrace", name);
			if (s != null)
				return bool.Parse(s);
			return def;
		}
		#endregion
	}
}
