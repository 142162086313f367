/*
 * Plays turns through mouse and keyboard on the first card's middle row, where the hero is placed
 * at (0,2) and creatures are spawned eastward. Tests wait for the hero's turn between actions and
 * accept either damage or a "missed" or "no effect" message, since hits are random.
 */
using UnityEngine;
using Xunit;

public class TurnTests
{
	[Fact]
	public void WalkShowsThePathAndHopsAtMostSpeedTiles()
	{
		Player p = Player.Ready(2);
		p.Place(p.Hero, p.At(0, 2));
		// Pointing draws the path mesh named "_ PATH" before anything moves.
		p.Point(p.At(4, 2));
		p.Do("wait 0.1");
		Assert.Contains(Object.FindObjectsOfType(typeof(MeshRenderer)), r => r.name == "_ PATH");
		// With speed 2, a click toward (4,2) hops only to (2,2).
		p.Do("click", "wait 2");
		Assert.Same(p.At(2, 2), p.Hero.parentTile);
		Assert.Equal(p.At(2, 2).worldPos, p.Hero.transform.position);

		p.WaitForTurn();
		// The corner (0,0) can't be walked to, so the hero stays put and "Can't go there!"
		// appears.
		p.ClickOn(p.At(0, 0));
		p.Do("wait 0.5");
		Assert.Contains("Can't go there!", p.Messages());
		Assert.Same(p.At(2, 2), p.Hero.parentTile);
	}

	[Fact]
	public void AnAwareMonsterWalksUpAndAttacks()
	{
		Player p = Player.Ready(3);
		p.Place(p.Hero, p.At(0, 2));
		Creature rat = p.Spawn(1, p.At(4, 2), true);
		// The aware rat walks two tiles toward the hero, then reaches (1,2) next to the hero and
		// attacks.
		p.Do("key R", "wait 2");
		Assert.Same(p.At(2, 2), rat.parentTile);
		p.WaitForTurn();
		p.Do("key R", "wait 1.5");
		Assert.Same(p.At(1, 2), rat.parentTile);
		Assert.True(p.Hero.saveData.health < 10 || p.Messages().Exists(m => m == "missed" || m == "no effect"));
	}

	[Fact]
	public void MeleeKillGivesExperienceAndDropsItems()
	{
		Player p = Player.Ready(4);
		p.Place(p.Hero, p.At(0, 2));
		Creature rat = p.Spawn(1, p.At(1, 2), true);
		Item loot = ItemMgr.i.CreateItem(1, rat, 1);
		rat.saveData.health = 1;
		// Hits can miss, so the test attacks for up to 10 rounds. rat == null uses Unity's check
		// for a destroyed object.
		for (int n = 0; n < 10 && rat != null; n++)
		{
			p.ClickOn(p.At(1, 2));
			p.Do("wait 2");
			p.WaitForTurn();
		}
		Assert.True(rat == null);
		Assert.True(p.Hero.saveData.experience > 0 || p.Hero.saveData.level > 1);
		// The loot falls onto a tile when the rat dies.
		Assert.NotNull(loot.parentTile);
		Assert.DoesNotContain(rat, CreatureMgr.i.creatures);
	}

	[Fact]
	public void RangedAttackNeedsASightLine()
	{
		Player p = Player.Ready(5);
		p.Place(p.Hero, p.At(0, 2));
		// Template 2 is a ranged weapon, so a press on the rat shoots instead of walking.
		p.Hero.Equip(ItemMgr.i.CreateItem(2, p.Hero, 1));
		Creature rat = p.Spawn(1, p.At(3, 2), true);
		Creature blocker = p.Spawn(1, p.At(1, 2), false);
		// The path to the friend shown before must not lead a held press on the enemy into a walk.
		p.Point(p.At(1, 2));
		p.Do("wait 0.1");
		p.Point(p.At(3, 2));
		p.Do("hold Mouse0", "wait 0.1", "release Mouse0", "wait 0.1");
		Assert.Contains("Can't see enemy!", p.Messages());
		// A blocked shot leaves the hero still acting, so the turn isn't spent.
		Assert.True(p.Hero.acting);

		CreatureMgr.i.RemoveCreature(blocker, true);
		p.Do("wait 0.1");
		// Once the blocker is gone, the line of sight is drawn to the target.
		Assert.NotEqual(Vector3.zero, CreatureMgr.i.lineOfSight.positions[1]);
		int health = rat.saveData.health;
		p.Do("click", "wait 0.5");
		Assert.Contains(Object.FindObjectsOfType(typeof(Fire)), f => f != null);
		p.Do("wait 1");
		Assert.True(rat.saveData.health < health || p.Messages().Exists(m => m == "missed" || m == "no effect"));
	}

	[Fact]
	public void MagicMissileWithoutManaSaysSo()
	{
		Player p = Player.Ready(5);
		p.Place(p.Hero, p.At(0, 2));
		p.Hero.Equip(ItemMgr.i.CreateItem(4, p.Hero, 1));
		p.Hero.saveData.mana = 0;
		p.Spawn(1, p.At(3, 2), true);
		p.Point(p.At(3, 2));
		p.Do("click", "wait 1.5");
		Assert.Contains("Not enough mana!", p.Messages());
	}

	[Fact]
	public void TalkingShowsTheStoryText()
	{
		Player p = Player.Ready(6);
		p.Place(p.Hero, p.At(0, 2));
		Creature hermit = p.Spawn(5, p.At(1, 2), false);
		// Story index 0 selects the first entry of the story contents.
		hermit.saveData.storyIndex = 0;
		p.ClickOn(p.At(1, 2));
		p.Do("wait 1");
		Assert.Equal(CardMgr.i.story.contents[0].text, GameMgr.i.currentText);
		p.Press("Close");
		Assert.Equal(string.Empty, GameMgr.i.currentText);
	}

	[Fact]
	public void RestPassesTheTurn()
	{
		Player p = Player.Ready(7);
		p.Do("key R");
		Assert.Contains("Wait a turn ...", p.Messages());
		Assert.False(p.Hero.acting);
		p.WaitForTurn();
		// The (R)est button passes the turn just as the R key does.
		p.Press("(R)est");
		Assert.False(p.Hero.acting);
	}
}
