using UnityEngine;

/// <summary>
/// A hop in an arc to a target, facing it; with back it jumps at the target and comes back. The
/// component removes itself when the hop is over.
/// </summary>
public class JumpTo : MonoBehaviour {
	Vector3 from;
	Vector3 target;
	float seconds;
	bool back;
	float elapsed;

	public static void Now(GameObject go, Vector3 target, float seconds, bool back) {
		JumpTo jump = go.AddComponent<JumpTo>();
		jump.from = go.transform.position;
		jump.target = target;
		jump.seconds = seconds;
		jump.back = back;
		Face(go.transform, target);
	}

	/// <summary>
	/// Turns the transform about the up axis towards the point.
	/// </summary>
	public static void Face(Transform t, Vector3 point) {
		Vector3 d = point - t.position;
		if (d.x != 0 || d.z != 0) t.eulerAngles = new Vector3(t.eulerAngles.x, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, t.eulerAngles.z);
	}

	void Update() {
		elapsed += Time.deltaTime;
		float t = Mathf.Clamp01(elapsed / seconds);
		// Going back, the hop reaches the target halfway through and returns.
		float reach = back ? 1f - Mathf.Abs(1f - 2f * t) : t;
		transform.position = Vector3.Lerp(from, target, reach) + Vector3.up * Mathf.Sin(t * Mathf.PI) * 0.5f;
		if (t >= 1) Destroy(this);
	}
}
