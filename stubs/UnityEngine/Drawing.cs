// Stands in for the Unity engine's drawing, sound and asset types. Nothing is drawn or played: they
// hold what the game sets, and the camera is a top-down orthographic view.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Top-down: the screen's centre shows the ground point that the camera looks at, one world unit
	/// is 30 pixels, screen x is world x and screen y is world z.
	/// </summary>
	public class Camera : Behaviour
	{
		public const float pixelsPerUnit = 30;
		public const float height = 100;
		public Color backgroundColor;

		public static Camera main
		{
			get { return (Camera)Array.Find(FindObjectsOfType(typeof(Camera)), c => ((Camera)c).enabled); }
		}

		public Vector3 LookPoint()
		{
			Vector3 p = transform.position;
			Vector3 f = transform.forward;
			return f.y < -1e-4f ? p - f * (p.y / f.y) : new Vector3(p.x, 0, p.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 g = LookPoint();
			return new Ray(new Vector3(g.x + (position.x - Screen.width / 2f) / pixelsPerUnit, height, g.z + (position.y - Screen.height / 2f) / pixelsPerUnit), Vector3.down);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 g = LookPoint();
			return new Vector3(Screen.width / 2f + (position.x - g.x) * pixelsPerUnit, Screen.height / 2f + (position.z - g.z) * pixelsPerUnit, height - position.y);
		}
	}

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material()
		{
		}

		public Material(Material source)
		{
			if (source == null)
				return;
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
			colors = new Dictionary<string, Color>(source.colors);
		}

		public void SetColor(string propertyName, Color value)
		{
			colors[propertyName] = value;
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Vector3[] normals = new Vector3[0];
		public Bounds bounds = new Bounds(Vector3.zero, new Vector3(1, 1, 1));

		public void RecalculateBounds()
		{
			if (vertices.Length == 0)
				return;
			Vector3 min = vertices[0];
			Vector3 max = vertices[0];
			foreach (Vector3 v in vertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) / 2, max - min);
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			get { return sharedMesh; }
			set { sharedMesh = value; }
		}
	}

	/// <summary>
	/// Hands out its own copy of its material on first use, as the engine does.
	/// </summary>
	public class Renderer : Component
	{
		public Material sharedMaterial;
		[NonSerialized] bool ownMaterial;

		public Material material
		{
			get
			{
				if (!ownMaterial)
				{
					sharedMaterial = new Material(sharedMaterial);
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				ownMaterial = false;
			}
		}

		/// <summary>
		/// The mesh's bounds, else a unit box, at the object.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Bounds b = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, new Vector3(1, 1, 1));
				b.center += transform.position;
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		public Vector3[] positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position)
		{
			positions[index] = position;
		}
	}

	public class Light : Behaviour
	{
		public float range = 10;
		public float intensity = 1;
	}

	public class GUIText : Behaviour
	{
		public string text = string.Empty;
		public int fontSize;
		public Vector2 pixelOffset;
		[NonSerialized] Material ownMaterial;

		public Material material
		{
			get { return ownMaterial ?? (ownMaterial = new Material()); }
		}
	}

	public class TextAsset : Object
	{
		public string text;

		public TextAsset(string text)
		{
			this.text = text;
		}
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
		}
	}
}
