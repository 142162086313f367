using UnityEngine;

/// <summary>
/// A place on a card or on the board. A value: a copy changes without touching the original, and
/// equal positions are equal dictionary keys.
/// </summary>
public struct Position {
	public int x;
	public int y;

	public Position(int x, int y) {
		this.x = x;
		this.y = y;
	}

	public static int GetSqrDistance(Position a, Position b) {
		return (a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y);
	}

	/// <summary>
	/// The square root of the squared distance, truncated.
	/// </summary>
	public static int GetDistance(Position a, Position b) {
		return (int)Mathf.Sqrt(GetSqrDistance(a, b));
	}

	public static int GetSqrManhattanDistance(Position a, Position b) {
		int d = Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
		return d * d;
	}
}
