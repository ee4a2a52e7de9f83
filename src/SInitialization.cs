/*
 * Runs the startup screen from launch to the main menu: it sets up options and localization,
 * checks the network, asks an S3 downloader whether newer resources exist, downloads and loads
 * asset bundles, logs in through the gateway, checks the server and fetches the main page data.
 * Each step starts the next from its callback or coroutine: Start, the metadata check, an optional
 * update prompt and download poll, DoAssetBundleInit, DoEnterToy, DoCheckServer, DoGetMainPageData
 * and DoGoToMain. _CurrentState drives the progress label and decides whether the metadata timeout
 * and the update fallback still act. Missing bundles and failed copies reload the scene, and fatal
 * errors end in alerts that quit the app.
 */
using UnityEngine;
using Amazon.S3.Model;
using SimpleJSON;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System;
using System.IO;

using Heroes;

/// <summary>
/// The component needs a parent transform, since DoGoToMain creates the main window under it. It
/// also needs an AudioSource on the same object when the entry sound preference is on. It destroys
/// its own GameObject once the main menu has taken over.
/// </summary>
public class SInitialization : MonoBehaviour
{
	#region Inspect
	[SerializeField]
	private Camera 	_camera;

	[SerializeField]
	private UILabel _lbProgressBar;

	[SerializeField]
	private UISlider _progressBar;

	[SerializeField]
	private UISprite _progress;
	#endregion

	/// <summary>
	/// Arms the double-press exit: true for two seconds after the first back key press, during
	/// which a second press quits.
	/// </summary>
	private bool						_bIsBackSpace;
	/// <summary>
	/// Last value passed to SetState. Besides picking the progress label, it gates the metadata
	/// timeout and the fallback in OnIsDoUpdateAlret, which both act only while it is still
	/// CHECK_RESOURCE.
	/// </summary>
	private States 						_CurrentState;
	/// <summary>
	/// Holds -1 until the user accepts a resource update, then the version taken from the prompt.
	/// StartDownloadAssetsCheck writes it to the stored resource and metadata versions once every
	/// bundle has been copied.
	/// </summary>
	private int						  	_RuningDownloadResourceVersion 		= -1;
	/// <summary>
	/// Set when the store page is opened for an app update, so that returning to the app in
	/// OnApplicationPause shows a blocking alert instead of continuing startup.
	/// </summary>
	private bool						IsAppUpdate 						= false;

	/// <summary>
	/// Added as a component in DoResourceVersionCheck and null before that. The later update, copy
	/// and timeout steps all use this one instance.
	/// </summary>
	private S3DownLoader _S3DownLoader { get; set; }
	/// <summary>
	/// Handle to StartCheckTimeout, kept so OnCheckUpdateMetaData can stop the timeout once an
	/// answer arrives.
	/// </summary>
	private Coroutine _CheckTimeout;

	#region PropertyInfo
	/// <summary>
	/// Each accessor reads the singleton's current Instance on every use rather than caching it.
	/// </summary>
	private TextAssetsLoader 		_TextAssetLoder 	{ get { return TextAssetsLoader.Instance; } }
	private AtlasLoader 			_AtlasLoader 		{ get { return AtlasLoader.Instance; } }
	private Context 				_Context 			{ get { return Context.Instance; } }
	private PrefabManager 			_PrefabMgr			{ get { return PrefabManager.Instance; } }
	private MSDK.MSDKGateWay 		_MsdkGateWay 		{ get { return MSDK.MSDKGateWay.Instance; } }
	#endregion

	/// <summary>
	/// Localization is loaded here, before Start, so the labels SetState shows on the first frame
	/// can be looked up. DoAssetBundleInit loads it again once the bundles are ready, so text from
	/// them can replace this first load.
	/// </summary>
	private void Awake()
	{
		DoInitLocalization();
		DoInitPushCount();
	}

	private void Update()
	{
		// The first press shows a two-second toast and arms _bIsBackSpace. A second press before
		// OnDoubleBackSpaceTimerCheck clears the flag quits the application.
		if(Input.GetKeyUp(MainTitle.BACK_KEY))
		{
			if(!_bIsBackSpace)
			{
				Toast.Show(2f, Localization.Get("exit_application"));
				_bIsBackSpace = true;
				StartCoroutine(OnDoubleBackSpaceTimerCheck());
			}
			else
			{
				Application.Quit();
			}
		}
	}

	private IEnumerator OnDoubleBackSpaceTimerCheck()
	{
		yield return new WaitForSeconds(2f);
		_bIsBackSpace = false;
	}

	private void Start()
	{
		// Forces a 9:16 portrait height from the current width in full screen, with integer
		// division first. A width of 1080 gives 1080 / 9 = 120, times 16 = 1920. A width of 1000
		// gives 111 * 16 = 1776, so widths not divisible by 9 round the height down.
		Screen.SetResolution(Screen.width, Screen.width / 9 * 16, true);
		CWindow.Get(UIDS.Intro).OnShowAnimateAlpha(true);
		DoSetOptions();
		DoContextInit();

		// Without a network, the alert from DoNetworkCheck is all that is left on screen and
		// startup goes no further.
		if(DoNetworkCheck())
			DoResourceVersionCheck();
	}

	private void DoInitPushCount()
	{
		PrefsApplicationData.ClearPushCount();
	}

