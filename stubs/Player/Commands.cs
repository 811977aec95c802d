// Stand-in for the phone's screen and finger: typed commands that print the active objects, tap the screen, let time pass,
// and call into the game from outside the screen.
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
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
				case "call": return Call(arg);
			}
		} catch (System.Exception e) {
			return "error: " + (e.InnerException ?? e).Message;
		}
		return "commands: screen | click PATH | wait SECONDS | pause | resume | call PATH METHOD [ARG] | quit";
	}

	/// <summary>Frames in real time, about 30 a second, until that many seconds have passed on the wall clock.</summary>
	static string Wait(double seconds)
	{
		var clock = Stopwatch.StartNew();
		var last = 0.0;
		while (last < seconds) {
			Thread.Sleep((int)System.Math.Max(0, (last + 1 / 30.0 - clock.Elapsed.TotalSeconds) * 1000));
			var now = clock.Elapsed.TotalSeconds;
			Engine.Frame((float)(now - last));
			last = now;
		}
		return "";
	}

	/// <summary>
	/// What calls into the game from outside the screen (the scene's debug buttons, the DS SDK): a public method of the
	/// object at PATH (inactive ones too) or of one of its components, with ARG as its one argument when given.
	/// </summary>
	static string Call(string arg)
	{
		var parts = arg.Split(' ', 3, System.StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length < 2) return "call PATH METHOD [ARG]";
		var all = new List<(string path, GameObject go)>();
		foreach (var root in Engine.RootObjects()) Everything(root, root.name, all);
		var hits = all.Where(n => n.path == parts[0] || n.path.EndsWith("/" + parts[0])).ToList();
		if (hits.Count != 1) return hits.Count == 0 ? "no object at " + parts[0] : "ambiguous: " + string.Join(", ", hits.Take(6).Select(h => h.path));
		var args = parts.Length > 2 ? 1 : 0;
		foreach (var target in new Object[] { hits[0].go }.Concat(hits[0].go.GetComponents<Component>())) {
			var method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length == args);
			if (method == null) continue;
			var values = method.GetParameters().Select(p => System.Convert.ChangeType(parts[2], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
			method.Invoke(target, values);
			return "called " + hits[0].path + ": " + target.GetType().Name + "." + method.Name + "(" + (args > 0 ? parts[2] : "") + ")";
		}
		return "no public " + parts[1] + " with " + args + " argument(s) at " + hits[0].path;
	}

	static void Everything(GameObject go, string path, List<(string, GameObject)> all)
	{
		all.Add((path, go));
		foreach (var child in Children(go)) Everything(child, path + "/" + child.name, all);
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
		if (image != null && image.color.a <= 0) image = null;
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
		var (target, go) = hits[0];
		var (hit, control, pressed, reached) = EventSystem.Tap(go);
		if (hit == null) return "nothing takes a tap at " + target;
		if (reached) return control == null ? target + " took the tap: nothing there to press" : pressed ? "clicked " + target : target + " is disabled";
		return "the tap on " + target + " was taken by " + PathOf(hit, all) + (control == null ? "" : pressed ? ", pressing " + PathOf(control.gameObject, all) : " (disabled)");
	}

	static string PathOf(GameObject go, List<(string path, GameObject go)> all)
	{
		return all.FirstOrDefault(n => n.go == go).path ?? go.name;
	}
}
