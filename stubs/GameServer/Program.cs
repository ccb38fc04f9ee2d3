// Stand-in for the game's node server: starts GameServerHost on 127.0.0.1 and runs until stopped.
using System;
using System.Threading;

namespace GameServer
{
	/// <summary>
	/// Runs GameServerHost on the port after the last --port (default 29017) until Ctrl+C.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 29017;
			for (int i = 0; i < args.Length - 1; i++)
			{
				if (args[i] == "--port")
				{
					port = int.Parse(args[i + 1]);
				}
			}
			GameServerHost host = new GameServerHost();
			host.Start(port);
			Console.WriteLine("Game server stand-in listening on " + host.Url + " (Ctrl+C stops it)");
			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			host.Stop();
			return 0;
		}
	}
}
