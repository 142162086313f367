/*
 * Builds and manages the square dungeon cards that make up a level. A level text asset is parsed
 * into header settings, spawn weights, story entries and tile-character templates. Each template
 * is turned lazily into one or more procedural meshes made of top quads, step and wall faces, edge
 * skirts and a bottom face, all drawn with one material. Placed cards live in a position-keyed
 * dictionary and are mirrored into GameSave unless a reload is replaying the save. ChangeToLevel
 * must run before any card is created, since it sets the material, heights and UV rects the mesh
 * builder reads; removal and the pick-a-card effects run as coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardMgr : MonoBehaviour {
	
	/// <summary>
	/// Singleton instance, set in Awake; other classes and PickCardCR reach the manager through it.
	/// </summary>
	public static CardMgr i;

	/// <summary>
	/// True only during ReloadData, so CreateCard does not write the replayed cards back into the
	/// save.
	/// </summary>
	private bool reloading = false;
	
	private Transform cardContainer;

	[System.NonSerialized]
	public int cardLayer;
	
	/// <summary>
	/// One level description per entry; ChangeToLevel wraps its level index over this array.
	/// </summary>
	public TextAsset[] cardTemplatesData;

	public Material[] materials; 
	private Material currentMaterial;

	/// <summary>
	/// Raw weights read from the level file, one per creature template; probabilitiesCreatures
	/// holds the result of Helpers.NormalizeProbabilites on them.
	/// </summary>
	private int[] probabilitiesCreaturesAbsolute;
	[System.NonSerialized]
	public float[] probabilitiesCreatures;
	private int[] probabilitiesDecorationsAbsolute;
	[System.NonSerialized]
	public float[] probabilitiesDecorations;

	/// <summary>
	/// Regions of the texture in UV space for tile tops, wall sides and step sides; AddRandomUVs
	/// picks one of them per face.
	/// </summary>
	private Rect[] floorUVRects;
	private Rect[] wallUVRects;
	private Rect[] floorStepUVRects;

	/// <summary>
	/// These four are rebuilt per level in ChangeToLevel because they depend on the current
	/// texture's width.
	/// </summary>
	private Rect blackFloorUVRect;
	private Rect abyssWallUVRect;
	private Rect abyssFloorUVRect;
	private Rect blackSubWallUVRect;

	[System.NonSerialized]
	public Card	focusedCard;
	[System.NonSerialized]
	public Card	oldFocusedCard;
	
	[System.NonSerialized]
	public int numOfCreaturesMin;
	[System.NonSerialized]
	public int numOfCreaturesMax;
	[System.NonSerialized]
	public int numOfDecorationsMin;
	[System.NonSerialized]
	public int numOfDecorationsMax;
	[System.NonSerialized]
	public int numOfItemsMin;
	[System.NonSerialized]
	public int numOfItemsMax;
	
	/// <summary>
	/// How many mesh variants each template caches; each variant is built separately and rolls its
	/// own random UVs.
	/// </summary>
	public	int	numberOfMeshesPerTemplate = 1;
	[System.NonSerialized]
	public	int			cardSize = -1;
	[System.NonSerialized]
	public	List<CardTemplate>		cardTemplates = new List<CardTemplate>();
	[System.NonSerialized]
	public	Dictionary<Position, Card>	cards = new Dictionary<Position, Card>();

	/// <summary>
	/// Heights used by GetTileTemplateHeight and the mesh builder; these defaults are replaced by
	/// the level file's first header line.
	/// </summary>
	private float maxHeight = 1.7f;
	private float minHeight = -0.8f;
	[System.NonSerialized]
	public float floorHeight = 0.2f;
	private float floorStepHeight = 0.4f;

	[System.NonSerialized]
	public bool isPicking = false;

	[System.NonSerialized]
	public string nameOfLevel = string.Empty;

	public Story story = new Story();

	void Awake () {
		i = this;

		// Other caches.
		cardLayer = 1 << LayerMask.NameToLayer("Level");
		// Floor tops come from the lower-left 0.5 by 0.5 block of the texture, walls from four
		// strips across the top half, and step sides from thin strips at u 0.5.
		floorUVRects = new[] {
			new Rect(0f, 0.25f, 0.25f, 0.25f),
			new Rect(0.25f, 0.25f, 0.25f, 0.25f),
			new Rect(0f, 0f, 0.25f, 0.25f),
			new Rect(0.25f, 0f, 0.25f, 0.25f) };
		wallUVRects = new[] {
			new Rect(0f, 0.5f, 0.25f, 0.5f),
			new Rect(0.25f, 0.5f, 0.25f, 0.5f),
			new Rect(0.5f, 0.5f, 0.25f, 0.5f),
			new Rect(0.75f, 0.5f, 0.25f, 0.5f) };
		floorStepUVRects = new[] {
			new Rect(0.500f, 0.375f, 0.25f, 0.0625f),
			new Rect(0.500f, 0.4375f, 0.25f, 0.0625f),
			new Rect(0.500f, 0.4375f, 0.25f, 0.0625f),
			new Rect(0.500f, 0.4375f, 0.25f, 0.0625f) };

		// Create Card container.
		cardContainer = new GameObject("_ CARDS").transform;
		// The container itself is put on the Ignore Raycast layer; each card sets its own layer to
		// "Level" in CreateCard.
		cardContainer.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
	}

	public void ChangeToLevel(int i) {
		while (i >= cardTemplatesData.Length) i -= cardTemplatesData.Length;
		// Must run first: it sets currentMaterial, whose texture width the insets below read.
		InitializeCardTemplates(cardTemplatesData[i]);
		// Insets each rect by one texel per side, using the width for both axes; with a 256-pixel
		// texture, blackFloorUVRect starts at 0.875 + 1/256 and is 0.125 - 2/256 wide.
		float pxPerUVWidth = 1f / currentMaterial.mainTexture.width;
		float pxPerUVWidth2x = pxPerUVWidth * 2f;
		blackFloorUVRect = new Rect(0.875f + pxPerUVWidth, 0.375f + pxPerUVWidth, 0.125f - pxPerUVWidth2x, 0.125f - pxPerUVWidth2x);
		abyssWallUVRect = new Rect(0.5f + pxPerUVWidth, 0f, 0.25f - pxPerUVWidth2x, 0.375f);
		abyssFloorUVRect = new Rect(0.75f + pxPerUVWidth, 0.375f + pxPerUVWidth, 0.125f - pxPerUVWidth2x, 0.125f - pxPerUVWidth2x);
		// The black skirts under the card edges reuse the abyss wall region.
		blackSubWallUVRect = abyssWallUVRect;
	}
	
	/// <summary>
	/// Reads a level file whose non-comment lines come in a fixed order: level name, six header
	/// lines, the story lines, then cardTemplateLines templates of cardSize rows each. Parsing is
	/// positional, so a short or missing line throws.
	/// </summary>
	public void InitializeCardTemplates(TextAsset data) {
		// Sized from the current creature and decoration template counts, so those managers must
		// already hold their templates.
		probabilitiesCreaturesAbsolute = new int[CreatureMgr.i.creatureTemplates.Count];
		probabilitiesDecorationsAbsolute = new int[DecorationMgr.i.decorationTemplates.Count];
		cardTemplates.Clear();
		string input = data.text;
		// Empty pieces are dropped, so blank lines never count toward any of the line counts
		// below.
		string[] lines = input.Split(Helpers.linesSplitter, System.StringSplitOptions.RemoveEmptyEntries);
		int lineIndex = 0;
		int cardTemplateLines = 0;
		int storyLines = 0;
		while (lines[lineIndex][0] == '#') lineIndex++;
		nameOfLevel = lines[lineIndex];
		lineIndex++;
		int num = 0;
		// num counts only non-comment header lines, so comments may sit between them; the loop's
		// own increment moves past a skipped comment.
		for (;; lineIndex++) {
			if (lines[lineIndex][0] == '#') continue;
			string[] line = lines[lineIndex].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);
			if (num == 0) {
				currentMaterial = materials[int.Parse(line[0])];
				maxHeight = float.Parse(line[1]);
				minHeight = float.Parse(line[2]);
				floorHeight = float.Parse(line[3]);
				floorStepHeight = float.Parse(line[4]);
				// Colour components are divided by 256, so a value of 128 gives 0.5.
				GameMgr.i.camMain.backgroundColor = new Color(float.Parse(line[5]) / 256f, float.Parse(line[6]) / 256f, float.Parse(line[7]) / 256f);
			} else if (num == 1) {
				cardSize = int.Parse(line[0]);
				cardTemplateLines = int.Parse(line[1]);
				numOfCreaturesMin = int.Parse(line[2]);
				numOfCreaturesMax = int.Parse(line[3]);
				numOfDecorationsMin = int.Parse(line[4]);
				numOfDecorationsMax = int.Parse(line[5]);
				numOfItemsMin = int.Parse(line[6]);
				numOfItemsMax = int.Parse(line[7]);
			} else if (num == 2) {
				// One weight per template, in template order; any extra numbers on the line are
				// ignored.
				for (int i = 0; i < CreatureMgr.i.creatureTemplates.Count; i++) probabilitiesCreaturesAbsolute[i] = int.Parse(line[i]);
				probabilitiesCreatures = Helpers.NormalizeProbabilites(probabilitiesCreaturesAbsolute);
			} else if (num == 3) {
				for (int i = 0; i < DecorationMgr.i.decorationTemplates.Count; i++) probabilitiesDecorationsAbsolute[i] = int.Parse(line[i]);
				probabilitiesDecorations = Helpers.NormalizeProbabilites(probabilitiesDecorationsAbsolute);
			} else if (num == 4) {
				story.firstCard = int.Parse(line[0]);
				story.firstDecoration = int.Parse(line[1]);
				story.lastCard = int.Parse(line[2]);
				story.lastDecoration = int.Parse(line[3]);
			} else if (num == 5) {
				storyLines = int.Parse(line[0]);
				story.contents = new Story.Content[storyLines];
				// Breaks before lineIndex advances, which is why it is advanced once more after
				// the loop.
				break;
			}
			num++;
		}
		// Load story.
		lineIndex++;
		// Each story line holds card, NPC flag (1 means true) and asset index as numbers, followed
		// by a name and a text split out by quoteSplitter.
		for (int i = 0; i < storyLines; i++) {
			story.contents[i] = new Story.Content();
			for (;; lineIndex++) {
				if (lines[lineIndex][0] == '#') continue;
				string[] line = lines[lineIndex].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);
				story.contents[i].card = int.Parse(line[0]);
				story.contents[i].isNPC = (int.Parse(line[1]) == 1);
				story.contents[i].assetIndex = int.Parse(line[2]);
				// Pieces 1 and 2 of this second split are taken as name and text, so piece 0
				// covers everything before the first split point.
				string[] lineQuoted = lines[lineIndex].Split(Helpers.quoteSplitter, System.StringSplitOptions.RemoveEmptyEntries);
				story.contents[i].name = lineQuoted[1];
				story.contents[i].text = lineQuoted[2];
				// The inner loop only skips comment lines; it ends after the first real line.
				break;
			}
			lineIndex++;
		}
		// Create card templates.
		for (int i = 0; i < cardTemplateLines; i++) {
			CardTemplate cardTemplate = new CardTemplate();
			// j counts only real rows, so comment lines inside a template do not shorten it; only
			// the first token of each row is appended to the tiles.
			for (int j = 0; j < cardSize;) {
				if (lines[lineIndex][0] == '#') {
					lineIndex++;
					continue;
				}
				string[] line = lines[lineIndex].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);
				cardTemplate.tiles += line[0];
				j++;
				lineIndex++;
			}
			cardTemplates.Add(cardTemplate);
		}
	}
	
	/// <summary>
	/// Builds one card mesh from a template string read row by row, cardSize characters per row.
	/// Top quads for every tile are emitted first, then all side faces and the bottom face, which
	/// is why side indices start at jv = 4 * cardSize * cardSize.
	/// </summary>
	Mesh CreateCardMeshForTemplate(string tiles) {
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> triangles = new List<int>();
		List<Vector3> normals = new List<Vector3>();
		
		List<Vector3> subvertices = new List<Vector3>();
		List<Vector2> subuv = new List<Vector2>();
		List<int> subtriangles = new List<int>();
		List<Vector3> subnormals = new List<Vector3>();
		
		Mesh mesh = new Mesh();
		mesh.name = "CardTemplate";
		
		if (cardSize * cardSize != tiles.Length) Debug.Log("Tile Template Incorrect!");

		int j = 0;
		int jv = 4 * cardSize * cardSize;
		// x walks text rows and z walks columns: with cardSize 5, row 0 sits at tz = 2 and row 4
		// at tz = -2, while column 0 sits at tx = -2, so the first text row forms the +z edge.
		for (int x = 0; x < cardSize; x++) {
			float tz = (cardSize * 0.5f) - x - 0.5f;
			for (int z = 0; z < cardSize; z++) {
				float tx = z - (cardSize * 0.5f) + 0.5f;
				char tile = tiles[z + x * cardSize];
				float tileHeight = GetTileTemplateHeight(tile);
				// The top is a 1 by 1 square centred on the tile, at the tile's height.
				Helpers.Cards.AddVertices(ref vertices, "y", tileHeight, new Rect(tx - 0.5f, tz - 0.5f, 1f, 1f));
				if (tile == 'X') Helpers.Cards.AddUVs(ref uv, blackFloorUVRect);
				else if (tile == 'O') Helpers.Cards.AddUVs(ref uv, abyssFloorUVRect);
				else Helpers.Cards.AddRandomUVs(ref uv, ref floorUVRects);
				// Rotates the quad's four UVs by 0 to 3 quarter turns, because Random.Range with
				// ints excludes 4.
				for (int k = Random.Range(0, 4); k > 0; k--) {
					Vector2 tUV = uv[j];
					uv[j] = uv[j + 1];
					uv[j + 1] = uv[j + 2];
					uv[j + 2] = uv[j + 3];
					uv[j + 3] = tUV;
				}
				// Two triangles per quad: (0, 1, 2) and (2, 3, 0).
				triangles.AddRange(new[] { j, j + 1, j + 2, j + 2, j + 3, j });
				normals.AddRange(new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up });
				j += 4;
				
				// Raised tiles get a side face toward every lower neighbour and toward the card
				// edge, spanning floorHeight up to the tile height; with the default heights, an
				// 'X' face is 1.7 - 0.2 = 1.5 tall.
				if (tile == 'X' || tile == ':' || tile == ';') {
					if (z == 0 || (z > 0 && GetTileTemplateHeight(tiles[z - 1 + x * cardSize]) < tileHeight)) {
						Helpers.Cards.AddVertices(ref subvertices, "x", tx - 0.5f, new Rect(floorHeight, tz - 0.5f, tileHeight - floorHeight, 1f));
						subnormals.AddRange(new[] { Vector3.left, Vector3.left, Vector3.left, Vector3.left });
						if (tile == 'X') Helpers.Cards.AddRandomUVs(ref subuv, ref wallUVRects);
						else Helpers.Cards.AddRandomUVs(ref subuv, ref floorStepUVRects);
						subtriangles.AddRange(new[] { jv, jv + 1, jv + 2, jv + 2, jv + 3, jv });
						jv += 4;
					}
					if (z == cardSize - 1 || (z < cardSize - 1 && GetTileTemplateHeight(tiles[z + 1 + x * cardSize]) < tileHeight)) {
						Helpers.Cards.AddVertices(ref subvertices, "x", tx + 0.5f, new Rect(floorHeight, tz + 0.5f, tileHeight - floorHeight, -1f));
						subnormals.AddRange(new[] { Vector3.right, Vector3.right, Vector3.right, Vector3.right });
						if (tile == 'X') Helpers.Cards.AddRandomUVs(ref subuv, ref wallUVRects);
						else Helpers.Cards.AddRandomUVs(ref subuv, ref floorStepUVRects);
						subtriangles.AddRange(new[] { jv, jv + 1, jv + 2, jv + 2, jv + 3, jv });
						jv += 4;
					}
					if (x == 0 || (x > 0 && GetTileTemplateHeight(tiles[z + (x - 1) * cardSize]) < tileHeight)) {
						Helpers.Cards.AddVertices(ref subvertices, "z", tz + 0.5f, new Rect(tx + 0.5f, floorHeight, -1f, tileHeight - floorHeight));
						subnormals.AddRange(new[] { Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward });
						if (tile == 'X') Helpers.Cards.AddRandomUVs(ref subuv, ref wallUVRects);
						else Helpers.Cards.AddRandomUVs(ref subuv, ref floorStepUVRects);
						subtriangles.AddRange(new[] { jv, jv + 1, jv + 2, jv + 2, jv + 3, jv });
						jv += 4;
					}
					if (x == cardSize - 1 || (x < cardSize && GetTileTemplateHeight(tiles[z + (x + 1) * cardSize]) < tileHeight)) {
						Helpers.Cards.AddVertices(ref subvertices, "z", tz - 0.5f, new Rect(tx - 0.5f, floorHeight, 1f, tileHeight - floorHeight));
						subnormals.AddRange(new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back });
						if (tile == 'X') Helpers.Cards.AddRandomUVs(ref subuv, ref wallUVRects);
						else Helpers.Cards.AddRandomUVs(ref subuv, ref floorStepUVRects);
						subtriangles.AddRange(new[] { jv, jv + 1, jv + 2, jv + 2, jv + 3, jv });
						jv += 4;
					}
				}
				else if (tile == 'O') {
					// Pit tiles instead get faces only toward higher neighbours, rising from
					// minHeight by floorHeight - minHeight (1.0 with the defaults) and textured as
					// abyss wall; a pit at the card edge gets no face on that side.
					if (z < cardSize - 1 && GetTileTemplateHeight(tiles[z + 1 + x * cardSize]) > tileHeight) {
						Helpers.Cards.AddVertices(ref subvertices, "x", tx + 0.5f, new Rect(tileHeight, tz - 0.5f, floorHeight - minHeight, 1f));
						subnormals.AddRange(new[] { Vector3.left, Vector3.left, Vector3.left, Vector3.left });
						Helpers.Cards.AddUVs(ref subuv, abyssWallUVRect);
						subtriangles.AddRange(new[] { jv, jv + 1, jv + 2, jv + 2, jv + 3, jv });
						jv += 4;
					}
					if (z > 0 && GetTileTemplateHeight(tiles[z - 1 + x * cardSize]) > tileHeight) {
						Helpers.Cards.AddVertices(ref subvertices, "x", tx - 0.5f, new Rect(tileHeight, tz + 0.5f, floorHeight - minHeight, -1f));
						subnormals.AddRange(new[] { Vector3.right, Vector3.right, Vector3.right, Vector3.right });
						Helpers.Cards.AddUVs(ref subuv, abyssWallUVRect);
						subtriangles.AddRange(new[] { jv, jv + 1, jv + 2, jv + 2, jv + 3, jv });
						jv += 4;
					}
					if (x < cardSize - 1 && GetTileTemplateHeight(tiles[z + (x + 1) * cardSize]) > tileHeight) {
						Helpers.Cards.AddVertices(ref subvertices, "z", tz - 0.5f, new Rect(tx + 0.5f, tileHeight, -1f, floorHeight - minHeight));
						subnormals.AddRange(new[] { Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward });
						Helpers.Cards.AddUVs(ref subuv, abyssWallUVRect);
						subtriangles.AddRange(new[] { jv, jv + 1, jv + 2, jv + 2, jv + 3, jv });
						jv += 4;
					}
					if (x > 0 && GetTileTemplateHeight(tiles[z + (x - 1) * cardSize]) > tileHeight) {
						Helpers.Cards.AddVertices(ref subvertices, "z", tz + 0.5f, new Rect(tx - 0.5f, tileHeight, 1f, floorHeight - minHeight));
						subnormals.AddRange(new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back });
						Helpers.Cards.AddUVs(ref subuv, abyssWallUVRect);
						subtriangles.AddRange(new[] { jv, jv + 1, jv + 2, jv + 2, jv + 3, jv });
						jv += 4;
					}
				}
				
				// Non-pit tiles on the card border get a skirt from minHeight up to floorHeight,
				// closing the card's sides below the floor.
				if (z == 0 && tile != 'O') {
					Helpers.Cards.AddVertices(ref subvertices, "x", tx - 0.5f, new Rect(minHeight, tz - 0.5f, floorHeight - minHeight, 1f));
					subnormals.AddRange(new[] { Vector3.left, Vector3.left, Vector3.left, Vector3.left });
					Helpers.Cards.AddUVs(ref subuv, blackSubWallUVRect);
					subtriangles.AddRange(new[] { jv, jv + 1, jv + 2, jv + 2, jv + 3, jv });
					jv += 4;
				}
				if (z == cardSize - 1 && tile != 'O') {
					Helpers.Cards.AddVertices(ref subvertices, "x", tx + 0.5f, new Rect(minHeight, tz + 0.5f, floorHeight - minHeight, -1f));
					subnormals.AddRange(new[] { Vector3.right, Vector3.right, Vector3.right, Vector3.right });
					Helpers.Cards.AddUVs(ref subuv, blackSubWallUVRect);
					subtriangles.AddRange(new[] { jv, jv + 1, jv + 2, jv + 2, jv + 3, jv });
					jv += 4;
				}
				if (x == 0 && tile != 'O') {
					Helpers.Cards.AddVertices(ref subvertices, "z", tz + 0.5f, new Rect(tx + 0.5f, minHeight, -1f, floorHeight - minHeight));
					subnormals.AddRange(new[] { Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward });
					Helpers.Cards.AddUVs(ref subuv, blackSubWallUVRect);
					subtriangles.AddRange(new[] { jv, jv + 1, jv + 2, jv + 2, jv + 3, jv });
					jv += 4;
				}
				if (x == cardSize - 1 && tile != 'O') {
					Helpers.Cards.AddVertices(ref subvertices, "z", tz - 0.5f, new Rect(tx - 0.5f, minHeight, 1f, floorHeight - minHeight));
					subnormals.AddRange(new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back });
					Helpers.Cards.AddUVs(ref subuv, blackSubWallUVRect);
					subtriangles.AddRange(new[] { jv, jv + 1, jv + 2, jv + 2, jv + 3, jv });
					jv += 4;
				}
			}
		}
		// Floor
		// A bottom face covers the whole card at minHeight. Negative width and height flip the
		// quad, and the triangle order below is reversed so it faces down.
		Helpers.Cards.AddVertices(ref subvertices, "y", minHeight, new Rect(cardSize * 0.5f, cardSize * 0.5f, -cardSize, -cardSize));
		// The bottom face reuses the black floor region.
		Helpers.Cards.AddUVs(ref subuv, blackFloorUVRect);
		subtriangles.AddRange(new[] { jv, jv + 2, jv + 1, jv + 2, jv, jv + 3 });
		subnormals.AddRange(new[] { Vector3.down, Vector3.down, Vector3.down, Vector3.down });
		jv += 4;

		// Side faces are appended after all tops, matching the jv offset.
		vertices.AddRange(subvertices);
		uv.AddRange(subuv);
		triangles.AddRange(subtriangles);
		normals.AddRange(subnormals);
		mesh.vertices = vertices.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.normals = normals.ToArray();
		
		return mesh;
	}

	/// <summary>
	/// Any unlisted character, for example a space, gives height 0, gets no side faces and is drawn
	/// as a plain floor top with random UVs.
	/// </summary>
	public float GetTileTemplateHeight(char tile) {
		switch (tile) {
			case 'X': return (maxHeight);
			case ',': return (floorHeight);
			case '.': return (floorHeight);
			case ';': return (floorStepHeight);
			case ':': return (floorStepHeight);
			case 'O': return (minHeight);
			default: return (0f);
		}
	}

	/// <summary>
	/// Places template n at grid (x, y) with rotation rot; returns null and creates nothing if that
	/// position is taken.
	/// </summary>
	public Card CreateCard(int n, int x, int y, int rot) {
		Position position = new Position(x, y);
		if (cards.ContainsKey(position)) return null;
		GameObject cardGO = new GameObject();
		cardGO.name = string.Format("Card ({0} {1})", x, y);
		Card card = cardGO.AddComponent<Card>();
		card.Initialize(position, rot, cardTemplates[n]);
		MeshFilter meshFilter = cardGO.AddComponent<MeshFilter>();
		// Meshes are cached on the template: the first card of a template builds every variant,
		// and its filter ends up holding the last one built.
		if (card.template.meshes == null) card.template.meshes = new Mesh[numberOfMeshesPerTemplate];
		bool first = false;
		for (int i = 0; i < numberOfMeshesPerTemplate; i++) {
			if (card.template.meshes[i] == null) {
				card.template.meshes[i] = CreateCardMeshForTemplate(card.template.tiles);
				meshFilter.mesh = card.template.meshes[i];
				first = true;
			}
		}
		// Later cards of the same template reuse a randomly chosen cached variant.
		if (!first) {
			meshFilter.sharedMesh = card.template.meshes[Random.Range(0, numberOfMeshesPerTemplate)];
		}
		MeshRenderer meshRenderer = cardGO.AddComponent<MeshRenderer>();
		meshRenderer.material = currentMaterial;
		MeshCollider meshCollider = cardGO.AddComponent<MeshCollider>();
		// The collider shares the rendered mesh, so rays against the Level layer hit the card's
		// real shape.
		meshCollider.sharedMesh = meshFilter.sharedMesh;
		card.gameObject.layer = LayerMask.NameToLayer("Level");
		card.transform.parent = cardContainer;
		
		cards[position] = card;
		// Skipped while reloading, so the cards replayed from the save are not added to it again.
		if (!reloading) GameSave.AddCard(x, y, n, rot);
		return card;
	}
	
	public Card CreateRandomCard(int x, int y, int rot) {
		// Template index chosen uniformly; Random.Range with ints excludes cardTemplates.Count.
		int n = Random.Range(0, cardTemplates.Count);
		return CreateCard(n, x, y, rot);
	}
	
	public void RemoveCard(Card c) {
		// The string form of StartCoroutine passes c as the coroutine's single argument.
		StartCoroutine("DestroyCardCR", c);
	}
	
	/// <summary>
	/// The bookkeeping happens at once: the card leaves the Level layer so picking rays miss it,
	/// its neighbours are updated, and it leaves cards and the save, which frees its position
	/// before the 1.4 s animation ends. Tile contents and the object are destroyed only after that
	/// wait.
	/// </summary>
	IEnumerator DestroyCardCR(Card c) {
		c.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		c.UpdateNeighbours(true);
		cards.Remove(c.position);
		GameSave.RemoveCard(c.position.x, c.position.y);
		c.Animate(-1.40f);
		yield return new WaitForSeconds(1.40f);
		// Each tile's decoration, creature and items are removed through their managers; items are
		// taken from the front until the tile reports none.
		foreach (Tile t in c.tiles) {
			if (t.usableDecoration != null) DecorationMgr.i.RemoveDecoration(t.usableDecoration);
			if (t.creature != null) CreatureMgr.i.RemoveCreature(t.creature, true);
			while (t.GetItemCount() > 0) ItemMgr.i.RemoveItem(t.items[0]);
		}
		Destroy(c.gameObject);
	}
	
	public void DestroyAllCards() {
		// Clears the saved card list together with the scene objects; running tweens are stopped
		// before each object is destroyed.
		GameSave.data.cards.Clear();
		foreach (KeyValuePair<Position, Card> cardPair in cards) {
			iTween.Stop(cardPair.Value.gameObject);
			Destroy(cardPair.Value.gameObject);
		}
		cards.Clear();
	}

	/// <summary>
	/// Pauses the current creature and hands input to PickCardCR until a card is chosen or the
	/// player clicks on nothing.
	/// </summary>
	public void PickCard(MagicEffect effect) {
		CreatureMgr.i.GetCurrentCreature().acting = false;
		focusedCard = null;
		isPicking = true;
		StartCoroutine("PickCardCR", effect);
	}
	
	/// <summary>
	/// Runs once per frame until a mouse click; the prompt text is set again on every frame.
	/// </summary>
	IEnumerator PickCardCR(MagicEffect effect) {
		while (true) {
			switch (effect) {
				case MagicEffect.CardDestroy: {
					GameMgr.i.nameText = "PICK A CARD TO DESTROY IT!";
					break;
				}
				case MagicEffect.CardRotate: {
					GameMgr.i.nameText = "PICK A CARD TO ROTATE IT!";
					break;
				}
			}
			focusedCard = null;
			// No card is hovered while the pointer is over the GUI or the camera is turning, and
			// important cards are never focused.
			if (!GameMgr.i.mouseOverGUI && !GameMgr.i.camIsRotating) {	
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit, 500f, i.cardLayer)) {
					Card hitCard = hit.collider.GetComponent<Card>();
					if (hitCard != null && !hitCard.isImportant) { // Not important
						focusedCard = hitCard;
					}
				}
			}
			// The hovered card is tinted red and the previous one set back to white only when the
			// focus changes.
			if (focusedCard != oldFocusedCard) {
				if (oldFocusedCard != null) {
					oldFocusedCard.renderer.material.color = Color.white;
				}
				if (focusedCard != null) {
					focusedCard.renderer.material.color = Color.red;
				}
			}
			oldFocusedCard = focusedCard;
			if (Input.GetMouseButtonDown(0)) {
				// A click on empty space ends picking with no effect.
				if (focusedCard == null) break;
				focusedCard.renderer.material.color = Color.white;
				switch (effect) {
					case MagicEffect.CardDestroy: {
						RemoveCard(focusedCard);
						// Waits longer than the 1.4 s removal in DestroyCardCR before picking
						// ends.
						yield return new WaitForSeconds(1.5f);
						break;
					}
					case MagicEffect.CardRotate: {
						// Adds 1 to 3 quarter turns and wraps to 0-3: an old rotation of 2 plus 3
						// gives 5, which wraps to 1.
						int rot = Random.Range(1, 4);
						int oldRot = focusedCard.rotation;
						int newRot = rot + oldRot;
						while (newRot > 3) newRot -= 4;
						Vector3 from = focusedCard.transform.position;
						// newRot sets the jump direction: 0 is +z, 1 is +x, 2 is -z and 3 is -x,
						// five units away; for newRot 1 the offset is (5, 0, 0).
						float tPosX = (newRot == 1 ? 1 : 0) - (newRot == 3 ? 1 : 0);
						float tPosZ = (newRot == 0 ? 1 : 0) - (newRot == 2 ? 1 : 0);
						Vector3 to = from + new Vector3(tPosX, 0f, tPosZ) * 5f;
						JumpTo.Now(focusedCard.gameObject, to, 1.5f, true);
						yield return new WaitForSeconds(1.5f);
						// After the 1.5 s jump, Rotate receives the added turns, not the new
						// absolute rotation.
						focusedCard.Rotate(rot);
						yield return null;
						break;
					}
				}
				break;
			}
			yield return null;
		}
		// Reached after any click, so the flag clears both when a card was used and when nothing
		// was hit.
		isPicking = false;
	}

	public void ReloadData() {
		reloading = true;
		// dungeonLevel is treated as 1-based here, so level 1 loads data index 0.
		ChangeToLevel(GameSave.data.dungeonLevel - 1);
		foreach (GameSaveDataCard gameSaveDataCard in GameSave.data.cards) {
			CreateCard(gameSaveDataCard.index, gameSaveDataCard.x, gameSaveDataCard.y, gameSaveDataCard.rotation);
		}
		reloading = false;
	}

	/// <summary>
	/// Per-level story: first and last card and decoration numbers from the fifth header line, plus
	/// one Content per story line.
	/// </summary>
	public struct Story {
		/// <summary>
		/// One story line: card number, NPC flag, asset index, name and text.
		/// </summary>
		public class Content {
			public int card;
			public bool isNPC;
			public int assetIndex;
			public string name;
			public string text;
		}
		public int firstCard;
		public int firstDecoration;
		public int lastCard;
		public int lastDecoration;
		public Content[] contents;
	}
}
