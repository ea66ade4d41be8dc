using System;
using System.Diagnostics;
using System.Threading;
using BraviVia.QUASL;

namespace TraceExample
{
	/// <summary>
	/// Traces a few lines, a block and a PWatch to the console listener that App.config sets up.
	/// </summary>
	class Program
	{
		static readonly PTraceModule Module = new PTraceModule("Example");

		static void Main()
		{
			Thread.CurrentThread.Name = "main";
			new PTraceExceptionWatcher();

			PTrace.D1("Tracing at level {0}", PTrace.Level);
			PTrace.DW(Module, "A warning from a module");
			PTrace.D2("Not shown: Verbose is above the configured level");
			using (new PTraceBlock("Loading", TraceLevel.Info))
			{
				using (PWatch watch = new PWatch("load"))
				{
					Thread.Sleep(20);
					watch.WriteLine("half way");
					Thread.Sleep(20);
				}
			}
			try
			{
				throw new InvalidOperationException("Something failed");
			}
			catch (Exception e)
			{
				PTrace.DERR(e);
			}
			PTrace.Flush();
		}
	}
}
