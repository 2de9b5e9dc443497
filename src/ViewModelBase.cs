/*
 * Base view model for a desktop tool that installs and watches a Windows service wrapper. It
 * exposes Info and Error text with generated change notification, and it builds the command that
 * moves the app's files into a folder named after the executable and relaunches from there. It can
 * also download missing files from an update server and run shell commands. ExecuteCommand writes
 * Info and Error, and Worker calls it every two seconds until Dispose cancels the shared token
 * source. Subclasses can override the config file names and the empty hook methods.
 */
using Prism.Commands;
using System;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using PropertyChanged;
using System.Diagnostics;

namespace FreeFrp
{
	[AddINotifyPropertyChangedInterface]
	public class ViewModelBase
	{
		public string Info { get; set; }
		public string Error { get; set; }

		public CancellationTokenSource? AutoRefreshCancelTokenSource { get; set; }

		public DelegateCommand StartCommand { get; set; }
		public DelegateCommand StopCommand { get; set; }
		public DelegateCommand InstallCommand { get; set; }
		public DelegateCommand RemoveCommand { get; set; }
		public DelegateCommand LoginCommand { get; set; }

		public DelegateCommand TextChanged { get; set; }
		public DelegateCommand MakeInstallDirCommand { get; set; }

		public static string POSUpdate(string filename)
		{
			// The POS_UPDATE_URL environment variable overrides the default base address, and the
			// file path is appended after a slash.
			return $"{Environment.GetEnvironmentVariable("POS_UPDATE_URL") ?? "https://files.update.example"}/{filename}";
		}
		/// <summary>
		/// Only the ".exe" suffix is stripped, so the result names both the install folder and the
		/// relaunched executable.
		/// </summary>
		public string exeName => AppDomain.CurrentDomain.FriendlyName.Replace(".exe", "");


		public virtual string frpconfig => "config.json";

		public virtual string serconfig => "frpc.toml";

		public virtual void Init()
		{
		}
		public readonly string serconfigOrg = @"<?xml version=""1.0"" ?>
<service>
  <id>frpc</id>
  <description>FreePort Service</description>
  <executable>%BASE%\frpc.exe</executable>
  <log mode=""reset""/>
  <name>FreePort Service</name>
  <onfailure action=""restart"" delay=""120 sec""/>
  <onfailure action=""restart"" delay=""120 sec""/>
  <onfailure action=""restart"" delay=""120 sec""/>
  <resetfailure>1 hour</resetfailure>
  <startarguments>-c frpc.toml</startarguments>
</service>       ";
		public string[]? SourceFiles = null;

		public ViewModelBase()
		{
			MakeInstallDirCommand = new DelegateCommand(() =>
			{
				var currentDir = Directory.GetCurrentDirectory();
				var dir = Path.Combine(currentDir, exeName);

				// This branch runs only when the app is not already inside a folder named after
				// itself and no such subfolder exists yet.
				if (!Directory.Exists(dir) && Path.GetFileName(currentDir) != exeName)
				{
					var destfile = Path.Combine(currentDir, exeName, $"{exeName}.exe");

					if (!Directory.Exists(dir))
					{
						Directory.CreateDirectory(dir);
					}

					try
					{
						// If a move throws, the error is shown and the app keeps running from its
						// current folder.
						MoveFiles();
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, "安装失败");
						return;
					}
					MessageBox.Show("启动", "安装完成");
					Application.Current.Shutdown();
					// The new copy starts with its working directory set to the install folder, so
					// its relative file names resolve there.
					Process.Start(new ProcessStartInfo(destfile) { WorkingDirectory = dir });
				}
			});
		}

		public virtual void CheckIni()
		{
		}

		public virtual void DeleteSerConfig()
		{
		}

		public virtual async Task TaskAsync()
		{
			await downloadFromTools("service.exe");
		}

		public static async Task download(string filename)
		{
			// A file that already exists is never fetched again, even if it is outdated.
			if (!File.Exists(filename))
			{
				using var client = new HttpClient();
				var url = POSUpdate($"POS/Template/{filename}");
				var reply = await client.GetByteArrayAsync(url);
				File.WriteAllBytes(filename, reply);
			}
		}
		public static async Task downloadFromTools(string filename)
		{
			if (!File.Exists(filename))
			{
				using var client = new HttpClient();
				var url = POSUpdate($"Tools/exe/{filename}");
				var reply = await client.GetByteArrayAsync(url);
				File.WriteAllBytes(filename, reply);
			}
		}

		public void MoveFiles()
		{
			// When no list has been set, a default list is stored, and later calls reuse it.
			if (SourceFiles == null)
				SourceFiles = new[] { $"{exeName}.exe", "service.exe", "service.xml", "frp.exe", frpconfig, serconfig };
			// Files are moved in list order, and the first failure stops the remaining moves.
			SourceFiles.ToList().ForEach(x => MoveFile(x));
		}
		public void MoveFile(string source)
		{
			try
			{
				var currentDir = Directory.GetCurrentDirectory();
				var destfile = Path.Combine(currentDir, exeName, Path.GetFileName(source));


				if (!File.Exists(source))
				{
					return;
				}
				// If the destination already exists, the source is deleted rather than overwriting
				// it, so the copy in the install folder is kept.
				if (!File.Exists(destfile))
				{
					File.Move(source, destfile);
				}
				File.Delete(source);
			}
			catch (Exception ex)
			{
				throw new IOException($"无法移动 {source}:{ex.Message}", ex);
			}
		}
		#region 命令
		public virtual void ExecuteCommand(string command)
		{
			using var p = new Process();
			p.StartInfo.FileName = "cmd.exe";
			p.StartInfo.Arguments = "/c " + command;
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.RedirectStandardError = true;
			p.StartInfo.CreateNoWindow = true;
			p.Start();
			// Standard error is read asynchronously while standard output is read to the end, so
			// neither pipe can fill and block the child.
			var error = p.StandardError.ReadToEndAsync();
			Info = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			Error = error.Result;
		}
		#endregion

		#region 循环检测
		public virtual void Worker()
		{
			AutoRefreshCancelTokenSource = new CancellationTokenSource();
			Task.Run(async () =>
			{
				try
				{
					// A null token source counts as cancelled, so the loop also ends after the
					// error path clears the source.
					while (!(AutoRefreshCancelTokenSource?.IsCancellationRequested ?? true))
					{
						ExecuteCommand("service.exe status");
						// With no source, an already-cancelled token makes the delay throw at
						// once, which leaves the loop.
						await Task.Delay(2000, AutoRefreshCancelTokenSource?.Token ?? new CancellationToken(true));
					}
				}
				catch (TaskCanceledException)
				{
					Info = "停止读取状态";
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					AutoRefreshCancelTokenSource = null;
					Error = $"错误:{ex.Message}";
				}
			});
		}
		public virtual void Dispose()
		{
			// Cancelling makes the pending delay throw, so Worker sets its stop message.
			AutoRefreshCancelTokenSource?.Cancel();
			AutoRefreshCancelTokenSource = null;
		}
		#endregion
	}
}
