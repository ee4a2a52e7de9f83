/*
 * Loads prefab GameObjects from the "atlas" asset bundle, one per AtlasAssets value, and caches
 * them by that value. A singleton component, found in the scene or created on first access, runs
 * Initialize as a coroutine: it creates the cache, points AssetBundleManager at the bundle
 * directory, then loads each asset. GetTextAsset returns a cached asset, or logs an error and
 * returns null if none was loaded.
 */
using UnityEngine;
using System.Collections;
using AssetBundles;
using System.Collections.Generic;

public class AtlasLoader : MonoBehaviour {

	static AtlasLoader _instance;

	public static readonly string  TEXT_ASSET_BUNDLE_NAME = "atlas";

	public static AtlasLoader Instance{
		get{
			if (!_instance)
			{
				_instance = FindObjectOfType (typeof(AtlasLoader)) as AtlasLoader;
				if (!_instance)
				{
					GameObject host = new GameObject("AtlasLoader");
					
					_instance = host.AddComponent(typeof(AtlasLoader)) as AtlasLoader;
					// Keeps the newly created host alive across scene loads.
					DontDestroyOnLoad(_instance);

					
				}
			}
			
			return _instance;

		}

	}



	//public
	public enum AtlasAssets{
		Main_Char01_atlas,
	}


	private Dictionary<AtlasAssets,GameObject> _cachedAtlas;


	//functions
	public IEnumerator Initialize(){
		// OnLoad adds to this cache without a null check, so it must exist first.
		if(_cachedAtlas == null){
			_cachedAtlas = new Dictionary<AtlasAssets, GameObject>();
		}

		yield return StartCoroutine(initialize());
		
		yield return StartCoroutine(OnLoad());

	}

	private IEnumerator initialize(){
		AssetBundleManager.SetSourceAssetBundleDirectory(Utils.GetAssetBundleDirectory() + "/");
		var request = AssetBundleManager.Initialize();
		if (request != null)
			
			yield return StartCoroutine(request);
	}

	public GameObject GetTextAsset(AtlasAssets assetName){
		if (_cachedAtlas != null && _cachedAtlas.ContainsKey (assetName)) {
			return _cachedAtlas [assetName];
		} else {
            
			Debug.LogError("Not Text Assets");
			return null; 
		}
	}


	public IEnumerator OnLoad(){



		// Each enum value's name is used as the asset name inside the bundle.
		foreach(AtlasAssets name in System.Enum.GetValues(typeof(AtlasAssets)))
		{
			if(Debug.isDebugBuild)
				Debug.Log( name + "11loaded successfully at frame " + Time.frameCount);

			var request = AssetBundleManager.LoadAssetAsync(TEXT_ASSET_BUNDLE_NAME, name.ToString(), typeof(GameObject));

			// A null request stops the loop, so later entries stay unloaded.
			if (request == null)
				
				break;
			yield return StartCoroutine(request);
			var asset = request.GetAsset<GameObject>();
			if(Debug.isDebugBuild)
				Debug.Log(name + (asset == null ? " isn't" :" is")+  " loaded successfully at frame " + Time.frameCount);
			if (asset != null) {
				// Dictionary.Add throws if the key exists, so running OnLoad twice on one cache
				// fails.
				_cachedAtlas.Add (name, asset);
			}
		}
        

	}


}
