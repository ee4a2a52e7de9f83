using System.IO;
using System.Linq;
using BestHTTP;
using MSDK;
using UnityEngine;
using Xunit;

namespace Market.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartsToTheMainScreenAndKeepsTheResourceVersion()
		{
			using (App app = new App())
			{
				// The update prompt waits for its answer, however long it takes.
				app.Run(0.2f);
				app.Until(() => app.Alert() != null, "the update alert");
				GameObject prompt = app.Find("StaticUI/Alret_TwoButton(Clone)");
				app.Run(31f);
				Assert.True(prompt != null);
				Assert.Equal(Localization.Get("contents_update"), app.Alert());

				// A bundle that can't be written (a folder in its place): the update is offered again.
				string atlas = Path.Combine(Utils.GetAssetBundleDirectory(), "atlas");
				Directory.CreateDirectory(atlas);
				app.Tap(prompt.transform.Find("btnPositive").gameObject);
				app.Until(() => prompt == null && app.Alert() == Localization.Get("contents_update"), "the update offered again");
				Directory.Delete(atlas);

				app.Start();
				Assert.Equal(2, DataStructs.Get<System.Collections.Generic.List<Notice>>(RequestTag.NOTICE).Count);
				Assert.NotNull(DataStructs.Get<DevTalk>(RequestTag.DEV_TALK));
				Assert.NotNull(DataStructs.Get<object>(RequestTag.TRADE_CATEGORY));
				Assert.NotNull(DataStructs.Get<object>(RequestTag.DAILY_COMBATS));
				Assert.Equal(1, PrefsApplicationData.GetResourcesVersion());
				Assert.Null(GameObject.Find("StaticUI/Intro"));

				// A second start finds the bundles in place and offers no update.
				Application.LoadLevel(0);
				app.Until(() => app.Alert() != null || (app.Main() != null && app.Main().IsShowing), "the main window");
				Assert.Null(app.Alert());

				// A start whose permission dialog is cancelled (no results) is denied: its alert, then quit.
				Application.LoadLevel(0);
				app.Run(0.2f);
				MSDKRelayCaster relay = ((Component)MSDKGateWay.Instance).GetComponents<MSDKRelayCaster>().Last();
				relay.OnRequestPermissionsResult(12, new string[0], new int[0]);
				Assert.Equal(Localization.Get("runtime_permission_tip2"), app.Alert());
				Assert.True(Player.Quit);
			}
		}

		[Fact]
		public void AServerErrorCodeShowsItsAlertOrSignsOut()
		{
			using (App app = new App())
			{
				app.Reply("api/CheckServer", "{'ErrorCode':58,'ErrorMessage':'','WhisperURI':'','Message':'Under maintenance'}");
				app.Start(false);
				app.Until(() => app.Alert() == "Under maintenance", "the maintenance alert");
			}
			using (App app = new App())
			{
				// A session failure: signed out, the start goes on as a guest.
				app.Start();
				app.SignIn();
				app.Reply("api/CheckServer", "{'ErrorCode':64,'ErrorMessage':'','WhisperURI':'','Message':''}");
				Application.LoadLevel(0);
				app.Run(0.2f);
				app.Until(() => app.Main() != null && app.Main().IsShowing, "the main window");
				Assert.False(Account.IsLogin());
				Assert.Null(app.Alert());
			}
		}
	}
}
