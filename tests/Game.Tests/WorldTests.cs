/*
 * Uses world features through Player.UseDecoration, which puts a decoration of a template on a
 * free corner, places the hero beside it and clicks it. Templates 2 and 3 are fountains, 4 a
 * chest, 5 a ladder and 6 the end. StoryTests extends the level card by card while the exploration
 * cards run out and checks that the story's hermit, diary and ladder each arrive exactly once,
 * even across a reload.
 */
using UnityEngine;
using Xunit;

public class WorldTests
{
	[Fact]
	public void FountainsRestoreHealthAndMana()
	{
		Player p = Player.Ready(11);
		p.Hero.saveData.health = 2;
		p.Hero.saveData.mana = 1;
		p.UseDecoration(2);
		// Each fountain restores 5: health goes from 2 to 7, and mana from 1 to 6.
		Assert.Equal(7, p.Hero.saveData.health);
		p.WaitForTurn();
		p.UseDecoration(3);
		Assert.Equal(6, p.Hero.saveData.mana);
	}

	[Fact]
	public void AChestDropsItemsOnceThenIsEmpty()
	{
		Player p = Player.Ready(12);
		int before = ItemMgr.i.items.Count;
		UsableDecoration chest = p.UseDecoration(4);
		// The chest drops at least two items once. A second click only says "Empty!".
		Assert.True(ItemMgr.i.items.Count >= before + 2);
		Assert.True(chest.saveData.wasUsed);
		p.WaitForTurn();
		int after = ItemMgr.i.items.Count;
		p.ClickOn(chest.parentTile);
		p.Do("wait 0.5");
		Assert.Contains("Empty!", p.Messages());
		Assert.Equal(after, ItemMgr.i.items.Count);
	}

	[Fact]
	public void TheLadderTakesTheHeroAndInventoryDown()
	{
		Player p = Player.Ready(13);
		int carried = p.Hero.inventory.GetCount();
		p.UseDecoration(5);
		p.Do("wait 3");
		Assert.Equal(2, GameSave.data.dungeonLevel);
		Assert.Equal("The Deep Halls", CardMgr.i.nameOfLevel);
		// The new level starts with one card, the hero kept first among creatures and standing on
		// it.
		Assert.Single(CardMgr.i.cards);
		Assert.Equal(carried, p.Hero.inventory.GetCount());
		Assert.Same(p.Hero, CreatureMgr.i.creatures[0]);
		Assert.Contains(CardMgr.i.cards[new Position(0, 0)].tiles, t => t == p.Hero.parentTile);
	}

	[Fact]
	public void TheEndShowsTheClosingTextAndGoesOn()
	{
		Player p = Player.Ready(14);
		p.UseDecoration(6);
		Assert.True(GameMgr.i.gameWon);
		Assert.Contains(GUI.controls, c => c.text.StartsWith("YOU TOUCH THE BAPTISTERY"));
		p.Press("HUH!?");
		p.Do("wait 3");
		Assert.False(GameMgr.i.gameWon);
		Assert.Equal(2, GameSave.data.dungeonLevel);
	}

	[Fact]
	public void AnArrowOnTheEdgeAddsACardUntilTheCardsRunOut()
	{
		Player p = Player.Ready(15);
		p.ExploreNorth();
		Assert.Equal(2, CardMgr.i.cards.Count);
		Assert.Equal(19, GameSave.data.dungeonCards);
		Card added = CardMgr.i.cards[new Position(0, 1)];
		// The added card's bottom-middle tile (2,4) is the +z neighbour of the opening (2,0).
		Assert.Same(added.rotatedTiles[2 + 5 * 4], p.At(2, 0).neighbours[0]);

		p.WaitForTurn();
		p.Place(p.Hero, p.At(4, 2));
		p.Do("key R");
		p.WaitForTurn();
		GameSave.data.dungeonCards = 0;
		// The point 3.75 0 is the arrow beyond the east opening (4,2); with no cards left it is
		// refused.
		p.Do("point 3.75 0", "click", "wait 0.2");
		Assert.Contains("Further exploration\nnot possible!", p.Messages());
		Assert.Equal(2, CardMgr.i.cards.Count);
	}
}

public class StoryTests
{
	[Fact]
	public void TheLastExplorationCardsCarryTheStoryAndTheLadder()
	{
		Player p = Player.Ready(16);
		GameSave.data.dungeonCards = 3;
		Card first = CardMgr.i.cards[new Position(0, 0)];
		for (int side = 0; side < 3; side++)
		{
			// Each call adds a card on one side of the first card. The fourth call fails once the
			// three cards are spent.
			Assert.True(GameMgr.i.ExtentLevel(first, side, 2));
			p.Do("wait 2.5");
			// Continued after the first card, the story goes on with the slots not yet placed.
			if (side == 0)
			{
				GameSave.Save();
				p.Load(16);
				p.Press("Continue! (Hold Shift for Reset.)");
				p.Do("wait 0.5");
				first = CardMgr.i.cards[new Position(0, 0)];
			}
		}
		Assert.False(GameMgr.i.ExtentLevel(first, 3, 2));
		// Each story piece exists exactly once, and the ladder sits on an important card.
		Assert.Single(CreatureMgr.i.creatures, c => c.name == "Old Hermit" && !c.saveData.hostile);
		Assert.Single(ItemMgr.i.items, i => i.GetName(0) == "Miner's Diary");
		Assert.Single(DecorationMgr.i.usableDecos, d => d.template.type == DecorationType.Ladder && d.parentTile.parentCard.isImportant);
	}
}
