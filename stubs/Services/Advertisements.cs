// Stand-in for Unity Ads (UnityEngine.Advertisements): ready once initialized; Show plays the video and reports Finished on the next frame.
namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed = 0,
		Skipped = 1,
		Finished = 2,
		Started = 3
	}

	public class ShowOptions
	{
		public System.Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		static bool initialized;

		public static void Initialize(string gameId, bool testMode)
		{
			initialized = true;
			Debug.Log("Unity Ads: initialized " + gameId + (testMode ? " (test mode)" : ""));
		}

		public static bool isReady(string zoneId)
		{
			return initialized;
		}

		public static void Show(string zoneId, ShowOptions options)
		{
			var result = initialized ? ShowResult.Finished : ShowResult.Failed;
			Debug.Log("Unity Ads: " + zoneId + " " + result);
			Later.Run(() => {
				if (options != null && options.resultCallback != null)
					options.resultCallback(result);
			});
		}
	}
}
