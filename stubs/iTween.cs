// A small working replacement for the iTween tweening plugin, written from the game's calls: each
// call adds a tween to the object that moves a value over time with its ease, then removes itself.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeInCirc,
		easeOutCirc
	}

	enum Kind
	{
		Move,
		Rotate,
		Volume
	}

	Kind kind;
	Vector3 from;
	Vector3 to;
	float time;
	float elapsed;
	EaseType ease = EaseType.linear;
	bool done;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int n = 0; n + 1 < args.Length; n += 2)
			table[args[n]] = args[n + 1];
		return table;
	}

	static iTween Add(GameObject target, Kind kind, Vector3 from, Vector3 to, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.from = from;
		tween.to = to;
		tween.time = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
		if (args.ContainsKey("easetype"))
			tween.ease = (EaseType)args["easetype"];
		tween.Apply(0);
		return tween;
	}

	/// <summary>
	/// Moves the object from the given position to where it stands now.
	/// </summary>
	public static void MoveFrom(GameObject target, Hashtable args)
	{
		Add(target, Kind.Move, (Vector3)args["position"], target.transform.position, args);
	}

	public static void MoveFrom(GameObject target, Vector3 position, float time)
	{
		MoveFrom(target, Hash("position", position, "time", time));
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Add(target, Kind.Move, target.transform.position, (Vector3)args["position"], args);
	}

	/// <summary>
	/// Turns the object to the given Euler angles.
	/// </summary>
	public static void RotateTo(GameObject target, Hashtable args)
	{
		Add(target, Kind.Rotate, target.transform.eulerAngles, (Vector3)args["rotation"], args);
	}

	/// <summary>
	/// Fades the volume of the object's AudioSource.
	/// </summary>
	public static void AudioTo(GameObject target, Hashtable args)
	{
		float volume = target.GetComponent<AudioSource>().volume;
		Add(target, Kind.Volume, new Vector3(volume, 0, 0), new Vector3(System.Convert.ToSingle(args["volume"]), 0, 0), args);
	}

	/// <summary>
	/// The tweens still running on the object.
	/// </summary>
	public static int Count(GameObject target)
	{
		int count = 0;
		foreach (Object o in FindObjectsOfType(typeof(iTween)))
			if (((iTween)o).gameObject == target && !((iTween)o).done)
				count++;
		return count;
	}

	/// <summary>
	/// Ends the object's tweens where they are.
	/// </summary>
	public static void Stop(GameObject target)
	{
		foreach (Object o in FindObjectsOfType(typeof(iTween)))
		{
			iTween tween = (iTween)o;
			if (tween.gameObject == target && !tween.done)
			{
				tween.done = true;
				Destroy(tween);
			}
		}
	}

	void Update()
	{
		if (done)
			return;
		elapsed += Time.deltaTime;
		float t = time > 0 ? Mathf.Clamp01(elapsed / time) : 1;
		Apply(t);
		if (t >= 1)
		{
			done = true;
			Destroy(this);
		}
	}

	void Apply(float t)
	{
		switch (ease)
		{
		case EaseType.easeInCirc:
			t = 1 - Mathf.Sqrt(1 - t * t);
			break;
		case EaseType.easeOutCirc:
			t = Mathf.Sqrt(1 - (t - 1) * (t - 1));
			break;
		}
		Vector3 value = Vector3.Lerp(from, to, t);
		if (kind == Kind.Move)
			transform.position = value;
		else if (kind == Kind.Rotate)
			transform.eulerAngles = value;
		else
			GetComponent<AudioSource>().volume = value.x;
	}
}
