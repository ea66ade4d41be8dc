using System;
using DORLELIOConnect;

namespace DORLELIOConnectExample
{
	/// <summary>
	/// Plays the part of the COM client: registers a video file with the media server, with a
	/// genre, and asks whether it is registered.
	/// Usage: DORLELIOConnectExample.exe VIDEOFILE [GENRE]
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: DORLELIOConnectExample.exe VIDEOFILE [GENRE]");
				return 2;
			}
			IPMSConnect connect = new CPMSConnect();
			Console.WriteLine("Registered before: {0}", connect.IsVideoFileRegistered(args[0]));
			Console.WriteLine("RegisterVideoFile: {0}", connect.RegisterVideoFile(args[0], args.Length > 1 ? args[1] : "Example"));
			Console.WriteLine("Registered after: {0}", connect.IsVideoFileRegistered(args[0]));
			return 0;
		}
	}
}