	/// <summary>
	/// Returns false after showing a system error alert whose confirm button quits the app; the
	/// caller stops the startup chain on false.
	/// </summary>
	private bool DoNetworkCheck()
	{
		if(!AndroidNativeManager.Instance.GetNetWorkState())
		{
			CAlret.CreateAlretSystemError("not_network", OnQuitAlret);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Records the state and replaces the progress label with its localized text. SetProgress later
	/// overwrites this same label with a download counter.
	/// </summary>
	private void SetState(States state)
	{
		_CurrentState = state;
		string progressBarText = string.Empty;

		switch (state)
		{
			case States.SETTING:
				progressBarText = Localization.Get("set_application");
				break;
			case States.CHECK_RESOURCE:
				progressBarText = Localization.Get("resource_udpate_check");
				break;
			case States.GET_UPDATE_RESOURCE:
				progressBarText = Localization.Get("resource_udpate_check_list");
				break;
			case States.COPY_RESOURCE:
				progressBarText = Localization.Get("resource_copy");
				break;
			case States.CHECK_SERVER:
				progressBarText = Localization.Get("get_server_state");
				break;
			case States.GET_DATA:
				progressBarText = Localization.Get("get_date");
				break;
			case States.COMPLETE:
				progressBarText = Localization.Get("complte_go_main");
				break;
			case States.ON_LOGIN:
				progressBarText = Localization.Get("loging_progress");
				break;
		}
		_lbProgressBar.text = progressBarText;
	}

	/// <summary>
	/// The gateway is initialized before its locale is set and before DoResourceVersionCheck and
	/// DoEnterToy call it.
	/// </summary>
	private void DoSetOptions()
	{
		SetState(States.SETTING);
		AndroidKeyboardManager.Install ();
		AndroidKeyboardManager.EnableLogging(false);
		PrefabManager.Instance.LoadPrefabs();
		_MsdkGateWay.initialize();
		// Starts cache maintenance with a 14-day age and a size of 52428800 bytes, which is 50 *
		// 1024 * 1024, or 50 MiB.
		BestHTTP.Caching.HTTPCacheService.BeginMaintainence(new BestHTTP.Caching.HTTPCacheMaintananceParams(TimeSpan.FromDays(14), 52428800));
		_MsdkGateWay.SetLocale(WELVIVIK.NPLocale.KO_KR);
	}

	/// <summary>
	/// Callback for the gateway login started by DoEnterToy. Code 0 goes on to the server check. An
	/// auth-crash code clears the account and still goes on, logged out. Any other code clears the
	/// account and shows an alert whose confirm quits.
	/// </summary>
	private void OnEnterToy(System.Object sender, MSDK.MSDKResult result)
	{
		if (result.ErrorCode == 0)
		{
			if (UnityEngine.Debug.isDebugBuild)
				UnityEngine.Debug.Log("OnEnterToy @@@@ UnITY" + result.ErrorCode);

			StartCoroutine(DoCheckServer());
		}
		else if (_MsdkGateWay.IsAuthCrashError(result.ErrorCode))
		{
			if (UnityEngine.Debug.isDebugBuild)
				UnityEngine.Debug.LogError("OnEnterToy Unity Error");

			// The expiration toast is shown only in release builds and only when this is not the
			// first run that reaches this call.
			if (PrefsApplicationData.IsFirstRuntimeEnterToy() == false && !UnityEngine.Debug.isDebugBuild)
				Toast.Show(1.2f, Localization.Get("login_expiration"));

			Account.Clear();
			StartCoroutine(DoCheckServer());
		}
		else
		{
			if (UnityEngine.Debug.isDebugBuild)
			{
				Toast.Show(1.2f, "토이에러" + result.ErrorCode);
				UnityEngine.Debug.Log("OnEnterToy @@@@ UnITY" + result.ErrorCode);
			}

			Account.Clear();
			var go = CAlret.CreateAlret(PrefabTypes.Alret_OneButton);
			go.SetMessage(result.ErrorMessge).SetTitle(Localization.Get("Error")).SetEventListener(OnQuitAlret).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
		}
	}

	private void DoContextInit()
	{
		Context.Instance.Init();
	}

	/// <summary>
	/// Resets the stored update info and loads scene index 0. It is used whenever bundles are
	/// missing or a copy fails, so the whole check starts over.
	/// </summary>
	private IEnumerator StartReloadScene()
	{
		PrefsApplicationData.InitUpdateInfo();
		yield return Application.LoadLevelAsync(0);
		yield return new WaitForSeconds(1f);
	}

	/// <summary>
	/// Treats the bundle directory as usable only if it exists and holds at least six files;
	/// otherwise it reloads the scene. When the directory is usable, the text and atlas loaders run
	/// in that order. Then the context and localization are initialized again, with localization
	/// now read through the text asset loader in release builds, and push notifications are set up
	/// with the context's sender id.
	/// </summary>
	private IEnumerator DoAssetBundleInit()
	{
		string fullpath = Utils.PathForDocumentsFile(Utils.GetAssetBundleDirectory());

		if(Directory.Exists(fullpath))
		{
			string[] files = Directory.GetFiles(fullpath);
			Debug.Log("@@" + files.Length);

			if(files.Length >= 6)
			{
				yield return StartCoroutine(_TextAssetLoder.Initialize());
				yield return StartCoroutine(_AtlasLoader.Initialize());
				// Swaps the download slider for the plain progress sprite once loading is done.
				// OnIsDoUpdateAlret does the opposite swap when a download begins.
				_progressBar.gameObject.SetActive(false);
				_progress.gameObject.SetActive(true);
				DoContextInit();
				DoInitLocalization();
				_MsdkGateWay.InitPushNotification(PushNotificationRecevier.Instance, _Context.PushSenderID);
			}
			else
			{
				yield return StartCoroutine(StartReloadScene());
			}
		}
		else
		{
			yield return StartCoroutine(StartReloadScene());
		}
	}

	/// <summary>
	/// Path taken when no download is needed: load the bundles already on disk, then start login.
	/// </summary>
	private IEnumerator DoNotUpdateResourceThatComeResource()
	{
		yield return StartCoroutine(DoAssetBundleInit());
		DoEnterToy();
	}

	/// <summary>
	/// Debug builds read the Localization/Localization CSV from Resources, and release builds read
	/// it from the text asset loader. Any exception, including reading bytes from a null asset,
	/// drops to the catch, which loads the Resources copy. The finally block sets the language from
	/// the context in every case.
	/// </summary>
	private void DoInitLocalization()
	{
		TextAsset textAssets = null;

		try
		{
			if (Debug.isDebugBuild)
			{
				string COMPARE_NAME = "Localization";
				string path = string.Format("{0}/{1}", COMPARE_NAME, COMPARE_NAME);
				textAssets = Resources.Load(path) as TextAsset;
				Localization.LoadCSV(textAssets.bytes);
			}
			else
			{
				textAssets = _TextAssetLoder.GetTextAsset(TextAssetsLoader.TextAssets.Localization);
				Localization.LoadCSV(textAssets.bytes);
			}
		}
		catch(Exception e)
		{
			string COMPARE_NAME = "Localization";
			string path = string.Format("{0}/{1}", COMPARE_NAME, COMPARE_NAME);
			textAssets = Resources.Load(path) as TextAsset;
			Localization.LoadCSV(textAssets.bytes);

			if(Debug.isDebugBuild)
				Debug.LogWarning("Method : DoInitLocalization Error : " + e.Message + textAssets);
		}
		finally
		{
			Localization.language = Context.Instance.GetLanaguage();
		}
	}

	private void DoCheckAPIServer()
	{
	}

	/// <summary>
	/// Asks for the external storage write permission. It then starts the metadata check on a newly
	/// added S3DownLoader and a 30-second timeout, which OnCheckUpdateMetaData stops when the
	/// answer arrives.
	/// </summary>
	private void DoResourceVersionCheck()
	{
		List<String> permissions = new List<string>();
		permissions.Add("android.permission.WRITE_EXTERNAL_STORAGE");
		_MsdkGateWay.RequestPermissions(permissions, 12, Localization.Get("runtime_permission_tip"), new System.EventHandler(OnRequestPermissionsError));
		SetState(States.CHECK_RESOURCE);
		_S3DownLoader =  gameObject.AddComponent<S3DownLoader>();
		_S3DownLoader.CheckUpdateMetaData(OnCheckUpdateMetaData);
		_CheckTimeout = StartCoroutine(StartCheckTimeout());
	}

	/// <summary>
	/// Called by the gateway when the permission is refused; it shows a notice and quits at once.
	/// </summary>
	public void OnRequestPermissionsError(System.Object sender, System.EventArgs e)
	{
		Debug.Log("OnRequestPermissionsError");
		CAlret.CreateAlretDefalut(Localization.Get("runtime_permission_tip2"), string.Empty);
		Application.Quit();
	}

	private IEnumerator StartCheckTimeout()
	{
		yield return new WaitForSeconds(30f);

		// The timeout only acts if the state is still CHECK_RESOURCE after 30 seconds. It is
		// stopped when the metadata check answers, so an open update prompt waits for the user.
		if(_CurrentState == States.CHECK_RESOURCE)
		{
			if(Application.platform == RuntimePlatform.Android)
			{
				// On Android, the downloader is disposed and startup goes on as if no update were
				// available, using the bundles already on disk.
				_S3DownLoader.Dispose();
				OnCheckUpdateMetaData(_S3DownLoader, new S3DownLoaderEventArgs.S3CheckUpdateMetaDataEventAgrs(false, null));
				yield break;
			}

			// On other platforms, the user is offered a data reset, and OnUpdateErrorCallBack
			// handles the choice.
			var alret = CAlret.CreateAlret(PrefabTypes.Alret_TwoButton);
			alret.SetTitle(Localization.Get("Error")).SetMessage(Localization.Get("alret_error_file_update")).SetEventListener(OnUpdateErrorCallBack).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
		}
	}

	/// <summary>
	/// A positive answer deletes every PlayerPrefs key, shows a three-second toast and quits after
	/// that delay. A negative answer does nothing further here.
	/// </summary>
	public void OnUpdateErrorCallBack(GameObject go, bool isPositive)
	{
		if(isPositive)
		{
			PlayerPrefs.DeleteAll();
			Toast.Show(3f, Localization.Get("init_data_toast"));
			StartCoroutine(StartAppExit());
		}
	}

	private IEnumerator StartAppExit()
	{
		yield return new WaitForSeconds(3f);
		Application.Quit();
	}

	/// <summary>
	/// Compares the server version for this platform with the stored resource version. With a
	/// stored version of 5, a server Version of 7 opens the update prompt carrying 7 as its post
	/// value. A Version of 5 or lower, or no update flag, loads the existing bundles and goes to
	/// login.
	/// </summary>
	private void OnCheckUpdateMetaData(System.Object sender, S3DownLoaderEventArgs.S3CheckUpdateMetaDataEventAgrs args)
	{
		StopCoroutine(_CheckTimeout);
		if(Debug.isDebugBuild)
			Debug.Log("OnCheckUpdateMetaData" + args.IsUpdate + (string)args.JsonResult);

		if(args.IsUpdate)
		{
			// The metadata JSON is keyed by platform name, so each platform reads only its own
			// Version, UpdateType and Message.
			string os = Utils.GetPlatformToString(Application.platform);
			JSONNode node = args.JsonResult[os];
			int nVersion = node["Version"].AsInt;
			int updateType = node["UpdateType"].AsInt;

			if(nVersion > PrefsApplicationData.GetResourcesVersion())
			{
				string message = node["Message"].Value;
				var alret = CAlret.CreateAlret(PrefabTypes.Alret_TwoButton);
				alret.SetMessage(Localization.Get("contents_update")).SetSubMessage(message).
					SetTitle(Localization.Get("update")).SetPostInt(nVersion).SetEventListener(OnIsDoUpdateAlret).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
			}
			else
			{
				StartCoroutine(DoNotUpdateResourceThatComeResource());
			}
		}
		else
		{
			StartCoroutine(DoNotUpdateResourceThatComeResource());
		}
	}

	/// <summary>
	/// Fires when the app resumes. Only after the store page was opened for an app update does it
	/// show an alert whose confirm quits, and the flag is cleared so the alert shows once.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if(!pauseStatus && IsAppUpdate)
		{
			CAlret.CreateAlretSystemError("dont_update_not_doing", OnQuitAlret);
			IsAppUpdate = false;
		}
	}

	/// <summary>
	/// Handles the app-update prompt raised for a too-low client version. Yes, with a post value,
	/// opens the market URL from the context and arms IsAppUpdate; no quits.
	/// </summary>
	private void OnIsDoApplicationUpdateAlret(GameObject go, bool isPositive)
	{
		if (isPositive)
		{
			CAlret alret = go.GetComponent<CAlret>();
            if (alret.IsPost)
            {
					Application.OpenURL(Context.Instance.MarketURL);
					IsAppUpdate = true;
            }
			else
			{
				Debug.LogError("Method : OnIsDoUpdateAlret Error : Not Value that Version");
			}
		}
		else
		{
			Application.Quit();
		}
	}

	/// <summary>
	/// Shared listener for fatal alerts: confirming quits, and any other answer does nothing here.
	/// </summary>
	private void OnQuitAlret(GameObject go, bool isPositive)
	{
		if(isPositive)
			Application.Quit();
	}

	/// <summary>
	/// Handles the resource update prompt. Yes takes the version from the alert's post int, shows
	/// the download slider and asks the downloader for the file list, with OnUpdateList as
	/// callback; no quits.
	/// </summary>
	private void OnIsDoUpdateAlret(GameObject go, bool isPositive)
	{
		if (isPositive)
		{
			CAlret alret = go.GetComponent<CAlret>();
			if(alret.IsPost)
			{
				try
				{
					_RuningDownloadResourceVersion = alret.PostInt;
					_progressBar.gameObject.SetActive(true);
					_progress.gameObject.SetActive(false);
					_S3DownLoader.GetUpdateList(_RuningDownloadResourceVersion, OnUpdateList);
				}
				catch
				{
					// If requesting the list throws while still in CHECK_RESOURCE, startup goes on
					// as if there were no update, using the bundles on disk.
					if(_CurrentState == States.CHECK_RESOURCE)
						OnCheckUpdateMetaData(gameObject, new S3DownLoaderEventArgs.S3CheckUpdateMetaDataEventAgrs(false, null));
				}
			}
			else
			{
				Debug.LogError("Method : OnIsDoUpdateAlret Error : Not Value that Version");
			}
		}
		else
		{
			if(Debug.isDebugBuild)
				Debug.Log("Application Quit");
			Application.Quit();
		}
	}

	/// <summary>
	/// Sets the slider to current/len as a fraction; the * 100f / 100f cancels out. With len 8 and
	/// current 2, the slider reads 0.25 and the label shows the localized downloading text followed
	/// by (2/8). OnUpdateList calls it only with len above zero.
	/// </summary>
	private void SetProgress(int len, int current = 0)
	{
		float progress = ((float)(current) / (float)len ) * 100f / 100f;
		_progressBar.value = progress;
		_lbProgressBar.text = string.Format("{0}({1}/{2})", Localization.Get("downloading"), current, len);
	}

	/// <summary>
	/// Starts one copy per listed object key, all at once, with OnCopyAssetBundleTodataPath as
	/// callback. It then starts the poll that waits for all of them. An empty list only logs an
	/// error and starts nothing.
	/// </summary>
	private void OnUpdateList(System.Object sender, S3DownLoaderEventArgs.S3UpdateListEventAgrs args)
	{
		SetState(States.GET_UPDATE_RESOURCE);
		if(args.Count > 0)
		{
			_progressBar.gameObject.SetActive(true);
			SetProgress(args.Count);
			args.Objects.ForEach(o =>
		    {
				_S3DownLoader.CopyAssetBundleToDataPath(o.Key, OnCopyAssetBundleTodataPath);
		    });
			StartCoroutine(StartDownloadAssetsCheck());
		}
		else
		{
			Debug.LogError("Method : OnUpdateList Error : UpdateListCount 0");
		}
	}

	/// <summary>
	/// On success, marks the path COMPLETE in the downloader's cache, but only if the path is
	/// already a key there; a path not in the cache is ignored and the poll does not count it. On
	/// failure, reloads the scene.
	/// </summary>
	private void OnCopyAssetBundleTodataPath(System.Object sender, S3DownLoaderEventArgs.S3CopyAssetBundleSuccess args)
	{
		SetState(States.COPY_RESOURCE);
		if(args.IsSuccess)
		{
			if(_S3DownLoader.AssetBundleCashed != null && _S3DownLoader.AssetBundleCashed.Count > 0 && _S3DownLoader.AssetBundleCashed.ContainsKey(args.Path))
			{
				if(Debug.isDebugBuild)
					Debug.Log("OnCopyAssetBundleTodataPath - >>>>>>>>>>>");

				_S3DownLoader.AssetBundleCashed[args.Path] = S3DownLoader.State.COMPLETE;
			}
		}
		else
		{
			Debug.LogError(string.Format("Method : OnCopyAssetBundleTodataPath Error : File Down Load Fail Path is {0}", args.FileName));
			// The scene reloads and offers the update again.
			StartCoroutine(StartReloadScene());
		}
	}

	/// <summary>
	/// Polls the cache every 0.1 seconds until no entry is left unfinished, updating the bar on
	/// each pass, then loads the bundles and starts login. The new version is stored only after
	/// that, so a download cut short by a reload leaves the old version saved and the prompt
	/// appears again on the next run.
	/// </summary>
	private IEnumerator StartDownloadAssetsCheck()
	{
		if(Debug.isDebugBuild)
			Debug.Log("StartDownloadAssetsCheck() ->>>>>>>>>>>>>>>");

		while (true)
		{
			// Counts the entries not yet COMPLETE. The loop exits when it reaches zero, and the bar
			// shows nLen minus this value as the finished count.
			int nNonCompleteCount = _S3DownLoader.AssetBundleCashed.Values.Where(s => s != S3DownLoader.State.COMPLETE).Count();
			if(Debug.isDebugBuild)
				Debug.Log("StartDownloadAssetsCheck() NonComplateCount : " + nNonCompleteCount);
			int nLen = _S3DownLoader.AssetBundleCashed.Count;
			SetProgress(nLen, nLen -  nNonCompleteCount);

			// A failed copy reloads the scene, which ends this loop.
			if (nNonCompleteCount <= 0) break;
			yield return new WaitForSeconds(0.1f);
		}

		yield return StartCoroutine(DoAssetBundleInit());
		DoEnterToy();

		if(Debug.isDebugBuild)
			Debug.Log("SetResourcesVersion() SetUpdateMetaDataVersion->>>>>>>>>>>>>>>" + _RuningDownloadResourceVersion);

		// Both stored versions are set to the same accepted value. OnCheckUpdateMetaData compares
		// the server version against the resource version.
		PrefsApplicationData.SetResourcesVersion(_RuningDownloadResourceVersion);
		PrefsApplicationData.SetUpdateMetaDataVersion(_RuningDownloadResourceVersion);
	}

	/// <summary>
	/// Sets the login label and hands control to the gateway; OnEnterToy continues the chain.
	/// </summary>
	private void DoEnterToy()
	{
		SetState(States.ON_LOGIN);
		_MsdkGateWay.EnterToy(OnEnterToy);
	}

	/// <summary>
	/// Sends the server check as a POST with caching off. The result is handled under CHECK_SERVER
	/// in OnResponse, which decides whether main page data is fetched. Yielding the request waits
	/// for it to finish.
	/// </summary>
	private IEnumerator DoCheckServer()
	{
		SetState(States.CHECK_SERVER);
		if(Debug.isDebugBuild)
			Debug.Log("DoServerCheck Request ->>>>>>>>>>>>>>");

		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(_Context.URL_CHECKSERVER), BestHTTP.HTTPMethods.Post, OnResponse);
		request.Tag = BestHTTP.RequestTag.CHECK_SERVER;
		request.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);
		request.DisableCache = true;
		request.Send();
		yield return StartCoroutine(request);
	}

	/// <summary>
	/// Fetches in a fixed order, each request waiting for the previous one: notice, character data,
	/// trade categories, events, dev talk, then hot spring and daily combats. The response
	/// callbacks store each result in DataStructs under its request tag.
	/// </summary>
	private IEnumerator DoGetMainPageData()
	{
		SetState(States.GET_DATA);

		yield return StartCoroutine(DoGetNotice());
		yield return StartCoroutine(DoGetCharacterInfomation());
		yield return StartCoroutine(DoGetTradeCategory());
		yield return StartCoroutine(DoGetEvent());
		yield return StartCoroutine(DoGetDevTalk());
		yield return StartCoroutine(DoGetMHNews());

		// With the entry sound on, the sound plays to the end before the main menu is built.
		// Otherwise the main menu starts at once, and COMPLETE is set without waiting for it.
		if(PrefsApplicationData.GetIsEntryOnSound())
		{
			AudioSource audio = GetComponent<AudioSource>();
			audio.Play();
			yield return StartCoroutine(DelayAudioFinish(audio));
		}
		else
		{
			StartCoroutine(DoGoToMain());
		}

		SetState(States.COMPLETE);

		if(Debug.isDebugBuild)
			Debug.Log("To Go Main --->>>>>>>>>>>");
	}

	/// <summary>
	/// Checks once per physics step until the clip stops, then starts the move to the main menu.
	/// </summary>
	private IEnumerator DelayAudioFinish(AudioSource audio)
	{
		while(audio.isPlaying)
			yield return new WaitForFixedUpdate();

		StartCoroutine(DoGoToMain());
	}

	/// <summary>
	/// Creates the main window under this object's parent and waits for its OnStart, then fades
	/// this object out over one second. The finish callback is bound by the method name string, so
	/// renaming OnFinishedAniamtion breaks it.
	/// </summary>
	public IEnumerator DoGoToMain()
	{
		GameObject parent = transform.parent.gameObject;
		MainMenu menu = CWindow.CreateWindow(parent, UIDS.Main).GetComponentInParent<MainMenu>();
		yield return StartCoroutine(menu.OnStart());
		CWindow.Get(UIDS.Main).OnShowAnimateAlpha(false);
		TweenAlpha.Begin(gameObject, 1f, 0f).SetOnFinished(new EventDelegate(this, "OnFinishedAniamtion"));
	}

	public void OnFinishedAniamtion()
	{
		NGUITools.DestroyImmediate(this.gameObject);
	}

	/// <summary>
	/// Runs only for a logged-in account. It sends one access_token field that joins three account
	/// values with commas, for example "a,b,c", and the answer is handled under LOGIN in
	/// OnResponse.
	/// </summary>
	private IEnumerator DoGetCharacterInfomation()
	{
		if (Account.IsLogin())
		{
			Account account = Account.Get;
			BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(_Context.URL_BASE), BestHTTP.HTTPMethods.Post, OnResponse);
			request.Tag = BestHTTP.RequestTag.LOGIN;
			request.DisableCache = true;
			request.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);
			request.AddField("access_token", string.Format("{0},{1},{2}", account.AccessToken, account.NPID, account.CyletixSN));
			request.Send();
			yield return StartCoroutine(request);
		}
	}

	/// <summary>
	/// The notice, event and dev talk requests use OnResponseWeb, which checks a boolean result
	/// field instead of an error code.
	/// </summary>
	private IEnumerator DoGetNotice()
	{
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(_Context.URL_NOTICE), BestHTTP.HTTPMethods.Post, OnResponseWeb);
		request.Tag = BestHTTP.RequestTag.NOTICE;
		request.DisableCache = true;
		request.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);
		request.Send();
		yield return StartCoroutine(request);
	}

	private IEnumerator DoGetEvent()
	{
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(_Context.URL_EVENT), BestHTTP.HTTPMethods.Post, OnResponseWeb);
		request.Tag = BestHTTP.RequestTag.EVENT;
		request.DisableCache = true;
		request.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);
		request.Send();
		yield return StartCoroutine(request);
	}

	private IEnumerator DoGetDevTalk()
	{
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(_Context.URL_DEV_TALK), BestHTTP.HTTPMethods.Post, OnResponseWeb);
		request.Tag = BestHTTP.RequestTag.DEV_TALK;
		request.DisableCache = true;
		request.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);
		request.Send();
		yield return StartCoroutine(request);
	}

	/// <summary>
	/// Runs the hot spring and daily combat requests one after the other.
	/// </summary>
	private IEnumerator DoGetMHNews()
	{
		yield return StartCoroutine(DoGetHotSpring());
		yield return StartCoroutine(DoGetDailyCombats());
	}

	private IEnumerator DoGetHotSpring()
	{
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(_Context.URL_HOTSPRING), BestHTTP.HTTPMethods.Post, OnResponse);
		request.Tag = BestHTTP.RequestTag.HOT_SPRING;
		request.DisableCache = true;
		request.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);
		request.AddField("servername", HereosGlobal.SERVER_NAME);
		request.Send();
		yield return StartCoroutine(request);
	}

	/// <summary>
	/// The flags combine to 0x01 | 0x02 | 0x04 | 0x08 = 15, sent as the string "15", asking for all
	/// four sections that ParseDailyCombats reads.
	/// </summary>
	private IEnumerator DoGetDailyCombats()
	{
		byte option = (byte)Options.TodayCombats | (byte)Options.EqualQuest | (byte)Options.DailyMission | (byte)Options.GiantRaid;
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(_Context.URL_DAILY_COMBAT), BestHTTP.HTTPMethods.Post, OnResponse);
		request.Tag = BestHTTP.RequestTag.DAILY_COMBATS;
		request.DisableCache = true;
		request.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);
		request.AddField("servername", HereosGlobal.SERVER_NAME);
		request.AddField("Options", option.ToString());
		request.Send();
		yield return StartCoroutine(request);
	}

	/// <summary>
	/// The answer is handled under TRADE_CATEGORY in OnResponse.
	/// </summary>
	private IEnumerator DoGetTradeCategory()
	{
		BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(Context.Instance.URL_TRADE_CATEGORY), BestHTTP.HTTPMethods.Post, OnResponse);
		request.DisableCache = true;
		request.Tag = BestHTTP.RequestTag.TRADE_CATEGORY;
		request.AddHeader(BestHTTP.HTTPHelper.HEADER_USER_AGENT, BestHTTP.HTTPHelper.UserAgent);
		request.Send();
		if(Debug.isDebugBuild)
			Debug.Log("URL : " + request.Uri + "Request Field :");
		yield return StartCoroutine(request);
	}

	/// <summary>
	/// Only a response with result true is stored; a false result stores nothing and shows nothing.
	/// Timeouts show a network alert with no listener, and errors alert only in debug builds, so
	/// failures here never quit the app, unlike in OnResponse.
	/// </summary>
	void OnResponseWeb(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse res)
	{
		if(Debug.isDebugBuild)
			Debug.Log(string.Format("OnResponseWeb req State : {0} req Uri : {1}", req.State, req.Uri));
		if(req != null)
		{
			if (req.State == BestHTTP.HTTPRequestStates.Finished)
			{
				string responseText = res.DataAsText;
				JSONNode node = JSONNode.Parse(responseText);
				bool result = node["result"].AsBool;

				if(Debug.isDebugBuild)
					Debug.Log(string.Format("OnResponse result : {0} req Uri : {1} json data {2}", result, req.Uri, responseText));

				if(result)
				{
					JSONNode dataNode = node["Response"];
					switch ((BestHTTP.RequestTag)req.Tag)
					{
						case BestHTTP.RequestTag.NOTICE:
							List<Notice> noticeData = new List<Notice>();

							foreach (JSONNode d in dataNode.Childs)
							{
								noticeData.Add(new Notice(d["Title"].Value, d["Link"].Value, d["Category"].Value));
							}

							List<NoticeCategory> noticeCategoryData = new List<NoticeCategory>();

							foreach (JSONNode d in node["category"].Childs)
							{
								// The category id is cast to byte without a check, so only its low
								// eight bits are kept: an Id of 257 becomes 1.
								noticeCategoryData.Add(new NoticeCategory(d["Name"].Value, (byte)d["Id"].AsInt));
							}

							// Categories come from the top-level category array, not from
							// Response, and are stored under their own NOTICE_CATEGORY tag.
							DataStructs.Add<List<NoticeCategory>>(noticeCategoryData, BestHTTP.RequestTag.NOTICE_CATEGORY);

							DataStructs.Add<List<Notice>>(noticeData, BestHTTP.RequestTag.NOTICE);
							break;

						case BestHTTP.RequestTag.EVENT:
							List<SEvent> eventData = new List<SEvent>();

							foreach (JSONNode data in dataNode.Childs)
							{
								SEvent sEvent = new SEvent(data["Title"].Value, data["Link"].Value, data["Image"].Value, data["OpenDate"].Value, data["CloseDate"].Value, data["Mno"].AsInt, data["Link2"].Value, data["IsMobile"].AsBool);
								// Each event's texture download starts here and runs on its own;
								// the list is stored without waiting for any of them.
								StartCoroutine(sEvent.StartTextureDownload());
								eventData.Add(sEvent);
							}

							DataStructs.Add<List<SEvent>>(eventData, BestHTTP.RequestTag.EVENT);
							break;

						case BestHTTP.RequestTag.DEV_TALK:
							DevTalk devTalk = new DevTalk(dataNode["CharacterName"].Value, dataNode["Summary"].Value, dataNode["CloseDate"].Value);
							DataStructs.Add<DevTalk>(devTalk, BestHTTP.RequestTag.DEV_TALK);
							if(Debug.isDebugBuild)
								Debug.Log(devTalk.Name + "@@" + devTalk.Summary);
							break;
					}
				}
			}
			else if (req.State == BestHTTP.HTTPRequestStates.TimedOut || req.State == BestHTTP.HTTPRequestStates.ConnectionTimedOut)
			{
				CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), null, string.Empty);
			}
			else if (req.State == BestHTTP.HTTPRequestStates.Error)
			{
				if(Debug.isDebugBuild)
					CAlret.CreateAlretSystemError(Localization.Get("api_error") + req.Exception, null);
			}
		}
	}

	/// <summary>
	/// Handles the error-code based responses by tag. Only CHECK_SERVER and LOGIN look at
	/// ErrorCode; the other tags parse their data whatever it says. Timeouts and request errors
	/// show an alert whose confirm quits.
	/// </summary>
	void OnResponse(BestHTTP.HTTPRequest req, BestHTTP.HTTPResponse res)
	{
		if(Debug.isDebugBuild)
			Debug.Log(string.Format("OnResponse req State : {0} req Uri : {1}", req.State, req.Uri));

		if (req.State == BestHTTP.HTTPRequestStates.Finished)
		{
			string responseText = res.DataAsText;

			if(UnityEngine.Debug.isDebugBuild)
				UnityEngine.Debug.Log("Sinitialization" + responseText);

			JSONNode node = JSONNode.Parse(responseText);

			int nErrorCode = node["ErrorCode"].AsInt;
			string strErrorMessge = node["ErrorMessage"].Value;
			JSONNode dataNode;

			switch ((BestHTTP.RequestTag)req.Tag)
			{
				case BestHTTP.RequestTag.CHECK_SERVER:
					AnalyticsBox.NormalAnalytics((BestHTTP.RequestTag)req.Tag, nErrorCode);
					if(Debug.isDebugBuild)
						Debug.Log(string.Format("OnResponse nErrorCode : {0} req Uri : {1}", nErrorCode, req.Uri));

					// The whisper URI is taken only when the server check is OK. A session failure
					// goes on as a guest; every other non-OK code returns before the main page data
					// is fetched.
					if(nErrorCode == BestHTTP.HTTPHelper.ERR_CODE_OK)
					{
						TalkChatManager.Instance.TalkChatUrl = node["WhisperURI"].Value;
					}

					if(nErrorCode != BestHTTP.HTTPHelper.ERR_CODE_OK)
					{
						if(nErrorCode == BestHTTP.HTTPHelper.ERR_CODE_INSPECT)
						{
							string message = node["Message"].Value;
							var alret = CAlret.CreateAlret(PrefabTypes.Alret_OneButton);
							alret.SetMessage(message).SetTitle(Localization.Get("app_check")).SetEventListener(OnQuitAlret).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
						}
						else if(nErrorCode == BestHTTP.HTTPHelper.ERR_CODE_USER_CLIENT_VERSION_IS_LOW)
						{
							string url = Utils.GetPlatformToApplicationSite(Application.platform);
							var alret = CAlret.CreateAlret(PrefabTypes.Alret_TwoButton);
							alret.SetMessage(Localization.Get("app_update")).SetTitle(Localization.Get("update")).SetPostString(url).SetEventListener(OnIsDoApplicationUpdateAlret).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
						}
						else if(nErrorCode == BestHTTP.HTTPHelper.ERR_CODE_FAIL_SESSION_CHECK || nErrorCode == BestHTTP.HTTPHelper.ERR_CODE_MAKE_NOT_SESSION)
						{
							Account.Clear();
							CharacterManager.Instance.UnSeletedCharaacter();
							StartCoroutine(DoGetMainPageData());
						}
						else
						{
							if(UnityEngine.Debug.isDebugBuild)
								UnityEngine.Debug.Log(req.Uri + "Sinitialization Error Code ->>>>>>>>>>" + nErrorCode);

							CAlret.CreateAlretSystemError(strErrorMessge, OnQuitAlret);
						}
						return;
					}
					// Main page data is fetched after a successful server check, or as a guest after a
					// session failure above.
					StartCoroutine(DoGetMainPageData());
					break;

				// OK stores the parsed characters and opens the chat socket. A session failure
				// clears the account and the selected character, and other codes show an error
				// with no listener. Startup continues in every case.
				case BestHTTP.RequestTag.LOGIN:
					if(nErrorCode == BestHTTP.HTTPHelper.ERR_CODE_OK)
					{
						DataStructs.Add<List<GameCharacter>>(GameCharacter.Parsing(node), BestHTTP.RequestTag.LOGIN);
						TalkChatManager.Instance.InitSocket();
					}
					else if(nErrorCode == BestHTTP.HTTPHelper.ERR_CODE_FAIL_SESSION_CHECK || nErrorCode == BestHTTP.HTTPHelper.ERR_CODE_MAKE_NOT_SESSION)
					{
						Account.Clear();
						CharacterManager.Instance.UnSeletedCharaacter();
					}
					else
					{
						CAlret.CreateAlretSystemError(strErrorMessge, null);
					}
					break;

				case BestHTTP.RequestTag.TRADE_CATEGORY:
					List<TradeCategory> tradeCategories = new List<TradeCategory>();
					// The list always starts with an all-keyword entry, and each server category
					// gets its own all-keyword sub entry before its listed subs.
					TradeCategory category = new TradeCategory(SearchOption.ALL_KEYWORD, Localization.Get("all"));
					tradeCategories.Add(category);

					dataNode = node["tradeCategory"];

					foreach (JSONNode categoryNode in dataNode.Childs)
					{
						TradeCategory tCategory = new TradeCategory(categoryNode["Category"].Value, categoryNode["CategoryLocal"].Value);
						tCategory.AddSubTradeCategory(SearchOption.ALL_KEYWORD, Localization.Get("all"));

						JSONNode subCategory = categoryNode["CategorySub"];

						foreach (JSONNode sub in subCategory.Childs)
						{
							tCategory.AddSubTradeCategory(sub["NAME"].Value, sub["LOCAL"].Value);
						}

						tradeCategories.Add(tCategory);
					}

					DataStructs.Add<List<TradeCategory>>(tradeCategories, BestHTTP.RequestTag.TRADE_CATEGORY);
					break;

				case BestHTTP.RequestTag.HOT_SPRING:
					// The raw Result node is stored as it is, without parsing.
					dataNode = node["Result"];
					DataStructs.Add<SimpleJSON.JSONNode>(dataNode, BestHTTP.RequestTag.HOT_SPRING);
					break;
				case BestHTTP.RequestTag.DAILY_COMBATS:
					dataNode = node["Result"];
					DataStructs.Add<DailyCombats>(ParseDailyCombats(dataNode), BestHTTP.RequestTag.DAILY_COMBATS);
				break;
			}
		}
		else if (req.State == BestHTTP.HTTPRequestStates.TimedOut || req.State == BestHTTP.HTTPRequestStates.ConnectionTimedOut)
		{
			CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString(), OnQuitAlret);
		}
		else if (req.State == BestHTTP.HTTPRequestStates.Error)
		{
			if(!Debug.isDebugBuild)
				CAlret.CreateAlretSystemError(Localization.Get("api_error") + req.Exception.Message, OnQuitAlret);
			else
				CAlret.CreateAlretSystemError(req.Uri + req.Exception.Message, OnQuitAlret);
		}
	}

	// Parses the DAILY_COMBATS result; EventAlram refreshes the cache with it too.
	public static DailyCombats ParseDailyCombats(JSONNode dataNode)
	{
		List<TodayCombats> today = new List<TodayCombats>();
		// Each section arrives as JSON text inside a string value, so all backslashes are removed
		// and the text is parsed a second time. A value of [{\"Title\":\"A\"}] becomes
		// [{"Title":"A"}] before parsing.
		string tString = dataNode["TodayCombats"].Value.Replace("\\", string.Empty);
		JSONNode todayNode = JSON.Parse(tString);

		foreach (JSONNode t in todayNode.Childs)
		{
			today.Add(new TodayCombats(t["Title"].Value, t["Stage"].Value));
		}

		List<EqualQuest> equals = new List<EqualQuest>();
		tString = dataNode["EqualQuest"].Value.Replace("\\", string.Empty);
		JSONNode equalsNode = JSON.Parse(tString);

		foreach (JSONNode t in equalsNode.Childs)
		{
			equals.Add(new EqualQuest(t["Title"].Value, t["isRaid"].AsBool));
		}

		List<DailyMission> daily = new List<DailyMission>();
		tString = dataNode["DailyMission"].Value.Replace("\\", string.Empty);
		JSONNode dailyNode = JSON.Parse(tString);

		foreach (JSONNode t in dailyNode.Childs)
		{
			daily.Add(new DailyMission(t["Title"].Value, t["RewardItemClass"].Value, t["RewardItemName"].Value, t["Count"].AsInt, t["GoalCount"].AsInt));
		}

		List<GiantRaid> giants = new List<GiantRaid>();
		tString = dataNode["GiantRaid"].Value.Replace("\\", string.Empty);
		JSONNode giantNode = JSON.Parse(tString);
		// GiantRaid is a single object, not an array, and is wrapped in a one-element list.
		giants.Add(new GiantRaid(giantNode["Title"].Value, giantNode["Stage"].Value));

		return new DailyCombats(today, equals, daily, giants);
	}

	/// <summary>
	/// Bit flags; DoGetDailyCombats ORs them into one byte for the Options field.
	/// </summary>
	public enum Options : byte
	{
		TodayCombats = 0x01,
		EqualQuest = 0x02,
		DailyMission = 0x04,
		GiantRaid = 0x08,
	}

	/// <summary>
	/// Each state maps to one progress label in SetState. The states are declared in the order the
	/// startup flow reaches them, and the code compares them only for equality.
	/// </summary>
	private enum States
	{
		SETTING,
		CHECK_RESOURCE,
		GET_UPDATE_RESOURCE,
		COPY_RESOURCE,
		ON_LOGIN,
		CHECK_SERVER,
		GET_DATA,
		COMPLETE,
	}
}
