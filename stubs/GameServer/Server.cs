// Stand-in for the game's server (a game's server is not rebuilt): answers every path with its file from the data folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
	/// <summary>
	/// HTTP on 127.0.0.1: API paths and web pages answer data/&lt;path&gt;.json (or data/&lt;path&gt; when the
	/// path has an extension), with {Field} filled from a POST's form, 404 otherwise; /whisper and /guild are
	/// the chat sockets; /s3/&lt;bucket&gt; serves data/s3/&lt;bucket&gt;/ to the AWS SDK (path style).
	/// </summary>
	public sealed class Server : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		readonly ConcurrentDictionary<string, IReadOnlyDictionary<string, string>> _forms = new ConcurrentDictionary<string, IReadOnlyDictionary<string, string>>();
		readonly List<Peer> _peers = new List<Peer>();
		static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public string DataDir { get; private set; }
		internal Action<string> Log;

		public Server(string dataDir, int port = 18650)
		{
			DataDir = Path.GetFullPath(dataDir);
			_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
		}

		public void Start()
		{
			_listener.Start();
			Task.Run(Accept);
		}

		public void Dispose()
		{
			lock (_peers)
			{
				foreach (var p in _peers)
					p.Socket.Abort();
				_peers.Clear();
			}
			_listener.Close();
		}

		/// <summary>The last urlencoded form POSTed on that path (e.g. "api/CheckServer"), or a GET's query, or null.</summary>
		public IReadOnlyDictionary<string, string> LastForm(string path)
		{
			IReadOnlyDictionary<string, string> form;
			return _forms.TryGetValue(Clean(path), out form) ? form : null;
		}

		static string Clean(string path)
		{
			while (path.Contains("//"))
				path = path.Replace("//", "/");
			return path.Trim('/');
		}

		async Task Accept()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await _listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Handle(ctx));
			}
		}

		async Task Handle(HttpListenerContext ctx)
		{
			var req = ctx.Request;
			var res = ctx.Response;
			// One request a connection: a client keeps no connection to a stand-in that a test has stopped.
			res.KeepAlive = false;
			string path = Clean(Uri.UnescapeDataString(req.Url.AbsolutePath));
			Dictionary<string, string> sent = null;
			try
			{
				if (req.IsWebSocketRequest && (path == "whisper" || path == "guild"))
				{
					await Chat(ctx, path);
					return;
				}
				if (path == "s3" || path.StartsWith("s3/"))
					S3(req, res, path.Length > 3 ? path.Substring(3) : "");
				else
				{
					if (req.HttpMethod == "POST")
						_forms[path] = sent = ParseForm(new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd());
					else if (req.Url.Query.Length > 1)
						_forms[path] = ParseForm(req.Url.Query.Substring(1));
					string file = Path.Combine(DataDir, Path.HasExtension(path) ? path : path + ".json");
					string ext = Path.GetExtension(file);
					bool found = File.Exists(file);
					byte[] body = found ? File.ReadAllBytes(file) : new byte[0];
					// A reply file's {Field} stands for that posted form field's value.
					if (sent != null && ext == ".json")
						body = Encoding.UTF8.GetBytes(sent.Aggregate(Encoding.UTF8.GetString(body), (text, f) =>
							text.Replace("{" + f.Key + "}", JsonEncodedText.Encode(f.Value, Json.Encoder).ToString())));
					Reply(res, found ? 200 : 404, body, ext);
				}
				if (Log != null)
					Log(string.Format("{0} /{1} {2}{3}", req.HttpMethod, path, res.StatusCode,
						sent == null || sent.Count == 0 ? "" : " " + string.Join("&", sent.Select(f => f.Key + "=" + f.Value))));
			}
			catch (Exception e)
			{
				if (Log != null)
					Log(string.Format("{0} /{1} failed: {2}", req.HttpMethod, path, e.Message));
			}
			finally
			{
				if (!req.IsWebSocketRequest)
					res.Close();
			}
		}

		static Dictionary<string, string> ParseForm(string body)
		{
			var form = new Dictionary<string, string>();
			foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string key = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? "" : pair.Substring(eq + 1);
				form[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
			}
			return form;
		}

		static void Reply(HttpListenerResponse res, int status, byte[] body, string ext, bool head = false)
		{
			res.StatusCode = status;
			switch (ext)
			{
				case ".json": res.ContentType = "application/json; charset=utf-8"; break;
				case ".xml": res.ContentType = "application/xml"; break;
				case ".html": res.ContentType = "text/html; charset=utf-8"; break;
				case ".png": res.ContentType = "image/png"; break;
				default: res.ContentType = "application/octet-stream"; break;
			}
			res.ContentLength64 = body.Length;
			if (!head)
				res.OutputStream.Write(body, 0, body.Length);
		}

		#region S3 (path style: s3/<bucket>[/<key>])
		void S3(HttpListenerRequest req, HttpListenerResponse res, string bucketAndKey)
		{
			int slash = bucketAndKey.IndexOf('/');
			string bucket = slash < 0 ? bucketAndKey : bucketAndKey.Substring(0, slash);
			string key = slash < 0 ? "" : bucketAndKey.Substring(slash + 1);
			string dir = Path.Combine(DataDir, "s3", bucket);
			bool head = req.HttpMethod == "HEAD";
			if (bucket.Length == 0 || !Directory.Exists(dir))
			{
				Reply(res, 404, Error("NoSuchBucket", bucket), ".xml", head);
				return;
			}
			if (key.Length == 0)
			{
				string prefix = req.QueryString["prefix"] ?? "";
				bool v2 = req.QueryString["list-type"] == "2";
				// Unlike Amazon S3, which returns at most max-keys (1000 by default) keys per page
				// and honours delimiter and continuation tokens, this lists every file matching
				// the prefix in one reply, always with IsTruncated false.
				var files = Directory.GetFiles(dir, "*", System.IO.SearchOption.AllDirectories)
					.Select(f => new { Key = Path.GetRelativePath(dir, f).Replace('\\', '/'), Info = new FileInfo(f) })
					.Where(f => f.Key.StartsWith(prefix, StringComparison.Ordinal))
					.OrderBy(f => f.Key, StringComparer.Ordinal).ToList();
				var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ListBucketResult>");
				xml.AppendFormat("<Name>{0}</Name><Prefix>{1}</Prefix>", Esc(bucket), Esc(prefix));
				xml.Append(v2 ? string.Format("<KeyCount>{0}</KeyCount>", files.Count) : "<Marker></Marker>");
				xml.Append("<MaxKeys>1000</MaxKeys><IsTruncated>false</IsTruncated>");
				foreach (var f in files)
					xml.AppendFormat("<Contents><Key>{0}</Key><LastModified>{1}</LastModified><ETag>{2}</ETag><Size>{3}</Size><StorageClass>STANDARD</StorageClass></Contents>",
						Esc(f.Key), f.Info.LastWriteTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"), Esc(ETag(f.Info.FullName)), f.Info.Length);
				xml.Append("</ListBucketResult>");
				Reply(res, 200, Encoding.UTF8.GetBytes(xml.ToString()), ".xml", head);
				return;
			}
			string file = Path.Combine(dir, key);
			if (!File.Exists(file))
			{
				Reply(res, 404, Error("NoSuchKey", key), ".xml", head);
				return;
			}
			res.AddHeader("ETag", ETag(file));
			res.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(file).ToString("r"));
			// The whole object is always sent: a Range header is ignored here, whereas S3 answers
			// a ranged GET with 206 and only the requested bytes.
			Reply(res, 200, File.ReadAllBytes(file), "", head);
		}

		static string ETag(string file)
		{
			return "\"" + Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(file))) + "\"";
		}

		static byte[] Error(string code, string resource)
		{
			return Encoding.UTF8.GetBytes(string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>{0}</Code><Message>{0}</Message><Resource>{1}</Resource></Error>", code, Esc(resource)));
		}

		static string Esc(string s)
		{
			return System.Security.SecurityElement.Escape(s);
		}
		#endregion

		#region Chat sockets
		sealed class Peer
		{
			public WebSocket Socket;
			public string Path;
			public string Cid;
			readonly SemaphoreSlim _send = new SemaphoreSlim(1);

			public async Task Send(string text)
			{
				await _send.WaitAsync();
				try { await Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None); }
				catch (Exception) { }
				finally { _send.Release(); }
			}
		}

		/// <summary>
		/// On connect the socket's data file (whisper: a Type 21 batch; guild: the status 1 frame) goes
		/// out as is; a file holding a non-zero ErrorCode refuses the upgrade with it instead. Whisper:
		/// each frame goes to the other sockets with CharacterName as FromName, and a Type 2 frame comes
		/// back to the sender as its echo; both carry Ticks. Guild: each typed line goes to every guild
		/// socket as a status 21 frame from the character of the socket's cid; the other sockets hear
		/// its join (status 3) and leave (status 4), as WebMember for the app, else as GameMember.
		/// </summary>
		async Task Chat(HttpListenerContext ctx, string path)
		{
			string file = Path.Combine(DataDir, path + ".json");
			string first = File.Exists(file) ? File.ReadAllText(file) : null;
			string code = first != null ? JsonNode.Parse(first)["ErrorCode"]?.ToString() : null;
			if (code != null && code != "0")
			{
				Reply(ctx.Response, 200, Encoding.UTF8.GetBytes(first), ".json");
				ctx.Response.Close();
				return;
			}
			var peer = new Peer { Path = path, Cid = ctx.Request.Headers["cid"] ?? "" };
			string member = !string.IsNullOrEmpty(ctx.Request.UserAgent) ? "WebMember" : "GameMember";
			peer.Socket = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
			lock (_peers)
				_peers.Add(peer);
			if (Log != null)
				Log("socket /" + path + " open");
			if (first != null)
				await peer.Send(first);
			if (path == "guild")
				await Broadcast(path, peer, new JsonObject { ["status"] = 3, [member] = NameOfCid(peer.Cid) }.ToJsonString(Json));
			try
			{
				string text;
				while ((text = await Receive(peer.Socket)) != null)
				{
					if (path == "guild")
					{
						var chat = new JsonObject { ["status"] = 21, ["CharacterName"] = NameOfCid(peer.Cid), ["Message"] = text };
						await Broadcast(path, null, chat.ToJsonString(Json));
						continue;
					}
					var frame = JsonNode.Parse(text).AsObject();
					frame["Ticks"] = DateTime.Now.Ticks.ToString();
					string echo = frame.ToJsonString(Json);
					frame["FromName"] = frame["CharacterName"]?.DeepClone();
					frame.Remove("CharacterName");
					await Broadcast(path, peer, frame.ToJsonString(Json));
					if (frame["Type"]?.ToString() == "2")
						await peer.Send(echo);
				}
			}
			catch (Exception) { }
			lock (_peers)
				_peers.Remove(peer);
			peer.Socket.Dispose();
			if (path == "guild")
				await Broadcast(path, null, new JsonObject { ["status"] = 4, [member] = NameOfCid(peer.Cid) }.ToJsonString(Json));
		}

		async Task Broadcast(string path, Peer except, string text)
		{
			List<Peer> peers;
			lock (_peers)
				peers = _peers.Where(p => p.Path == path && p != except).ToList();
			foreach (var p in peers)
				await p.Send(text);
		}

		static async Task<string> Receive(WebSocket socket)
		{
			var buffer = new byte[8192];
			using (var ms = new MemoryStream())
			{
				WebSocketReceiveResult r;
				do
				{
					r = await socket.ReceiveAsync(buffer, CancellationToken.None);
					if (r.MessageType == WebSocketMessageType.Close)
					{
						await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
						return null;
					}
					ms.Write(buffer, 0, r.Count);
				} while (!r.EndOfMessage);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		/// <summary>The guild socket's character: the login reply (data/api.json) entry whose CIDSTR is the cid header.</summary>
		string NameOfCid(string cid)
		{
			string file = Path.Combine(DataDir, "api.json");
			var characters = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))["Characters"] as JsonArray : null;
			var match = characters?.FirstOrDefault(c => c?["CIDSTR"]?.ToString() == cid);
			return match?["Name"]?.ToString() ?? cid;
		}
		#endregion
	}
}
