/*
 * Checks Config's change notifications, which members reach JSON and which defaults survive
 * loading, when Login saves, and how the password prompt unlocks.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;

namespace FreeFrp.Tests
{
	public class ConfigTests
	{
		/// <summary>
		/// Subscribes before returning, so the list holds only later notifications, in order.
		/// </summary>
		static List<string> Changes(INotifyPropertyChanged source)
		{
			var changes = new List<string>();
			source.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
			return changes;
		}

		[Fact]
		public void NotifiesOnlyOnARealChange()
		{
			// Port is set before subscribing, so that assignment is not counted.
			var config = new Config { Port = 7000 };
			var changes = Changes(config);
			config.Name = "FreeFrp";
			config.Login = true;
			config.Name = "office";
			config.Port = null;
			config.Port = null;
			config.Login = false;
			// Only real changes count. "FreeFrp" and true match the defaults, so they raise
			// nothing, and the second null repeats the first.
			Assert.Equal(new[] { "Name", "Port", "Login" }, changes);

			var viewModel = new MainViewModel();
			var viewModelChanges = Changes((INotifyPropertyChanged)viewModel);
			viewModel.Info = "Started";
			viewModel.Config = config;
			Assert.Equal(new[] { "Info", "Config" }, viewModelChanges);
		}

		[Fact]
		public void JsonLeavesOutIgnoredMembersAndKeepsDefaults()
		{
			var config = new Config { ShowLogin = true, LoginOK = false, Height = 300, Password = "secret", PasswordInput = "x", DoLogin = () => { }, Save = () => { } };
			var written = JObject.Parse(JsonConvert.SerializeObject(config));
			// Runtime flags, both password members and the delegates stay out of the written JSON.
			foreach (var ignored in new[] { "ShowLogin", "LoginOK", "Height", "Password", "PasswordInput", "DoLogin", "Save" })
				Assert.False(written.ContainsKey(ignored), ignored);
			Assert.Equal("127.0.0.1", (string)written["IP"]);

			var loaded = JsonConvert.DeserializeObject<Config>("{}");
			Assert.Equal("127.0.0.1", loaded.IP);
			Assert.True(loaded.Login);
		}

		[Fact]
		public void LoginChangeSavesOnlyOnceSaveIsSet()
		{
			var loaded = JsonConvert.DeserializeObject<Config>("{\"Login\": false}");
			Assert.False(loaded.Login);

			var saved = new List<bool>();
			// Save is attached after loading, so deserializing Login false records nothing. The
			// single true shows the setter saves after storing the new value.
			loaded.Save = () => saved.Add(loaded.Login);
			loaded.Login = true;
			Assert.Equal(new[] { true }, saved);
		}

		[Fact]
		public void OnlyTheRightPasswordWhileThePromptShowsUnlocks()
		{
			var logins = 0;
			// The right password does nothing while the prompt is hidden. Once ShowLogin is true,
			// a case-differing entry fails and the exact one closes the prompt, sets LoginOK and
			// calls DoLogin once.
			var config = new Config { Password = "secret", LoginOK = false, DoLogin = () => logins++ };
			config.PasswordInput = "secret";
			Assert.False(config.LoginOK);

			config.ShowLogin = true;
			config.PasswordInput = "Secret";
			Assert.True(config.ShowLogin);
			Assert.False(config.LoginOK);

			config.PasswordInput = "secret";
			Assert.False(config.ShowLogin);
			Assert.True(config.LoginOK);
			Assert.Equal(1, logins);
		}
	}
}
