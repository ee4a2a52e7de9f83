// Replacement for the BestHTTP client: a disk cache of GET response bodies under persistentDataPath/HTTPCache.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP.Caching
{
    public sealed class HTTPCacheMaintananceParams
    {
        public TimeSpan DeleteOlder { get; private set; }
        public ulong MaxCacheSize { get; private set; }

        public HTTPCacheMaintananceParams(TimeSpan deleteOlder, ulong maxCacheSize)
        {
            DeleteOlder = deleteOlder;
            MaxCacheSize = maxCacheSize;
        }
    }

    /// <summary>One stored response body.</summary>
    public class HTTPCacheFileInfo
    {
        internal string Path { get; private set; }

        internal HTTPCacheFileInfo(string path)
        {
            Path = path;
        }

        public Stream GetBodyStream(out int length)
        {
            var stream = File.OpenRead(Path);
            length = (int)stream.Length;
            return stream;
        }
    }

    public static class HTTPCacheService
    {
        static readonly object _Lock = new object();

        static string CacheFolder
        {
            get
            {
                string folder = System.IO.Path.Combine(Application.persistentDataPath, "HTTPCache");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        static string PathOf(Uri uri)
        {
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(uri.ToString()));
            return System.IO.Path.Combine(CacheFolder, Convert.ToHexString(hash));
        }

        public static bool HasEntity(Uri uri) { return File.Exists(PathOf(uri)); }

        public static HTTPCacheFileInfo GetEntity(Uri uri)
        {
            string path = PathOf(uri);
            if (!File.Exists(path))
                return null;
            File.SetLastAccessTimeUtc(path, DateTime.UtcNow);
            return new HTTPCacheFileInfo(path);
        }

        /// <summary>
        /// removeFromLibrary is ignored: no entry list is kept in memory here, only the file named
        /// by the hash of the URI, and that file is all this deletes.
        /// </summary>
        public static bool DeleteEntity(Uri uri, bool removeFromLibrary = true)
        {
            lock (_Lock)
            {
                string path = PathOf(uri);
                if (!File.Exists(path))
                    return false;
                File.Delete(path);
                return true;
            }
        }

        /// <summary>Stores a body (called on the request's worker); written aside, then moved in place.</summary>
        internal static void Store(Uri uri, byte[] data)
        {
            try
            {
                lock (_Lock)
                {
                    string path = PathOf(uri);
                    File.WriteAllBytes(path + ".tmp", data);
                    File.Move(path + ".tmp", path, true);
                }
            }
            catch (IOException e) { Debug.LogWarning("HTTPCache store failed: " + e.Message); }
        }

        /// <summary>On a worker: deletes entries unused for longer than deleteOlder, then the least recently used until the cache fits maxCacheSize.</summary>
        public static void BeginMaintainence(HTTPCacheMaintananceParams maintananceParam)
        {
            string folder = CacheFolder;
            Task.Run(() =>
            {
                lock (_Lock)
                {
                    var files = new DirectoryInfo(folder).GetFiles().OrderBy(f => f.LastAccessTimeUtc).ToList();
                    ulong size = 0;
                    foreach (var f in files)
                        size += (ulong)f.Length;
                    foreach (var f in files)
                    {
                        if (DateTime.UtcNow - f.LastAccessTimeUtc <= maintananceParam.DeleteOlder && size <= maintananceParam.MaxCacheSize)
                            break;
                        size -= (ulong)f.Length;
                        f.Delete();
                    }
                }
            });
        }
    }
}
