// Stand-in for the phone's screen and finger: typed commands that print the active objects, tap buttons and let time pass.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
	public static bool quit;

	public static string Run(string line)
	{
		var parts = line.Trim().Split(' ', 2, System.StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0) return "";
		var arg = parts.Length > 1 ? parts[1].Trim() : "";
		try {
			switch (parts[0]) {
				case "screen": return Print();
				case "click": return Click(arg);
				case "wait": return Wait(float.Parse(arg, CultureInfo.InvariantCulture));
				case "pause": Engine.ApplicationPause(true); return "paused";
				case "resume": Engine.ApplicationPause(false); return "resumed";
				case "quit": Engine.ApplicationQuit(); quit = true; return "";
			}
		} catch (System.Exception e) {
			return "error: " + e.Message;
		}
		return "commands: screen | click PATH | wait SECONDS | pause | resume | quit";
	}

	static string Wait(float seconds)
	{
		for (int i = (int)System.Math.Round(seconds * 30); i > 0; i--) Engine.Frame(1 / 30f);
		return "";
	}

	/// <summary>Active objects on the canvas with their paths; same-named siblings get #2, #3... as in `screen`.</summary>
	static IEnumerable<(string path, GameObject go)> Walk()
	{
		var stack = new Stack<(string, GameObject)>(Named(Canvases(), "").Reverse());
		while (stack.Count > 0) {
			var (path, go) = stack.Pop();
			yield return (path, go);
			foreach (var c in Named(Children(go), path + "/").Reverse()) stack.Push(c);
		}
	}

	/// <summary>What the screen draws: root objects with a Canvas (a window waiting in the popup queue has none).</summary>
	static IEnumerable<GameObject> Canvases()
	{
		return Engine.RootObjects().Where(o => o.GetComponent<Canvas>() != null);
	}

	static IEnumerable<GameObject> Children(GameObject go)
	{
		return go.transform.Cast<Transform>().Select(t => t.gameObject);
	}

	static IEnumerable<(string path, GameObject go)> Named(IEnumerable<GameObject> objects, string prefix)
	{
		var seen = new Dictionary<string, int>();
		foreach (var go in objects.Where(o => o != null && o.activeSelf && !OffCanvas(o))) {
			seen[go.name] = seen.TryGetValue(go.name, out var n) ? n + 1 : 1;
			yield return (prefix + go.name + (seen[go.name] > 1 ? "#" + seen[go.name] : ""), go);
		}
	}

	/// <summary>Slid out sideways past its canvas (the tutorial hint when hidden).</summary>
	static bool OffCanvas(GameObject go)
	{
		var rect = go.GetComponent<RectTransform>();
		var root = go.transform.root as RectTransform;
		if (rect == null || root == null || rect == root) return false;
		var center = rect.position.x + rect.rect.x + rect.rect.width / 2;
		return System.Math.Abs(center - root.position.x) >= (rect.rect.width + root.rect.width) / 2;
	}

	static string Print()
	{
		var sb = new StringBuilder();
		foreach (var (path, go) in Named(Canvases(), "")) Print(go, path, 0, sb);
		return sb.ToString().TrimEnd();
	}

	/// <summary>Writes the object if it or something under it has a text, sprite, fill, button or toggle to show.</summary>
	static bool Print(GameObject go, string name, int depth, StringBuilder sb)
	{
		var children = new StringBuilder();
		var any = false;
		foreach (var (path, child) in Named(Children(go), "/")) any |= Print(child, path.Substring(1), depth + 1, children);
		var description = Describe(go);
		if (!any && description.Length == 0) return false;
		sb.Append(' ', depth * 2).Append(name).Append(description).Append('\n').Append(children);
		return true;
	}

	static string Describe(GameObject go)
	{
		var s = new StringBuilder();
		var text = go.GetComponent<Text>();
		if (text != null && !string.IsNullOrEmpty(text.text)) s.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
		var image = go.GetComponent<Image>();
		if (image != null && image.sprite != null) s.Append(" [").Append(image.sprite.name).Append(']');
		if (image != null && (image.fillAmount < 1 || Scenes.bars.Contains(image))) s.Append(" fill ").Append(image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
		var button = go.GetComponent<Button>();
		if (button != null) s.Append(button.interactable ? " <button>" : " <button, disabled>");
		var toggle = go.GetComponent<Toggle>();
		if (toggle != null) {
			var reactive = go.GetComponent<ReactiveToggle>();
			var on = reactive != null ? reactive.selected.Value : toggle.isOn;
			s.Append(on ? " <on" : " <off").Append(toggle.interactable ? ">" : ", disabled>");
		}
		return s.ToString();
	}

	static string Click(string path)
	{
		var all = Walk().ToList();
		var hits = all.Where(n => n.path == path).ToList();
		if (hits.Count == 0) hits = all.Where(n => n.path.EndsWith("/" + path)).ToList();
		if (hits.Count == 0) return "no active object at " + path;
		if (hits.Count > 1) return "ambiguous: " + string.Join(", ", hits.Take(6).Select(h => h.path));
		var go = hits[0].go;
		var button = go.GetComponent<Button>() ?? go.GetComponentInChildren<Button>();
		var toggle = go.GetComponent<Toggle>() ?? go.GetComponentInChildren<Toggle>();
		if (button == null && toggle == null) return "nothing to tap at " + hits[0].path;
		if (button != null && !button.interactable || button == null && !toggle.interactable) return hits[0].path + " is disabled";
		if (button != null) button.Press(); else toggle.Press();
		return "clicked " + hits[0].path;
	}
}
