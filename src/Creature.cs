/*
 * Holds one creature's skills, equipment and saved state, and applies gameplay changes to it:
 * equipping, wear, health, mana, hunger, experience and levelling. Equipping keeps three things in
 * sync: the equipped slots, the inventory order (equipped items first, unequipped ones last) and
 * each item's saveData.equipped flag. Health and mana changes are clamped to the MaxHealth and
 * MaxMana skills and shown as floating text through GameMgr. Aware walks the tile neighbour graph
 * outward from parentTile, and Sleep writes the creature's card and tile position back into
 * saveData.
 */
using UnityEngine;
using System.Collections.Generic;
using Skill = SkillCalculations.Skill;

public class Creature : MonoBehaviour {
	public CreatureTemplate template;
	public Tile parentTile;
	/// <summary>
	/// Indexed by casting a Skill value to int, so the array is sized by Skill.Count.
	/// </summary>
	public int[] skills = new int[(int)Skill.Count];
	public Inventory inventory = new Inventory();
	/// <summary>
	/// One slot per ArmourType, so only one piece of each armour type can be worn.
	/// </summary>
	public Item[] currentArmour = new Item[(int)ArmourType.Count];
	public Item currentWeapon;

	public GameSaveDataCreature saveData;

	public Creature attackTarget;

	public bool acting;

	public bool walking;
	public bool distanceAttacking;

	public bool aggressive;
	public Creature aggressiveTarget;
	public int aggressiveCounter;

	public GameObject magicShieldEffect;
	public GameObject poisonEffect;
	public GameObject invisibilityEffect;

	/// <summary>
	/// Remembers the last hunger adjective so Feed only announces a change. It starts as "stuffed",
	/// so the first message appears once fullness falls below 90.
	/// </summary>
	string hungryTextBefore = "stuffed";

	void Start(){
		inventory.parentCreature = this;
		// A negative health value marks state that was never filled in; it is topped up to the
		// current maxima.
		if(saveData.health < 0){
			saveData.health = skills[(int)Skill.MaxHealth];
			saveData.mana = skills[(int)Skill.MaxMana];
		}
	}

	/// <summary>
	/// Toggles the item. Returns 0 when it was equipped and is now taken off, 1 when it is now
	/// equipped (replacing any item in that slot), and -1 for item types that are neither weapon
	/// nor armour.
	/// </summary>
	public int Equip(Item i){
		if(i.template.type == ItemType.Weapon){
			if(currentWeapon == i){
				currentWeapon = null;
				inventory.MakeLast(i);
				i.saveData.equipped = false;
				return 0;
			}else{
				if(currentWeapon != null){
					inventory.MakeLast(currentWeapon);
					currentWeapon.saveData.equipped = false;
				}
				currentWeapon = i;
				inventory.MakeFirst(i);
				i.saveData.equipped = true;
				return 1;
			}
		}else{
			if(i.template.type == ItemType.Armour){
				// The slot is chosen by the item's armourType, so a new piece displaces only the
				// old piece of that same type.
				if(currentArmour[(int)i.template.armourType] == i){
					currentArmour[(int)i.template.armourType] = null;
					inventory.MakeLast(i);
					i.saveData.equipped = false;
					return 0;
				}else{
					if(currentArmour[(int)i.template.armourType] != null){
						inventory.MakeLast(currentArmour[(int)i.template.armourType]);
						currentArmour[(int)i.template.armourType].saveData.equipped = false;
					}
					inventory.MakeFirst(i);
					currentArmour[(int)i.template.armourType] = i;
					i.saveData.equipped = true;
					return 1;
				}
			}
		}
		return -1;
	}

	public bool HasEquipped(Item i){
		bool a = false;
		for(int n = 0; n < (int)ArmourType.Count; ++n)
			a = a || (i == currentArmour[n]);
		return (i == currentWeapon) || a;
	}

	public bool CarriesDistanceWeapon(){
		if(currentWeapon != null)
			return currentWeapon.template.isDistanceWeapon;
		return false;
	}

	public int WeaponPower(){
		if(currentWeapon != null)
			return currentWeapon.impact;
		return 0;
	}

