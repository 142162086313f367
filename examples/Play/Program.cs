using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: builds the scene as the engine's scene file would (the camera, the five managers with
/// their inspector fields, blank placeholder prefabs and art), makes it active, then hands over to
/// the console device.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		BuildScene();
		ConsoleDevice.Run(Console.In, Console.Out);
	}

	public static void BuildScene()
	{
		LayerMask.Register("Level", "Creatures", "Decorations", "Items", "Arrow");
		new GameObject("Main Camera").AddComponent<Camera>();

		// The managers' object stays inactive while the scene loads, so their Awake runs once all
		// fields are set.
		GameObject managers = new GameObject("Managers");
		managers.active = false;

		GameMgr game = managers.AddComponent<GameMgr>();
		game.message = new GameObject("Message").AddComponent<GUIText>();
		game.windowStyle = new GUIStyle();
		game.buttonStyle = new GUIStyle();
		game.itemStyle = new GUIStyle();
		game.labelStyle = new GUIStyle();
		game.infoStyle = new GUIStyle();
		game.nameTextStyle = new GUIStyle();
		game.deathStyle = new GUIStyle();
		game.dialogStyle = new GUIStyle();
		game.healthAndMana = new[] { Blank("health back"), Blank("health"), Blank("mana back"), Blank("mana") };
		game.logo = Blank("logo");
		game.audioSource = new GameObject("Music").AddComponent<AudioSource>();
		game.songs = new[] { new AudioClip { name = "song" } };

		CardMgr cards = managers.AddComponent<CardMgr>();
		cards.cardTemplatesData = new[] { Asset("Level1.txt"), Asset("Level2.txt") };
		cards.materials = new[] { new Material { name = "level", mainTexture = Blank("level") } };

		CreatureMgr creatures = managers.AddComponent<CreatureMgr>();
		creatures.creatureDefinitions = Asset("Creatures.txt");
		creatures.creatureObjects = new[] { Prefab("Dwarf", true), Prefab("Rat", true), Prefab("Goblin", true), Prefab("Bat", true), Prefab("Skeleton", true), Prefab("Wizard", true) };
		creatures.creatureObjects[0].AddComponent<Light>();
		creatures.pathMaterial = new Material();
		creatures.arrowTemplate = Prefab("Arrow", true);
		creatures.lineOfSight = new GameObject("Line of Sight").AddComponent<LineRenderer>();
		creatures.shieldEffect = Prefab("Shield", false);
		creatures.poisonEffect = Prefab("Poison", false);
		creatures.poisonCloudEffect = Prefab("Poison Cloud", false);
		creatures.invisibilityEffect = Prefab("Invisibility", false);

		DecorationMgr decorations = managers.AddComponent<DecorationMgr>();
		decorations.decorationDefinitions = Asset("Decorations.txt");
		decorations.decorationObjects = new[] { Prefab("Entrance", true), Prefab("Torch", true), Prefab("Health Fountain", true), Prefab("Mana Fountain", true), Prefab("Chest", true), Prefab("Ladder", true), Prefab("Baptistery", true) };

		ItemMgr items = managers.AddComponent<ItemMgr>();
		items.itemDefinitions = Asset("Items.txt");
		// The item object has a collider only so that the screen's map shows items.
		items.itemObject = Prefab("Item", true);
		items.textures = new Texture2D[32];
		for (int n = 0; n < items.textures.Length; n++)
			items.textures[n] = Blank("item " + n);
		items.projectiles = new[] { Prefab("Arrow Shot", false), Prefab("Magic Shot", false) };

		managers.active = true;
	}

	static TextAsset Asset(string file)
	{
		return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file))) { name = file };
	}

	static Texture2D Blank(string name)
	{
		return new Texture2D(64, 64) { name = name };
	}

	/// <summary>
	/// A blank placeholder: a renderer and, where the mouse must pick it, a box collider on the root.
	/// </summary>
	static GameObject Prefab(string name, bool picked)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material();
		if (picked)
		{
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.center = new Vector3(0, 0.8f, 0);
			box.size = new Vector3(0.8f, 1.6f, 0.8f);
		}
		return go;
	}
}
