// Stand-in plumbing for the SDK stand-ins: delivers their callbacks on a later frame, as native SDKs answer through the player loop.
namespace UnityEngine
{
	internal static class Later
	{
		/// <summary>Runs action at the frame event `frames` events from now (1 = the next one).</summary>
		internal static void Run(System.Action action, int frames = 1)
		{
			System.Action tick = null;
			tick = () => {
				if (--frames > 0) return;
				Engine.frame -= tick;
				action();
			};
			Engine.frame += tick;
		}
	}
}
