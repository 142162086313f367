/*
 * Applies a magic effect to a creature by dispatching on its type. Card effects start card picking
 * through CardMgr. Poison with positive impact spreads to every creature that the caster's Aware()
 * returns, by calling itself again with negated impact. Shield, invisibility and received poison
 * store a counter and an impact in the creature's save data before CreatureMgr applies them.
 */
using UnityEngine;
using System.Collections.Generic;

public class Effects 
{
	public static void Magical(MagicEffect me, int impact, int bonusMalus, Creature c)
	{
		switch (me)
		{
		case MagicEffect.CardDestroy:
		case MagicEffect.CardRotate:
			// Card effects ignore impact and the creature, because the target is chosen afterwards
			// through card picking.
			CardMgr.i.PickCard(me);
			break;
		case MagicEffect.Poison:
			// A positive impact means the poison is cast as an area effect; the recursive call
			// below flips the sign so each target reaches the receiving branch.
			if (impact > 0)
			{
				GameObject cloud = (GameObject) Object.Instantiate(CreatureMgr.i.poisonCloudEffect);
				cloud.SetActiveRecursively(true);
				cloud.transform.position = c.transform.position + Vector3.up * 0.75f;
				List<Creature> everyone = c.Aware();
				foreach (Creature c2 in everyone)
				{
					// With impact 4, each aware creature is called with -4 and stores a poison
					// impact of 4.
					Magical (me, -impact, bonusMalus, c2);
				}
			}
			else if (impact < 0)
			{
				// bonusMalus becomes the poison's counter and the negated impact its strength,
				// both kept in save data. An impact of 0 matches neither branch and does nothing.
				c.saveData.poisonCounter = bonusMalus;
				c.saveData.poisonImpact = -impact;
				CreatureMgr.i.Poison(c);
			}
			break;
		case MagicEffect.ChangeHealth:
			c.ChangeHealth(impact, string.Empty);
			break;
		case MagicEffect.ChangeMana:
			c.ChangeMana(impact);
			break;
		case MagicEffect.Shield:
			c.saveData.magicShieldCounter = bonusMalus;
			c.saveData.magicShieldImpact = impact;
			CreatureMgr.i.MagicShield(c);
			break;
		case MagicEffect.ChangeSkill:
			break;
		case MagicEffect.Invisibility:
			c.saveData.invisibilityCounter = bonusMalus;
			c.saveData.invisibilityImpact = impact;
			CreatureMgr.i.Invisible(c);
			break;
		}
	}
}
