/*
 * Isolates tests from each other. InTempFolder gives each test a fresh current folder with the
 * stubs folder first on PATH, and restores the folder, PATH and POS_UPDATE_URL on Dispose. WaitFor
 * polls a condition. UpdateServer serves a folder's files over HTTP on a free loopback port and
 * records each requested path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// The tests change the current folder and the environment, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FreeFrp.Tests
{
	/// <summary>Runs each test in a fresh temporary folder, with stubs/ on PATH.</summary>
	public abstract class InTempFolder : IDisposable
	{
		/// <summary>
		/// Found by going four levels up from the test binaries' folder.
		/// </summary>
		protected static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
		/// <summary>
		/// Field initializers run before the constructor body, so these hold the values from before
		/// the test changed them.
		/// </summary>
		readonly string home = Directory.GetCurrentDirectory();
		readonly string path = Environment.GetEnvironmentVariable("PATH");

		protected InTempFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			Directory.SetCurrentDirectory(folder);
			// Stubs goes first, so its programs shadow any of the same name further along PATH.
			Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + path);
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(home);
			Environment.SetEnvironmentVariable("PATH", path);
			// Cleared because tests and UpdateServer set it.
			Environment.SetEnvironmentVariable("POS_UPDATE_URL", null);
		}

		protected static void WaitFor(Func<bool> condition)
		{
			// Polls up to 100 times at 100 ms, about ten seconds, then checks once more so a
			// timeout fails the test.
			for (var i = 0; i < 100 && !condition(); i++)
				Thread.Sleep(100);
			Assert.True(condition());
		}
	}

	/// <summary>Serves the files under a folder on 127.0.0.1 and points POS_UPDATE_URL at it.</summary>
	public sealed class UpdateServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		public readonly List<string> Requested = new List<string>();

		public UpdateServer(string root)
		{
			// Port 0 lets the system pick a free port. The probe is stopped so the HttpListener
			// can bind it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
			probe.Stop();
			listener.Prefixes.Add(url + "/");
			listener.Start();
			Environment.SetEnvironmentVariable("POS_UPDATE_URL", url);
			Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					var context = await listener.GetContextAsync();
					var path = context.Request.Url.AbsolutePath;
					// The list is filled from the background task, hence the lock. Paths are
					// recorded even when they end in 404.
					lock (Requested) Requested.Add(path);
					// The URL path maps directly under root. Absent files get 404.
					var file = Path.Combine(root, path.TrimStart('/'));
					if (File.Exists(file))
					{
						var bytes = File.ReadAllBytes(file);
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					}
					else
						context.Response.StatusCode = 404;
					context.Response.Close();
				}
			});
		}

		public void Dispose() => listener.Close();
	}
}
