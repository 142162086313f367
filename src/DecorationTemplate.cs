/*
 * Holds the name, decoration type and scene object for one decoration kind.
 */
using UnityEngine;

public class DecorationTemplate
{
	public string name;
	public DecorationType type;
	public GameObject gameObject;
}
