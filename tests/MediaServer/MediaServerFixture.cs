using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using BraviVia.MediaServer;
using Xunit;

namespace BraviVia.Tests.MediaServer
{
	/// <summary>
	/// The media server stand-in, started as a child process on port 26000 with a temp data
	/// folder for the tests of the "MediaServer" collection; the proxy connects to it.
	/// </summary>
	public sealed class MediaServerFixture : IDisposable
	{
		public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "braviviams_" + Guid.NewGuid().ToString("N"));
		private Process m_Process;

		public MediaServerFixture()
		{
			Start();
			Proxy.Connect();
		}

		public IPMediaServerProxy Proxy
		{
			get { return MediaServerProxy.CreateProxy(); }
		}

		public IPMediaContext Context
		{
			get { return Proxy.GetMediaContext(ContextNames.DefaultContext); }
		}

		public void Start()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "BraviVia.sln")))
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			string exe = Path.Combine(dir, "stubs", "MediaServer", "bin", "Debug", "net48", "MediaServerStandIn.exe");
			ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" 26000 \"{1}\"", exe, DataFolder));
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			m_Process = Process.Start(info);
			string line = m_Process.StandardOutput.ReadLine();
			if (line == null || !line.StartsWith("Media server stand-in listening"))
				throw new InvalidOperationException("The media server stand-in did not start: " + line + m_Process.StandardError.ReadToEnd());
		}

		public void Stop()
		{
			m_Process.Kill();
			m_Process.WaitForExit();
		}

		public void Dispose()
		{
			Proxy.Disconnect();
			Stop();
		}

		/// <summary>A file of the given name in a new folder of the data folder, with some bytes.</summary>
		public string NewFile(string name)
		{
			string path = Path.Combine(DataFolder, "files", Guid.NewGuid().ToString("N"), name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, new byte[200]);
			return path;
		}
	}

	[CollectionDefinition("MediaServer")]
	public class MediaServerCollection : ICollectionFixture<MediaServerFixture>
	{
	}
}
