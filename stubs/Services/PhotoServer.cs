// Stand-in for VK's photo host (the avatars of stubs/Services/vk.json): answers every image path on 127.0.0.1 with a blank
// placeholder picture (a clear 1x1 PNG).
using System;

public static class PhotoServer
{
	/// <summary>The photo host the avatars of vk.json are on.</summary>
	public const string host = "vk.com";

	static readonly byte[] blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
	static int port;

	/// <summary>Starts the server once, on a free port, and returns that port.</summary>
	public static int Start()
	{
		if (port == 0)
			port = LocalServer.Start("PhotoServer", path => path.EndsWith(".png") || path.EndsWith(".jpg") ? ("image/png", blank) : null);
		return port;
	}
}
