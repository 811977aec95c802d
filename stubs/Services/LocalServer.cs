// Plumbing for the replacements of outside servers (time server, VK photo host): a small HTTP server on 127.0.0.1 that
// answers each GET from a function of its path.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class LocalServer
{
	/// <summary>Serves answer(path) (content type and body; null is 404) on a free port, and returns that port.</summary>
	public static int Start(string name, Func<string, (string type, byte[] body)?> answer)
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		new Thread(() => {
			while (true) {
				using (var client = listener.AcceptTcpClient()) {
					try {
						Answer(client.GetStream(), answer);
					} catch (IOException) {
					}
				}
			}
		}) { IsBackground = true, Name = name }.Start();
		return ((IPEndPoint)listener.LocalEndpoint).Port;
	}

	static void Answer(NetworkStream stream, Func<string, (string type, byte[] body)?> answer)
	{
		var reader = new StreamReader(stream, Encoding.ASCII);
		var request = (reader.ReadLine() ?? "").Split(' ');
		while (!string.IsNullOrEmpty(reader.ReadLine())) {
		}
		var path = request.Length > 1 ? request[1].Split('?')[0] : "";
		var found = request[0] == "GET" ? answer(path) : null;
		var (type, body) = found ?? ("text/plain", Encoding.ASCII.GetBytes("not found"));
		var head = "HTTP/1.1 " + (found != null ? "200 OK" : "404 Not Found") + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
		var bytes = Encoding.ASCII.GetBytes(head);
		stream.Write(bytes, 0, bytes.Length);
		stream.Write(body, 0, body.Length);
	}
}
