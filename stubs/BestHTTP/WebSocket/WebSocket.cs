// Replacement for the BestHTTP client: a WebSocket over System.Net.WebSockets, its events raised on the frame loop.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);
    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

    public class WebSocket
    {
        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketMessageDelegate OnMessage;
        public OnWebSocketClosedDelegate OnClosed;
        public OnWebSocketErrorDelegate OnError;

        /// <summary>The handshake request: its headers and proxy go on the upgrade; a refused upgrade's reply lands here.</summary>
        public HTTPRequest InternalRequest { get; private set; }
        public bool IsOpen { get; private set; }

        System.Net.WebSockets.WebSocket _Socket;
        CancellationTokenSource _Cts;
        Task _Sending = Task.CompletedTask;

        public WebSocket(Uri uri)
        {
            // The handshake is an HTTP GET: ws/wss go out as http/https.
            var builder = new UriBuilder(uri);
            builder.Scheme = builder.Scheme == "wss" ? "https" : builder.Scheme == "ws" ? "http" : builder.Scheme;
            InternalRequest = new HTTPRequest(builder.Uri, HTTPMethods.Get);
        }

        /// <summary>Connects on a worker; OnOpen, then OnMessage for each text message.</summary>
        public void Open()
        {
            if (_Cts != null)
                _Cts.Cancel();
            var cts = _Cts = new CancellationTokenSource();
            var message = InternalRequest.CreateMessage();
            message.Headers.TryAddWithoutValidation("Connection", "Upgrade");
            message.Headers.TryAddWithoutValidation("Upgrade", "websocket");
            message.Headers.TryAddWithoutValidation("Sec-WebSocket-Version", "13");
            message.Headers.TryAddWithoutValidation("Sec-WebSocket-Key", Convert.ToBase64String(RandomNumberGenerator.GetBytes(16)));
            var client = HTTPManager.ClientFor(InternalRequest.Proxy ?? HTTPManager.Proxy);
            Task.Run(() => Run(client, message, cts));
        }

        async Task Run(HttpClient client, HttpRequestMessage message, CancellationTokenSource cts)
        {
            System.Net.WebSockets.WebSocket socket = null;
            try
            {
                var res = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                if (res.StatusCode != HttpStatusCode.SwitchingProtocols)
                {
                    var response = new HTTPResponse((int)res.StatusCode, res.ReasonPhrase, await res.Content.ReadAsByteArrayAsync(cts.Token));
                    Post(cts, () =>
                    {
                        Closed();
                        InternalRequest.Response = response;
                        InternalRequest.State = HTTPRequestStates.Finished;
                        if (InternalRequest.Callback != null)
                            InternalRequest.Callback(InternalRequest, response);
                        else if (OnError != null)
                            OnError(this, new Exception("WebSocket upgrade refused: " + response.StatusCode));
                    });
                    return;
                }
                socket = System.Net.WebSockets.WebSocket.CreateFromStream(await res.Content.ReadAsStreamAsync(cts.Token), false, null, TimeSpan.FromSeconds(30));
                Post(cts, () =>
                {
                    _Socket = socket;
                    IsOpen = true;
                    if (OnOpen != null)
                        OnOpen(this);
                });
                var buffer = new byte[8192];
                var received = new MemoryStream();
                while (true)
                {
                    var r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cts.Token);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        ushort code = (ushort)(socket.CloseStatus ?? WebSocketCloseStatus.NormalClosure);
                        string reason = socket.CloseStatusDescription;
                        Post(cts, () =>
                        {
                            Closed();
                            if (OnClosed != null)
                                OnClosed(this, code, reason);
                        });
                        if (socket.State == WebSocketState.CloseReceived)
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        return;
                    }
                    received.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage)
                        continue;
                    string text = Encoding.UTF8.GetString(received.ToArray());
                    received.SetLength(0);
                    // Binary messages are dropped here; BestHTTP raises OnBinary for them.
                    if (r.MessageType == WebSocketMessageType.Text)
                        Post(cts, () => { if (OnMessage != null) OnMessage(this, text); });
                }
            }
            catch (Exception e)
            {
                Fail(cts, e);
            }
            finally
            {
                if (socket != null)
                    socket.Dispose();
            }
        }

        public void Send(string message)
        {
            _Sending = SendText(_Sending, _Socket, Encoding.UTF8.GetBytes(message), _Cts);
        }

        async Task SendText(Task previous, System.Net.WebSockets.WebSocket socket, byte[] bytes, CancellationTokenSource cts)
        {
            await previous;
            try { await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, cts.Token); }
            catch (Exception e) { Fail(cts, e); }
        }

        /// <summary>IsOpen is false at once; queued sends go out, then the close frame, then OnClosed.</summary>
        public void Close()
        {
            var cts = _Cts;
            var socket = _Socket;
            var sending = _Sending;
            if (cts == null)
                return;
            bool wasOpen = IsOpen;
            Closed();
            Task.Run(async () =>
            {
                try
                {
                    await sending;
                    if (socket != null)
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Bye", new CancellationTokenSource(2000).Token);
                }
                catch (Exception) { }
                cts.Cancel();
            });
            // OnClosed is posted at once with 1000 and "Bye", instead of waiting for the server's
            // close reply as BestHTTP does; because Closed() has already cleared _Cts, anything
            // the receive loop posts later for this connection is skipped.
            if (wasOpen)
                Player.Post(() => { if (OnClosed != null) OnClosed(this, (ushort)WebSocketCloseStatus.NormalClosure, "Bye"); });
        }

        void Closed()
        {
            _Cts = null;
            _Socket = null;
            IsOpen = false;
        }

        void Fail(CancellationTokenSource cts, Exception e)
        {
            if (cts.IsCancellationRequested)
                return;
            Post(cts, () =>
            {
                Closed();
                if (OnError != null)
                    OnError(this, e);
            });
        }

        /// <summary>Runs on the frame loop, unless that connection was closed or replaced meanwhile.</summary>
        void Post(CancellationTokenSource cts, Action action)
        {
            Player.Post(() => { if (_Cts == cts) action(); });
        }
    }
}
