using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Spine.Unity;

/// <summary>
/// Does the Unity player's part and no more: registers the scenes (described in Scenes/), builds
/// the first one and runs frames, driven by the typed commands a person would give the phone.
/// </summary>
public static class Player
{
	public const string FirstScene = "logo";
	static readonly string[] s_scenes = { "logo", "loading", "lobby", "play" };

	/// <summary>Starts the game with its saves in _saveFolder, as a fresh launch of the app does.</summary>
	public static void Start(string _saveFolder)
	{
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Engine.Reset();
		Application.persistentDataPath = _saveFolder;
		Description.UseScripts(typeof(Globals).Assembly);
		foreach (string name in s_scenes)
		{
			string file = Path.Combine(Engine.ProjectFolder, "player", "Scenes", name + ".xml");
			if (File.Exists(file)) Engine.RegisterScene(name, () => Description.BuildScene(file));
		}
		Engine.LoadSceneNow(FirstScene);
	}

	/// <summary>Runs one typed command; what it shows goes to _out. False for an unknown command.</summary>
	public static bool Execute(string _line, TextWriter _out)
	{
		string[] parts = _line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0) return true;
		string arg = parts.Length > 1 ? parts[1].Trim() : "";
		switch (parts[0])
		{
			case "wait":
				if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) return false;
				Engine.Run(seconds);
				return true;
			case "click":
				if (!Click(arg)) _out.WriteLine("nothing to click: " + arg);
				Engine.Step();
				return true;
			case "tap":
				float[] xy = Numbers(arg, 2);
				if (xy == null) return false;
				Input.Tap(xy[0], xy[1]);
				Engine.Step();
				return true;
			case "drag":
				float[] d = Numbers(arg, 4);
				if (d == null) return false;
				Drag(d[0], d[1], d[2], d[3]);
				return true;
			case "back":
				Input.PressKey(KeyCode.Escape);
				Engine.Step();
				return true;
			case "show":
				Show(_out);
				return true;
		}
		return false;
	}

	/// <summary>The _count numbers of a command's argument, or null where it holds other than that.</summary>
	static float[] Numbers(string _arg, int _count)
	{
		string[] parts = _arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		var numbers = new float[parts.Length];
		for (int i = 0; i < parts.Length; ++i)
			if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i])) return null;
		return parts.Length == _count ? numbers : null;
	}

	/// <summary>A finger that touches (x, y), moves by (dx, dy) at most 10 pixels a frame, and lifts.</summary>
	static void Drag(float x, float y, float dx, float dy)
	{
		int steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(dx), Math.Abs(dy)) / 10f));
		for (int i = 0; i <= steps; ++i)
		{
			Input.Drag(x + dx * i / steps, y + dy * i / steps, i == 0 ? 0f : dx / steps, i == 0 ? 0f : dy / steps);
			Engine.Step();
		}
		Engine.Step();
	}

	/// <summary>Presses the active, interactable Button or Toggle on the object at _name (a name or
	/// the end of a path); _name#N takes the Nth active object of that name, in the order show lists them.</summary>
	public static bool Click(string _name)
	{
		int nth = 0;
		int mark = _name.LastIndexOf('#');
		if (mark > 0 && int.TryParse(_name.Substring(mark + 1), out nth)) _name = _name.Substring(0, mark);
		foreach (GameObject go in Engine.AllObjects(false))
		{
			string path = Engine.PathOf(go);
			if (go.name != _name && path != _name && !path.EndsWith("/" + _name)) continue;
			if (nth > 1) { --nth; continue; }
			Button b = go.GetComponent<Button>();
			Toggle t = go.GetComponent<Toggle>();
			try
			{
				if (b != null && b.isActiveAndEnabled && b.interactable) { b.Press(); return true; }
				if (t != null && t.isActiveAndEnabled && t.interactable) { t.Press(); return true; }
			}
			catch (Exception e)
			{
				Engine.Report(e, "click " + _name);
				return true;
			}
		}
		return false;
	}

	/// <summary>Prints the active objects of the current scene that show something.</summary>
	public static void Show(TextWriter _out)
	{
		_out.WriteLine("scene " + Engine.currentScene);
		foreach (GameObject go in Engine.SceneObjects(false))
		{
			string state = State(go);
			if (state == null) continue;
			Vector3 p = go.transform.position;
			_out.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0}, {2:0}) {3}", Engine.PathOf(go), p.x, p.y, state));
		}
	}

	static string State(GameObject go)
	{
		Text text = go.GetComponent<Text>();
		if (text != null) return "text \"" + text.text.Replace("\n", "\\n") + "\"";
		TMP_Text tmp = go.GetComponent<TMP_Text>();
		if (tmp != null) return "text \"" + tmp.text.Replace("\n", "\\n") + "\"";
		Toggle toggle = go.GetComponent<Toggle>();
		if (toggle != null) return "toggle " + (toggle.isOn ? "on" : "off") + (toggle.interactable ? "" : " (disabled)");
		Slider slider = go.GetComponent<Slider>();
		if (slider != null) return "slider " + slider.value.ToString(CultureInfo.InvariantCulture);
		SkeletonGraphic sg = go.GetComponent<SkeletonGraphic>();
		if (sg != null) return "spine " + (sg.AnimationState.GetCurrent(0)?.ToString() ?? "-");
		SkeletonAnimation sa = go.GetComponent<SkeletonAnimation>();
		if (sa != null) return "spine " + (sa.state.GetCurrent(0)?.ToString() ?? "-");
		Image image = go.GetComponent<Image>();
		if (image != null && image.sprite != null) return "sprite " + image.sprite.name + (image.fillAmount < 1f ? string.Format(CultureInfo.InvariantCulture, " fill {0:0.00}", image.fillAmount) : "");
		RawImage raw = go.GetComponent<RawImage>();
		if (raw != null && raw.texture != null) return "image " + raw.texture.name;
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		if (sr != null && sr.enabled && sr.sprite != null) return "sprite " + sr.sprite.name;
		return null;
	}
}
