// Stands in for the Unity engine's services: time, screen, platform, log, player preferences, layers
// and input. The host sets input and the preferences file.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public static class Screen
	{
		public static int width { get { return 800; } }
		public static int height { get { return 600; } }
	}

	public static class Application
	{
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		public static void OpenURL(string url)
		{
			Console.WriteLine("open URL " + url);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}
	}

	/// <summary>
	/// Kept in a small file, written at each change; the host may point path elsewhere.
	/// </summary>
	public static class PlayerPrefs
	{
		public static string path = "PlayerPrefs.txt";
		static string loadedPath;
		static Dictionary<string, string> values = new Dictionary<string, string>();

		static Dictionary<string, string> Values()
		{
			if (loadedPath != path)
			{
				loadedPath = path;
				values.Clear();
				if (File.Exists(path))
				{
					foreach (string line in File.ReadAllLines(path))
					{
						int tab = line.IndexOf('\t');
						if (tab > 0)
							values[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\\\", "\\");
					}
				}
			}
			return values;
		}

		static void Write()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in values)
				lines.Add(pair.Key + "\t" + pair.Value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n"));
			File.WriteAllLines(path, lines);
		}

		public static void SetString(string key, string value)
		{
			Values()[key] = value;
			Write();
		}

		public static string GetString(string key)
		{
			string value;
			return Values().TryGetValue(key, out value) ? value : string.Empty;
		}

		public static bool HasKey(string key)
		{
			return Values().ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Values().Remove(key))
				Write();
		}
	}

	public static class LayerMask
	{
		static string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		static List<string> projectLayers = new List<string>();

		/// <summary>
		/// The project's own layers, from 8 up, as a project's tag manager lists them.
		/// </summary>
		public static void Register(params string[] names)
		{
			projectLayers = new List<string>(names);
		}

		public static int NameToLayer(string layerName)
		{
			int i = Array.IndexOf(builtIn, layerName);
			if (i >= 0)
				return i;
			i = projectLayers.IndexOf(layerName);
			return i >= 0 ? 8 + i : -1;
		}
	}

	/// <summary>
	/// The game reads it; the host sets the mouse, presses, holds and releases keys and buttons, and
	/// sets axes. A press is down for one frame; a release is up for one frame.
	/// </summary>
	public static class Input
	{
		public static Vector3 mousePosition { get; set; }
		static HashSet<KeyCode> held = new HashSet<KeyCode>();
		static HashSet<KeyCode> down = new HashSet<KeyCode>();
		static HashSet<KeyCode> up = new HashSet<KeyCode>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();

		public static bool GetKey(KeyCode key) { return held.Contains(key) || down.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		internal static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }

		public static float GetAxis(string axisName)
		{
			float v;
			return axes.TryGetValue(axisName, out v) ? v : 0;
		}

		public static void Press(KeyCode key)
		{
			down.Add(key);
		}

		public static void Hold(KeyCode key)
		{
			held.Add(key);
			down.Add(key);
		}

		public static void Release(KeyCode key)
		{
			if (held.Remove(key))
				up.Add(key);
		}

		public static void SetAxis(string axisName, float value)
		{
			axes[axisName] = value;
		}

		internal static void EndFrame()
		{
			down.Clear();
			up.Clear();
		}

		internal static void Reset()
		{
			held.Clear();
			down.Clear();
			up.Clear();
			axes.Clear();
			mousePosition = Vector3.zero;
		}
	}
}
