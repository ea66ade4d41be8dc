/*
 * Tests the PTrace tracing facade through TraceRecorder, a Trace listener that gathers each
 * written line. PTrace's level and display options are static. The recorder's constructor sets
 * them to one known state, so each test starts from the same format whatever earlier tests
 * changed. Disposing the recorder removes it from the listeners.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using BraviVia.QUASL;
using Xunit;

namespace BraviVia.Tests.QUASL
{
	/// <summary>
	/// Collects what reaches the System.Diagnostics.Trace listeners while a test runs.
	/// </summary>
	public sealed class TraceRecorder : TraceListener
	{
		public readonly List<string> Lines = new List<string>();
		public int Flushes;
		/// <summary>
		/// Holds Write fragments until WriteLine, so a line written in pieces is recorded as one
		/// entry.
		/// </summary>
		string pending = "";

		public TraceRecorder()
		{
			Trace.Listeners.Add(this);
			// Verbose lets every level through, and of the display options only the level column
			// is left on.
			PTrace.Level = TraceLevel.Verbose;
			PTrace.ShowTime = false;
			PTrace.ShowLevel = true;
			PTrace.ShowCaller = false;
			PTrace.ShowMethod = false;
			PTrace.ShowThread = false;
			PTrace.ShowExceptionStackTrace = false;
		}

		public override void Write(string message) { pending += message; }
		public override void WriteLine(string message) { Lines.Add(pending + message); pending = ""; }
		public override void Flush() { Flushes++; }

		/// <summary>
		/// Throws when no line has been recorded yet.
		/// </summary>
		public string Last { get { return Lines[Lines.Count - 1]; } }

		protected override void Dispose(bool disposing)
		{
			Trace.Listeners.Remove(this);
			base.Dispose(disposing);
		}
	}

	public class PTraceTests
	{
		[Fact]
		public void LinesReachTheListenersWithTheirOptions()
		{
			using (TraceRecorder rec = new TraceRecorder())
			{
				PTrace.D1("value {0}", 42);
				// With only the level shown, a line is the level name padded to 10 characters and
				// then the message. D1 writes at Info.
				Assert.Equal("Info".PadRight(10) + "value 42", rec.Last);

				PTrace.ShowLevel = false;
				PTrace.ShowCaller = true;
				PTrace.ShowMethod = true;
				PTrace.ShowThread = true;
				PTrace.DW(new PTraceModule("Player"), "buffer low");
				// The module name comes first, then the caller class padded to 25 and the method
				// name cut short with "...". The thread part ends in "] " before the message.
				Assert.StartsWith("Player: " + "PTraceTests".PadRight(25) + "LinesReachTheListeners...", rec.Last);
				Assert.Contains("] ", rec.Last);
				Assert.EndsWith("buffer low", rec.Last);

				PTrace.ShowCaller = PTrace.ShowMethod = PTrace.ShowThread = false;
				PTrace.ShowTime = true;
				PTrace.WriteLine("plain");
				// With only the time shown, the prefix is a fixed 15 characters ending in
				// milliseconds and padding, so the length is 15 + 5.
				Assert.Matches(@"\.\d{3} *plain$", rec.Last);
				Assert.Equal(15 + "plain".Length, rec.Last.Length);

				PTrace.ShowTime = false;
				Exception error;
				try { throw new InvalidOperationException("boom"); }
				catch (Exception e) { error = e; }
				// DERR with an exception writes its type and message, and with stack traces on,
				// the frames of this method follow.
				PTrace.DERR(error);
				Assert.Equal("System.InvalidOperationException: boom", rec.Last);
				PTrace.ShowExceptionStackTrace = true;
				PTrace.DERR(error);
				Assert.Contains("LinesReachTheListenersWithTheirOptions", rec.Last);

				PTrace.Flush();
				Assert.True(rec.Flushes > 0);
			}
		}

		[Fact]
		public void LevelsFilterAndOffStopsAllButDirectLines()
		{
			using (TraceRecorder rec = new TraceRecorder())
			{
				PTrace.Level = TraceLevel.Warning;
				PTrace.D2("verbose");
				PTrace.D1("info");
				PTrace.DW("warning");
				PTrace.DERR("error {0}", 1);
				PTrace.WriteLine("info line", TraceLevel.Info);
				// At Warning, D2, D1 and the Info-level WriteLine are dropped, while DW and DERR
				// pass with their own level labels.
				Assert.Equal(new[] { "Warning".PadRight(10) + "warning", "ERROR".PadRight(10) + "error 1" }, rec.Lines.ToArray());

				rec.Lines.Clear();
				PTrace.Level = TraceLevel.Off;
				// Off suppresses even errors and lines at level Off. Only WriteLineDirect ignores
				// the level and writes a blank padded level column.
				PTrace.DERR("error");
				PTrace.WriteLine("line");
				PTrace.WriteLine("off line", TraceLevel.Off);
				PTrace.WriteLineDirect("direct {0}", "line");
				Assert.Equal(new[] { "".PadRight(10) + "direct line" }, rec.Lines.ToArray());
			}
		}

		[Fact]
		public void DumpsListAssembliesAndCallers()
		{
			using (TraceRecorder rec = new TraceRecorder())
			{
				PTrace.DumpAssemblies();
				Assert.Contains(rec.Lines, l => l.Contains(typeof(PTrace).Assembly.FullName));
				rec.Lines.Clear();
				PTrace.DumpCallStack();
				Assert.Contains(rec.Lines, l => l.EndsWith(typeof(PTraceTests).FullName + ".DumpsListAssembliesAndCallers"));
			}
		}

		[Fact]
		public void BlocksIndentAndUnindentNeverGoesBelowZero()
		{
			using (TraceRecorder rec = new TraceRecorder())
			{
				PTrace.ShowLevel = false;
				// The block writes its name on entry and "name - end" on dispose, indenting what
				// lies between, and PTraceIndent adds one more level. The extra Unindent after
				// both close must not take the level below zero, so "outer" has no padding.
				using (new PTraceBlock("load", TraceLevel.Info))
				{
					using (new PTraceIndent())
					{
						PTrace.WriteLine("inner");
					}
					PTrace.WriteLine("middle");
				}
				PTrace.Unindent();
				PTrace.WriteLine("outer");
				string pad = new string(' ', Trace.IndentSize);
				Assert.Equal(new[] { "load", pad + pad + "inner", pad + "middle", "load - end", "outer" }, rec.Lines.ToArray());
			}
		}

		/// <summary>
		/// The name is longer than the 25-character caller column, which makes it show how long
		/// names are cut.
		/// </summary>
		class ACallerClassWithAVeryLongName
		{
			public static void Trace() { PTrace.WriteLine("x"); }
		}

		[Fact]
		public void LongCallerNamesAreCut()
		{
			using (TraceRecorder rec = new TraceRecorder())
			{
				PTrace.ShowLevel = false;
				PTrace.ShowCaller = true;
				ACallerClassWithAVeryLongName.Trace();
				// The caller column is 22 characters plus "...", 25 in all, and the one-character
				// message follows at once, making 26.
				Assert.Equal("ACallerClassWithAVeryL..." + "   x", rec.Last.Substring(0, 25) + "   " + rec.Last.Substring(25));
				Assert.Equal(26, rec.Last.Length);
			}
		}

		[Fact]
		public void OptionsAreReadFromTheConfigSection()
		{
			// The test host's config file must declare this section, and GetValue returns
			// attribute values as strings.
			PTraceSection fromConfig = ConfigurationSettings.GetConfig("BraviVia.QUASL.PTrace") as PTraceSection;
			Assert.NotNull(fromConfig);
			Assert.Equal("false", fromConfig.GetValue("PTrace", "ShowMethod"));

			XmlDocument doc = new XmlDocument();
			// Only the element named PTrace answers for the PTrace key, so ShowTime on Other is
			// ignored. An absent attribute or element gives null.
			doc.LoadXml("<BraviVia.QUASL.PTrace><Other ShowTime=\"true\"/><PTrace ShowTime=\"false\"/></BraviVia.QUASL.PTrace>");
			PTraceSection section = (PTraceSection)new PTraceSectionHandler().Create(null, null, doc.DocumentElement);
			Assert.Equal("false", section.GetValue("PTrace", "ShowTime"));
			Assert.Null(section.GetValue("PTrace", "ShowLevel"));
			Assert.Null(section.GetValue("Missing", "ShowTime"));
		}

		[Fact]
		public void WatchReportsElapsedAndLastIntervalWhileItsSwitchIsOn()
		{
			using (TraceRecorder rec = new TraceRecorder())
			{
				PTrace.ShowLevel = false;
				using (PWatch watch = new PWatch("load", TraceLevel.Info))
				{
					watch.WriteLine("first");
					// The label goes in parentheses after the watch name, and each report gives
					// the time since construction. A report without a label also gives the
					// interval since the previous report, and disposing writes the third line
					// counted below.
					Assert.Matches(@"^\[load \(first\)\] elapsed time = \d\d:\d\d:\d\d\.\d{3}$", rec.Last);
					watch.WriteLine();
					Assert.Matches(@"^\[load\] elapsed time = \d\d:\d\d:\d\d\.\d{3} \(last interval = \d\d:\d\d:\d\d\.\d{3}\)$", rec.Last);
				}
				Assert.Equal(3, rec.Lines.Count);

				// A watch at Off writes nothing, not even on dispose.
				PWatch quiet = new PWatch("quiet", TraceLevel.Off);
				quiet.WriteLine("x");
				quiet.Dispose();
				Assert.Equal(3, rec.Lines.Count);
			}
		}

		[Fact]
		public void WatcherReportsAnAssemblyThatCannotBeResolved()
		{
			using (TraceRecorder rec = new TraceRecorder())
			{
				// Constructing the watcher is enough for it to report a failed Assembly.Load as an
				// ERROR line naming the assembly.
				new PTraceExceptionWatcher();
				Assert.ThrowsAny<Exception>(() => Assembly.Load("NoSuchAssembly.ForTheWatcher"));
				Assert.Contains(rec.Lines, l => l == "ERROR".PadRight(10) + "Failed to load assembly NoSuchAssembly.ForTheWatcher!");
			}
		}
	}
}
