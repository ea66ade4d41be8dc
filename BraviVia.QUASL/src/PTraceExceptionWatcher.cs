using System;
using System.Windows.Forms;
using System.Reflection;

namespace BraviVia.QUASL
{
	// Remarks: Handler for trace output.
	//			Attaches to AppDomain events.
	public class PTraceExceptionWatcher
	{
		// Constructor
		public PTraceExceptionWatcher() : this(false)
		{
		}

		private bool m_MsgBox = false;
		public PTraceExceptionWatcher(bool showMessageBox)
		{
			m_MsgBox = showMessageBox;
			AppDomain app = AppDomain.CurrentDomain;
			// Handlers stay attached to the AppDomain for its lifetime, so each instance created
			// adds another set of reports.
			app.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
			app.ResourceResolve += new ResolveEventHandler(OnResourceResolve);
			app.TypeResolve += new ResolveEventHandler(OnTypeResolve);
			app.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
		}

		// Event handler - failure to load assembly
		private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			DERR("Failed to load assembly {0}!", args.Name);
			// Returning null reports the load as still failing; these handlers only report and
			// never supply an assembly.
			return null;
		}

		// Event handler - failure to load resource
		private Assembly OnResourceResolve(object sender, ResolveEventArgs args)
		{
			DERR("Failed to load resource {0}!", args.Name);
			return null;
		}

		// Event handler - failure to load type
		private Assembly OnTypeResolve(object sender, ResolveEventArgs args)
		{
			DERR("Failed to load type {0}!", args.Name);
			return null;
		}
		// Event handler - unhandled exception
		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject holds an object, not necessarily an Exception, so ToString is used
			// to get its text.
			DERR("Unhandled exception: {0}!", e.ExceptionObject.ToString());
		}

		private void DERR(string format, params object[] args)
		{
			string text = string.Format(format, args);
			PTrace.DERR(text);
			if (m_MsgBox)
			{
				// A modal box blocks the calling thread until closed, including the thread that
				// raised the error.
				MessageBox.Show(text, AppDomain.CurrentDomain.FriendlyName);
			}
		}
	}
}
