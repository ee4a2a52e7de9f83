using BestHTTP;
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
			}
		}

		[Fact]
		public void AServerErrorCodeShowsItsAlert()
		{
			using (App app = new App())
			{
				app.Reply("api/CheckServer", "{'ErrorCode':58,'ErrorMessage':'','WhisperURI':'','Message':'Under maintenance'}");
				app.Start(false);
				app.Until(() => app.Alert() == "Under maintenance", "the maintenance alert");
			}
		}
	}
}
