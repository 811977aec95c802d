// Stand-in for Unity's yield instructions (Unity engine): Coroutine, WaitForSeconds, AsyncOperation, WWW, SceneManager.
using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		// Ended, failed or stopped; a coroutine waiting on this one goes on.
		internal bool done;
		internal object wait;
		internal float until;
		internal int frame;
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	// A real HTTP GET, only to the hosts Engine.wwwHosts maps to this machine; completion is seen in Engine.Frame.
	public class WWW : YieldInstruction, IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task<(byte[] body, string error)> task;
		readonly string url;
		public bool isDone { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
		public Texture2D texture => isDone && error == null ? new Texture2D { name = url } : null;

		public WWW(string url)
		{
			this.url = url;
			if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && Engine.wwwHosts.TryGetValue(uri.Host, out var port)) {
				var local = new UriBuilder(uri) { Scheme = "http", Host = "127.0.0.1", Port = port }.Uri;
				task = Fetch(local);
				Engine.pendingWww.Add(this);
			} else {
				error = "Cannot resolve destination host";
				isDone = true;
			}
		}

		static async Task<(byte[], string)> Fetch(Uri uri)
		{
			try {
				using (var response = await http.GetAsync(uri).ConfigureAwait(false)) {
					var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					return (body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
				}
			} catch (Exception e) {
				return (null, e.Message);
			}
		}

		internal bool Poll()
		{
			if (!task.IsCompleted)
				return false;
			(bytes, error) = task.Result;
			isDone = true;
			return true;
		}

		public void Dispose() { }
	}
}

namespace UnityEngine.SceneManagement
{
	// Scenes are built in code by Engine.sceneLoader on the frame after the request.
	public static class SceneManager
	{
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);

		// The single-mode load has already removed the scene's objects.
		public static void UnloadScene(int sceneBuildIndex) { }
	}
}
