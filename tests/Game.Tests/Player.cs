using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the scene through the start's code, with the player's preferences in a fresh file, and
/// plays it through the console device as a player would.
/// </summary>
public class Player
{
	public string prefs = Path.GetTempFileName();

	public Player(int seed)
	{
		File.Delete(prefs);
		Load(seed);
	}

	/// <summary>
	/// A new game, at the hero's first turn.
	/// </summary>
	public static Player Ready(int seed)
	{
		Player p = new Player(seed);
		p.NewGame();
		p.WaitForTurn();
		return p;
	}

	public static string Where(Tile t)
	{
		return string.Format("{0},{1}:{2},{3}", t.parentCard.position.x, t.parentCard.position.y, t.position.x, t.position.y);
	}

	/// <summary>
	/// Builds the scene again, as a new run of the game with the same preferences file.
	/// </summary>
	public void Load(int seed)
	{
		Loop.Reset();
		PlayerPrefs.path = prefs;
		GameSave.data = new GameSaveData();
		UnityEngine.Random.seed = seed;
		Program.BuildScene();
		Do("wait 0.1");
	}

	public void Do(params string[] commands)
	{
		foreach (string c in commands)
			ConsoleDevice.Command(c.Split(' '), TextWriter.Null);
	}

	/// <summary>
	/// Starts a new game and closes the help.
	/// </summary>
	public void NewGame()
	{
		Press("Start!");
		Do("wait 3");
		Press("OK!");
	}

	public GUI.Control Control(string text)
	{
		return GUI.controls.Find(c => c.text == text);
	}

	public void Press(string text)
	{
		GUI.Control c = Control(text);
		Assert.True(c != null, "no control " + text);
		Press(c);
	}

	public void Press(GUI.Control c)
	{
		Do(string.Format("mouse {0} {1}", c.rect.x + c.rect.width / 2, c.rect.y + c.rect.height / 2), "click");
	}

	public void Point(Tile t)
	{
		Do(string.Format("point {0} {1}", t.worldPos.x, t.worldPos.z));
	}

	/// <summary>
	/// Points at the tile and clicks.
	/// </summary>
	public void ClickOn(Tile t)
	{
		Point(t);
		Do("click");
	}

	public Creature Hero { get { return GameMgr.i.mainCharacter; } }

	/// <summary>
	/// The floating messages shown now.
	/// </summary>
	public List<string> Messages()
	{
		return new List<UnityEngine.Object>(UnityEngine.Object.FindObjectsOfType(typeof(ShortMessage))).ConvertAll(o => ((ShortMessage)o).content);
	}

	/// <summary>
	/// Waits until the hero's turn comes, or the seconds run out.
	/// </summary>
	public void WaitForTurn(float seconds = 10)
	{
		for (float t = 0; t < seconds && !(CreatureMgr.i.GetCurrentCreature() == Hero && Hero.acting); t += 0.1f)
			Do("wait 0.1");
	}

	/// <summary>
	/// The tile at x, y of the first card as it lies now; its middle row and column are floor.
	/// </summary>
	public Tile At(int x, int y)
	{
		return CardMgr.i.cards[new Position(0, 0)].rotatedTiles[x + 5 * y];
	}

	/// <summary>
	/// Sets a creature onto the tile, as the game does at the end of a hop.
	/// </summary>
	public void Place(Creature c, Tile t)
	{
		CreatureMgr.i.SetOnTile(c, t);
		c.transform.position = t.worldPos;
	}

	/// <summary>
	/// Puts a decoration of the template on a free corner of the first card, with the hero next to
	/// it, and clicks it.
	/// </summary>
	public UsableDecoration UseDecoration(int template)
	{
		Tile corner = CardMgr.i.cards[new Position(0, 0)].GetRandomFreeTile(true);
		DecorationMgr.i.CreateDecoration(template, corner);
		Place(Hero, corner.GetRandomFloorNeighbour(true));
		ClickOn(corner);
		Do("wait 0.5");
		return corner.usableDecoration;
	}

	/// <summary>
	/// Stands the hero on the first card's +z opening for a turn, then clicks the arrow beyond it.
	/// </summary>
	public void ExploreNorth()
	{
		Place(Hero, At(2, 0));
		Do("key R");
		WaitForTurn();
		Do("point 0 3.75", "click", "wait 3");
	}

	public Creature Spawn(int template, Tile t, bool hostile)
	{
		Creature c = CreatureMgr.i.CreateCreature(template, t, 1);
		c.SetHostile(hostile);
		// Without dexterity and dodge it can't dodge.
		c.skills[1] = c.skills[10] = 0;
		return c;
	}
}
