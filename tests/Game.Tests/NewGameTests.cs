/*
 * Starts at the menu without the NewGame helper and checks the first card, the starting kit and
 * the save that Start! produces.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class NewGameTests
{
	[Fact]
	public void StartBuildsTheFirstCardWithTheHeroAndSaves()
	{
		Player p = new Player(1);
		Assert.NotNull(p.Control("Start!"));
		p.Press("Start!");
		p.Do("wait 2");
		Assert.Contains("Dungeon Level 1 reached:\nThe Old Mine", p.Messages());
		p.Do("wait 1");
		Assert.Single(CardMgr.i.cards);
		Card card = CardMgr.i.cards[new Position(0, 0)];
		Assert.Equal("Dwarf", p.Hero.name);
		Assert.Contains(p.Hero.parentTile.neighbours, t => t != null && t.hasDecoration);
		Assert.Same(ItemMgr.i.itemTemplates[0], p.Hero.currentWeapon.template);
		Assert.Contains(p.Hero.currentArmour, a => a != null && a.template == ItemMgr.i.itemTemplates[10]);
		// The starting kit is templates 0, 10, 15 and 18, counting the equipped sword and armour.
		Assert.Equal(new[] { 0, 10, 15, 18 }, p.Hero.inventory.items.Select(i => ItemMgr.i.itemTemplates.IndexOf(i.template)).OrderBy(i => i));
		Assert.Equal(3, card.tiles.Sum(t => t.GetItemCount()));
		// Floor items rest at their tile's world z.
		Assert.All(card.tiles.Where(t => t.items != null), t => Assert.Equal(t.worldPos.z, t.items[0].gameObject.transform.position.z, 3));
		Assert.True(PlayerPrefs.HasKey("pitmanSave"));
		Assert.NotNull(p.Control("OK!"));
		p.Do("key H");
		Assert.Null(p.Control("OK!"));
	}
}
