/*
 * Floating text that rises above a world position for a set number of seconds, fades during its
 * last half and then destroys itself. Awake takes the text and hides it, and Update places it on
 * screen each frame.
 */
using UnityEngine;

public class ShortMessage : MonoBehaviour
{
	GUIText text;
	bool init;
	
	public Material material;
	Color color;
	public float seconds = 1;
	public Vector3 position = Vector3.zero;
	public float maxHeight = 1;
	public string content = string.Empty;
	float maxSecondsInverse = 1;
	
	void Awake()
	{
		text = guiText;
		material = text.material;
		content = text.text;
		text.text = string.Empty;
	}
	
	void Start()
	{
		// With seconds set to 2, the inverse is 0.5, so x runs from 1 down to 0.
		maxSecondsInverse = 1/seconds;
		color = material.color;
	}
	
	void Update()
	{
		seconds -= Time.deltaTime;
		if (seconds <= 0)
			Destroy(gameObject);
		// Example: 0.5 seconds left of 2 gives x = 0.25, alpha 0.5 and a rise of 0.75 times
		// maxHeight.
		float x = seconds*maxSecondsInverse;
		if (x < 0.5f)
			color.a = x*2;
		material.color = color;
		Vector3 newScreenPos = Camera.main.WorldToScreenPoint(position + Vector3.up*maxHeight*(1-x));
		// A point behind the camera has z at or below zero, so it is moved off screen at x =
		// -1000.
		text.pixelOffset = new Vector2(newScreenPos.z > 0 ? newScreenPos.x : -1000, newScreenPos.y);
		if (!init)
		{
			text.text = content;
			init = false;
		}
    }
}
