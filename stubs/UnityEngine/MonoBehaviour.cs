// Stand-in for UnityEngine.MonoBehaviour (Unity engine): messages by reflection, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly object[] none = new object[0];

		// awoken: Awake ran; running: OnEnable ran and OnDisable not since; started: Start ran.
		[NonSerialized] internal bool awoken, running, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.Run(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.done = true;
		}

		public void StopAllCoroutines() => Engine.StopCoroutines(this);

		public void Invoke(string methodName, float time) => Engine.StartCoroutine(InvokeLater(methodName, time));

		IEnumerator InvokeLater(string methodName, float time)
		{
			yield return new WaitForSeconds(time);
			if (this != null)
				Send(methodName);
		}

		// Brings the Awake/OnEnable/OnDisable state in line with the object's activity, as Unity does on
		// creation, SetActive, reparenting and enabled.
		internal void Refresh()
		{
			if (!awoken && Active()) {
				awoken = true;
				Send("Awake");
			}
			bool on = enabled && Active();
			if (on && !running) {
				running = true;
				Send("OnEnable");
			} else if (!on && running) {
				running = false;
				Send("OnDisable");
			}
			if (!Active())
				Engine.StopCoroutines(this);
		}

		bool Active() => !destroyed && gameObject.activeInHierarchy;

		internal object Send(string message, params object[] args)
		{
			Send(message, args.Length == 0 ? none : args, out var result);
			return result;
		}

		// Calls the method of that name and parameter count declared on the most-derived type first, whatever its
		// access; exceptions are logged as Unity logs them.
		internal bool Send(string message, object[] args, out object result)
		{
			result = null;
			var type = GetType();
			if (!messages.TryGetValue((type, message, args.Length), out var method)) {
				for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == message && m.GetParameters().Length == args.Length) {
							method = m;
							break;
						}
				messages[(type, message, args.Length)] = method;
			}
			if (method == null)
				return false;
			try {
				result = method.Invoke(this, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			} catch (ArgumentException e) {
				Debug.LogException(e);
			}
			return true;
		}
	}
}
