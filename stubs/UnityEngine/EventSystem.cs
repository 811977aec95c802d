// Stand-in for Unity's EventSystem and GraphicRaycaster (Unity engine): a tap goes to the topmost graphic at its point that
// raycast filters and canvas groups let through, and from there to the first Button or Toggle up its hierarchy. Positions
// come from RectTransform (VerticalLayoutGroup included); the player's finger taps where the target shows.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public static class EventSystem
	{
		/// <summary>
		/// Taps target where it shows: the centre of its rect, or else the first of eight points around the centre
		/// at which the raycast reaches target (or the control it lies in). The object hit (null when nothing is) and
		/// the Button or Toggle that took the tap, and whether it could act on it (interactable).
		/// </summary>
		public static (GameObject hit, Selectable control, bool pressed) Tap(GameObject target)
		{
			var rect = target.GetComponent<RectTransform>()?.ScreenRect() ?? default;
			GameObject hit = null;
			Selectable control = null;
			foreach (var (fx, fy) in new[] { (0.5f, 0.5f), (0.1f, 0.5f), (0.9f, 0.5f), (0.5f, 0.9f), (0.5f, 0.1f), (0.1f, 0.9f), (0.9f, 0.9f), (0.1f, 0.1f), (0.9f, 0.1f) }) {
				var at = Raycast(new Vector2(rect.x + rect.width * fx, rect.y + rect.height * fy));
				var by = at == null ? null : Handler(at.transform);
				if (hit == null && control == null) {
					hit = at;
					control = by;
				}
				if (at != null && (Under(at.transform, target.transform) || by != null && Under(target.transform, by.transform))) {
					hit = at;
					control = by;
					break;
				}
			}
			Engine.touching = true;
			var pressed = control != null && control.Pressable;
			if (control is Button button)
				button.Press();
			else if (control is Toggle toggle)
				toggle.Press();
			return (hit, control, pressed);
		}

		static bool Under(Transform t, Transform ancestor)
		{
			for (; t != null; t = t.parent)
				if (t == ancestor)
					return true;
			return false;
		}

		static GameObject Raycast(Vector2 point)
		{
			var drawn = new List<Graphic>();
			foreach (var root in Engine.RootObjects().Where(o => o.activeSelf && o.GetComponent<Canvas>() != null))
				Collect(root.transform, drawn);
			for (int i = drawn.Count - 1; i >= 0; i--)
				if (drawn[i].rectTransform.ScreenRect().Contains(point) && Valid(drawn[i].transform, point))
					return drawn[i].gameObject;
			return null;
		}

		// Graphics in the order they are drawn: parents before children, siblings in order.
		static void Collect(Transform t, List<Graphic> drawn)
		{
			if (!t.gameObject.activeSelf)
				return;
			drawn.AddRange(t.gameObject.components.OfType<Graphic>().Where(g => g.enabled && g.rectTransform != null));
			foreach (Transform child in t)
				Collect(child, drawn);
		}

		static bool Valid(Transform t, Vector2 point)
		{
			for (; t != null; t = t.parent) {
				var group = t.GetComponent<CanvasGroup>();
				if (group != null && group.enabled && !group.blocksRaycasts)
					return false;
				foreach (var filter in t.gameObject.components.OfType<ICanvasRaycastFilter>())
					if ((!(filter is Behaviour b) || b.enabled) && !filter.IsRaycastLocationValid(point, null))
						return false;
			}
			return true;
		}

		static Selectable Handler(Transform t)
		{
			for (; t != null; t = t.parent) {
				var control = (Selectable)t.GetComponent<Button>() ?? t.GetComponent<Toggle>();
				if (control != null)
					return control;
			}
			return null;
		}
	}
}
