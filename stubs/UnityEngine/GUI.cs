// Stands in for the Unity engine's immediate-mode GUI: each control drawn is recorded with its rect
// on the screen, and a left button released inside a button or toggle this frame clicks it, as in
// the engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIStyle
	{
		public int fontSize;
		public RectOffset padding = new RectOffset();
		public RectOffset overflow = new RectOffset();
	}

	public static class GUI
	{
		public class Control
		{
			public string kind;
			public Rect rect;
			public string text;
			public bool on;
		}

		/// <summary>
		/// The controls drawn in the last frame, in drawing order.
		/// </summary>
		public static List<Control> controls = new List<Control>();
		static Stack<Vector2> offsets = new Stack<Vector2>();
		static Vector2 offset;
		static bool used;

		internal static void BeginFrame()
		{
			controls = new List<Control>();
			offsets.Clear();
			offset = Vector2.zero;
			used = false;
		}

		static Rect Record(string kind, Rect rect, string text, bool on)
		{
			Rect onScreen = new Rect(rect.x + offset.x, rect.y + offset.y, rect.width, rect.height);
			controls.Add(new Control { kind = kind, rect = onScreen, text = text, on = on });
			return onScreen;
		}

		// The first button or toggle under the left button's release this frame takes the click.
		static bool Clicked(Rect onScreen)
		{
			Vector2 mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			if (used || !Input.GetMouseButtonUp(0) || !onScreen.Contains(mouse))
				return false;
			used = true;
			return true;
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			Record("Label", position, text, false);
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			return Clicked(Record("Button", position, text, false));
		}

		public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
		{
			return Clicked(Record("Toggle", position, text, value)) ? !value : value;
		}

		public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style)
		{
			return Toggle(position, value, image == null ? string.Empty : image.name, style);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			Record("Texture", position, image == null ? string.Empty : image.name, false);
		}

		public static void BeginGroup(Rect position)
		{
			offsets.Push(offset);
			offset = new Vector2(offset.x + position.x, offset.y + position.y);
		}

		public static void EndGroup()
		{
			offset = offsets.Pop();
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			offsets.Push(offset);
			offset = new Vector2(offset.x + position.x - scrollPosition.x, offset.y + position.y - scrollPosition.y);
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			offset = offsets.Pop();
		}
	}
}
