// Stand-in for UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems (Unity UI): widgets keep their values; Button and Toggle can be pressed.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		// Calls wired in the inspector (a prefab's `onClick=@path:Type.Method`): kept, copied and remapped by Instantiate.
		internal List<KeyValuePair<Object, string>> persistent = new List<KeyValuePair<Object, string>>();

		public void AddListener(UnityAction call) => listeners.Add(call);
		public void RemoveListener(UnityAction call) => listeners.Remove(call);

		public void Invoke()
		{
			foreach (var p in persistent.ToArray())
				p.Key.GetType().GetMethod(p.Value, System.Type.EmptyTypes).Invoke(p.Key, null);
			foreach (var l in listeners.ToArray())
				l();
		}
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) => listeners.Add(call);
		public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

		public void Invoke(T0 arg0)
		{
			foreach (var l in listeners.ToArray())
				l(arg0);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	public class Graphic : UIBehaviour
	{
		public Color color { get; set; } = new Color(1, 1, 1, 1);
		public RectTransform rectTransform => GetComponent<RectTransform>();
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1;

		public void SetNativeSize()
		{
			if (sprite != null && rectTransform != null)
				rectTransform.sizeDelta = sprite.rect.size;
		}
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		// What a tap reaches: an interactable, enabled control on an active object.
		internal bool Pressable => interactable && enabled && gameObject.activeInHierarchy;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		// The player's tap.
		public void Press()
		{
			if (Pressable)
				onClick.Invoke();
		}
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		bool on;

		public bool isOn
		{
			get => on;
			set
			{
				if (on == value)
					return;
				on = value;
				onValueChanged.Invoke(value);
			}
		}

		// The player's tap.
		public void Press()
		{
			if (Pressable)
				isOn = !isOn;
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public bool vertical = true;

		// 1 is the top, 0 the bottom: content.anchoredPosition.y runs from 0 to the content's overhang.
		public float verticalNormalizedPosition
		{
			get
			{
				float over = Overhang();
				return content == null || over <= 0 ? 1 : 1 - content.anchoredPosition.y / over;
			}
			set
			{
				if (content == null)
					return;
				content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1 - value) * Mathf.Max(0, Overhang()));
			}
		}

		float Overhang()
		{
			var view = GetComponent<RectTransform>();
			return content == null || view == null ? 0 : content.rect.height - view.rect.height;
		}
	}

	/// <summary>Stacks its active children from its top, each at its own height (RectTransform.ScreenRect).</summary>
	public class VerticalLayoutGroup : UIBehaviour { }

	public class LayoutElement : UIBehaviour
	{
		public float minHeight { get; set; } = -1;
	}
}
