// Stand-in for the time server http://garraren.com/time.php: answers GET /time.php on 127.0.0.1 with the current Unix time in seconds.
using System;
using System.Text;

public static class TimeServer
{
	static int port;

	/// <summary>Starts the server once, on a free port, and returns that port.</summary>
	public static int Start()
	{
		if (port == 0)
			port = LocalServer.Start("TimeServer", path => path == "/time.php"
				? ("text/plain", Encoding.ASCII.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString()))
				: null);
		return port;
	}
}
