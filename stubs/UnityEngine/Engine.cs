// Stand-in for the Unity player loop (Unity engine): frames, Start/Update, coroutines, Destroy, scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<WWW> pendingWww = new List<WWW>();
		internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<(AsyncOperation op, int scene, int frame)> pendingLoads = new List<(AsyncOperation, int, int)>();
		static MonoBehaviour host;
		static string _resourcesRoot, _persistentDataPath;

		public static event Action frame;

		/// <summary>In the background (OnApplicationPause(true)): the app gets no frames until it comes back.</summary>
		public static bool paused { get; private set; }

		// A tap is a touch for Input until the end of the next frame.
		internal static bool touching;

		public static Action<int> sceneLoader;

		public static Dictionary<string, int> wwwHosts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		public static string resourcesRoot
		{
			get => _resourcesRoot ??= FindResources();
			set => _resourcesRoot = value;
		}

		public static string persistentDataPath
		{
			get
			{
				_persistentDataPath ??= Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
					?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "student");
				Directory.CreateDirectory(_persistentDataPath);
				return _persistentDataPath;
			}
			set => _persistentDataPath = value;
		}

		static string FindResources()
		{
			foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
					if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "Resources")))
						return Path.Combine(dir.FullName, "Assets", "Resources");
			return Path.Combine(Directory.GetCurrentDirectory(), "Assets", "Resources");
		}

		public static void Frame(float deltaTime)
		{
			if (paused)
				return;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.frameCount++;
			foreach (var load in pendingLoads.ToArray())
				if (load.frame < Time.frameCount)
					FinishLoad(load);
			foreach (var w in pendingWww.ToArray())
				if (w.Poll())
					pendingWww.Remove(w);
			foreach (var b in behaviours.ToArray())
				if (b.running && !b.started && !b.destroyed) {
					b.started = true;
					if (b.Send("Start") is IEnumerator routine)
						b.StartCoroutine(routine);
				}
			// Only Start and Update are sent each frame. Unlike Unity's player loop, FixedUpdate,
			// LateUpdate and OnGUI are never called here.
			foreach (var b in behaviours.ToArray())
				if (b.running && b.started && !b.destroyed)
					b.Send("Update");
			foreach (var c in coroutines.ToArray())
				if (!c.done && Alive(c) && Ready(c))
					Step(c);
			coroutines.RemoveAll(c => c.done);
			var handlers = frame;
			if (handlers != null)
				foreach (Action a in handlers.GetInvocationList())
					try {
						a();
					} catch (Exception e) {
						Debug.LogException(e);
					}
			ProcessDestroys();
			touching = false;
		}

		public static Coroutine StartCoroutine(IEnumerator routine)
		{
			if (host == null) {
				var go = new GameObject("~Engine") { hidden = true };
				host = go.AddComponent<EngineHost>();
			}
			return Run(host, routine);
		}

		public static void ApplicationPause(bool paused)
		{
			Engine.paused = paused;
			foreach (var b in behaviours.ToArray())
				if (b.running && !b.destroyed) {
					b.Send("OnApplicationPause", paused);
					b.Send("OnApplicationPause");
				}
		}

		public static void ApplicationQuit()
		{
			// Only OnApplicationQuit is sent. Unity goes on to disable and destroy every object on
			// quit, but here no OnDisable or OnDestroy follows, and the objects stay registered
			// until Reset.
			foreach (var b in behaviours.ToArray())
				if (b.running && !b.destroyed)
					b.Send("OnApplicationQuit");
		}

		public static IEnumerable<GameObject> RootObjects() => objects.Where(g => !g.destroyed && !g.hidden && g._transform._parent == null).ToList();

		public static void Reset()
		{
			foreach (var go in objects)
				Mark(go);
			foreach (var c in coroutines)
				c.done = true;
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			pendingWww.Clear();
			pendingLoads.Clear();
			kept.Clear();
			host = null;
			frame = null;
			paused = touching = false;
			Time.deltaTime = Time.time = 0;
			Time.frameCount = 0;
			lock (Debug.errors)
				Debug.errors.Clear();
			PlayerPrefs.Forget();
			Social.SignOut();
			LocalyticsUnity.Localytics.Forget();
		}

		internal static int RootIndex(GameObject go) => RootObjects().ToList().IndexOf(go);

		/// <summary>Activates the roots of a loaded scene: all are active before the first Awake, which then run in the given order.</summary>
		public static void ActivateScene(params GameObject[] roots)
		{
			foreach (var go in roots)
				go._active = true;
			foreach (var go in roots)
				Refresh(go);
		}

		internal static void MakeLive(GameObject root)
		{
			Register(root);
			Refresh(root);
		}

		static void Register(GameObject go)
		{
			go.live = true;
			objects.Add(go);
			foreach (var c in go.components)
				if (c is MonoBehaviour b)
					behaviours.Add(b);
			foreach (var child in go._transform.children)
				Register(child.gameObject);
		}

		internal static void Refresh(GameObject go)
		{
			if (!go.live)
				return;
			foreach (var c in go.components.ToArray())
				(c as MonoBehaviour)?.Refresh();
			foreach (var child in go._transform.children.ToArray())
				Refresh(child.gameObject);
		}

		// The object compares equal to null and leaves its parent at once; OnDisable/OnDestroy run at the end of
		// the frame, as in Unity.
		internal static void Destroy(Object o)
		{
			if ((object)o == null || o.destroyed)
				return;
			if (o is Transform) {
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			Mark(o);
			(o as GameObject)?._transform.Attach(null);
			pendingDestroy.Add(o);
		}

		static void Mark(Object o)
		{
			o.destroyed = true;
			if (o is GameObject go) {
				foreach (var c in go.components)
					c.destroyed = true;
				foreach (var child in go._transform.children)
					Mark(child.gameObject);
			}
		}

		static void ProcessDestroys()
		{
			while (pendingDestroy.Count > 0) {
				var o = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				if (o is GameObject go) {
					Teardown(go);
					kept.Remove(go);
				} else if (o is Component c) {
					Teardown(c);
					c._go?.components.Remove(c);
				}
			}
		}

		static void Teardown(GameObject go)
		{
			foreach (var c in go.components.ToArray())
				Teardown(c);
			foreach (var child in go._transform.children.ToArray())
				Teardown(child.gameObject);
			objects.Remove(go);
		}

		static void Teardown(Component c)
		{
			if (!(c is MonoBehaviour b))
				return;
			if (b.running) {
				b.running = false;
				b.Send("OnDisable");
			}
			if (b.awoken)
				b.Send("OnDestroy");
			StopCoroutines(b);
			behaviours.Remove(b);
		}

		internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (var c in coroutines)
				if ((object)c.owner == owner)
					c.done = true;
		}

		static bool Alive(Coroutine c)
		{
			if (c.owner == null)
				c.done = true;
			return !c.done;
		}

		static bool Ready(Coroutine c)
		{
			if (Time.frameCount <= c.frame)
				return false;
			switch (c.wait) {
				case Coroutine n: return n.done;
				case WaitForSeconds _: return Time.time >= c.until;
				case WWW w: return w.isDone;
				case AsyncOperation a: return a.isDone;
				default: return true;
			}
		}

		// Runs the routine up to its next yield and records what it waits for.
		static void Step(Coroutine c)
		{
			bool more;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e);
				more = false;
			}
			if (c.done)
				return;
			if (!more) {
				c.done = true;
				foreach (var waiter in coroutines.ToArray())
					if (!waiter.done && waiter.wait == c && Alive(waiter))
						Step(waiter);
				return;
			}
			var y = c.routine.Current;
			c.frame = Time.frameCount;
			c.wait = y is IEnumerator nested ? Run(c.owner, nested) : y;
			if (y is WaitForSeconds w)
				c.until = Time.time + w.seconds;
		}

		internal static AsyncOperation LoadScene(int scene)
		{
			var op = new AsyncOperation();
			pendingLoads.Add((op, scene, Time.frameCount));
			return op;
		}

		// A single-mode load: the previous scene's objects go (except DontDestroyOnLoad ones), the player builds
		// the new one.
		static void FinishLoad((AsyncOperation op, int scene, int frame) load)
		{
			if (!load.op.allowSceneActivation) {
				load.op.progress = 0.9f;
				return;
			}
			pendingLoads.Remove(load);
			foreach (var root in RootObjects())
				if (!kept.Contains(root))
					Destroy(root);
			if (sceneLoader == null)
				Debug.LogError("Engine.sceneLoader is not set; scene " + load.scene + " not built");
			else
				try {
					sceneLoader(load.scene);
				} catch (Exception e) {
					Debug.LogException(e);
				}
			load.op.progress = 1;
			load.op.isDone = true;
		}
	}

	sealed class EngineHost : MonoBehaviour { }
}
