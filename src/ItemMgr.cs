/*
 * Loads item templates from a text asset and creates, places, moves, uses and removes items. Each
 * Item is paired with a GameSave record that holds its template index, level, random seed and
 * location. ReloadData rebuilds every item from those records, and the stored seed makes its
 * random stats come out the same again. Items sit either on a Tile or in an Inventory, and
 * SetOnTile and PutInInventory move them between the two while keeping the save record current.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemMgr : MonoBehaviour 
{
	public static ItemMgr i;
	
	/// <summary>
	/// Prototype that every world item object is cloned from.
	/// </summary>
	public GameObject itemObject;
	[System.NonSerialized]
	public float itemObjectHeight;
	public TextAsset itemDefinitions;
	[System.NonSerialized]
	public List<ItemTemplate> itemTemplates = new List<ItemTemplate>();
	[System.NonSerialized]
	public List<Item> items = new List<Item>();
	[System.NonSerialized]
	public int itemLayer;
	public Texture2D[] textures;
	[System.NonSerialized]
	public float[] probabilities;
	public GameObject[] projectiles;
	
	void Awake()
	{
		i = this;
		// The height is measured first, while the prototype is still active, and then the
		// prototype is hidden from raycasts and deactivated so it only serves as a template.
		itemObjectHeight = itemObject.GetComponentInChildren<Renderer>().bounds.size.y;
		itemObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		itemObject.SetActiveRecursively(false);
		// Stored as a layer bitmask for physics queries, not as a layer index.
		itemLayer = 1 << LayerMask.NameToLayer("Items");
		foreach (GameObject g in projectiles)
		{
			g.layer = LayerMask.NameToLayer("Ignore Raycast");
			g.SetActiveRecursively(false);
		}
		InitializeItemDefinitions();
	}
	
	/// <summary>
	/// Lines starting with '#' are skipped. The first other line gives the template count in its
	/// first token, and each template is then one non-comment line of space-separated numbers
	/// followed by a quoted name.
	/// </summary>
	void InitializeItemDefinitions()
	{
		string s = itemDefinitions.text;
		string[] split = s.Split(Helpers.linesSplitter, System.StringSplitOptions.RemoveEmptyEntries);
		int i = 0;
		int itemTemplateCount = 0;
		int metaPhase = 0;
		for (;;i++)
		{
			if (split[i][0] == '#')
				continue;
				
			string[] metaSplit = split[i].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);
			if (metaPhase == 0)
			{
				itemTemplateCount = int.Parse(metaSplit[0]);
				break;
			}
			metaPhase++;
		}
		i++;
		int[] probabilitiesInt = new int[itemTemplateCount];
		for (int j=0; j<itemTemplateCount; j++)
		{
			ItemTemplate newItemTemplate = new ItemTemplate();
			int phase = 0;
			// Reads one template line: type, picture index, spawn weight and impact, then fields
			// that depend on the type.
			for (;;i++)
			{
				if (split[i][0] == '#')
					continue;
					
				string[] split2 = split[i].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);
				if (phase == 0)
				{
					newItemTemplate.type = (ItemType) int.Parse(split2[0]);
					newItemTemplate.pictureIndex = int.Parse(split2[1]);
					probabilitiesInt[j] = int.Parse(split2[2]);
					newItemTemplate.impact = int.Parse(split2[3]);
					if (newItemTemplate.type == ItemType.Weapon)
					{
						newItemTemplate.weaponType = (WeaponType) int.Parse(split2[4]);
						newItemTemplate.isDistanceWeapon = newItemTemplate.weaponType ==
							WeaponType.Bow || newItemTemplate.weaponType == WeaponType.MagicMissile;
						newItemTemplate.bonusMalus = int.Parse (split2[5]);
						newItemTemplate.startCondition = int.Parse (split2[6]);
					}
					else if (newItemTemplate.type == ItemType.Armour)
					{
						newItemTemplate.armourType = (ArmourType) int.Parse(split2[4]);
						newItemTemplate.bonusMalus = int.Parse (split2[5]);
						newItemTemplate.startCondition = int.Parse (split2[6]);
					}
					else if (newItemTemplate.type == ItemType.MagicPotion
					 || newItemTemplate.type == ItemType.MagicScroll
					 || newItemTemplate.type == ItemType.MagicRune)
					{
						newItemTemplate.magicEffect = (MagicEffect) int.Parse(split2[4]);
						newItemTemplate.bonusMalus = int.Parse(split2[5]);
					}
					// Splitting on quotes makes index 1 the text between the first pair of quotes.
					newItemTemplate.name = split[i].Split(Helpers.quoteSplitter, System.StringSplitOptions.RemoveEmptyEntries)[1];
					break;
				}
				phase++;
			}
			itemTemplates.Add(newItemTemplate);
			i++;
		}
		// The integer weights become normalized probabilities; for example, weights 1 and 3 give
		// 0.25 and 0.75 if the helper divides by the total.
		probabilities = Helpers.NormalizeProbabilites(probabilitiesInt);
	}
	
	/// <summary>
	/// The item goes into the creature's inventory only if it was saved as carried and that
	/// creature still exists with an inventory. Otherwise it is placed on the tile.
	/// </summary>
	void ReloadItem(GameSaveDataItem saveData)
	{
		// Passing the existing record keeps CreateItem from adding a second save entry.
		Item itemToSet = CreateItem(saveData.index, saveData.startLevel, saveData);
		Card card = CardMgr.i.cards[new Position(saveData.cardX, saveData.cardY)];
		Tile tile = card.rotatedTiles[saveData.tile];
		if (saveData.inCreature && tile.creature != null && tile.creature.inventory != null)
		{
			PutInInventory(itemToSet, tile.creature.inventory);
			if (saveData.equipped)
				tile.creature.Equip(itemToSet);
		}
		else
		{
			SetOnTile(itemToSet, tile);
		}
	}
	
	Item CreateItem(int n, int level)
	{
		return CreateItem(n, level, null);
	}
	
	Item CreateItem(int n, int level, GameSaveDataItem saveData)
	{
		ItemTemplate t = itemTemplates[n];
		Item i = new Item();
		i.template = t;
		i.condition = t.startCondition;
		i.level = level;
		// A new item gets a new save record and seed. A reloaded item keeps its stored seed so its
		// rolls repeat.
		if (saveData == null)
		{
			i.saveData = GameSave.AddItem(n);
			i.saveData.startLevel = level;
			i.saveData.randomSeed = Random.Range(1, 0x1000000);
		}
		else
		{
			i.saveData = saveData;
		}
		// Reseeding Unity's global generator also fixes every Random call that follows, until it
		// is reseeded again.
		Random.seed = i.saveData.randomSeed;
		if (i.template.type == ItemType.Armour || i.template.type == ItemType.Weapon)
		{
			// Unity's integer Random.Range excludes its maximum: with level 2 and template impact
			// 5, the roll is 2 to 9.
			i.impact = Random.Range(level, i.template.impact*level);
			if (i.template.bonusMalus != 0)
				i.bonusMalus = i.template.bonusMalus > 0 ? Random.Range(level, i.template.bonusMalus*level)
				 : -Random.Range(level, Mathf.Abs(i.template.bonusMalus)*level);
		}
		if (i.template.type == ItemType.MagicPotion
		 || i.template.type == ItemType.MagicScroll
		 || i.template.type == ItemType.MagicRune)
		{
			if (i.template.impact != 0)
				i.impact = i.template.impact > 0 ? Random.Range(level, i.template.impact*level)
				 : -Random.Range(level, Mathf.Abs(i.template.impact)*level);
			if (i.template.bonusMalus != 0)
				i.bonusMalus = i.template.bonusMalus > 0 ? Random.Range(level, i.template.bonusMalus*level)
				 : -Random.Range(level, Mathf.Abs(i.template.bonusMalus)*level);
			if (i.template.magicEffect == MagicEffect.CardDestroy
			 || i.template.magicEffect == MagicEffect.CardRotate)
			{
				// Card-affecting magic always has level 1, whatever level it was created at.
				i.level = 1;
			}
		}
		items.Add (i);
		return i;
	}
	
	public Item CreateItem(int n, Tile t, int level)
	{
		if (t == null)
			return null;
		Item i = CreateItem(n, level);
		SetOnTile(i, t);
		return i;
	}
	
	/// <summary>
	/// Adds the item straight to the inventory and records the creature's tile, marking the item as
	/// carried.
	/// </summary>
	public Item CreateItem(int n, Creature c, int level)
	{
		if (c == null)
			return null;
		Item i = CreateItem(n, level);
		c.inventory.AddItem(i);
		i.saveData.UpdateTile(c.parentTile);
		i.saveData.inCreature = true;
		return i;
	}
	
	public Item CreateRandomItem(Tile t, int level)
	{
		// Picks a template index weighted by the normalized spawn probabilities.
		int n = Helpers.GetRandomIndex(probabilities);
		return CreateItem(n, t, level);
	}
	
	public Item CreateRandomItem(Creature c, int level)
	{
		int n = Helpers.GetRandomIndex(probabilities);
		return CreateItem(n, c, level);
	}

	public GameObject CreateObjectForItem(Item i)
	{
		GameObject result = (GameObject) Instantiate(itemObject);
		result.SetActiveRecursively(true);
		Renderer r = result.GetComponentInChildren<Renderer>();
		r.material.mainTexture = textures[i.template.pictureIndex];
		Helpers.SetLayer(result, LayerMask.NameToLayer("Items"));
		result.name = "Item " + i.GetName(0);
		// Gives each object a random rotation around the vertical axis.
		result.transform.eulerAngles += new Vector3(0, Random.value*360, 0);
		i.gameObject = result;
		return result;
	}

	/// <summary>
	/// Detaches the item from whichever container holds it, then drops its save record and its
	/// entry in the list.
	/// </summary>
	public void RemoveItem(Item i)
	{
		if (i.parentInventory != null)
			i.parentInventory.RemoveItem(i);
		if (i.parentTile != null)
			i.parentTile.RemoveItem(i);
		GameSave.RemoveItem(i.saveData);
		items.Remove(i);
	}
	
	/// <summary>
	/// Every GameObject in the list is destroyed. Only the Item objects passed in as exceptions
	/// survive, and their save records are added back.
	/// </summary>
	public void DestroyAllItems(List<Item> exception)
	{
		GameSave.data.items.Clear();
		foreach (Item i in items)
		{
			if (i.gameObject != null)
				Destroy (i.gameObject);
		}
		items.Clear();
		if (exception != null)
		{
			items.InsertRange(0, exception);
			foreach (Item i in items)
			{
				GameSave.data.items.Add (i.saveData);
			}
		}
	}
	
	public void SetOnTile(Item i, Tile t)
	{
		// Moving to the tile it is already on does nothing, which avoids removing and re-adding
		// it.
		if (i.parentTile == t)
			return;
		if (i.parentInventory != null)
			i.parentInventory.RemoveItem(i);
		if (i.parentTile != null)
			i.parentTile.RemoveItem(i);
		t.AddItem(i);
		i.saveData.UpdateTile(t);
		i.saveData.inCreature = false;
	}
	
	public void PutInInventory(Item i, Inventory inventory)
	{
		if (i.parentInventory == inventory)
			return;
		if (i.parentInventory != null)
			i.parentInventory.RemoveItem(i);
		if (i.parentTile != null)
			i.parentTile.RemoveItem(i);
		inventory.AddItem(i);
		// The save location changes only for an inventory that has an owning creature.
		if (inventory.parentCreature != null)
		{
			i.saveData.UpdateTile(inventory.parentCreature.parentTile);
			i.saveData.inCreature = true;
		}
		// An item in an inventory has no world object, so the object is destroyed.
		if (i.gameObject != null)
			Destroy(i.gameObject);
	}
	
	/// <summary>
	/// p indexes the projectiles prototypes; the clone is handed to Fire.Now, which runs the flight
	/// from A to B over the given seconds.
	/// </summary>
	public void FireAt(int p, Vector3 A, Vector3 B, float seconds)
	{
		GameObject g = (GameObject) Instantiate(projectiles[p]);
		Fire.Now(g, A, B, seconds);
	}
	
	public void UseItem(Item i, Creature c)
	{
		if (i == null)
			return;
		switch (i.template.type)
		{
		case ItemType.Weapon:
		case ItemType.Armour:
			// Equip returns 1 when equipping and 0 when unequipping; any other value shows no
			// message.
			int e = c.Equip(i);
			if (e == 1)
				c.Message("Equipped " + i.template.name + ".", 0);
			else if (e == 0)
				c.Message("Unequipped " + i.template.name + ".", 0);
			break;
		case ItemType.Food:
			c.Feed(i.template.impact);
			c.Message(i.template.name + " consumed.", 0);
			RemoveItem(i);
			break;
		case ItemType.LightSource:
			c.SetLight(15.0f, 1.0f, 150); // lightsource
			RemoveItem(i);
			break;
		case ItemType.MagicRune:
		case ItemType.MagicPotion:
		case ItemType.MagicScroll:
			// Potions cost no mana. Runes and scrolls cost mana from ManaNeed.
			int m = i.template.type == ItemType.MagicPotion ? 0
			 : SkillCalculations.ManaNeed(c.skills, i);
			if (c.saveData.mana < m)
			{
				c.Message("Not enough mana!", 1);
			}
			else
			{
				c.saveData.mana -= m;
				Effects.Magical(i.template.magicEffect, i.impact, i.bonusMalus, c);
				// Runes stay in the inventory after use, while potions and scrolls are consumed.
				if (i.template.type == ItemType.MagicRune)
					c.Message(i.GetName(c.saveData.level+1) + " conjured.", 0);
				else if (i.template.type == ItemType.MagicPotion)
				{
					c.Message(i.GetName(c.saveData.level+1) + " quaffed.", 0);
					RemoveItem(i);
				}
				else if (i.template.type == ItemType.MagicScroll)
				{
					c.Message(i.GetName(c.saveData.level+1) + " conjured.", 0);
					RemoveItem(i);
				}
			}
			break;
		case ItemType.Book:
			// A negative storyIndex means the book has no story text.
			GameMgr.i.currentText = i.saveData.storyIndex < 0 ? string.Empty
			 : CardMgr.i.story.contents[i.saveData.storyIndex].text;
			if (GameMgr.i.currentText == string.Empty)
			{
				// The maximum is exclusive, so one of the four cases 0 to 3 is chosen.
				switch (Random.Range(0, 4))
				{
				case 0:
					GameMgr.i.currentText = "This " + i.template.name + " doesn't contain anything interesting.";
					break;
				case 1:
					GameMgr.i.currentText = "The " + i.template.name + " is empty.";
					break;
				case 2:
					GameMgr.i.currentText = "Nothing you didn't know before.";
					break;
				case 3:
					GameMgr.i.currentText = "This and that, but nothing specific in this " + i.template.name + ".";
					break;
				default:
					break;
				}
			}
			break;
		case ItemType.Map:
			GameSave.data.dungeonCards += i.template.impact;
			// An impact of exactly 1 uses the singular wording.
			if (i.template.impact != 1)
				GameMgr.i.currentText = "You carefully read the " + i.template.name
				 + " and earn " + i.template.impact + " Exploration Cards.";
			else
				GameMgr.i.currentText = "You carefully read the " + i.template.name
				 + " and earn one Exploration Card.";
			RemoveItem(i);
			break;
		}
	}
	
	public void ReloadData()
	{
		// Each record already exists, so reloading adds no save entries while this list is being
		// walked.
		foreach (GameSaveDataItem i in GameSave.data.items)
		{
			ReloadItem(i);
		}
	}
}
