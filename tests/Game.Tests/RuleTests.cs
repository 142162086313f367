/*
 * Checks game rules by calling managers and helpers directly, with input used only for mouse
 * picking. Tiles are indexed as x + 5*y within a card. The asserts fix the neighbour directions: 0
 * is +z, 1 is +x, 2 is -z and 3 is -x. Reload tests save, load with a different seed and press
 * Continue, so anything that matches afterwards came from the save.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests
{
	[Fact]
	public void PathsGoAroundBlockedTilesAndFlyersCrossTheAbyss()
	{
		Player p = Player.Ready(41);
		// The pit card: XX,XX / XOO.X / ,,,,, / X.;:X / XX,XX
		Card pit = CardMgr.i.CreateCard(2, 1, 0, 0);
		Tile[] path;
		// The path runs from (3,1) to (0,2). It counts both ends, so its 5 tiles are 4 steps.
		Assert.True(Helpers.FindPath(pit.rotatedTiles[3 + 5], pit.rotatedTiles[10], out path, false, false));
		Assert.Equal(5, path.Length);
		// The pit's west neighbour of (0,2) is the first card's (4,2), so the cards are linked
		// across their edge.
		Assert.Same(p.At(4, 2), pit.rotatedTiles[10].neighbours[3]);

		// A rat on (2,2) blocks walking through it: the path grows to 7 tiles and avoids that
		// tile.
		p.Spawn(1, pit.rotatedTiles[2 + 10], true);
		Assert.True(Helpers.FindPath(pit.rotatedTiles[3 + 5], pit.rotatedTiles[10], out path, false, false));
		Assert.Equal(7, path.Length);
		Assert.DoesNotContain(pit.rotatedTiles[2 + 10], path);
		// With the fourth argument true, the path may end on the occupied tile. It reaches the rat
		// in 3 tiles.
		Assert.True(Helpers.FindPath(pit.rotatedTiles[3 + 5], pit.rotatedTiles[2 + 10], out path, true, false));
		Assert.Equal(3, path.Length);

		// (1,1) can't be walked to. With the fifth argument true, the path crosses the abyss in 3
		// tiles.
		Assert.False(Helpers.FindPath(pit.rotatedTiles[3 + 5], pit.rotatedTiles[1 + 5], out path, false, false));
		Assert.True(Helpers.FindPath(pit.rotatedTiles[3 + 5], pit.rotatedTiles[1 + 5], out path, false, true));
		Assert.Equal(3, path.Length);
		// Even with both options, no path to the corner (0,0) is shorter than 3 tiles.
		Assert.False(Helpers.FindPath(pit.rotatedTiles[3 + 5], pit.rotatedTiles[0], out path, true, true) && path.Length < 3);
	}

	[Fact]
	public void TheMousePicksTheTileUnderItOnACardTurnedAnyWay()
	{
		Player p = Player.Ready(42);
		for (int rotation = 0; rotation < 4; rotation++)
		{
			// Four cards at positions x 1 to 4, each turned a different number of times, from 0 to
			// 3.
			Card card = CardMgr.i.CreateCard(2, rotation + 1, 1, rotation);
			foreach (Tile t in card.tiles)
			{
				p.Point(t);
				RaycastHit hit;
				Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 500, CardMgr.i.cardLayer));
				// A card mesh has two triangles a tile, in tiles order, so triangleIndex/2 is the
				// tile's index.
				Assert.Same(t, card.tiles[hit.triangleIndex / 2]);
				Assert.Equal(t.height, hit.point.y, 3);
				Assert.Same(t, card.rotatedTiles[t.position.x + 5 * t.position.y]);
				// World x is card x * 5 + tile x - 2; for example, card 1 with tile x 0 gives 3.
				// World z is 5 + 2 - tile y, so row y 0 is the card's +z edge.
				Assert.Equal(t.worldPos.x, (rotation + 1) * 5 + t.position.x - 2, 3);
				Assert.Equal(t.worldPos.z, 5 + 2 - t.position.y, 3);
			}
		}
	}

	[Fact]
	public void ATurnedCardKeepsWhatStandsOnItThroughAReload()
	{
		Player p = Player.Ready(43);
		Card card = CardMgr.i.cards[new Position(0, 0)];
		Tile heroTile = p.Hero.parentTile;
		Creature rat = p.Spawn(1, p.At(4, 2), true);
		Item mace = ItemMgr.i.CreateItem(1, p.At(2, 4), 1);
		Tile entrance = card.tiles.First(t => t.hasDecoration);
		Vector3 heroAt = heroTile.worldPos;
		int turns = card.rotation;

		// Rotate(3) adds three turns modulo 4; for example, a rotation of 1 becomes 0.
		card.Rotate(3);
		Assert.Equal((turns + 3) % 4, card.rotation);
		// The hero moves with its tile, so its position equals the tile's new world position and
		// no longer the old one.
		Assert.Equal(heroTile.worldPos, p.Hero.transform.position);
		Assert.NotEqual(heroAt, p.Hero.transform.position);
		Assert.Same(rat.parentTile, p.At(rat.parentTile.position.x, rat.parentTile.position.y));
		Assert.Same(card.rotatedTiles[2 + 5 * 3], card.rotatedTiles[2 + 5 * 2].neighbours[2]);
		// The Where strings record card and tile coordinates, which must match exactly after the
		// reload.
		string[] before = { Player.Where(p.Hero.parentTile), Player.Where(rat.parentTile), Player.Where(mace.parentTile), Player.Where(entrance) };
		p.Hero.Sleep();
		rat.Sleep();
		GameSave.Save();

		p.Load(7);
		p.Press("Continue! (Hold Shift for Reset.)");
		p.Do("wait 0.1");
		card = CardMgr.i.cards[new Position(0, 0)];
		Assert.Equal((turns + 3) % 4, card.rotation);
		Creature ratAgain = CreatureMgr.i.creatures.First(c => c.name == "Rat");
		Item maceAgain = ItemMgr.i.items.First(i => i.template.name == "Mace");
		Assert.Equal(before, new[] { Player.Where(p.Hero.parentTile), Player.Where(ratAgain.parentTile), Player.Where(maceAgain.parentTile), Player.Where(card.tiles.First(t => t.hasDecoration)) });
	}

	[Fact]
	public void LevelsReplayFromTheirSeedOnReload()
	{
		Player p = Player.Ready(44);
		Creature goblin = CreatureMgr.i.CreateCreature(2, p.At(4, 2), 3);
		int[] skills = (int[])goblin.skills.Clone();
		int level = goblin.saveData.level;
		// Creating at level 3 here gives a goblin of level 5 or higher.
		Assert.True(level >= 5);
		// Each level above 1 adds 3 points, plus 4/5 of the gain in skills[3] and 1/2 of the gain
		// in skills[4], each rounded down. For example, level 5 with gains of 10 and 4 adds 12 + 8
		// + 2.
		Assert.Equal(goblin.template.skills.start.Sum() + 3 * (level - 1) + 4 * (skills[3] - goblin.template.skills.start[3]) / 5 + (skills[4] - goblin.template.skills.start[4]) / 2, skills.Sum());
		GameSave.Save();
		p.Load(8);
		p.Press("Continue! (Hold Shift for Reset.)");
		p.Do("wait 0.1");
		Creature again = CreatureMgr.i.creatures.First(c => c.name == "Goblin");
		Assert.Equal(skills, again.skills);
		Assert.Equal(level, again.saveData.level);

		// 27 experience covers 8 for level 2 and 18 for level 3, leaving 1, with two level-ups
		// pending.
		p.Hero.GiveExperience(8 + 18 + 1);
		Assert.Equal(3, p.Hero.saveData.level);
		Assert.Equal(2, GameMgr.i.levelUp);
		Assert.Equal(1, p.Hero.saveData.experience);
	}

	[Fact]
	public void EquippingFillsOneSlotAKind()
	{
		Player p = Player.Ready(45);
		Creature hero = p.Hero;
		Item sword = hero.currentWeapon;
		Item mace = ItemMgr.i.CreateItem(1, hero, 1);
		// Equip returns 1 when it equips, 0 when it unequips an item that is already equipped, and
		// -1 for an item that can't be equipped.
		Assert.Equal(1, hero.Equip(mace));
		// The equipped mace moves to the front of the inventory, and the replaced sword goes to
		// the end.
		Assert.Same(mace, hero.inventory.items[0]);
		Assert.Same(sword, hero.inventory.items.Last());
		Assert.False(hero.HasEquipped(sword));
		Assert.False(sword.saveData.equipped);
		Assert.Equal(0, hero.Equip(mace));
		Assert.Null(hero.currentWeapon);

		Item cap = ItemMgr.i.CreateItem(5, hero, 1);
		Item mail = ItemMgr.i.CreateItem(6, hero, 1);
		Item leather = hero.currentArmour[(int)ArmourType.Cuirass];
		// The cap takes its own slot, so the leather cuirass stays until the mail replaces it.
		Assert.Equal(1, hero.Equip(cap));
		Assert.Same(leather, hero.currentArmour[(int)ArmourType.Cuirass]);
		Assert.Equal(1, hero.Equip(mail));
		Assert.Same(mail, hero.currentArmour[(int)ArmourType.Cuirass]);
		Assert.False(hero.HasEquipped(leather));
		Assert.False(leather.saveData.equipped);
		Assert.Equal(cap.impact + mail.impact, hero.ArmourPower());
		Assert.Equal(-1, hero.Equip(ItemMgr.i.CreateItem(15, hero, 1)));

		ItemMgr.i.RemoveItem(mail);
		Assert.Null(hero.currentArmour[(int)ArmourType.Cuirass]);
	}

	[Fact]
	public void HungerHurtsAndBigMealsHeal()
	{
		Player p = Player.Ready(46);
		Creature hero = p.Hero;
		hero.saveData.health = 5;
		hero.saveData.full = 1;
		// At fullness 1, losing 1 makes the hero starve, costing 3 health (5 to 2). Dropping from
		// 26 to 25 costs 1.
		hero.Feed(-1);
		Assert.Equal(2, hero.saveData.health);
		Assert.Equal("starving", hero.GetHungrynessAdjective());
		hero.saveData.full = 26;
		hero.Feed(-1);
		Assert.Equal(1, hero.saveData.health);
		// Meals heal a quarter of their size, rounded down: 20 gives 5 (1 to 6) and 9 gives 2 (6
		// to 8).
		hero.Feed(20);
		Assert.Equal(6, hero.saveData.health);
		hero.Feed(9);
		Assert.Equal(8, hero.saveData.health);
		// Fullness caps at 100.
		hero.Feed(200);
		Assert.Equal(100, hero.saveData.full);
		Assert.Equal("stuffed", hero.GetHungrynessAdjective());

		Creature hermit = p.Spawn(5, p.At(4, 2), false);
		hermit.saveData.full = 0;
		// The hermit's fullness doesn't go below 0.
		hermit.Feed(-1);
		Assert.Equal(0, hermit.saveData.full);
	}

	[Fact]
	public void HitsAndDamageFollowTheWeapon()
	{
		Player p = Player.Ready(47);
		Creature hero = p.Hero;
		p.Place(hero, p.At(0, 2));
		Creature rat = p.Spawn(1, p.At(1, 2), true);

		hero.saveData.invisibilityCounter = 3;
		// Hitting while invisible ends the invisibility.
		Assert.True(SkillCalculations.IsHitting(hero, rat));
		Assert.True(hero.saveData.invisibilityCounter <= 0);

		// Strength 1 against a rat with skills[9] at 50 deals no damage.
		hero.skills[0] = 1;
		rat.skills[9] = 50;
		Assert.Equal(0, SkillCalculations.HitAmount(hero, rat));

		Item missile = ItemMgr.i.CreateItem(4, hero, 1);
		hero.Equip(missile);
		hero.saveData.mana = 0;
		// The missile costs mana: at 0 it deals nothing and says so. At 10 it takes ManaNeed.
		Assert.Equal(0, SkillCalculations.HitAmount(hero, rat));
		Assert.Contains("Not enough mana!", p.Messages());
		hero.saveData.mana = 10;
		SkillCalculations.HitAmount(hero, rat);
		Assert.Equal(10 - SkillCalculations.ManaNeed(hero.skills, missile), hero.saveData.mana);

		Item touch = ItemMgr.i.CreateItem(3, hero, 1);
		hero.Equip(touch);
		Item shield = ItemMgr.i.CreateItem(9, rat, 1);
		rat.Equip(shield);
		int condition = shield.condition;
		// The touch spell leaves the rat's shield's condition unchanged.
		SkillCalculations.HitAmount(hero, rat);
		Assert.Equal(condition, shield.condition);

		Item sword = ItemMgr.i.CreateItem(0, hero, 1);
		hero.Equip(sword);
		// The sword wears out within 100 hits and leaves the inventory, while the shield wears
		// down.
		for (int n = 0; n < 100 && hero.currentWeapon != null; n++)
			SkillCalculations.HitAmount(hero, rat);
		Assert.Null(hero.currentWeapon);
		Assert.DoesNotContain(sword, hero.inventory.items);
		Assert.True(shield.condition < condition);

		// A template without bonus or malus gives none.
		ItemMgr.i.itemTemplates[1].bonusMalus = 0;
		Assert.Equal(0, ItemMgr.i.CreateItem(1, hero, 3).bonusMalus);
	}

	[Fact]
	public void MagicNamesRevealMoreWithIntelligence()
	{
		Player p = Player.Ready(48);
		Item potion = ItemMgr.i.CreateItem(11, p.Hero, 2);
		// Higher values reveal more: 2 gives the kind, 3 the full name, and 4 the impact as well.
		Assert.Equal("Potion", potion.GetName(2));
		Assert.Equal("Healing Potion", potion.GetName(3));
		Assert.Equal("Healing Potion +" + potion.impact, potion.GetName(4));
		Item cap = ItemMgr.i.CreateItem(5, p.Hero, 1);
		// At half its start condition the cap reads 50%, and armour shows its bonus even at 0.
		cap.condition = cap.template.startCondition / 2;
		Assert.Equal("+" + cap.impact + " Leather Cap 50%", cap.GetName(0));
	}
}
