/*
 * Loads every asset under Resources/Prefab into a dictionary by name and returns them by the name
 * of a PrefabTypes value. LoadPrefabs must run before GetPrefab.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PrefabManager : MonoBehaviour
{
    private static PrefabManager _instance;
    Dictionary<string, GameObject> _prefabs;

    public static PrefabManager Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(PrefabManager)) as PrefabManager;

                if (!_instance)
                {
                    _instance = new GameObject() { name = "PrefabManager" }.AddComponent(typeof(PrefabManager)) as PrefabManager;

                    DontDestroyOnLoad(_instance);
                }
            }
            return _instance;
        }
    }

    public void LoadPrefabs()
    {
        _prefabs = new Dictionary<string, GameObject>();
        UnityEngine.Object[] prefabs = Resources.LoadAll("Prefab");

        // Each loaded asset is cast to GameObject, and a duplicate name makes Dictionary.Add
        // throw.
        foreach (GameObject prefabobj in prefabs)
        {
            _prefabs.Add(prefabobj.name, prefabobj);
        }
    }

    public GameObject GetPrefab(PrefabTypes type)
    {
        // The enum member name must equal the asset name exactly; a missing key throws
        // KeyNotFoundException.
        return _prefabs[type.ToString()];
    }
}
