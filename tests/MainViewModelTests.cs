/*
 * Drives MainViewModel in a fresh temporary folder. It covers loading and saving config.json, the
 * login lock, and the service commands against stub programs served over local HTTP.
 */
using Newtonsoft.Json.Linq;
using System.IO;
using Xunit;

namespace FreeFrp.Tests
{
	public class MainViewModelTests : InTempFolder
	{
		readonly MainViewModel viewModel = new MainViewModel();

		[Fact]
		public void InitLoadsSettingsAndTextChangedSavesThem()
		{
			// With no config.json, Init falls back to defaults. The second Init reads the file
			// written just before it.
			viewModel.Init();
			Assert.Equal("FreeFrp", viewModel.Config.Name);
			Assert.True(viewModel.Config.Login);

			File.WriteAllText("config.json", "{\"Name\": \"office\", \"Login\": false}");
			viewModel.Init();
			Assert.Equal("office", viewModel.Config.Name);
			Assert.False(viewModel.Config.Login);

			viewModel.Config.IP = "127.0.0.2";
			// TextChanged saves the whole Config, so the IP edit reaches the file.
			viewModel.TextChanged.Execute();
			Assert.Equal("127.0.0.2", (string)JObject.Parse(File.ReadAllText("config.json"))["IP"]);
		}

		[Fact]
		public void LoginCommandLocksUntilThePasswordIsTyped()
		{
			viewModel.Init();
			viewModel.Config.Password = "secret";
			viewModel.LoginCommand.Execute();
			Assert.True(viewModel.Config.ShowLogin);
			Assert.False(viewModel.Config.LoginOK);

			viewModel.Config.PasswordInput = "wrong";
			Assert.False(viewModel.Config.LoginOK);
			// A wrong entry neither unlocks nor saves. The right one saves through DoLogin, which
			// Init pointed at Save.
			Assert.False(File.Exists("config.json"));

			viewModel.Config.PasswordInput = "secret";
			Assert.True(viewModel.Config.LoginOK);
			Assert.False(viewModel.Config.ShowLogin);
			Assert.True(File.Exists("config.json"));
		}

		[Fact]
		public void ServiceCommandsInstallStartStopAndRemove()
		{
			viewModel.Init();
			// With updates pointed at loopback port 1, the first install fails while fetching and
			// reports through Error.
			System.Environment.SetEnvironmentVariable("POS_UPDATE_URL", "http://127.0.0.1:1");
			viewModel.InstallCommand.Execute();
			WaitFor(() => viewModel.Error?.StartsWith("错误:") == true);

			string Status()
			{
				viewModel.ExecuteCommand("service.exe status");
				return viewModel.Info;
			}
			using (new UpdateServer(Stubs))
			{
				viewModel.InstallCommand.Execute();
				// Install runs asynchronously, so the test polls until the fetched service.exe
				// exists and reports Stopped.
				WaitFor(() => File.Exists("service.exe") && Status() == "Stopped\n");
			}
			// The service.xml written before install stays unchanged.
			Assert.Equal(viewModel.serconfigOrg, File.ReadAllText("service.xml"));
			viewModel.StartCommand.Execute();
			Assert.Equal("Started\n", Status());
			viewModel.StopCommand.Execute();
			Assert.Equal("Stopped\n", Status());
			viewModel.RemoveCommand.Execute();
			Assert.Equal("NonExistent\n", Status());
		}
	}
}
