/// <summary>
/// In a card template '.' ',' ':' ';' are Floor, 'O' is Abyss, 'X' (wall) is Void, any other
/// character None.
/// </summary>
public enum TileType {
	None,
	Floor,
	Abyss,
	Void
}
