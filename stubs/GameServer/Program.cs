// Stand-in for the game's server (a game's server is not rebuilt): `GameServer [port] [dataDir]`.
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 18650;
			string data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			using (var server = new Server(data, port) { Log = Console.WriteLine })
			{
				server.Start();
				Console.WriteLine("GameServer on http://127.0.0.1:{0}/ data {1}", port, server.DataDir);
				stop.Wait();
			}
		}
	}
}