	public int ArmourPower(){
		int a = 0;
		for(int n = 0; n < (int)ArmourType.Count; ++n)
			if(currentArmour[n] != null)
				a += currentArmour[n].impact;
		// The magic shield counts only while its counter is positive.
		if(saveData.magicShieldCounter > 0)
			a += saveData.magicShieldImpact;
		return a;
	}

	public void DegenerateWeapon(){
		// DeadlyTouch and MagicMissile weapons never wear. Random.Range with int arguments
		// excludes its maximum, so a weapon loses 0 to 3 condition per call, while armour below
		// loses 1 to 3.
		if(currentWeapon != null && currentWeapon.template.weaponType != WeaponType.DeadlyTouch && currentWeapon.template.weaponType != WeaponType.MagicMissile){
			currentWeapon.condition -= Random.Range(0, 4);
			if(currentWeapon.condition <= 0){
				Message("Weapon destroyed!", 1, 0.3f);
				ItemMgr.i.RemoveItem(currentWeapon);
			}
		}
	}

	public void DegenerateArmour(){
		List<Item> equipped = new List<Item>();
		for(int n = 0; n < (int)ArmourType.Count; ++n)
			if(currentArmour[n] != null)
				equipped.Add(currentArmour[n]);
		if(equipped.Count > 0){
			// Picks one worn piece uniformly, so wear is spread across the slots rather than
			// hitting all of them.
			int index = Random.Range(0, equipped.Count);
			equipped[index].condition -= Random.Range(1, 4);
			if(equipped[index].condition <= 0){
				Message(equipped[index].template.armourType.ToString() + " destroyed!", 1, 0.3f);
				ItemMgr.i.RemoveItem(equipped[index]);
			}
		}
	}

	/// <summary>
	/// Clears every slot that refers to the removed item, so no stale references to it remain.
	/// </summary>
	public void NotifyItemRemove(Item i){
		if(currentWeapon == i)
			currentWeapon = null;
		for(int n = 0; n < (int)ArmourType.Count; ++n)
			if(currentArmour[n] == i)
				currentArmour[n] = null;
	}

	public void ChangeHealth(int h, string textWhenZero){
		int healthBefore = saveData.health;
		saveData.health += h;
		saveData.health = Mathf.Clamp(saveData.health, 0, skills[(int)Skill.MaxHealth]);
		// h is replaced by the change actually applied after clamping, so the popup shows the real
		// amount. Example: health 8, MaxHealth 10, h = +5 gives "+2".
		h = saveData.health - healthBefore;
		ShortMessage a = GameMgr.i.CreateShortMessage((h > 0 ? "+" : string.Empty) + h.ToString(), parentTile.worldPos + Vector3.up * 1.0f, 1.5f);
		a.material.color = h < 0 ? Color.red : (h > 0 ? Color.green : Color.yellow);
		// A change clamped to nothing shows textWhenZero in yellow, with a smaller font and a
		// lower rise.
		if(h == 0){
			a.maxHeight = 1.5f;
			a.content = textWhenZero;
			a.guiText.fontSize = a.guiText.fontSize * 60 / 100;
		}
		if(saveData.health <= 0)
			CreatureMgr.i.RemoveCreature(this, false);
	}

	public void ChangeMana(int m){
		if(m == 0)
			return;
		int manaBefore = saveData.mana;
		saveData.mana += m;
		// No popup appears when clamping leaves mana unchanged.
		saveData.mana = Mathf.Clamp(saveData.mana, 0, skills[(int)Skill.MaxMana]);
		if(manaBefore != saveData.mana){
			m = saveData.mana - manaBefore;
			ShortMessage a = GameMgr.i.CreateShortMessage((m > 0 ? "+" : string.Empty) + m.ToString(), parentTile.worldPos + Vector3.up * 1.0f, 1.5f);
			a.material.color = Color.cyan;
		}
	}

	public void GiveExperience(int e){
		saveData.experience += e;
		// The experience needed for the next level is 2*(level+1)^2: 2 from level 0 and 8 from
		// level 1. The loop allows several level-ups from one large gain.
		int needed = (saveData.level + 1) * (saveData.level + 1) * 2;
		while(saveData.experience >= needed){
			saveData.experience -= needed;
			saveData.health = skills[(int)Skill.MaxHealth];
			saveData.mana = skills[(int)Skill.MaxMana];
			// The main character only raises its level and the pending levelUp counter in GameMgr,
			// whereas other creatures gain skills at once. Both paths raise saveData.level, so
			// needed grows every pass.
			if(this == GameMgr.i.mainCharacter){
				saveData.level++;
				GameMgr.i.levelUp++;
			}else{
				AutomaticLevelUp(1, false);
			}
			needed = (saveData.level + 1) * (saveData.level + 1) * 2;
		}
	}

