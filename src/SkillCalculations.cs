/*
 * Combat and stat formulas built on a creature's 13-slot skills array. IsHitting decides whether
 * an attack lands, and HitAmount computes the damage, charges mana for magic weapons and wears
 * down weapon and armour. The other methods turn single skills or item stats into limits and
 * costs.
 */
using UnityEngine;

public class SkillCalculations 
{
	/// <summary>
	/// The 13 slots of Creature.skills. Names for one slot share its value: Steps is the walk length
	/// shown as Speed, Rage reads Int and Invisibility reads Dodge.
	/// </summary>
	public enum Skill
	{
		Str = 0,
		Dex = 1,
		Int = 2,
		MaxHealth = 3,
		MaxMana = 4,
		Blade = 5,
		Blunt = 6,
		Bow = 7,
		Speed = 8,
		Block = 9,
		Dodge = 10,
		Awareness = 11,
		XpGiven = 12,
		Count = 13,
		Steps = Speed,
		Rage = Int,
		Invisibility = Dodge
	}

	public static bool IsHitting(Creature a, Creature b)
	{
		// An invisible attacker always hits, and the attack ends its invisibility.
		if (a.saveData.invisibilityCounter > 0) // not meant for success rate, but for accuracy
		{
			a.saveData.invisibilityCounter = 0;
			CreatureMgr.i.Invisible(a);
			return true;
		}
		int aAccuracy = a.skills[(int)Skill.Dex];
		if (a.currentWeapon != null)
		{
			aAccuracy += a.currentWeapon.bonusMalus;
			aAccuracy += a.currentWeapon.template.weaponType == WeaponType.Slashing ?
				a.skills[(int)Skill.Blade] : 0;
			aAccuracy += a.currentWeapon.template.weaponType == WeaponType.Blunt ?
				a.skills[(int)Skill.Blunt] : 0;
			aAccuracy += a.currentWeapon.template.weaponType == WeaponType.Bow ?
				a.skills[(int)Skill.Bow] : 0;
			if (a.currentWeapon.template.weaponType == WeaponType.Bow || a.currentWeapon.template.weaponType == WeaponType.MagicMissile)
				aAccuracy -= Position.GetDistance(b.parentTile.absPosition, a.parentTile.absPosition)/2;
			if (a.currentWeapon.template.weaponType == WeaponType.DeadlyTouch)
				aAccuracy += 50;
		}
		int dodge = b.skills[(int)Skill.Dex]/2 + b.skills[(int)Skill.Dodge];
		// Example: Dex 10 with no weapon against Dex 6 and Dodge 2 gives a dodge of 5, so a roll
		// of 1 to 9 is compared with a roll of 0 to 4.
		return Random.Range(1, aAccuracy) >= Random.Range(0, dodge);
	}

	public static int HitAmount(Creature a, Creature b)
	{
		int attack = a.skills[(int)Skill.Str] + a.WeaponPower();
		bool condition = true;
		if (a.currentWeapon != null)
		{
			attack += a.currentWeapon.template.weaponType != WeaponType.Slashing
			 ? 0 : a.skills[(int)Skill.Str] + a.skills[(int)Skill.Blade]/4;
			attack += a.currentWeapon.template.weaponType != WeaponType.Blunt
			 ? 0 : a.skills[(int)Skill.Str] + a.skills[(int)Skill.Blunt]/4;
			attack += a.currentWeapon.template.weaponType != WeaponType.Bow ?
				0 : a.skills[(int)Skill.Dex] + a.skills[(int)Skill.Bow]/4;
			if (a.currentWeapon.template.weaponType == WeaponType.Bow)
				attack -= Position.GetDistance(b.parentTile.absPosition, a.parentTile.absPosition)/4;
			if (a.currentWeapon.template.weaponType == WeaponType.DeadlyTouch 
			 || a.currentWeapon.template.weaponType == WeaponType.MagicMissile)
			{
				if (a.currentWeapon.template.weaponType == WeaponType.DeadlyTouch)
				{
					condition = false;
					// Deadly touch adds the target's full defence to the attack, which cancels the
					// defence roll below on average, and it leaves the armour unworn.
					attack += b.ArmourPower() + b.skills[(int)Skill.Block];
				}
				if (ManaNeed(a.skills, a.currentWeapon) <= a.saveData.mana)
				{
					a.ChangeMana(-ManaNeed(a.skills, a.currentWeapon));
				}
				else
				{
					condition = false;
					a.Message("Not enough mana!", 1);
					// Without enough mana the attack drops to 0 and the armour is not worn down.
					attack = 0;
				}
			}
			a.DegenerateWeapon();
		}
		int defend = b.ArmourPower() + b.skills[(int)Skill.Block];
		if (condition)
			b.DegenerateArmour();
		int result = Random.Range(1, attack) - Random.Range(0, defend);
		// Negative differences are clamped, so damage is never below 0.
		return result > 0 ? result : 0;
	}
	
	public static int InventoryMax(int[] skills)
	{
		// Example: Str 3 gives 4 + 9 = 13 slots.
		return 4 + skills[(int)Skill.Str]*3;
	}
	
	public static int ManaNeed(int[] skills, Item magic)
	{
		// Example: impact -6 and bonusMalus 5 cost 6 + 2 = 8 mana, because integer division drops
		// the half.
		return Mathf.Abs(magic.impact) + Mathf.Abs(magic.bonusMalus)/2;
	}
	
	public static int FollowingDuration(int[] skills)
	{
		// Rage shares its slot with Int, so Int 5 gives 10.
		return skills[(int)Skill.Rage]*2;
	}
}
