// Stands in for the Unity engine's raycasts: the nearest hit among active colliders on active
// objects whose layer is in the mask. Mesh colliders test their triangles, box colliders are upright
// boxes at their object.
using System;

namespace UnityEngine
{
	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
		public int triangleIndex;
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;

		internal abstract bool Cast(Ray ray, out float distance, out int triangle);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1, 1, 1);

		// Slab test; a ray that starts inside the box does not hit it.
		internal override bool Cast(Ray ray, out float distance, out int triangle)
		{
			triangle = -1;
			Vector3 min = transform.position + center - size / 2;
			Vector3 max = min + size;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
			float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] lo = { min.x, min.y, min.z };
			float[] hi = { max.x, max.y, max.z };
			for (int a = 0; a < 3; a++)
			{
				if (Math.Abs(d[a]) < 1e-8f)
				{
					if (o[a] < lo[a] || o[a] > hi[a])
						near = float.PositiveInfinity;
					continue;
				}
				float t1 = (lo[a] - o[a]) / d[a], t2 = (hi[a] - o[a]) / d[a];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			distance = near;
			return near <= far && near > 0;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		// Tests each triangle of the mesh as the transform places it; reports the nearest one.
		internal override bool Cast(Ray ray, out float distance, out int triangle)
		{
			distance = float.PositiveInfinity;
			triangle = -1;
			if (sharedMesh == null)
				return false;
			Quaternion turn = Quaternion.Euler(transform.eulerAngles);
			Vector3 at = transform.position;
			Vector3[] v = Array.ConvertAll(sharedMesh.vertices, p => at + turn * p);
			int[] tris = sharedMesh.triangles;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = v[tris[i]];
				Vector3 e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
				Vector3 p = Vector3.Cross(ray.direction, e2);
				float det = Vector3.Dot(e1, p);
				if (Math.Abs(det) < 1e-8f)
					continue;
				Vector3 s = ray.origin - a;
				float u = Vector3.Dot(s, p) / det;
				Vector3 q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(ray.direction, q) / det;
				float t = Vector3.Dot(e2, q) / det;
				if (u >= 0 && w >= 0 && u + w <= 1 && t > 0 && t < distance)
				{
					distance = t;
					triangle = i / 3;
				}
			}
			return triangle >= 0;
		}
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			hitInfo.distance = float.PositiveInfinity;
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = (Collider)o;
				float d;
				int triangle;
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Cast(ray, out d, out triangle) && d <= distance && d < hitInfo.distance)
				{
					hitInfo.collider = c;
					hitInfo.distance = d;
					hitInfo.triangleIndex = triangle;
					hitInfo.point = ray.origin + ray.direction * d;
				}
			}
			return hitInfo.collider != null;
		}

		public static bool Raycast(Ray ray, float distance, int layerMask)
		{
			RaycastHit hit;
			return Raycast(ray, out hit, distance, layerMask);
		}
	}
}