	public void AutomaticLevelUp(int l, bool reloading){
		// Seeding from randomSeed+level makes the skill rolls repeat for the same level. This is
		// how reloading rebuilds the same skills, but it also resets Unity's shared random state.
		Random.seed = saveData.randomSeed + saveData.level;
		for(int n = 0; n < l; ++n){
			// Three rolls per level, weighted by the template's probabilities; MaxHealth gains 5,
			// MaxMana gains 2 and any other skill gains 1.
			for(int i = 0; i < 3; ++i){
				int index = Helpers.GetRandomIndex(template.skills.probabilities);
				int inc = 1;
				switch((Skill)index){
					case Skill.MaxMana:
						inc = 2;
						break;
					case Skill.MaxHealth:
						inc = 5;
						break;
				}
				skills[index] += inc;
			}
		}
		saveData.level += l;
		if(!reloading){
			saveData.health = skills[(int)Skill.MaxHealth];
			saveData.mana = skills[(int)Skill.MaxMana];
			Message("Level " + saveData.level + "!", 0);
		}
	}

	public void Feed(int feed){
		// Only hostile or player-controlled creatures get hungry.
		if(!saveData.hostile && !saveData.isControlledByPlayer)
			return;
		saveData.full += feed;
		// Penalties apply only on non-positive feed ticks and are tested before the clamp below.
		// Example: full 20 with feed -1 gives 19, which costs 1 health; at 0 or below it costs 3.
		if(saveData.full <= 0 && feed <= 0)
			ChangeHealth(-3, string.Empty);
		else
			if(saveData.full <= 25 && feed <= 0)
				ChangeHealth(-1, string.Empty);
		// Large meals heal: a feed above 18 gives +5 and a feed of 9 to 18 gives +2.
		if(feed > 18)
			ChangeHealth(5, string.Empty);
		else
			if(feed > 8)
				ChangeHealth(2, string.Empty);
		if(saveData.isControlledByPlayer){
			// The adjective is taken before the clamp, but values above 100 still read "stuffed"
			// and values below 1 read "starving".
			string adjective = GetHungrynessAdjective();
			if(adjective != hungryTextBefore)
				Message("You are " + adjective + "!", 0, 0.33f);
			hungryTextBefore = adjective;
		}
		saveData.full = Mathf.Clamp(saveData.full, 0, 100);
	}

	public string GetHungrynessAdjective(){
		if(saveData.full >= 90)
			return "stuffed";
		if(saveData.full >= 70)
			return "well fed";
		if(saveData.full >= 50)
			return "a bit hungry";
		if(saveData.full >= 25)
			return "hungry";
		if(saveData.full >= 1)
			return "very hungry";
		return "starving";
	}

	public void SetLight(float range, float intensity, int count){
		Light l = GetComponentInChildren<Light>();
		if(l != null){
			l.range = range;
			l.intensity = intensity;
			// lightCounter is set only when a child Light exists.
			saveData.lightCounter = count;
		}
	}

	public void Sleep(){
		aggressive = false;
		acting = false;
		walking = false;
		distanceAttacking = false;
		if(parentTile != null){
			saveData.cardX = parentTile.parentCard.position.x;
			saveData.cardY = parentTile.parentCard.position.y;
			// The tile index is row-major within the card. Example: cardSize 8 and position (3,2)
			// give 19.
			saveData.tile = parentTile.position.x + CardMgr.i.cardSize * parentTile.position.y;
			if(inventory != null && inventory.GetCount() > 0)
				inventory.SaveItems();
		}
	}

