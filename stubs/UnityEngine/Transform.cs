// Stands in for the Unity engine's Transform: children follow their parent's position and its turn
// about the up axis; tilt stays with the object itself.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World,
		Self
	}

	public class Transform : Component
	{
		[NonSerialized] internal Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		[NonSerialized] internal Vector3 localPos;
		[NonSerialized] internal Vector3 localEuler;
		[NonSerialized] internal Vector3 scale = new Vector3(1, 1, 1);

		float ParentYaw
		{
			get { return parentTransform == null ? 0 : parentTransform.eulerAngles.y; }
		}

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 p = position;
				Vector3 e = eulerAngles;
				if (parentTransform != null)
					parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null)
					value.children.Add(this);
				position = p;
				eulerAngles = e;
				World.Awaken(gameObject);
			}
		}

		public Vector3 localPosition
		{
			get { return localPos; }
			set { localPos = value; }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.position + Quaternion.Euler(0, ParentYaw, 0) * localPos; }
			set { localPos = parentTransform == null ? value : Quaternion.Euler(0, -ParentYaw, 0) * (value - parentTransform.position); }
		}

		public Vector3 eulerAngles
		{
			get { return new Vector3(Mathf.Repeat(localEuler.x, 360), Mathf.Repeat(ParentYaw + localEuler.y, 360), Mathf.Repeat(localEuler.z, 360)); }
			set { localEuler = new Vector3(value.x, value.y - ParentYaw, value.z); }
		}

		public Vector3 localScale
		{
			get { return scale; }
			set { scale = value; }
		}

		public Vector3 forward
		{
			get { return Quaternion.Euler(eulerAngles) * Vector3.forward; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.World ? translation : Quaternion.Euler(eulerAngles) * translation;
		}

		/// <summary>
		/// The old overload: turns the object about its own position by an angle in radians.
		/// </summary>
		public void RotateAround(Vector3 axis, float angle)
		{
			eulerAngles += axis.normalized * angle * Mathf.Rad2Deg;
		}

		public void LookAt(Transform target)
		{
			Vector3 d = target.position - position;
			float flat = Mathf.Sqrt(d.x * d.x + d.z * d.z);
			eulerAngles = new Vector3(Mathf.Atan2(-d.y, flat) * Mathf.Rad2Deg, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0);
		}
	}
}
