/*
 * Tests item actions through the inventory GUI. Use() creates an item of a template in the hero's
 * inventory, presses its icon and then the verb, waiting 0.1 seconds after each step so the
 * controls are rebuilt. The template indices stand for the kinds the asserts show: 15 is food, 18
 * a light, 20 a book, 21 a map, 11 a healing potion, 19 invisibility, 14 a magic shield, 13
 * poison, and 16 and 17 the card-destroying and card-rotating spells.
 */
using UnityEngine;
using Xunit;

public class ItemTests
{
	/// <summary>
	/// Gives the hero an item of the template, selects its icon and presses the verb.
	/// </summary>
	static Item Use(Player p, int template, string verb)
	{
		Item item = ItemMgr.i.CreateItem(template, p.Hero, 1);
		p.Do("wait 0.1");
		// An icon's text is "item " plus its template index, which is how Press finds it.
		p.Press("item " + template);
		p.Do("wait 0.1");
		p.Press(verb);
		p.Do("wait 0.1");
		return item;
	}

	[Fact]
	public void FloorItemsArePickedUpUntilTooHeavyAndDroppedUntilNoRoom()
	{
		Player p = Player.Ready(21);
		Item map = ItemMgr.i.CreateItem(21, p.Hero.parentTile, 1);
		p.Do("wait 0.1");
		Assert.NotNull(p.Control("Items on floor:"));
		// Pressing a floor icon picks the item up, so it leaves its tile.
		p.Press("item 21");
		Assert.Contains(map, p.Hero.inventory.items);
		Assert.Null(map.parentTile);

		// Fills the inventory to InventoryMax with food, so the next pickup is refused with "Too
		// heavy!".
		while (p.Hero.inventory.GetCount() < SkillCalculations.InventoryMax(p.Hero.skills))
			ItemMgr.i.CreateItem(15, p.Hero, 1);
		ItemMgr.i.CreateItem(20, p.Hero.parentTile, 1);
		p.Do("wait 0.1");
		p.Press("item 20");
		p.Do("wait 0.1");
		Assert.Contains("Too heavy!", p.Messages());

		p.Press("item 21");
		p.Do("wait 0.1");
		// The selected item shows its name at the hero's skills[2] and its verbs.
		Assert.NotNull(p.Control(map.GetName(p.Hero.skills[2])));
		Assert.NotNull(p.Control("use"));
		p.Press("drop");
		Assert.Same(p.Hero.parentTile, map.parentTile);

		// A tile holding 5 items is full, so dropping food onto it gives "No room!".
		while (p.Hero.parentTile.GetItemCount() < 5)
			ItemMgr.i.CreateItem(20, p.Hero.parentTile, 1);
		p.Do("wait 0.1");
		p.Press("item 15");
		p.Do("wait 0.1");
		p.Press("drop");
		p.Do("wait 0.1");
		Assert.Contains("No room!", p.Messages());
	}

	[Fact]
	public void WeaponsAndArmourEquipIntoTheirSlots()
	{
		Player p = Player.Ready(22);
		Item mace = Use(p, 1, "equip");
		Assert.Same(mace, p.Hero.currentWeapon);
		Item boots = Use(p, 8, "equip");
		Assert.Same(boots, p.Hero.currentArmour[(int)ArmourType.Boots]);
		// The filled slots plus one equal 3: the starting armour and the boots make 2 filled
		// slots.
		Assert.Equal(3, p.Hero.currentArmour.Length - System.Array.FindAll(p.Hero.currentArmour, a => a == null).Length + 1);
		p.Press("item 8");
		p.Do("wait 0.1");
		p.Press("unequip");
		Assert.Null(p.Hero.currentArmour[(int)ArmourType.Boots]);
	}

	[Fact]
	public void FoodLightBookAndMapWork()
	{
		Player p = Player.Ready(23);
		p.Hero.saveData.full = 40;
		int carried = p.Hero.inventory.GetCount();
		Use(p, 15, "consume");
		// Food raises fullness from 40 to 60. Since it is eaten, the count returns to what it was
		// before Use added it.
		Assert.Equal(60, p.Hero.saveData.full);
		Assert.Equal(carried, p.Hero.inventory.GetCount());

		Use(p, 18, "light");
		Assert.Equal(15, p.Hero.GetComponentInChildren<Light>().range);
		Assert.Equal(150, p.Hero.saveData.lightCounter);

		Use(p, 20, "read");
		Assert.NotEqual(string.Empty, GameMgr.i.currentText);
		p.Press("Close");

		Use(p, 21, "use");
		// The map adds 3 exploration cards: 20 becomes 23.
		Assert.Equal(23, GameSave.data.dungeonCards);
		Assert.Contains("3 Exploration Cards", GameMgr.i.currentText);
	}

	[Fact]
	public void PotionsScrollsAndRunesCastTheirEffects()
	{
		Player p = Player.Ready(24);
		p.Hero.saveData.health = 1;
		Use(p, 11, "use");
		Assert.True(p.Hero.saveData.health > 1);

		Use(p, 19, "use");
		Assert.True(p.Hero.saveData.invisibilityCounter > 0);
		Assert.NotNull(p.Hero.invisibilityEffect);

		int mana = p.Hero.saveData.mana;
		Item shield = Use(p, 14, "use");
		Assert.Equal(mana - SkillCalculations.ManaNeed(p.Hero.skills, shield), p.Hero.saveData.mana);
		Assert.True(p.Hero.saveData.magicShieldCounter > 0);

		// The hero stands at the left of the middle row and the rat two tiles east, so the poison
		// must reach across a gap.
		p.Place(p.Hero, p.At(0, 2));
		Creature rat = p.Spawn(1, p.At(2, 2), true);
		Use(p, 13, "use");
		Assert.True(rat.saveData.poisonCounter > 0);
		Assert.True(p.Hero.saveData.poisonCounter <= 0);
	}

	[Fact]
	public void CardSpellsDestroyOrTurnAPickedCard()
	{
		Player p = Player.Ready(25);
		// Makes a second card east of the first. Its save entry is the one with x == 1, and its
		// centre lies at world x 5, the target of "point 5 1".
		Card card = CardMgr.i.CreateCard(1, 1, 0, 0);
		Use(p, 17, "use");
		Assert.Equal("PICK A CARD TO ROTATE IT!", p.Control("PICK A CARD TO ROTATE IT!").text);
		p.Do("point 5 1", "click", "wait 2");
		Assert.NotEqual(0, card.rotation);
		Assert.Equal(card.rotation, GameSave.data.cards.Find(c => c.x == 1).rotation);
		Assert.False(CardMgr.i.isPicking);

		p.WaitForTurn();
		// An important card survives the destroy spell, so the count stays at 2.
		card.isImportant = true;
		Use(p, 16, "use");
		Assert.NotNull(p.Control("PICK A CARD TO DESTROY IT!"));
		p.Do("point 5 1", "click", "wait 2");
		Assert.Equal(2, CardMgr.i.cards.Count);

		p.WaitForTurn();
		card.isImportant = false;
		// The refused attempt left the scroll in the inventory, so it can be used again.
		p.Press("item 16");
		p.Do("wait 0.1");
		p.Press("use");
		p.Do("point 5 1", "click", "wait 2");
		Assert.Single(CardMgr.i.cards);
		Assert.True(card == null);
		// Destroying the card clears the link from the first card's east-edge tile (4,2) in
		// direction 1, the +x side.
		Assert.Null(p.At(4, 2).neighbours[1]);
	}
}
