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
		/// at which the raycast reaches it. The object hit (null when nothing is), the Button or Toggle that took the
		/// tap, whether it could act on it (interactable), and whether the tap reached target: its own control, the
		/// control it lies in when it has none, or target itself when no control is there.
		/// </summary>
		public static (GameObject hit, Selectable control, bool pressed, bool reached) Tap(GameObject target)
		{
			var rect = target.GetComponent<RectTransform>()?.ScreenRect() ?? default;
			var drawn = new List<Graphic>();
			foreach (var root in Engine.RootObjects().Where(o => o.activeSelf && o.GetComponent<Canvas>() != null))
				Collect(root.transform, drawn);
			var own = target.GetComponent<Button>() != null || target.GetComponent<Toggle>() != null;
			GameObject hit = null;
			Selectable control = null;
			var reached = false;
			foreach (var (fx, fy) in new[] { (0.5f, 0.5f), (0.1f, 0.5f), (0.9f, 0.5f), (0.5f, 0.9f), (0.5f, 0.1f), (0.1f, 0.9f), (0.9f, 0.9f), (0.1f, 0.1f), (0.9f, 0.1f) }) {
				var at = Raycast(drawn, new Vector2(rect.x + rect.width * fx, rect.y + rect.height * fy));
				var by = at == null ? null : Handler(at.transform);
				reached = at != null && (by != null
					? Under(by.transform, target.transform) || !own && Under(target.transform, by.transform)
					: Under(at.transform, target.transform));
				if (reached || hit == null && control == null) {
					hit = at;
					control = by;
				}
				if (reached)
					break;
			}
			Engine.touching = true;
			var pressed = control != null && control.Pressable;
			if (control is Button button)
				button.Press();
			else if (control is Toggle toggle)
				toggle.Press();
			return (hit, control, pressed, reached);
		}

		static bool Under(Transform t, Transform ancestor)
		{
			for (; t != null; t = t.parent)
				if (t == ancestor)
					return true;
			return false;
		}

		static GameObject Raycast(List<Graphic> drawn, Vector2 point)
		{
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
