using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game as the player program does: a fresh launch in a save folder of the test's own
/// (the game's statics start over, as in a new process), then waits, clicks and taps.
/// </summary>
static class Phone
{
	/// <summary>The tests' phone is outside the EU whatever the machine's locale; a test that needs
	/// another sets LANG itself.</summary>
	[ModuleInitializer]
	internal static void UseTestLocale()
	{
		Environment.SetEnvironmentVariable("LC_ALL", null);
		Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
	}

	static string s_root;

	/// <summary>A save folder of the test's own, in a folder of this test run; a new run first
	/// removes the folders of runs that have ended.</summary>
	public static string NewSave()
	{
		if (s_root == null)
		{
			HashSet<int> running = System.Diagnostics.Process.GetProcesses().Select(p => p.Id).ToHashSet();
			foreach (string old in Directory.GetDirectories(Path.GetTempPath(), "game-tests-*"))
				if (!int.TryParse(Path.GetFileName(old).Substring(11), out int pid) || !running.Contains(pid))
					try { Directory.Delete(old, true); } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
			s_root = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
		}
		string dir = Path.Combine(s_root, Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	static List<(FieldInfo field, object value)> s_initial;

	/// <summary>Launches the game; an existing save folder is a later start of the same phone.</summary>
	public static string Start(string save = null)
	{
		if (s_initial == null)
		{
			s_initial = new List<(FieldInfo, object)>();
			foreach (Type t in typeof(Globals).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition).Append(typeof(MonoSingleton<StaticObject>)))
			{
				RuntimeHelpers.RunClassConstructor(t.TypeHandle);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly) s_initial.Add((f, f.GetValue(null)));
			}
		}
		foreach (var (f, v) in s_initial) f.SetValue(null, Fresh(v));
		save ??= NewSave();
		Player.Start(save);
		return save;
	}

	/// <summary>A new copy of a static's first value, so what one run added is gone.</summary>
	static object Fresh(object v)
	{
		switch (v)
		{
			case Array a: return a.Clone();
			case IDictionary d:
				var nd = (IDictionary)Activator.CreateInstance(v.GetType());
				foreach (DictionaryEntry e in d) nd.Add(e.Key, e.Value);
				return nd;
			case IList l:
				var nl = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l) nl.Add(e);
				return nl;
		}
		return v;
	}

	/// <summary>Launches and waits until the lobby is up, accepting the terms on a first run and
	/// closing what the notice opens unless asked not to.</summary>
	public static string StartInLobby(string save = null, bool dismiss = true)
	{
		save = Start(save);
		Assert.True(WaitFor(() => SceneLobby.instance() != null, 15), "the lobby did not come up");
		Wait(0.5f);
		if (Globals.instance().firstRun)
		{
			Click("Tgl_Privacy");
			Click("Tgl_Terms");
			Click("Btn_Accept");
		}
		Wait(0.5f);
		if (dismiss)
		{
			PopupManager.instance().on_close_all_popup();
			Engine.Step();
		}
		return save;
	}

	/// <summary>Opens Options and lets its notice check (which closes what is on top when it fails) finish.</summary>
	public static void OpenOptions()
	{
		Click("popupOption");
		Wait(0.5f);
	}

	/// <summary>The text shown on the active object at the end of path.</summary>
	public static string Text(string path)
	{
		GameObject go = Engine.AllObjects(false).First(g => Engine.PathOf(g).EndsWith(path));
		return go.GetComponent<UnityEngine.UI.Text>()?.text ?? go.GetComponent<TMPro.TMP_Text>().text;
	}

	public static void Wait(float seconds) => Engine.Run(seconds);

	public static bool WaitFor(Func<bool> done, float seconds)
	{
		for (float t = 0; t < seconds; t += Engine.FrameTime)
		{
			if (done()) return true;
			Engine.Step();
		}
		return done();
	}

	public static void Click(string name)
	{
		Assert.True(Player.Click(name), "nothing to click: " + name);
		Engine.Step();
	}

	/// <summary>The phone's back key, for one frame, as the player's typed command.</summary>
	public static void Back() => Assert.True(Player.Execute("back", TextWriter.Null));

	public static string Show()
	{
		var w = new StringWriter();
		Player.Show(w);
		return w.ToString();
	}

	public static T Find<T>() where T : Component
		=> Engine.AllObjects(true).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

	/// <summary>No script threw: the engine reports each exception as an error.</summary>
	public static void NoErrors()
		=> Assert.False(Engine.Log.Any(l => l.StartsWith("error: ")), string.Join("\n", Engine.Log.Where(l => l.StartsWith("error: "))));
}
