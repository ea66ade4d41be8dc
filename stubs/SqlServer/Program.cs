// Stand-in for SQL Server: starts the TDS listener with the settings of App.config, each of
// which a command-line argument may replace: SqlServerStandIn.exe [PORT [DATAFOLDER]].
using System;
using System.Configuration;
using System.Threading;

namespace SqlServerStandIn
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["SqlServer.Port"]);
			string data = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["SqlServer.DataFolder"];
			SqlServer server = new SqlServer(port, data, ConfigurationManager.AppSettings["SqlServer.User"], ConfigurationManager.AppSettings["SqlServer.Password"]);
			server.Start();
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, data in {1}", server.Port, server.DataFolder);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
