/*
 * Tests ViewModelBase in temporary folders: moving files into the exe folder, fetching only
 * missing files from the update server, splitting command output into Info and Error, and the
 * status worker's stop and failure paths.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace FreeFrp.Tests
{
	public class ViewModelBaseTests : InTempFolder
	{
		readonly ViewModelBase viewModel = new ViewModelBase();

		[Fact]
		public void MoveFilesMovesPresentFilesIntoTheExeFolder()
		{
			// The folder is named by exeName. A config.json already inside it must survive the
			// move.
			var dir = Directory.CreateDirectory(viewModel.exeName).Name;
			File.WriteAllText("service.exe", "wrapper");
			File.WriteAllText("config.json", "new");
			File.WriteAllText(Path.Combine(dir, "config.json"), "old");

			viewModel.MoveFiles();

			Assert.Equal("wrapper", File.ReadAllText(Path.Combine(dir, "service.exe")));
			Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "config.json")));
			Assert.False(File.Exists("service.exe"));
			Assert.False(File.Exists("config.json"));
			// service.exe moves in, the old config.json is kept, both originals are gone, and the
			// folder holds exactly two files.
			Assert.Equal(2, Directory.GetFiles(dir).Length);
		}

		[Fact]
		public async Task DownloadsFetchOnlyMissingFiles()
		{
			Directory.CreateDirectory("server/Tools/exe");
			Directory.CreateDirectory("server/POS/Template");
			File.WriteAllText("server/Tools/exe/frpc.exe", "from tools");
			File.WriteAllText("server/POS/Template/frpc.toml", "from template");
			File.WriteAllText("service.exe", "present");

			using (var server = new UpdateServer(Path.GetFullPath("server")))
			{
				// Each helper fetches from a fixed server folder. TaskAsync adds no request
				// because every file it fetches is present by then, so service.exe keeps its
				// content.
				await ViewModelBase.downloadFromTools("frpc.exe");
				await ViewModelBase.download("frpc.toml");
				await viewModel.TaskAsync();
				Assert.Equal(new[] { "/Tools/exe/frpc.exe", "/POS/Template/frpc.toml" }, server.Requested);
			}
			Assert.Equal("from tools", File.ReadAllText("frpc.exe"));
			Assert.Equal("from template", File.ReadAllText("frpc.toml"));
			Assert.Equal("present", File.ReadAllText("service.exe"));
		}

		[Fact]
		public void ExecuteCommandSplitsOutputAndErrors()
		{
			// The command line uses shell syntax. Standard output goes to Info and standard error
			// to Error, each keeping its trailing newline.
			viewModel.ExecuteCommand("echo out; echo err 1>&2");
			Assert.Equal("out\n", viewModel.Info);
			Assert.Equal("err\n", viewModel.Error);
		}

		[Fact]
		public void WorkerShowsStatusUntilDisposedAndReportsFailures()
		{
			// The stub service.exe reports NonExistent. After Dispose, the worker stops polling
			// and shows its stop message.
			File.Copy(Path.Combine(Stubs, "Tools/exe/service.exe"), "service.exe");
			viewModel.Worker();
			WaitFor(() => viewModel.Info == "NonExistent\n");
			viewModel.Dispose();
			WaitFor(() => viewModel.Info == "停止读取状态");

			// With nothing found on PATH, the worker fails, reports it in Error and leaves
			// AutoRefreshCancelTokenSource null.
			System.Environment.SetEnvironmentVariable("PATH", "/nonexistent");
			viewModel.Worker();
			WaitFor(() => viewModel.Error?.StartsWith("错误:") == true);
			Assert.Null(viewModel.AutoRefreshCancelTokenSource);
		}
	}
}
