/*
 * Provides shared static utilities. NormalizeProbabilites turns integer weights into a cumulative
 * table, and GetRandomIndex draws an index from that table. FindPath runs A* over the four
 * neighbours of each Tile, using Node to record cost and parent. The other helpers set a layer on
 * a whole GameObject subtree, destroy the topmost ancestor of a transform, and append quad UVs and
 * vertices four corners at a time for card meshes.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A* bookkeeping, where F is G + H and the parent chain is walked backwards to rebuild the
/// finished path.
/// </summary>
public class Node
{
	public Node parent;
	public Tile tile;
	public int F;
	public int G;
	public int H;
	
	public Node(Tile tile)
	{
		this.tile = tile;
	}
	
	public Node(Tile tile, Node parent, int F, int G, int H)
	{
		this.tile = tile;
		this.parent = parent;
		this.F = F;
		this.G = G;
		this.H = H;
	}
}

class Helpers
{
	public static string[] linesSplitter = new string[] {"\n"};
	public static string[] spaceSplitter = new string[] {" ", "\t", "\r"};
	public static string[] quoteSplitter = new string[] {"\""};
	
	/// <summary>
	/// Expects an ascending cumulative table that ends at 1, as NormalizeProbabilites produces. It
	/// returns the first index whose value reaches the roll. For example, with [0.2, 0.5, 1] a roll
	/// of 0.3 gives 1. If no entry reaches the roll, the result is probabilites.Length.
	/// </summary>
	public static int GetRandomIndex(float[] probabilites)
	{
		float rand = Random.value;
		int i;
		for(i = 0; i < probabilites.Length; i++)
		{
			if(rand <= probabilites[i])
			{
				break;
			}
		}
		
		return i;
	}
	
	/// <summary>
	/// Example: weights [1, 3, 4] have a sum of 8, which gives [0.125, 0.375, 0.5] and then the
	/// running sums [0.125, 0.5, 1]. An empty array throws at the final assignment.
	/// </summary>
	public static float[] NormalizeProbabilites(int[] probabilities)
	{
		float sum = 0f;
		float[] normalized = new float[probabilities.Length];
		
		for(int i = 0; i < probabilities.Length; i++)
		{
			sum += probabilities[i];
		}
		
		for(int i = 0; i < probabilities.Length; i++)
		{
			normalized[i] = probabilities[i] / sum;
		}

		for (int i = 1; i < probabilities.Length; i++)
		{
			normalized[i] += normalized[i - 1];
		}
		
		// Forcing the last entry to exactly 1 keeps float rounding from leaving it below
		// Random.value, which can be 1. The roll then always lands inside the array.
		normalized[probabilities.Length - 1] = 1f;
		
		return normalized;
	}

	/// <summary>
	/// The returned path runs from A at index 0 to B at the last index. The result is false with a
	/// null path when A equals B or when the open list runs out.
	/// </summary>
	public static bool FindPath(Tile A, Tile B, out Tile[] path, bool lastMayBeOccupied, bool flying)
	{
		if(A == B)
		{
			path = null;
			return false;
		}

		path = null;
		List<Node> NotProcessed = new List<Node>();
		List<Node> Processed = new List<Node>();
		Node current = null;
		
		NotProcessed.Add(new Node(A));
		
		while(true)
		{
			if(NotProcessed.Count == 0)
			{
				return false;
			}
			
			// NotProcessed is re-sorted by ascending F after every insertion, so index 0 is the
			// open node with the lowest F.
			current = NotProcessed[0];
			NotProcessed.Remove(current);
			Processed.Add(current);
			
			if(current.tile == B)
			{
				// Counts the nodes on the parent chain. For A to X to B, the loop visits X, then
				// A, then null, so steps is 3 and the path has three tiles.
				int steps = 0;
				Node n = current;
				do
				{
					n = n.parent;
					steps++;
				} while(n != null);
				
				path = new Tile[steps];
				
				for(int i=0; i<steps; i++)
				{
					path[steps-i-1] = current.tile;
					current = current.parent;
				}

				return true;
			}
			
			
			for(int j=0; j<4; j++)
			{
				Tile tNeighbour = current.tile.neighbours[j];
				// When lastMayBeOccupied is set, the target B skips the passability test entirely.
				// Otherwise, walkers need a Floor tile and flyers any tile that is not Void.
				// Because of operator precedence, an occupied tile is rejected in both cases.
				if(tNeighbour == B && lastMayBeOccupied)
				{
					
				}
				else if(tNeighbour == null || (!flying && tNeighbour.type != TileType.Floor || (flying && tNeighbour.type == TileType.Void || tNeighbour.IsOccupied()))) 
					continue;
				
				if(Processed.Find(n => n.tile == tNeighbour) != null)
					continue;
				
				// G is the cost from the start: the current node's G plus this step.
				int tentativeG = current.G + Position.GetSqrDistance(current.tile.absPosition, tNeighbour.absPosition);
				
				Node nNeighbour = NotProcessed.Find(n => n.tile == tNeighbour);
				if(nNeighbour == null)
				{
					int H = Position.GetSqrManhattanDistance(tNeighbour.absPosition, B.absPosition);
					int newF = tentativeG + H;
					Node neighbour = new Node(tNeighbour, current, newF, tentativeG, H);
					NotProcessed.Add(neighbour);
					NotProcessed.Sort((a, b) => { return a.F - b.F; });
				} 
				else
				{
					if(tentativeG < nNeighbour.G)
					{
						nNeighbour.G = tentativeG;
						nNeighbour.F = tentativeG + nNeighbour.H;
						nNeighbour.parent = current;
					}
				}
			}
			
		}
	}

	/// <summary>
	/// Recurses into the children first and then sets the layer on the object itself, so the whole
	/// subtree ends up on the layer.
	/// </summary>
	public static void SetLayer(GameObject go, int layer)
	{
		for(int i = 0; i < go.transform.childCount; i++)
		{
			GameObject child = go.transform.GetChild(i).gameObject;
			SetLayer(child, layer);
		}

		go.layer = layer;
	}
	
	/// <summary>
	/// Climbs to the topmost ancestor and destroys that object, which takes the whole hierarchy
	/// containing t with it.
	/// </summary>
	public static void DestroyRoot(Transform t)
	{
		if(t.parent != null)
		{
			DestroyRoot(t.parent);
		}
		else
		{
			GameObject.Destroy(t.gameObject);
		}
	}

	public static class Cards
	{
		/// <summary>
		/// Corner order is (xMax,yMax), (xMax,yMin), (xMin,yMin), (xMin,yMax), which matches the y
		/// and z cases of AddVertices.
		/// </summary>
		public static void AddUVs(ref List<Vector2> uv, Rect r)
		{
			uv.Add(new Vector2(r.xMax, r.yMax));
			uv.Add(new Vector2(r.xMax, r.yMin));
			uv.Add(new Vector2(r.xMin, r.yMin));
			uv.Add(new Vector2(r.xMin, r.yMax));
		}
		
		public static void AddRandomUVs(ref List<Vector2> uv, Rect r0, Rect r1, Rect r2, Rect r3)
		{
			// Random.Range with ints excludes 10, so rand is 0 to 9. That gives r0 a 50% chance,
			// r1 30%, and r2 and r3 10% each.
			int rand = Random.Range(0, 10);
			if(rand < 5)
				AddUVs(ref uv, r0);
			else if(rand < 8)
				AddUVs(ref uv, r1);
			else if(rand == 8)
				AddUVs(ref uv, r2);
			else if(rand == 9)
				AddUVs(ref uv, r3);
		}
		
		/// <summary>
		/// Uses the same 50/30/10/10 weights as the overload above and reads rs[0] to rs[3], so the
		/// array needs at least four rects.
		/// </summary>
		public static void AddRandomUVs(ref List<Vector2> uv, ref Rect[] rs)
		{
			int rand = Random.Range(0, 10);
			if(rand < 5)
				AddUVs(ref uv, rs[0]);
			else if(rand < 8)
				AddUVs(ref uv, rs[1]);
			else if(rand == 8)
				AddUVs(ref uv, rs[2]);
			else if(rand == 9)
				AddUVs(ref uv, rs[3]);
		}
		
		/// <summary>
		/// axis picks the coordinate fixed at val, and the rect supplies the other two. Any other
		/// axis string adds no vertices. The "x" case starts at (xMax,yMin), so its corners are
		/// paired with AddUVs shifted by one corner.
		/// </summary>
		public static void AddVertices(ref List<Vector3> verts, string axis, float val, Rect r)
		{
			switch(axis)
			{
			case "x":
				verts.Add(new Vector3(val, r.xMax, r.yMin));
				verts.Add(new Vector3(val, r.xMin, r.yMin));
				verts.Add(new Vector3(val, r.xMin, r.yMax));
				verts.Add(new Vector3(val, r.xMax, r.yMax));
				break;
			case "y":
				verts.Add(new Vector3(r.xMax, val, r.yMax));
				verts.Add(new Vector3(r.xMax, val, r.yMin));
				verts.Add(new Vector3(r.xMin, val, r.yMin));
				verts.Add(new Vector3(r.xMin, val, r.yMax));
				break;
			case "z":
				verts.Add(new Vector3(r.xMax, r.yMax, val));
				verts.Add(new Vector3(r.xMax, r.yMin, val));
				verts.Add(new Vector3(r.xMin, r.yMin, val));
				verts.Add(new Vector3(r.xMin, r.yMax, val));
				break;
			}
		}
	}
}
