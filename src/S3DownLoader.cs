using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using SimpleJSON;

/// <summary>
/// Resource updater on the S3 bucket of the settings. The bucket holds the update metadata
/// (META_DATA_KEY: per platform {Version, UpdateType, Message}) and each version's bundles under
/// "&lt;platform&gt;/&lt;version&gt;/". Requests run in the background and every callback comes back
/// on the frame loop; after Dispose none does.
/// </summary>
public class S3DownLoader : MonoBehaviour
{
    public static readonly string META_DATA_KEY = "MetaData.json";

    public enum State
    {
        DOWNLOADING,
        COMPLETE,
    }

    /// <summary>
    /// One entry per started copy, keyed by the object key. The caller marks it COMPLETE.
    /// </summary>
    public Dictionary<string, State> AssetBundleCashed { get; private set; }

    private readonly CancellationTokenSource _Cancel = new CancellationTokenSource();
    private AmazonS3Client _client;

    private Context _Context { get { return Context.Instance; } }

    private AmazonS3Client Client
    {
        get
        {
            if (_client == null)
            {
                AmazonS3Config config = new AmazonS3Config { ServiceURL = _Context.AWSS3ServiceURL, ForcePathStyle = true };
                _client = new AmazonS3Client(new BasicAWSCredentials(_Context.AWSAccessKey, _Context.AWSSecretKey), config);
            }
            return _client;
        }
    }

    void Awake()
    {
        AssetBundleCashed = new Dictionary<string, State>();
    }

    void OnDestroy()
    {
        Dispose();
    }

    /// <summary>
    /// Reads the metadata object. When it can't be read the answer is "no update".
    /// </summary>
    public void CheckUpdateMetaData(EventHandler<S3DownLoaderEventArgs.S3CheckUpdateMetaDataEventAgrs> callback)
    {
        Run(async (client, bucket, token) =>
        {
            using (GetObjectResponse res = await client.GetObjectAsync(bucket, META_DATA_KEY, token))
            using (StreamReader reader = new StreamReader(res.ResponseStream))
            {
                return new S3DownLoaderEventArgs.S3CheckUpdateMetaDataEventAgrs(true, JSON.Parse(await reader.ReadToEndAsync()));
            }
        }, () => new S3DownLoaderEventArgs.S3CheckUpdateMetaDataEventAgrs(false, null), callback);
    }

    /// <summary>
    /// Lists the bundles of a version for this platform. When the list can't be read it is empty.
    /// </summary>
    public void GetUpdateList(int version, EventHandler<S3DownLoaderEventArgs.S3UpdateListEventAgrs> callback)
    {
        string prefix = string.Format("{0}/{1}/", Utils.GetPlatformToString(Application.platform), version);
        Run(async (client, bucket, token) =>
        {
            List<S3Object> objects = new List<S3Object>();
            ListObjectsV2Request request = new ListObjectsV2Request { BucketName = bucket, Prefix = prefix };
            ListObjectsV2Response res;
            do
            {
                res = await client.ListObjectsV2Async(request, token);
                // Folder markers end with '/' and are not bundles.
                if (res.S3Objects != null)
                    objects.AddRange(res.S3Objects.FindAll(o => !o.Key.EndsWith("/")));
                request.ContinuationToken = res.NextContinuationToken;
            } while (res.IsTruncated == true);
            return new S3DownLoaderEventArgs.S3UpdateListEventAgrs(objects);
        }, () => new S3DownLoaderEventArgs.S3UpdateListEventAgrs(new List<S3Object>()), callback);
    }

    /// <summary>
    /// Downloads one bundle into the asset bundle directory, under the last part of its key.
    /// </summary>
    public void CopyAssetBundleToDataPath(string key, EventHandler<S3DownLoaderEventArgs.S3CopyAssetBundleSuccess> callback)
    {
        string fileName = Path.GetFileName(key);
        string directory = Utils.GetAssetBundleDirectory();
        AssetBundleCashed[key] = State.DOWNLOADING;
        Run(async (client, bucket, token) =>
        {
            Directory.CreateDirectory(directory);
            using (GetObjectResponse res = await client.GetObjectAsync(bucket, key, token))
            {
                await res.WriteResponseStreamToFileAsync(Path.Combine(directory, fileName), false, token);
            }
            return new S3DownLoaderEventArgs.S3CopyAssetBundleSuccess(true, key, fileName);
        }, () => new S3DownLoaderEventArgs.S3CopyAssetBundleSuccess(false, key, fileName), callback);
    }

    /// <summary>
    /// Stops the running requests; their callbacks are dropped.
    /// </summary>
    public void Dispose()
    {
        if (_Cancel.IsCancellationRequested)
            return;
        _Cancel.Cancel();
        if (_client != null)
            _client.Dispose();
    }

    /// <summary>
    /// Starts work with the settings read here, on the frame loop, and hands its result (or the
    /// failure result) to the callback on the frame loop.
    /// </summary>
    private void Run<T>(Func<AmazonS3Client, string, CancellationToken, Task<T>> work, Func<T> failed, EventHandler<T> callback) where T : EventArgs
    {
        CancellationToken token = _Cancel.Token;
        Task<T> task;
        try
        {
            task = work(Client, _Context.AWSS3BucketName, token);
        }
        catch (Exception e)
        {
            task = Task.FromException<T>(e);
        }
        StartCoroutine(WaitFor(task, token, failed, callback));
    }

    private IEnumerator WaitFor<T>(Task<T> task, CancellationToken token, Func<T> failed, EventHandler<T> callback) where T : EventArgs
    {
        while (!task.IsCompleted)
            yield return null;
        if (token.IsCancellationRequested)
            yield break;
        T args = task.IsCompletedSuccessfully ? task.Result : failed();
        if (!task.IsCompletedSuccessfully)
            Debug.LogWarning("S3DownLoader Error : " + (task.Exception != null ? task.Exception.GetBaseException().Message : "Canceled"));
        callback(this, args);
    }
}

/// <summary>
/// Callback arguments of S3DownLoader.
/// </summary>
public class S3DownLoaderEventArgs
{
    public class S3CheckUpdateMetaDataEventAgrs : EventArgs
    {
        public S3CheckUpdateMetaDataEventAgrs(bool isUpdate, JSONNode jsonResult)
        {
            IsUpdate = isUpdate;
            JsonResult = jsonResult;
        }

        public bool IsUpdate { get; private set; }
        public JSONNode JsonResult { get; private set; }
    }

    public class S3UpdateListEventAgrs : EventArgs
    {
        public S3UpdateListEventAgrs(List<S3Object> objects)
        {
            Objects = objects;
        }

        public int Count { get { return Objects.Count; } }
        public List<S3Object> Objects { get; private set; }
    }

    public class S3CopyAssetBundleSuccess : EventArgs
    {
        public S3CopyAssetBundleSuccess(bool isSuccess, string path, string fileName)
        {
            IsSuccess = isSuccess;
            Path = path;
            FileName = fileName;
        }

        public bool IsSuccess { get; private set; }
        public string Path { get; private set; }
        public string FileName { get; private set; }
    }
}
