// Stand-in for Unity's assets and media components (Unity engine): sprites, textures, text assets, audio, animation, particles, camera.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; } = 64;
		public int height { get; protected set; } = 64;
	}

	// Blank: no pixels are kept.
	public class Texture2D : Texture
	{
		internal Texture2D() { }

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public sealed class Sprite : Object
	{
		public Rect rect { get; private set; } = new Rect(0, 0, 100, 100);
		public Texture2D texture { get; private set; }

		internal Sprite() { }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name };
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }

		internal TextAsset(byte[] data) { this.data = data; }

		public byte[] bytes => data;
		public string text => Encoding.UTF8.GetString(data);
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

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = !AudioListener.pause;
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	// Keeps the parameters set on it; no animation runs.
	public class Animator : Behaviour
	{
		[System.NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		[System.NonSerialized] internal readonly List<string> triggers = new List<string>();

		public void SetTrigger(string name) => triggers.Add(name);
		public void SetBool(string name, bool value) => bools[name] = value;
		public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
	}

	public class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }
		public bool Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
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