	public List<Creature> Aware(){
		List<Creature> a = new List<Creature>();
		// Each of the four neighbour directions is walked straight out for |Awareness| tiles. From
		// a tile with nRadius steps left, both perpendicular directions (axis-1 and axis+1,
		// wrapping around 0..3) are walked nRadius-1 tiles. Example: Awareness 3 reaches 3 tiles
		// along each axis plus one tile to each side of the first step.
		for(int nAxis = 0; nAxis < 4; ++nAxis){
			Tile t = parentTile.neighbours[nAxis];
			for(int nRadius = Mathf.Abs(skills[(int)Skill.Awareness]) - 1; nRadius >= 0; --nRadius){
				if(t == null)
					break;
				// Creatures with a positive invisibility counter are skipped, and Contains
				// prevents duplicates where scans overlap.
				if(t.creature != null && t.creature.saveData.invisibilityCounter <= 0 && !a.Contains(t.creature))
					a.Add(t.creature);
				int nTangentAxis = (nAxis > 0 ? nAxis - 1 : 3);
				Tile t2 = t.neighbours[nTangentAxis];
				for(int nRadius2 = nRadius - 1; nRadius2 > 0; --nRadius2){
					if(t2 == null)
						break;
					if(t2.creature != null && t2.creature.saveData.invisibilityCounter <= 0 && !a.Contains(t2.creature))
						a.Add(t2.creature);
					t2 = t2.neighbours[nTangentAxis];
				}
				nTangentAxis = (nAxis < 3 ? nAxis + 1 : 0);
				t2 = t.neighbours[nTangentAxis];
				for(int nRadius2 = nRadius - 1; nRadius2 > 0; --nRadius2){
					if(t2 == null)
						break;
					if(t2.creature != null && t2.creature.saveData.invisibilityCounter <= 0 && !a.Contains(t2.creature))
						a.Add(t2.creature);
					t2 = t2.neighbours[nTangentAxis];
				}
				t = t.neighbours[nAxis];
			}
		}
		return a;
	}

	public void Animate(float seconds){
		// A positive duration drops the creature in from 20 units above. Zero or a negative
		// duration lifts it away with a random spin of up to ±900 degrees per axis.
		bool dropIn = seconds > 0.0f;
		seconds = Mathf.Abs(seconds);
		if(dropIn){
			iTween.MoveFrom(gameObject, iTween.Hash("time", seconds, "position", transform.position + (Vector3.up * 20.0f), "easetype", iTween.EaseType.easeOutCirc));
		}else{
			iTween.MoveTo(gameObject, iTween.Hash("time", seconds, "position", transform.position + (Vector3.up * 20.0f), "easetype", iTween.EaseType.easeInCirc));
			Vector3 to = 5.0f * new Vector3(Random.value * 360.0f - 180.0f, Random.value * 360.0f - 180.0f, Random.value * 360.0f - 180.0f);
			iTween.RotateTo(gameObject, iTween.Hash("time", seconds, "rotation", to, "easetype", iTween.EaseType.linear));
		}
	}

	public void Message(string message, int badness){
		ShortMessage a = GameMgr.i.CreateShortMessage(message, parentTile.worldPos + Vector3.up * 1.0f, 1.5f);
		// The sign of badness picks the colour: positive is red, negative is green and zero is
		// yellow.
		a.material.color = badness > 0 ? Color.red : (badness < 0 ? Color.green : Color.yellow);
		a.maxHeight = 1.5f;
		a.content = message;
		a.guiText.fontSize = a.guiText.fontSize * 60 / 100;
	}

	public void Message(string message, int badness, float heightModificator){
		ShortMessage a = GameMgr.i.CreateShortMessage(message, parentTile.worldPos + Vector3.up * 1.0f, 1.5f);
		a.material.color = badness > 0 ? Color.red : (badness < 0 ? Color.green : Color.yellow);
		// heightModificator scales how high the text rises.
		a.maxHeight = 1.5f * heightModificator;
		a.content = message;
		a.guiText.fontSize = a.guiText.fontSize * 60 / 100;
	}

	public void SetHostile(bool hostile){
		if(hostile)
			GetComponentInChildren<Renderer>().material.SetColor("_RimColor", Color.red);
		else{
			GetComponentInChildren<Renderer>().material.SetColor("_RimColor", Color.white);
			// Each call that makes a non-player creature non-hostile adds another 20 to XpGiven
			// and resets the three skills to fixed values.
			if(!saveData.isControlledByPlayer){
				skills[(int)Skill.XpGiven] += 20;
				skills[(int)Skill.Awareness] = 3;
				skills[(int)Skill.Invisibility] = 2;
				skills[(int)Skill.Rage] = 2;
			}
		}
		saveData.hostile = hostile;
	}
}
