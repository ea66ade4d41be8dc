// Stand-in for the media server program: starts the SQL Server stand-in in-process, registers a
// GenuineTcpChannel on 127.0.0.1 and publishes one IPMediaServer at MediaServer.binary. Settings
// in App.config; MediaServerStandIn.exe [PORT [DATAFOLDER]] replaces the first two.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace MediaServerStandIn
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["MediaServer.Port"]);
			string data = Path.GetFullPath(args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["MediaServer.DataFolder"]);
			SqlServerStandIn.SqlServer sql = new SqlServerStandIn.SqlServer(
				int.Parse(ConfigurationManager.AppSettings["MediaServer.SqlPort"]), Path.Combine(data, "sql"),
				ConfigurationManager.AppSettings["SqlServer.User"], ConfigurationManager.AppSettings["SqlServer.Password"]);
			sql.Start();
			MediaServer server = new MediaServer(data, "127.0.0.1," + sql.Port,
				string.Format("User ID={0};Password={1};", sql.User, sql.Password));
			server.Publish(port);
			Console.WriteLine("Media server stand-in listening on gtcp://127.0.0.1:{0}/MediaServer.binary, data in {1}", port, data);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
