// Stand-in for UnityEngine.GameObject (Unity engine): components, activation, lookup by name, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform _transform;
		internal bool _active = true, live, hidden;

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool live)
		{
			this.name = name;
			_transform = (Transform)AddComponentInternal(typeof(Transform));
			if (live) {
				this.live = true;
				Engine.objects.Add(this);
			}
		}

		public Transform transform => _transform;

		public GameObject gameObject => this;

		public bool activeSelf => _active;

		public bool activeInHierarchy => live && !destroyed && _active && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (_active == value)
				return;
			_active = value;
			Engine.Refresh(this);
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type)
		{
			foreach (var c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			var all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default;
		}

		public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && go.live && !go.activeInHierarchy)
				return;
			foreach (var c in go.components)
				if (!c.destroyed && c is T t)
					list.Add(t);
			foreach (var child in go._transform.children)
				Collect(child.gameObject, includeInactive, list);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
				return SetTransform(type);
			var c = AddComponentInternal(type);
			if (live && c is MonoBehaviour b) {
				Engine.behaviours.Add(b);
				b.Refresh();
			}
			return c;
		}

		internal Component AddComponentInternal(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c._go = this;
			components.Add(c);
			return c;
		}

		// A RectTransform added to an object takes the place of its Transform, keeping parent and children.
		internal Transform SetTransform(Type type)
		{
			if (type.IsInstanceOfType(_transform))
				return _transform;
			var old = _transform;
			var t = (Transform)Activator.CreateInstance(type, true);
			t._go = this;
			t._parent = old._parent;
			t.children = old.children;
			foreach (var child in t.children)
				child._parent = t;
			if (old._parent != null)
				old._parent.children[old._parent.children.IndexOf(old)] = t;
			t.localScale = old.localScale;
			components[components.IndexOf(old)] = t;
			_transform = t;
			return t;
		}

		public static GameObject Find(string name)
		{
			foreach (var go in Engine.objects)
				if (!go.hidden && go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		public void SendMessage(string methodName, object value)
		{
			bool found = false;
			// Only receivers with exactly one parameter are called. Unity also calls a method of
			// that name with no parameters and ignores the value. Here such a receiver is missed
			// and the no-receiver error is logged.
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed && b.Send(methodName, new[] { value }, out _))
					found = true;
			if (!found)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
