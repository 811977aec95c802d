// Stand-in for the time server http://garraren.com/time.php: answers GET /time.php on 127.0.0.1 with the current Unix time in seconds.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class TimeServer
{
	static int port;

	/// <summary>Starts the server once, on a free port, and returns that port.</summary>
	public static int Start()
	{
		if (port != 0) return port;
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		port = ((IPEndPoint)listener.LocalEndpoint).Port;
		new Thread(() => {
			while (true) {
				using (var client = listener.AcceptTcpClient()) {
					try {
						Answer(client.GetStream());
					} catch (IOException) {
					}
				}
			}
		}) { IsBackground = true, Name = "TimeServer" }.Start();
		return port;
	}

	static void Answer(NetworkStream stream)
	{
		var reader = new StreamReader(stream, Encoding.ASCII);
		var request = (reader.ReadLine() ?? "").Split(' ');
		while (!string.IsNullOrEmpty(reader.ReadLine())) {
		}
		var path = request.Length > 1 ? request[1].Split('?')[0] : "";
		var found = request[0] == "GET" && path == "/time.php";
		var body = found ? DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() : "not found";
		var head = "HTTP/1.1 " + (found ? "200 OK" : "404 Not Found") + "\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
		var bytes = Encoding.ASCII.GetBytes(head + body);
		stream.Write(bytes, 0, bytes.Length);
	}
}
