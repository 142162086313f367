/*
 * Plays whole games through the Player helper and checks what the game shows and what it saves.
 * Each test starts from its own seed and drives the game with console commands and presses on GUI
 * controls, which are found by their text. Short waits let frame-driven state settle before the
 * asserts read the shared singletons (CardMgr.i, GameSave.data, GUI.controls). Dungeon() renders
 * the visible state into one ordered text block, so the state before a save and after a reload can
 * be compared as plain strings.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class GameTests
{
	/// <summary>
	/// What a player sees of the dungeon: cards, creatures, items, decorations and the camera's turn.
	/// </summary>
	static string Dungeon()
	{
		StringBuilder sb = new StringBuilder();
		// The key x*100+y orders cards by x, then y, whatever order the dictionary enumerates in.
		// For example, card (0,1) gives 1 and sorts before card (1,0), which gives 100. This holds
		// while y stays between -99 and 99.
		foreach (Card c in CardMgr.i.cards.Values.OrderBy(c => c.position.x * 100 + c.position.y))
			sb.AppendFormat("card {0},{1} {2} {3}\n", c.position.x, c.position.y, c.rotation, c.template.tiles);
		// Creatures are written in manager order, unsorted, so the Continue comparison needs the
		// reload to rebuild them in the same order.
		foreach (Creature c in CreatureMgr.i.creatures)
			sb.AppendFormat("{0} {1} level {2} health {3} skills {4}\n", c.name, Player.Where(c.parentTile), c.saveData.level, c.saveData.health, string.Join(" ", c.skills));
		// Each line holds the full name, the tile or owner, the impact, and whether the item is
		// equipped. An example is "Short Sword 100% Dwarf 1 False". The lines are sorted as
		// strings, so item order in the manager doesn't matter.
		foreach (string item in ItemMgr.i.items.Select(i => string.Format("{0} {1} {2} {3}\n", i.GetName(9), i.parentTile != null ? Player.Where(i.parentTile) : i.parentInventory.parentCreature.name, i.impact, i.parentInventory != null && i.parentInventory.parentCreature.HasEquipped(i))).OrderBy(s => s))
			sb.Append(item);
		foreach (UsableDecoration d in DecorationMgr.i.usableDecos)
			sb.AppendFormat("{0} {1} {2}\n", d.name, Player.Where(d.parentTile), d.saveData.wasUsed);
		// Rounding to one decimal keeps small float drift in the camera angle from breaking the
		// string equality.
		sb.AppendFormat("camera {0:0.0}\n", GameSave.data.cameraRotation);
		return sb.ToString();
	}

	[Fact]
	public void ContinueBringsTheSavedDungeonBackAndShiftStartsAnew()
	{
		// Builds a varied state before saving: a second card, a used chest (template 4), a turned
		// camera, and a sword that is carried but not equipped.
		Player p = Player.Ready(31);
		p.ExploreNorth();
		p.WaitForTurn();
		p.UseDecoration(4);
		// Moving Mouse X while Mouse1 is held turns the camera, so the snapshot must not read
		// "camera 0.0".
		p.Do("wait 0.5", "hold Mouse1", "axis Mouse X 2", "wait 0.2", "release Mouse1", "axis Mouse X 0");
		p.WaitForTurn();
		// The sword is dropped and picked up again: carried, not equipped.
		p.Press("item 0");
		p.Do("wait 0.1");
		p.Press("drop");
		p.Do("wait 0.1");
		p.Press("item 0");
		p.Do("wait 0.1");
		// Resting hands the turn on, so the snapshot is taken at a settled turn of the hero.
		p.Do("key R");
		p.WaitForTurn();
		string saved = Dungeon();
		Assert.Contains("Chest", saved);
		Assert.DoesNotContain("camera 0.0", saved);

		// Loading with another seed means any restored state must come from the save, not from a
		// replay of the random sequence.
		p.Load(99);
		p.Press("Continue! (Hold Shift for Reset.)");
		p.Do("wait 0.5");
		Assert.Equal(saved, Dungeon());
		Assert.Contains("Short Sword 100% Dwarf 1 False", saved);
		// The camera rig's parent yaw must match the saved rotation to one decimal place.
		Assert.Equal(GameSave.data.cameraRotation, Camera.main.transform.parent.eulerAngles.y, 1);

		p.Load(99);
		// With Shift held, the same button resets instead: one card and the full 20 exploration
		// cards.
		p.Do("hold LeftShift");
		p.Press("Continue! (Hold Shift for Reset.)");
		p.Do("release LeftShift", "wait 3");
		Assert.Single(CardMgr.i.cards);
		Assert.Equal(20, GameSave.data.dungeonCards);
	}

	[Fact]
	public void DeathShowsTheTextAndStartsAgain()
	{
		Player p = Player.Ready(32);
		// A poison counter of 3 with impact 100 kills the 10-health hero on the next rest.
		p.Hero.saveData.poisonCounter = 3;
		p.Hero.saveData.poisonImpact = 100;
		p.Do("key R", "wait 3");
		// Unity's overloaded == reports a destroyed object as null, which Assert.Null wouldn't
		// see.
		Assert.True(p.Hero == null);
		// Quit on the death screen: the save holds no hero, so Continue starts a new game.
		p.Load(33);
		p.Press("Continue! (Hold Shift for Reset.)");
		p.Do("wait 3");
		p.Press("OK!");
		p.WaitForTurn();
		Assert.True(p.Hero.saveData.isControlledByPlayer);
		p.Hero.saveData.poisonCounter = 3;
		p.Hero.saveData.poisonImpact = 100;
		p.Do("key R", "wait 3");
		// The restart button appears only after a delay, together with the CONGRATULATIONS text.
		Assert.Null(p.Control("... or start again!"));
		p.Do("wait 2");
		Assert.Contains(GUI.controls, c => c.text.StartsWith("CONGRATULATIONS!"));
		p.Press("... or start again!");
		p.Do("wait 3");
		Assert.True(p.Hero != null);
		Assert.Equal(10, p.Hero.saveData.health);
	}

	[Fact]
	public void LevelUpAsksForAnAttributeAndThreeSkillPoints()
	{
		Player p = Player.Ready(33);
		// 8 experience is exactly level 1's threshold (the panel shows "XP: 0/8"), so this raises
		// the hero to level 2.
		p.Hero.GiveExperience(8);
		p.Do("wait 0.1");
		Assert.Equal(2, p.Hero.saveData.level);
		Assert.NotNull(p.Control("\nIncrease Str/Dex/Int and 3 Skills!\n\n\n\n\n\n\n"));
		int str = p.Hero.skills[0];
		p.Press("Strength");
		// Finish appears only after the third "+", when all three skill points are spent.
		p.Press("+");
		p.Press("+");
		Assert.Null(p.Control("Finish!"));
		p.Press("+");
		// Health is dropped to 1 to show that Finish sets health to the new skills[3], which is
		// 25.
		p.Hero.saveData.health = 1;
		p.Press("Finish!");
		p.Do("wait 0.1");
		Assert.Equal(str + 1, p.Hero.skills[0]);
		Assert.Equal(25, p.Hero.skills[3]);
		Assert.Equal(25, p.Hero.saveData.health);
		Assert.Equal(0, GameMgr.i.levelUp);
	}

	[Fact]
	public void TheCameraPansTurnsZoomsAndFollows()
	{
		Player p = Player.Ready(34);
		p.Do("axis Horizontal 1", "wait 0.5", "axis Horizontal 0");
		Assert.True(Camera.main.LookPoint().x > 1);
		// With Shift held, the same Horizontal axis turns the camera instead of panning it.
		p.Do("hold LeftShift", "axis Horizontal 1", "wait 0.2", "axis Horizontal 0", "release LeftShift");
		Assert.NotEqual(0, GameSave.data.cameraRotation);
		float distance = Camera.main.transform.localPosition.magnitude;
		p.Do("axis Mouse ScrollWheel 1", "axis Mouse ScrollWheel 0");
		Assert.True(Camera.main.transform.localPosition.magnitude < distance);

		// F locks the camera on the hero, so its look point must match the hero's x to two places.
		p.Do("key F", "wait 0.1");
		Assert.True(GameMgr.i.camIsLocked);
		Assert.NotEmpty(p.Messages());
		Assert.Equal(p.Hero.transform.position.x, Camera.main.LookPoint().x, 2);
		p.Press("(F)ree");
		Assert.False(GameMgr.i.camIsLocked);
	}

	[Fact]
	public void HelpAndMusicToggle()
	{
		Player p = Player.Ready(35);
		p.Do("key H");
		StringWriter output = new StringWriter();
		// The link button writes an "open URL" line to standard output. It is captured here, and
		// the console is restored before the assert.
		System.IO.TextWriter console = System.Console.Out;
		System.Console.SetOut(output);
		// The link is the first button with empty text.
		p.Press(GUI.controls.Find(c => c.kind == "Button" && c.text == string.Empty));
		System.Console.SetOut(console);
		Assert.Contains("open URL http://www.studio.example", output.ToString());
		p.Press("OK!");
		Assert.False(GameMgr.i.help);

		// M fades the music to 0 within a second; pressing it again fades back to 0.5 within 1.5
		// seconds.
		p.Do("key M", "wait 1");
		Assert.Equal(0, GameMgr.i.audioSource.volume);
		p.Do("key M", "wait 1.5");
		Assert.Equal(0.5f, GameMgr.i.audioSource.volume);
	}

	[Fact]
	public void ThePanelsShowTheHerosState()
	{
		Player p = Player.Ready(36);
		Assert.NotNull(p.Control("Dungeon Level: 1 | Exploration Cards: 20"));
		Assert.NotNull(p.Control("Level 1\nXP: 0/8\nH: 10/10\nM: 10/10\n"));
		Assert.NotNull(p.Control("Block: 1(+" + p.Hero.ArmourPower() + ")\nSpeed: 2\nDodge: 1\n"));
		p.Hero.saveData.health = 5;
		p.Hero.saveData.poisonCounter = 2;
		p.Hero.saveData.full = 30;
		p.Do("wait 0.1");
		// At 5 of 10 health, the health bar is 80 wide.
		Assert.Equal(80, GUI.controls.Find(c => c.text == "health").rect.width, 1);
		Assert.NotNull(p.Control("poisened!\n\n\nhungry"));

		p.Hero.saveData.poisonCounter = 0;
		p.Hero.saveData.full = 0;
		// With food at 0, hunger costs 3 health on a turn (5 to 2). Up to four rests allow for
		// turns that pass without that loss.
		for (int n = 0; n < 4 && p.Hero.saveData.health == 5; n++)
		{
			p.Do("key R");
			p.WaitForTurn();
		}
		Assert.Equal(2, p.Hero.saveData.health);
	}

	[Fact]
	public void MessagesRiseFadeAndGo()
	{
		Player p = Player.Ready(37);
		p.Do("key R");
		// Picks the rest message out by its content, since other messages may be on screen.
		ShortMessage message = (ShortMessage)Object.FindObjectsOfType(typeof(ShortMessage)).First(m => ((ShortMessage)m).content == "Wait a turn ...");
		p.Do("wait 0.1");
		Assert.Equal("Wait a turn ...", message.guiText.text);
		p.Do("wait 1");
		Assert.True(message.material.color.a < 1);
		p.Do("wait 0.5");
		Assert.True(message == null);
	}
}
