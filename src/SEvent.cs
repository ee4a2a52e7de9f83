/*
 * Holds one event banner entry and loads its banner image as a Unity coroutine.
 * StartTextureDownload looks up the trimmed Image URL in the BestHTTP cache. A cached body is read
 * through ReadFully and decoded into a new texture, and any exception there deletes the cache
 * entry. Without a cache entry, a GET request is sent and the coroutine waits on it, setting
 * Banner only if the request finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BestHTTP;
using BestHTTP.Caching;
using UnityEngine;

public class SEvent {

	public SEvent(string title, string link, string image, string opendate, string closedate, int idx, string link2, bool ismobile){
		Title = title;
		Link = link;
		Image = image;
		OpenDate = opendate;
		CloseDate = closedate;
		Index = idx;
		Link2 = link2;
		IsMobile = ismobile;
	}

	public SEvent(string title, string link, string image, string opendate, string closedate, string content, int idx, string link2, bool ismobile) 
		:this(title, link, image, opendate, closedate, idx, link2, ismobile) {
		Content = content;
	}
	
	public string Title { get; set; }
	
	public string Link { get; set; }

	public string Image { get; set; }

	public string OpenDate { get; set; }
	
	public string CloseDate { get; set; }
	
	public int Index { get; set; }

	public string Link2 { get; set; }

	public bool IsMobile { get; set; }

	public string Content { get; set; }

	public Texture2D Banner { get; private set; }

	/// <summary>
	/// Copies the stream in 2048-byte chunks until Read returns 0 or less. A 5000-byte body takes
	/// reads of 2048, 2048 and 904, then one empty read ends the loop.
	/// </summary>
	public static byte[] ReadFully (Stream stream)
	{
		byte[] buffer = new byte[2048];
		using (MemoryStream ms = new MemoryStream())
		{
			while (true)
			{
				int read = stream.Read (buffer, 0, buffer.Length);
				if (read <= 0)
					return ms.ToArray();
				ms.Write (buffer, 0, read);
			}
		}
	}
	
	// TEXTURE DOWNLOAD
	public IEnumerator StartTextureDownload() {
		// The trimmed Image must be an absolute URI, or the Uri constructor throws before any
		// lookup.
		var uri = new System.Uri(Image.Trim());
		if (HTTPCacheService.HasEntity(uri)) {
			try {
				int len = 0;
				var info = HTTPCacheService.GetEntity(uri);
				if(info != null)
				{
					Stream stream = info.GetBodyStream(out len);
					byte[] bytes = ReadFully(stream);
					// LoadImage replaces the 750x332 starting size with the decoded image's own
					// size.
					Texture2D t = new Texture2D(750, 332);
					t.LoadImage(bytes);
					Banner = t;
				}
			}
			catch {
				HTTPCacheService.DeleteEntity(uri, true);
			}
		} else {
			var request = new HTTPRequest(uri, HTTPMethods.Get, false, (req, res) => {
				if (req.State == HTTPRequestStates.Finished) {
					Banner = res.DataAsTexture2D;
				}
			});
			
			request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
			request.Send ();
			// Yielding the request suspends the coroutine until it completes. The cached path ends
			// without yielding.
			yield return request;
		}
	}
}
