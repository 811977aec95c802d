// Stand-in for UnityEngine.Component, Behaviour, Transform and RectTransform (Unity engine): hierarchy and layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject _go;
		// Private fields a prefab file set by name; Instantiate copies them as Unity copies serialized fields.
		[NonSerialized] internal HashSet<string> setFields;

		public GameObject gameObject => _go;

		public Transform transform => _go?._transform;

		public override string name { get => _go?.name; set { if (_go != null) _go.name = value; } }

		public T GetComponent<T>() => _go.GetComponent<T>();

		public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		bool _enabled = true;

		public bool enabled
		{
			get => _enabled;
			set { _enabled = value; (this as MonoBehaviour)?.Refresh(); }
		}
	}

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform _parent;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		Vector3 _localPosition;

		public Vector3 localScale { get; set; } = Vector3.one;

		public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }

		public virtual Vector3 position
		{
			// Parents' localScale is not applied in this stub: the world position is the plain sum
			// of localPosition up the chain, while Unity also scales and rotates by each parent.
			get => _parent == null ? localPosition : _parent.position + localPosition;
			set => localPosition = _parent == null ? value : value - _parent.position;
		}

		public Transform parent => _parent;

		public Transform root => _parent == null ? this : _parent.root;

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		/// <summary>
		/// Only direct children are searched, by exact name, so a path such as "a/b" finds nothing
		/// here, unlike Unity's Transform.Find.
		/// </summary>
		public Transform Find(string name) => children.Find(c => c.gameObject.name == name);

		public Transform FindChild(string name) => Find(name);

		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			for (var p = parent; p != null; p = p._parent)
				if (p == this)
					return;
			var world = position;
			Attach(parent);
			if (worldPositionStays)
				position = world;
			Engine.Refresh(gameObject);
		}

		internal void Attach(Transform parent)
		{
			_parent?.children.Remove(this);
			_parent = parent;
			parent?.children.Add(this);
		}

		public int GetSiblingIndex() => _parent != null ? _parent.children.IndexOf(this) : Engine.RootIndex(gameObject);

		public void SetSiblingIndex(int index)
		{
			// A root object stays where it is in this stub, while Unity reorders it among the
			// scene's root objects.
			if (_parent == null)
				return;
			var list = _parent.children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}

		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
	}

	// Layout as in a screen-space canvas: a rect's size is sizeDelta plus its anchor span of the parent rect, and a
	// root rect's parent is the screen; positions are screen pixels from the bottom-left corner.
	public class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 offsetMin
		{
			get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
			set
			{
				var d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += new Vector2(d.x * (1 - pivot.x), d.y * (1 - pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get => new Vector2(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y));
			set
			{
				var d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
			}
		}

		public Rect rect
		{
			get
			{
				var s = ScreenRect();
				return new Rect(-pivot.x * s.width, -pivot.y * s.height, s.width, s.height);
			}
		}

		internal Rect ScreenRect()
		{
			var p = _parent is RectTransform prt ? prt.ScreenRect() : new Rect(0, 0, Screen.width, Screen.height);
			float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * p.width;
			float h = sizeDelta.y + (anchorMax.y - anchorMin.y) * p.height;
			// A child of a VerticalLayoutGroup sits below its active elder siblings, centred across.
			var group = _parent?.gameObject.GetComponent<UI.VerticalLayoutGroup>();
			// Padding, spacing and child alignment are not read here, unlike Unity's layout group;
			// siblings are stacked by their sizeDelta.y alone.
			if (group != null && group.enabled) {
				float above = 0;
				foreach (var s in _parent.children.TakeWhile(s => s != this))
					if (s.gameObject.activeSelf && s is RectTransform r)
						above += r.sizeDelta.y;
				return new Rect(p.x + (p.width - w) / 2, p.y + p.height - above - h, w, h);
			}
			float px = p.x + (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) * p.width + anchoredPosition.x;
			float py = p.y + (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) * p.height + anchoredPosition.y;
			return new Rect(px - pivot.x * w, py - pivot.y * h, w, h);
		}

		public override Vector3 position
		{
			get
			{
				var s = ScreenRect();
				return new Vector3(s.x + pivot.x * s.width, s.y + pivot.y * s.height, 0);
			}
			set
			{
				var p = position;
				anchoredPosition += new Vector2(value.x - p.x, value.y - p.y);
			}
		}

		public override Vector3 localPosition
		{
			get => position - (_parent != null ? _parent.position : Vector3.zero);
			set => position = (_parent != null ? _parent.position : Vector3.zero) + value;
		}
	}
}
