using UnityEngine;

/// <summary>
/// A projectile's flight: it shows, flies from one point to the other facing its way, and is
/// destroyed on arrival.
/// </summary>
public class Fire : MonoBehaviour {
	Vector3 from;
	Vector3 to;
	float seconds;
	float elapsed;

	public static void Now(GameObject projectile, Vector3 from, Vector3 to, float seconds) {
		projectile.SetActiveRecursively(true);
		Fire fire = projectile.AddComponent<Fire>();
		fire.from = from;
		fire.to = to;
		fire.seconds = seconds;
		projectile.transform.position = from;
		JumpTo.Face(projectile.transform, to);
	}

	void Update() {
		elapsed += Time.deltaTime;
		float t = seconds > 0 ? Mathf.Clamp01(elapsed / seconds) : 1;
		transform.position = Vector3.Lerp(from, to, t);
		if (t >= 1) Destroy(gameObject);
	}
}
