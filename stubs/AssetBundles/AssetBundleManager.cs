// Replacement for Unity's AssetBundleManager sample (AssetBundles): a bundle file is a ZIP of assets named like the assets.
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace AssetBundles
{
    /// <summary>A load step to yield on; these finish at once.</summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current { get { return null; } }
        public bool MoveNext() { return false; }
        public void Reset() { }
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation { }

    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        readonly UnityEngine.Object _asset;

        internal AssetBundleLoadAssetOperation(UnityEngine.Object asset) { _asset = asset; }

        public T GetAsset<T>() where T : UnityEngine.Object
        {
            return _asset as T;
        }
    }

    public static class AssetBundleManager
    {
        static string _directory = "";

        public static void SetSourceAssetBundleDirectory(string directory)
        {
            _directory = directory;
        }

        /// <summary>No manifest to read: bundles are found by file name.</summary>
        public static AssetBundleLoadManifestOperation Initialize()
        {
            return new AssetBundleLoadManifestOperation();
        }

        /// <summary>
        /// Reads the entry named like the asset (any extension) from the bundle file: a TextAsset gets
        /// its bytes, a GameObject is a blank placeholder asset, kept out of the scene (no art here). A missing bundle or entry
        /// logs an error and GetAsset gives null.
        /// </summary>
        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            string path = BundlePath(assetBundleName);
            if (path == null)
            {
                Debug.LogError("AssetBundle not found: " + Path.Combine(_directory, assetBundleName));
                return new AssetBundleLoadAssetOperation(null);
            }
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (!string.Equals(Path.GetFileNameWithoutExtension(entry.Name), assetName, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (type == typeof(TextAsset))
                    {
                        using (Stream s = entry.Open())
                        using (MemoryStream ms = new MemoryStream())
                        {
                            s.CopyTo(ms);
                            return new AssetBundleLoadAssetOperation(new TextAsset(ms.ToArray()) { name = assetName });
                        }
                    }
                    if (type == typeof(GameObject))
                        return new AssetBundleLoadAssetOperation(new GameObject(assetName) { _asset = true });
                }
            }
            Debug.LogError(string.Format("Asset {0} ({1}) not found in bundle {2}", assetName, type.Name, assetBundleName));
            return new AssetBundleLoadAssetOperation(null);
        }

        /// <summary>The file named like the bundle, with or without an extension.</summary>
        static string BundlePath(string assetBundleName)
        {
            string path = Path.Combine(_directory, assetBundleName);
            if (File.Exists(path))
                return path;
            if (!Directory.Exists(_directory))
                return null;
            string[] files = Directory.GetFiles(_directory, assetBundleName + ".*");
            return files.Length > 0 ? files[0] : null;
        }
    }
}
