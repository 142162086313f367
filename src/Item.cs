/*
 * ItemTemplate holds the shared definition of a kind of item, and Item is one instance with its
 * own impact, bonusMalus, condition, level and save record. GetName builds the display name from
 * the template and these values. For magic kinds, how much of the name appears depends on the
 * reader's intelligence compared with the item's level. GetVerb chooses the action word for an
 * item type.
 */
using System;

using UnityEngine;

public class ItemTemplate
{
	public string name;
	public ItemType type;
	public int pictureIndex;
	public int impact;
	public int bonusMalus;
	public int startCondition = -1;
	public bool isDistanceWeapon;
	
	/// <summary>
	/// These default to Count unless the template sets them.
	/// </summary>
	public WeaponType weaponType = WeaponType.Count;
	public ArmourType armourType = ArmourType.Count;
	public MagicEffect magicEffect = MagicEffect.Count;
}

public class Item
{
	public GameObject gameObject;
	public ItemTemplate template;
	
	public Tile parentTile;
	public Inventory parentInventory;
	
	public int impact;
	public int bonusMalus;
	public int condition = -1;
	public int level;
	
	public GameSaveDataItem saveData;
	
	public string GetName(int intelligence)
	{
		switch (template.type)
		{
			default:
				return template.name;
			case ItemType.Book:
				// A book with a non-negative storyIndex shows that story entry's name instead of
				// the template name.
				return (saveData.storyIndex >= 0 ? CardMgr.i.story.contents[saveData.storyIndex].name : template.name);
			case ItemType.Armour:
				// Condition is multiplied by 100 before the integer division, so it is not
				// truncated to zero first. For example, impact 2, condition 30 and startCondition
				// 40 give "+2 Sword 75%" when the template name is Sword.
				return "+" + impact + " " + template.name + " " + 100 * condition / template.startCondition + "%";
			case ItemType.Weapon:
				if (template.weaponType == WeaponType.DeadlyTouch || template.weaponType == WeaponType.MagicMissile)
				{
					// With level 3, intelligence 3 or less shows "Rune", 4 shows the plain name,
					// and 5 or more adds impact and bonusMalus. Weapons show bonusMalus when it is
					// nonzero, while potions, scrolls and runes show it only when it is positive.
					if (intelligence <= level)
						return "Rune";
					else if (intelligence - 1 == level)
						return template.name;
					else
						return template.name + (impact != 0 ? " " + (impact > 0 ? "+" : String.Empty) + impact : String.Empty)
							+ (bonusMalus != 0 ? " (" + bonusMalus + "s)" : String.Empty);
				}
				else
					return "+" + impact + " " + template.name + " " + 100 * condition / template.startCondition + "%";
			case ItemType.MagicPotion:
				if (intelligence <= level)
					return "Potion";
				else if (intelligence - 1 == level)
					return template.name;
				else
					return template.name + (impact != 0 ? (impact > 0 ? " +" : " ") + impact : String.Empty)
						+ (bonusMalus > 0 ? " (" + bonusMalus + "s)" : String.Empty);
			case ItemType.MagicScroll:
				if (intelligence <= level)
					return "Magic Scroll";
				else if (intelligence - 1 == level)
					return template.name;
				else
					return template.name + (impact != 0 ? (impact > 0 ? " +" : " ") + impact : String.Empty)
						+ (bonusMalus > 0 ? " (" + bonusMalus + "s)" : String.Empty);
			case ItemType.MagicRune:
				if (intelligence <= level)
					return "Rune";
				else if (intelligence - 1 == level)
					return template.name;
				else
					return template.name + (impact != 0 ? (impact > 0 ? " +" : " ") + impact : String.Empty)
						+ (bonusMalus > 0 ? " (" + bonusMalus + "s)" : String.Empty);
		}
	}
	
	/// <summary>
	/// Types not listed get "use".
	/// </summary>
	public static string GetVerb(ItemType it)
	{
		switch(it)
		{
		default:
			return "use";
		case ItemType.Weapon: 
		case ItemType.Armour:
			return "equip";
		case ItemType.LightSource:
			return "light";
		case ItemType.Food:
			return "consume";
		case ItemType.Book:
			return "read";
		}
	}
}
