/*
 * Loads the settings from the JSON file at frpconfig, or uses defaults when it is absent, and
 * wires the commands. Start, stop and remove run service.exe directly. Install writes service.xml,
 * awaits TaskAsync, then installs. The login command reopens the prompt.
 */
using Newtonsoft.Json;
using Prism.Commands;
using System;
using System.IO;

namespace FreeFrp
{
	public class MainViewModel : ViewModelBase
	{
		public Config Config { get; set; }

		public override void Init()
		{
			Config = File.Exists(frpconfig) ? JsonConvert.DeserializeObject<Config>(File.ReadAllText(frpconfig)) : new Config();
			// Save and DoLogin share one delegate, so unlocking at the prompt writes the settings
			// just as an edit does.
			Config.Save = () => File.WriteAllText(frpconfig, JsonConvert.SerializeObject(Config, Formatting.Indented));
			Config.DoLogin = Config.Save;

			StartCommand = new DelegateCommand(() => ExecuteCommand("service.exe start"));
			StopCommand = new DelegateCommand(() => ExecuteCommand("service.exe stop"));
			RemoveCommand = new DelegateCommand(() => ExecuteCommand("service.exe uninstall"));
			InstallCommand = new DelegateCommand(async () =>
			{
				try
				{
					// The lambda is async void. The catch keeps a failure in the file write,
					// TaskAsync or install from escaping, and shows it in Error instead.
					File.WriteAllText("service.xml", serconfigOrg);
					await TaskAsync();
					ExecuteCommand("service.exe install");
				}
				catch (Exception ex)
				{
					Error = $"错误:{ex.Message}";
				}
			});
			LoginCommand = new DelegateCommand(() =>
			{
				Config.LoginOK = false;
				Config.ShowLogin = true;
			});
			TextChanged = new DelegateCommand(Config.Save);
		}
	}
}
