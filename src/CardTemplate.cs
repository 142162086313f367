using UnityEngine;

public class CardTemplate {
	/// <summary>
	/// The template's rows one after another, cardSize characters each.
	/// </summary>
	public string tiles;
	public Mesh[] meshes;
}
