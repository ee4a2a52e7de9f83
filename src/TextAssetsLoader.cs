using UnityEngine;
using System.Collections;
using AssetBundles;
using System.Collections.Generic;

/// <summary>
/// Loads the text assets (settings and localization) from the "text" asset bundle. Until Initialize
/// has loaded them GetTextAsset throws, and the callers fall back to the Resources copies.
/// </summary>
public class TextAssetsLoader : MonoBehaviour {

	static TextAssetsLoader _instance;

	public static readonly string TEXT_ASSET_BUNDLE_NAME = "text";

	public static TextAssetsLoader Instance{
		get{
			if (!_instance)
			{
				_instance = FindObjectOfType (typeof(TextAssetsLoader)) as TextAssetsLoader;
				if (!_instance)
				{
					GameObject host = new GameObject("TextAssetsLoader");
					_instance = host.AddComponent(typeof(TextAssetsLoader)) as TextAssetsLoader;
					DontDestroyOnLoad(_instance);
				}
			}
			return _instance;
		}
	}

	// Each member's name is the asset name inside the bundle.
	public enum TextAssets{
		Context,
		Localization,
	}

	private Dictionary<TextAssets,TextAsset> _cachedTextAsset;

	public IEnumerator Initialize(){
		if(_cachedTextAsset == null){
			_cachedTextAsset = new Dictionary<TextAssets, TextAsset>();
		}

		AssetBundleManager.SetSourceAssetBundleDirectory(Utils.GetAssetBundleDirectory() + "/");
		var manifest = AssetBundleManager.Initialize();
		if (manifest != null)
			yield return StartCoroutine(manifest);

		foreach(TextAssets name in System.Enum.GetValues(typeof(TextAssets)))
		{
			var request = AssetBundleManager.LoadAssetAsync(TEXT_ASSET_BUNDLE_NAME, name.ToString(), typeof(TextAsset));
			if (request == null)
				break;
			yield return StartCoroutine(request);
			var asset = request.GetAsset<TextAsset>();
			if(Debug.isDebugBuild)
				Debug.Log(name + (asset == null ? " isn't" :" is")+  " loaded successfully at frame " + Time.frameCount);
			if (asset != null)
				_cachedTextAsset[name] = asset;
		}
	}

	public TextAsset GetTextAsset(TextAssets assetName){
		if (_cachedTextAsset != null && _cachedTextAsset.ContainsKey (assetName))
			return _cachedTextAsset [assetName];
		throw new KeyNotFoundException("Not Text Assets : " + assetName);
	}
}
