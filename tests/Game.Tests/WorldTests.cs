using UnityEngine;
using Xunit;

public class WorldTests
{
	static Player Ready(int seed)
	{
		Player p = new Player(seed);
		p.NewGame();
		p.WaitForTurn();
		return p;
	}

	/// <summary>
	/// Puts a decoration of the template on a free corner of the first card, with the hero next to
	/// it, and clicks it.
	/// </summary>
	static UsableDecoration Use(Player p, int template)
	{
		Tile corner = CardMgr.i.cards[new Position(0, 0)].GetRandomFreeTile(true);
		DecorationMgr.i.CreateDecoration(template, corner);
		p.Place(p.Hero, corner.GetRandomFloorNeighbour(true));
		p.ClickOn(corner);
		p.Do("wait 0.5");
		return corner.usableDecoration;
	}

	[Fact]
	public void FountainsRestoreHealthAndMana()
	{
		Player p = Ready(11);
		p.Hero.saveData.health = 2;
		p.Hero.saveData.mana = 1;
		Use(p, 2);
		Assert.Equal(7, p.Hero.saveData.health);
		p.WaitForTurn();
		Use(p, 3);
		Assert.Equal(6, p.Hero.saveData.mana);
	}

	[Fact]
	public void AChestDropsItemsOnceThenIsEmpty()
	{
		Player p = Ready(12);
		int before = ItemMgr.i.items.Count;
		UsableDecoration chest = Use(p, 4);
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
		Player p = Ready(13);
		int carried = p.Hero.inventory.GetCount();
		Use(p, 5);
		p.Do("wait 3");
		Assert.Equal(2, GameSave.data.dungeonLevel);
		Assert.Equal("The Deep Halls", CardMgr.i.nameOfLevel);
		Assert.Single(CardMgr.i.cards);
		Assert.Equal(carried, p.Hero.inventory.GetCount());
		Assert.Same(p.Hero, CreatureMgr.i.creatures[0]);
		Assert.Contains(CardMgr.i.cards[new Position(0, 0)].tiles, t => t == p.Hero.parentTile);
	}

	[Fact]
	public void TheEndShowsTheClosingTextAndGoesOn()
	{
		Player p = Ready(14);
		Use(p, 6);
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
		Player p = Ready(15);
		p.Place(p.Hero, p.At(2, 0));
		p.Do("key R");
		p.WaitForTurn();
		p.Do("point 0 3.75", "wait 0.1", "click", "wait 3");
		Assert.Equal(2, CardMgr.i.cards.Count);
		Assert.Equal(19, GameSave.data.dungeonCards);
		Card added = CardMgr.i.cards[new Position(0, 1)];
		Assert.Same(added.rotatedTiles[2 + 5 * 4], p.At(2, 0).neighbours[0]);

		p.WaitForTurn();
		p.Place(p.Hero, p.At(4, 2));
		p.Do("key R");
		p.WaitForTurn();
		GameSave.data.dungeonCards = 0;
		p.Do("point 3.75 0", "wait 0.1", "click", "wait 0.2");
		Assert.Contains("Further exploration\nnot possible!", p.Messages());
		Assert.Equal(2, CardMgr.i.cards.Count);
	}
}

public class StoryTests
{
	[Fact]
	public void TheLastExplorationCardsCarryTheStoryAndTheLadder()
	{
		Player p = new Player(16);
		p.NewGame();
		p.WaitForTurn();
		GameSave.data.dungeonCards = 3;
		Card first = CardMgr.i.cards[new Position(0, 0)];
		for (int side = 0; side < 3; side++)
		{
			Assert.True(GameMgr.i.ExtentLevel(first, side, 2));
			p.Do("wait 2.5");
		}
		Assert.False(GameMgr.i.ExtentLevel(first, 3, 2));
		Assert.Contains(CreatureMgr.i.creatures, c => c.name == "Old Hermit" && !c.saveData.hostile);
		Assert.Contains(ItemMgr.i.items, i => i.GetName(0) == "Miner's Diary");
		Assert.Contains(DecorationMgr.i.usableDecos, d => d.template.type == DecorationType.Ladder && d.parentTile.parentCard.isImportant);
	}
}
