/*
 * Loads remote icon images into UITextures and keeps one texture per URL. A dictionary maps each
 * URL to its texture, and a null value marks a download still in progress, so later requests for
 * that URL wait for it. A download first tries BestHTTP's cache and decodes the stored body;
 * otherwise it sends a GET request whose callback stores and shows the image.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using BestHTTP;
using System.IO;
using BestHTTP.Caching;

public class IconContainer : MonoBehaviour
{
    /// <summary>
    /// Copies the stream in 32 KB chunks until Read returns 0 or less, then returns the collected
    /// bytes.
    /// </summary>
    public static byte[] ReadFully(Stream stream)
    {
        byte[] buffer = new byte[32768];
        using (MemoryStream ms = new MemoryStream())
        {
            while (true)
            {
                int read = stream.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                    return ms.ToArray();
                ms.Write(buffer, 0, read);
            }
        }
    }

    private static IconContainer _instance;

    /// <summary>
    /// Created on first use; a null value means a download has started but not finished.
    /// </summary>
    Dictionary<string, Texture2D> _cashedTextures;
    
    public static IconContainer Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(IconContainer)) as IconContainer;

                if (!_instance)
                {
                    _instance = new GameObject { name = "IconContainer" }.AddComponent(typeof(IconContainer)) as IconContainer;

                    DontDestroyOnLoad(_instance);
                }
            }
            return _instance;
        }
    }

    public IEnumerator StartItemIconTextureDownload(string url, UITexture texture)
    {
        if (_cashedTextures == null)
        {
            _cashedTextures = new Dictionary<string, Texture2D>();
        }

        // A second caller for a URL whose download is pending finds null, waits in
        // StartCalledDownloadImage, then assigns the finished texture.
        if (_cashedTextures.ContainsKey(url))
        {
            if (_cashedTextures[url] != null)
            {
                texture.mainTexture = _cashedTextures[url];
                texture.MarkAsChanged();
            }
            else
            {
                yield return StartCoroutine(StartCalledDownloadImage(url));

                texture.mainTexture = _cashedTextures[url];
                texture.MarkAsChanged();
            }
        }
        else
        {
            // The null placeholder goes in before the download starts, so concurrent callers wait
            // instead of downloading again.
            _cashedTextures.Add(url, null);
            StartDownload(url, texture);
        }

        yield return null;
    }

    /// <summary>
    /// Polls every 0.1 seconds and ends only once a texture has been stored for the URL.
    /// </summary>
    IEnumerator StartCalledDownloadImage(string url)
    {
        while (true)
        {
            if (_cashedTextures[url] != null)
            {
                break;
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    void StartDownload(string url, UITexture texture)
    {
        Uri uri = new Uri(url);
        if (HTTPCacheService.HasEntity(uri))
        {
            // Any failure while reading or decoding the cached body deletes that cache entity.
            try
            {
                int length = 0;

                var info = HTTPCacheService.GetEntity(uri);

                if (info != null)
                {
                    Stream stream = info.GetBodyStream(out length);
                    byte[] bytes = ReadFully(stream);
                    // LoadImage replaces the initial 80 by 80 size with the decoded image's size.
                    Texture2D tex = new Texture2D(80, 80);
                    tex.LoadImage(bytes);
                    texture.mainTexture = tex;
                    texture.MarkAsChanged();

                    // The texture is stored only under a key equal to uri.ToString().
                    if (_cashedTextures.ContainsKey(uri.ToString()))
                    {
                        _cashedTextures[uri.ToString()] = tex;
                    }
                }
            }
            catch { HTTPCacheService.DeleteEntity(uri, true); }
        }
        else
        {
            // Only a finished request stores and shows the image; DataAsTexture2D decodes the
            // response body.
            HTTPRequest request = new HTTPRequest(uri, HTTPMethods.Get, false, (req, res) =>
            {
                if (req.State == HTTPRequestStates.Finished)
                {
                    if (_cashedTextures.ContainsKey(req.Uri.ToString()))
                    {
                        _cashedTextures[req.Uri.ToString()] = res.DataAsTexture2D;
                    }
                    texture.mainTexture = res.DataAsTexture2D;
                    texture.MarkAsChanged();
                }
            });
            request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
            request.Send();
        }
    }
}
