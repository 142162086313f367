/*
 * Connects a decoration template to its tile and save record in the scene.
 */
using UnityEngine;

public class UsableDecoration : MonoBehaviour 
{
	public DecorationTemplate template;
	public Tile parentTile;
	public GameSaveDataUsableDecoration saveData;
}
