using UnityEngine;

/// <summary>
/// A square piece of the board. Tiles keep template order, as the mesh's top faces lie: tile k is
/// triangles 2k and 2k + 1. rotatedTiles are indexed x + cardSize * y by the tiles' positions as the
/// card lies now, the index that saves use. Sides run 0 towards +z (card y + 1), 1 +x, 2 -z, 3 -x.
/// </summary>
public class Card : MonoBehaviour {
	public Position position;
	/// <summary>
	/// Quarter turns about the up axis, 0 to 3.
	/// </summary>
	public int rotation;
	public CardTemplate template;
	public Tile[] tiles;
	public Tile[] rotatedTiles;
	public Card[] neighbours = new Card[4];
	public bool isImportant;

	static int[] sideX = { 0, 1, 0, -1 };
	static int[] sideY = { 1, 0, -1, 0 };

	public void Initialize(Position position, int rotation, CardTemplate template) {
		this.position = position;
		this.template = template;
		int size = CardMgr.i.cardSize;
		transform.position = new Vector3(position.x * size, 0, position.y * size);
		tiles = new Tile[size * size];
		for (int k = 0; k < tiles.Length; k++) {
			char c = template.tiles[k];
			Tile t = new Tile();
			t.parentCard = this;
			t.type = (c == '.' || c == ',' || c == ':' || c == ';') ? TileType.Floor : (c == 'O' ? TileType.Abyss : (c == 'X' ? TileType.Void : TileType.None));
			t.noDecoArea = (c == ',' || c == ';');
			t.height = CardMgr.i.GetTileTemplateHeight(c);
			// Rows run along -z and columns along +x, centred on the card, as the mesh lays them.
			t.localPos = new Vector3(k % size - (size - 1) / 2f, t.height, (size - 1) / 2f - k / size);
			tiles[k] = t;
		}
		SetRotation(rotation);
		UpdateNeighbours(false);
	}

	/// <summary>
	/// Turns the card to the given quarter turns and numbers its tiles as they lie then.
	/// </summary>
	void SetRotation(int rotation) {
		this.rotation = rotation;
		transform.eulerAngles = new Vector3(transform.eulerAngles.x, rotation * 90, transform.eulerAngles.z);
		int size = CardMgr.i.cardSize;
		rotatedTiles = new Tile[tiles.Length];
		foreach (Tile t in tiles) {
			Vector3 p = Quaternion.Euler(0, rotation * 90, 0) * t.localPos;
			t.position = new Position(Mathf.RoundToInt(p.x + (size - 1) / 2f), Mathf.RoundToInt((size - 1) / 2f - p.z));
			rotatedTiles[t.position.x + size * t.position.y] = t;
		}
	}

	/// <summary>
	/// Links this card and its tiles with the adjacent cards' (their edge tiles too), or unlinks
	/// them when removing.
	/// </summary>
	public void UpdateNeighbours(bool removing) {
		int size = CardMgr.i.cardSize;
		Card[] adjacent = new Card[4];
		for (int side = 0; side < 4; side++) {
			CardMgr.i.cards.TryGetValue(new Position(position.x + sideX[side], position.y + sideY[side]), out adjacent[side]);
			neighbours[side] = removing ? null : adjacent[side];
			if (adjacent[side] != null) adjacent[side].neighbours[(side + 2) % 4] = removing ? null : this;
		}
		foreach (Tile t in tiles) {
			for (int side = 0; side < 4; side++) {
				// A tile's y counts from the +z edge, so a step towards +z lowers it.
				int x = t.position.x + sideX[side];
				int y = t.position.y - sideY[side];
				bool inside = (x >= 0 && y >= 0 && x < size && y < size);
				Card owner = inside ? this : adjacent[side];
				Tile other = (owner == null) ? null : owner.rotatedTiles[(x + size) % size + size * ((y + size) % size)];
				t.neighbours[side] = removing ? null : other;
				if (!inside && other != null) other.neighbours[(side + 2) % 4] = removing ? null : t;
			}
		}
	}

	/// <summary>
	/// As Creature.Animate: a positive time drops the card in from above, a negative one flies it
	/// off, tumbling.
	/// </summary>
	public void Animate(float seconds) {
		if (seconds > 0f) {
			iTween.MoveFrom(gameObject, iTween.Hash("time", seconds, "position", transform.position + Vector3.up * 20f, "easetype", iTween.EaseType.easeOutCirc));
		} else {
			iTween.MoveTo(gameObject, iTween.Hash("time", -seconds, "position", transform.position + Vector3.up * 20f, "easetype", iTween.EaseType.easeInCirc));
			Vector3 to = 5f * new Vector3(Random.value * 360f - 180f, Random.value * 360f - 180f, Random.value * 360f - 180f);
			iTween.RotateTo(gameObject, iTween.Hash("time", -seconds, "rotation", to, "easetype", iTween.EaseType.linear));
		}
	}

	/// <summary>
	/// Turns the card with what stands on it, renumbers and relinks its tiles, and keeps the save in
	/// step: the card's rotation and the tile numbers of the records on it.
	/// </summary>
	public void Rotate(int quarterTurns) {
		int size = CardMgr.i.cardSize;
		UpdateNeighbours(true);
		int[] before = System.Array.ConvertAll(tiles, t => t.position.x + size * t.position.y);
		SetRotation((rotation + quarterTurns) % 4);
		int[] moved = new int[tiles.Length];
		for (int k = 0; k < tiles.Length; k++) moved[before[k]] = tiles[k].position.x + size * tiles[k].position.y;
		UpdateNeighbours(false);

		GameSave.data.cards.Find(c => c.x == position.x && c.y == position.y).rotation = rotation;
		foreach (GameSaveDataDecoration d in GameSave.data.decorations) {
			if (d.cardX != position.x || d.cardY != position.y) continue;
			d.tile = moved[d.tile];
			d.rotation = (d.rotation + quarterTurns) % 4;
		}
		foreach (GameSaveDataUsableDecoration d in GameSave.data.usableDecorations) {
			if (d.cardX != position.x || d.cardY != position.y) continue;
			d.tile = moved[d.tile];
			d.rotation = (d.rotation + quarterTurns) % 4;
		}
		foreach (GameSaveDataCreature c in GameSave.data.creatures) {
			if (c.cardX == position.x && c.cardY == position.y) c.tile = moved[c.tile];
		}
		foreach (GameSaveDataItem i in GameSave.data.items) {
			if (i.cardX == position.x && i.cardY == position.y && i.tile >= 0) i.tile = moved[i.tile];
		}
	}

	/// <summary>
	/// A random unoccupied floor tile, for a decoration also outside the no-decoration area; null if
	/// none.
	/// </summary>
	public Tile GetRandomFreeTile(bool forDecoration) {
		return Tile.PickRandom(tiles, t => t.type == TileType.Floor && !t.IsOccupied() && !(forDecoration && t.noDecoArea));
	}

	/// <summary>
	/// A random wall tile without a decoration; null if none.
	/// </summary>
	public Tile GetRandomWallTile() {
		return Tile.PickRandom(tiles, t => t.type == TileType.Void && !t.hasDecoration);
	}
}
