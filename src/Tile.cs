using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One square of a card. Neighbours run 0 towards +z, 1 +x, 2 -z, 3 -x, across card borders too,
/// and are null at the board's edge.
/// </summary>
public class Tile {
	public TileType type;
	/// <summary>
	/// The place in the card as the card lies now: x from the card's -x edge, y from its +z edge.
	/// </summary>
	public Position position;
	public Card parentCard;
	public Tile[] neighbours = new Tile[4];
	public float height;
	/// <summary>
	/// The centre of the top face on the card as its template lies, before the card's turn.
	/// </summary>
	public Vector3 localPos;
	public Creature creature;
	public UsableDecoration usableDecoration;
	public bool hasDecoration;
	public bool noDecoArea;
	/// <summary>
	/// Null when empty.
	/// </summary>
	public List<Item> items;

	public Position absPosition {
		get { return new Position(parentCard.position.x * CardMgr.i.cardSize + position.x, parentCard.position.y * CardMgr.i.cardSize - position.y); }
	}

	/// <summary>
	/// The centre of the top face in the world, following the card's transform.
	/// </summary>
	public Vector3 worldPos {
		get { return parentCard.transform.position + Quaternion.Euler(0, parentCard.transform.eulerAngles.y, 0) * localPos; }
	}

	public bool IsOccupied() {
		return creature != null || hasDecoration;
	}

	public int GetItemCount() {
		return items == null ? 0 : items.Count;
	}

	/// <summary>
	/// The item lies here and shows as its object, stacked on the others.
	/// </summary>
	public void AddItem(Item item) {
		if (items == null) items = new List<Item>();
		items.Add(item);
		item.parentTile = this;
		if (item.gameObject == null) ItemMgr.i.CreateObjectForItem(item);
		item.gameObject.transform.parent = parentCard.transform;
		StackItems();
	}

	public void RemoveItem(Item item) {
		if (items == null || !items.Remove(item)) return;
		item.parentTile = null;
		if (item.gameObject != null) Object.Destroy(item.gameObject);
		item.gameObject = null;
		if (items.Count == 0) items = null;
		StackItems();
	}

	void StackItems() {
		for (int n = 0; items != null && n < items.Count; n++) {
			items[n].gameObject.transform.position = worldPos + Vector3.up * ItemMgr.i.itemObjectHeight * n;
		}
	}

	public Tile GetRandomFloorNeighbour(bool free) {
		return PickRandom(neighbours, t => t != null && t.type == TileType.Floor && !(free && t.IsOccupied()));
	}

	/// <summary>
	/// A random tile of those that match; null if none does.
	/// </summary>
	public static Tile PickRandom(Tile[] tiles, System.Predicate<Tile> match) {
		Tile[] found = System.Array.FindAll(tiles, match);
		return found.Length > 0 ? found[Random.Range(0, found.Length)] : null;
	}
}
