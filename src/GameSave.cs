/*
 * Keeps the whole game state in one static GameSaveData instance, which is a tree of plain records
 * with public fields. Callers change its lists through GameSave's Add and Remove helpers. The
 * helpers for usable decorations, creatures and items return the new record so it can be edited in
 * place later. Save writes the instance as XML text under one PlayerPrefs key. Load parses that
 * text back and swaps the whole instance, and Reset deletes the key and empties the lists.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Text;

using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// XmlSerializer creates each record through its parameterless constructor, so field initializers
/// run first. Any field missing from the saved XML keeps its initializer value, such as -1.
/// </summary>
[System.Serializable]
public class GameSaveData
{
	public float cameraRotation;
	public int[] mainCharacterSkills;
	
	/// <summary>
	/// Reset puts both values back to -1, which is also the value before any save is loaded.
	/// </summary>
	public int dungeonLevel = -1;
	public int dungeonCards = -1;
	/// <summary>
	/// The story slots that GameMgr has placed on the level so far.
	/// </summary>
	public List<int> storyContentPlaced = new List<int>();
	
	public List<GameSaveDataCard> cards = new List<GameSaveDataCard>();
	public List<GameSaveDataDecoration> decorations = new List<GameSaveDataDecoration>();
	public List<GameSaveDataUsableDecoration> usableDecorations = new List<GameSaveDataUsableDecoration>();
	public List<GameSaveDataCreature> creatures = new List<GameSaveDataCreature>();
	public List<GameSaveDataItem> items = new List<GameSaveDataItem>();
}

public class GameSave
{
	/// <summary>
	/// Load replaces this reference outright. Records returned earlier by AddCreature, AddItem or
	/// AddUsableDecoration then belong to the old instance and no longer reach the saved data.
	/// </summary>
	public static GameSaveData data = new GameSaveData();
	
	public static void AddCard(int x, int y, int index, int rotation)
	{
		data.cards.Add(new GameSaveDataCard(x, y, index, rotation));
	}
	
	public static void AddDecoration(int cX, int cY, int t, int index, int rotation)
	{
		data.decorations.Add(new GameSaveDataDecoration(cX, cY, t, index, rotation));
	}
	
	public static GameSaveDataUsableDecoration AddUsableDecoration(int cX, int cY, int t, int index, int rotation)
	{
		GameSaveDataUsableDecoration gsdud = new GameSaveDataUsableDecoration(cX, cY, t, index, rotation);
		data.usableDecorations.Add(gsdud);
		return gsdud;
	}
	
	/// <summary>
	/// Find matches only the first card at (x, y). If there is none, nothing is removed, not even
	/// decorations. Creatures and items on the card stay in their lists.
	/// </summary>
	public static void RemoveCard(int x, int y)
	{
		GameSaveDataCard gsdc = data.cards.Find(c => c.x == x && c.y == y);
		if(gsdc != null)
		{
			data.cards.Remove(gsdc);
			
			// FindAll copies the matches into a new list, so removing from data.decorations inside
			// the foreach does not change the collection being enumerated.
			List<GameSaveDataDecoration> decorations = data.decorations.FindAll(d => d.cardX == x && d.cardY == y);
			foreach(GameSaveDataDecoration gsdd in decorations)
			{
				data.decorations.Remove(gsdd);
			}
			
			List<GameSaveDataUsableDecoration> usableDecorations = data.usableDecorations.FindAll(ud => ud.cardX == x && ud.cardY == y);
			foreach(GameSaveDataUsableDecoration gsdud in usableDecorations)
			{
				data.usableDecorations.Remove(gsdud);
			}
		}
	}
	
	public static GameSaveDataCreature AddCreature(int cX, int cY, int t, int index)
	{
		GameSaveDataCreature c = new GameSaveDataCreature(cX, cY, t, index);
		data.creatures.Add(c);
		return c;
	}
	
	/// <summary>
	/// List.Remove compares by reference, so the argument must be the same record object that
	/// AddCreature returned.
	/// </summary>
	public static void RemoveCreature(GameSaveDataCreature gsdc)
	{
		data.creatures.Remove(gsdc);
	}
	
	public static GameSaveDataItem AddItem(int index)
	{
		GameSaveDataItem gsdi = new GameSaveDataItem(index);
		data.items.Add(gsdi);
		return gsdi;
	}
	
	public static void RemoveItem(GameSaveDataItem gsdi)
	{
		data.items.Remove(gsdi);
	}
	
	/// <summary>
	/// Although this is an instance method, it acts on the shared static data. cameraRotation and
	/// mainCharacterSkills keep their current values.
	/// </summary>
	public void Reset()
	{
		PlayerPrefs.DeleteKey("pitmanSave");
		
		data.dungeonLevel = -1;
		data.dungeonCards = -1;
		
		data.cards.Clear();
		data.decorations.Clear();
		data.usableDecorations.Clear();
		data.creatures.Clear();
		data.items.Clear();
		data.storyContentPlaced.Clear();
	}
	
	/// <summary>
	/// The XML bytes are turned into a string with ASCII and stored under the same key that Load,
	/// HasSave and Reset use.
	/// </summary>
	public static void Save()
	{
		XmlSerializer xmlSer = new XmlSerializer(typeof(GameSaveData));
		using(var stream = new MemoryStream())
		{
			xmlSer.Serialize(stream, GameSave.data);
			PlayerPrefs.SetString("pitmanSave", Encoding.ASCII.GetString(stream.ToArray()));
		}
	}
	
	/// <summary>
	/// Returns false and leaves data untouched when no save key exists. The XmlReader prohibits
	/// DTDs and has no resolver, so a document that contains a DTD makes deserialization throw.
	/// </summary>
	public bool Load()
	{
		if(!HasSave())
			return false;
		
		XmlSerializer xmlSer = new XmlSerializer(typeof(GameSaveData));
		GameSaveData loadedData;
		using(var stream = new MemoryStream(Encoding.ASCII.GetBytes(PlayerPrefs.GetString("pitmanSave"))))
		using(XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
		{
			loadedData = (GameSaveData)xmlSer.Deserialize(reader);
		}
		// The assignment comes only after Deserialize succeeds, so an exception from bad XML
		// leaves the previous data in place.
		GameSave.data = loadedData;
		
		return true;
	}
	
	public bool HasSave()
	{
		return PlayerPrefs.HasKey("pitmanSave");
	}
}

/// <summary>
/// RemoveCard uses x and y as the key that ties decorations and usable decorations to this card.
/// </summary>
public class GameSaveDataCard
{
	public int x;
	public int y;
	
	public int index;
	public int rotation;
	
	public GameSaveDataCard()
	{
	}
	
	public GameSaveDataCard(int x, int y, int index, int rotation)
	{
		this.x = x;
		this.y = y;
		this.index = index;
		this.rotation = rotation;
	}
}

public class GameSaveDataDecoration
{
	public int cardX;
	public int cardY;
	public int tile;

	public int index;
	public int rotation;
	
	public GameSaveDataDecoration()
	{
	}
	
	public GameSaveDataDecoration(int cardX, int cardY, int tile, int index, int rotation)
	{
		this.cardX = cardX;
		this.cardY = cardY;
		this.tile = tile;
		
		this.index = index;
		this.rotation = rotation;
	}
}

public class GameSaveDataUsableDecoration
{
	public int cardX;
	public int cardY;
	public int tile;

	public int index;
	public int rotation;
	/// <summary>
	/// The constructor sets this to false, and the record returned by AddUsableDecoration is where
	/// it gets changed later.
	/// </summary>
	public bool wasUsed;
	
	public GameSaveDataUsableDecoration()
	{
	}
	
	public GameSaveDataUsableDecoration(int cardX, int cardY, int tile, int index, int rotation)
	{
		this.cardX = cardX;
		this.cardY = cardY;
		this.tile = tile;
		
		this.index = index;
		this.rotation = rotation;
		this.wasUsed = false;
	}
}

[Serializable]
public class GameSaveDataCreature
{
	public int cardX;
	public int cardY;
	public int tile;
	
	public int index;
	public int level = 1;
	public int startLevel = -1;
	public bool isControlledByPlayer;
	public int experience;
	public int randomSeed = -1;
	public bool hostile = true;
	
	public int health = -1;
	public int mana = -1;
	public int full = 100;
	public int poisonCounter = -1;
	public int poisonImpact;
	public int magicShieldCounter = -1;
	public int magicShieldImpact = -1;
	public int invisibilityCounter = -1;
	public int invisibilityImpact = -1;
	public int lightCounter = -1;
	
	public int storyIndex = -1;

	public GameSaveDataCreature()
	{
	}
	
	/// <summary>
	/// Only position and index are set here, and every other field keeps its initializer default.
	/// </summary>
	public GameSaveDataCreature(int cardX, int cardY, int tile, int index)
	{
		this.cardX = cardX;
		this.cardY = cardY;
		this.tile = tile;
		
		this.index = index;
	}
}

public class GameSaveDataItem
{
	public int cardX;
	public int cardY;
	/// <summary>
	/// Stays -1 until UpdateTile records a position.
	/// </summary>
	public int tile = -1;
	
	public bool inCreature;
	public bool equipped;
	
	public int index = -1;
	public int startLevel = -1;
	public int randomSeed = -1;
	public int storyIndex = -1;
	
	public GameSaveDataItem()
	{
	}
	
	public GameSaveDataItem(int index)
	{
		this.index = index;
	}
	
	/// <summary>
	/// Flattens the tile's position inside its card in row-major order. For example, with cardSize
	/// 5, position (2, 3) gives 2 + 5*3 = 17.
	/// </summary>
	public void UpdateTile(Tile t)
	{
		cardX = t.parentCard.position.x;
		cardY = t.parentCard.position.y;
		tile = t.position.x + CardMgr.i.cardSize * t.position.y;
	}
}
