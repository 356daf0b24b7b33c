// Stand-in for the local automation service, which can't be had here. It listens on a free port
// of 127.0.0.1 and writes its websocket endpoint as its first line, takes one client, refuses a
// payload that does not carry the API key it was started with, encodes the drawings of the others
// as the block encoder stand-in does, and answers with Status messages naming a report file. It
// ends when the client closes.
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace EngineStandIn
{
    static class DasLocalService
    {
        public static async Task<int> Run(string[] args)
        {
            var apiKey = args[0];
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Console.WriteLine($"ws://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
            using var client = await listener.AcceptTcpClientAsync();
            listener.Stop();
            using var socket = Accept(client.GetStream());
            while (socket.State == WebSocketState.Open)
            {
                var message = await Receive(socket);
                if (message == null)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "closed", CancellationToken.None);
                    break;
                }
                var payload = JsonNode.Parse(message);
                var conversationId = (string)payload["conversationId"];
                var report = Path.Combine(Path.GetTempPath(), $"AcDasLocal-{Guid.NewGuid():N}.txt");
                var status = "failedInstructions";
                if ((string)payload["apiKey"] != apiKey)
                {
                    File.WriteAllText(report, "Refused: wrong API key.");
                }
                else
                {
                    await Send(socket, conversationId, "pending", "");
                    try
                    {
                        File.WriteAllText(report, BlockEncoder.Encode(payload["data"]));
                        status = "success";
                    }
                    catch (Exception ex)
                    {
                        File.WriteAllText(report, ex.ToString());
                    }
                }
                await Send(socket, conversationId, status, report);
            }
            return 0;
        }

        // Answers the client's websocket upgrade request.
        private static WebSocket Accept(NetworkStream stream)
        {
            var request = new StringBuilder();
            int b;
            while (!request.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0)
                request.Append((char)b);
            var key = Regex.Match(request.ToString(), @"Sec-WebSocket-Key:\s*(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
            var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n"));
            return WebSocket.CreateFromStream(stream, new WebSocketCreationOptions { IsServer = true });
        }

        // One whole text message, or null when the client closes.
        private static async Task<string> Receive(WebSocket socket)
        {
            var message = new MemoryStream();
            var buffer = new byte[8192];
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                    return null;
                message.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            return Encoding.UTF8.GetString(message.ToArray());
        }

        // The client reads these with regexes, so the keys keep this order and the JSON stays on
        // one line.
        private static Task Send(WebSocket socket, string conversationId, string status, string reportUrl)
        {
            var message = JsonSerializer.Serialize(new { conversationId, action = "Status", data = new { status, reportUrl, id = Guid.NewGuid().ToString() } });
            return socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
        }
    }
}
