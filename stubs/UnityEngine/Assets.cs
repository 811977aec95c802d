// Stand-in for Unity's assets and media components (Unity engine): sprites, textures, text assets, audio, animation, particles, camera.
namespace UnityEngine
{
	// Blank: no pixels are kept.
	public class Texture2D : Object
	{
		internal Texture2D() { }

		public int width => 64;
		public int height => 64;
	}

	public sealed class Sprite : Object
	{
		public Rect rect { get; private set; } = new Rect(0, 0, 100, 100);

		internal Sprite() { }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect, name = texture?.name };
	}

	public class TextAsset : Object
	{
		internal TextAsset(byte[] bytes) { this.bytes = bytes; }

		public byte[] bytes { get; }
	}

	public class Material : Object
	{
		internal Material() { }
	}

	public sealed class AudioClip : Object
	{
		internal AudioClip() { }
	}

	public class Renderer : Component
	{
		public Material material { get; set; }
	}

	public class ParticleSystemRenderer : Renderer { }

	// Nothing is heard.
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public void Play() { }
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	// Animator, Animation and ParticleSystem: nothing moves on screen here, so playing does nothing.
	public class Animator : Behaviour
	{
		public void SetTrigger(string name) { }
		public void SetBool(string name, bool value) { }
	}

	public class Animation : Behaviour
	{
		public void Play() { }
		public void Stop() { }
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
	}

	public class Camera : Behaviour
	{
		public Vector3 WorldToScreenPoint(Vector3 position) => position;
	}

	public class Canvas : Behaviour { }

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
		public bool blocksRaycasts { get; set; } = true;
	}
}
