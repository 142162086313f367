/*
 * Manages the creatures in play: it loads creature templates from a text table on wake-up, spawns
 * or reloads creatures onto tiles, and runs their turns one at a time in a coroutine. Each turn
 * takes creatures[currentIndex], lets mouse input or a simple chase rule set acting, walking or
 * distanceAttacking, then plays the walk hop by hop or the ranged shot. It then applies hunger,
 * mana and timed effects and moves the index on, saving the game when it wraps. Player input fills
 * the shared focus fields and currentPath that the walk reads afterwards, and SetPath draws that
 * path into one preallocated quad mesh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Skill = SkillCalculations.Skill;

public class CreatureMgr : MonoBehaviour {
	
	/// <summary>
	/// Set in Awake; code in this class also reaches shared fields through it, as in
	/// i.creatureLayer and i.poisonEffect.
	/// </summary>
	public static CreatureMgr i;
	
	/// <summary>
	/// True only while ReloadData runs, so that CreateCreature skips making a new save record and
	/// rolling level-ups; ReloadCreature assigns the stored record afterwards.
	/// </summary>
	private bool reloading = false;
	/// <summary>
	/// Matched by index to the creature rows of the definitions table, and the header count must
	/// equal this length.
	/// </summary>
	public GameObject[] creatureObjects;
	public List<CreatureTemplate> creatureTemplates = new List<CreatureTemplate>();
	public TextAsset creatureDefinitions;
	
	/// <summary>
	/// Holds a bit mask (1 &lt;&lt; layer), not a layer index, so it can be passed straight to
	/// Physics.Raycast.
	/// </summary>
	[System.NonSerialized]
	public int creatureLayer;
	[System.NonSerialized]
	public List<Creature> creatures = new List<Creature>();
	/// <summary>
	/// -1 means no creature has a turn; RegisterCreature sets it to 0 for the first creature and
	/// DestroyAllCreatures sets it back to -1.
	/// </summary>
	private int currentIndex = -1;
	
	public Material pathMaterial;
	public Material pathMaterialGood;
	public Material pathMaterialBad;
	/// <summary>
	/// Cleared and refilled every frame by the controllers; the walk loop then reads the focus
	/// fields to decide what the final hop does.
	/// </summary>
	private Tile focusedTile = null;
	/// <summary>
	/// The result of the last SetPath, with the start tile at element 0; it is cleared at the end
	/// of each turn so the next creature's SetPath can't reuse it.
	/// </summary>
	private Tile[] currentPath = null;
	private GameObject pathVisualizer;
	private Mesh pathVisualizeMesh;	
	private const float pathTileHalfSize = 0.2f;
	private const float pathEndTileHalfSize = 0.35f;
	/// <summary>
	/// Number of quads allocated in the path mesh, so it must be set before Awake. Longer paths are
	/// only cut off in the display.
	/// </summary>
	public int pathVisualizeMaxLength = 50;
	/// <summary>
	/// True only after SetPath found a path; only then can a click start a walk.
	/// </summary>
	private bool mayWalk = false;
	/// <summary>
	/// Number of quads drawn last time, so that a shorter new path can collapse the leftover ones.
	/// </summary>
	int oldPathLength = 0;

	private Creature focusedCreature = null;
	private UsableDecoration focusedDecoration = null;
	/// <summary>
	/// Pause after a turn ends; it is 2 while a level extension plays and 0 otherwise.
	/// </summary>
	private float waitSeconds = 0;

	/// <summary>
	/// Maps the collider of each spawned border arrow to its direction 0–3, which ExtentLevel
	/// receives when the arrow is clicked.
	/// </summary>
	private Dictionary<Collider, int> arrows = new Dictionary<Collider, int>();
	public GameObject arrowTemplate;
	private int arrowLayer;

	public LineRenderer lineOfSight;
	
	public GameObject shieldEffect;
	public GameObject poisonEffect;
	public GameObject poisonCloudEffect;

	public GameObject invisibilityEffect;

	
	/// <summary>
	/// The left half of the path texture (u 0 to 0.5), used for tiles beyond the creature's step
	/// range; the corner order matches the quad corners SetPath writes.
	/// </summary>
	Vector2[] pathUVCoordsBad = new Vector2[] {
		new Vector2(0.5f,1),
		new Vector2(0.5f,0),
		new Vector2(0,0),
		new Vector2(0,1),
	};

	/// <summary>
	/// The right half of the path texture (u 0.5 to 1), used for tiles the creature can reach this
	/// turn.
	/// </summary>
	Vector2[] pathUVCoordsGood = new Vector2[] {
		new Vector2(1,1),
		new Vector2(1,0),
		new Vector2(0.5f,0),
		new Vector2(0.5f,1),
	};
	
	/// <summary>
	/// Effect prototypes are moved to Ignore Raycast and deactivated, so they stay out of mouse
	/// picking and serve only as templates that are cloned and activated per creature.
	/// </summary>
	void Awake () {
		i = this;
		
		shieldEffect.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		shieldEffect.SetActiveRecursively(false);
		
		poisonEffect.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		poisonEffect.SetActiveRecursively(false);
		
		invisibilityEffect.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		invisibilityEffect.SetActiveRecursively(false);

		poisonCloudEffect.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		poisonCloudEffect.SetActiveRecursively(false);
		
		// Shifting by the layer number turns it into a mask, e.g. layer 9 gives 512.
		creatureLayer = 1 << LayerMask.NameToLayer("Creatures");
		InitializeCreatureDefinitions();
		InitializePathMesh();
		
		Helpers.SetLayer(arrowTemplate, LayerMask.NameToLayer("Arrow"));
		// Read back from the template after SetLayer, so the mask matches the layer the arrow
		// clones really use.
		arrowLayer = 1 << arrowTemplate.layer;
		arrowTemplate.SetActiveRecursively(false);
	}

	void Start() {
		// The turn loop runs for the life of this component and only does work once a creature is
		// registered.
		StartCoroutine("UpdateCreaturesCR");
	}

	/// <summary>
	/// Table format: blank lines are dropped and lines starting with '#' are skipped. The first
	/// other line begins with the creature count, which must equal creatureObjects.Length. Then
	/// each creature has two lines. The first gives one probability per Skill. The second gives
	/// one start value per Skill, then a 1/0 flying flag, then the name in quotes.
	/// </summary>
	private void InitializeCreatureDefinitions() {
		string inputString = creatureDefinitions.text;
		string[] lines = inputString.Split(Helpers.linesSplitter, System.StringSplitOptions.RemoveEmptyEntries);
		
		int currentRow = 0;
		int numCreatures = 0;
		int headerIndex = 0;
		// Skips '#' lines. The first other line is the header, so the loop always breaks there
		// with only its first token read; headerIndex never gets past 0.
		for (;; currentRow++) {
			// Index 0 exists because RemoveEmptyEntries dropped empty strings in the split.
			if (lines[currentRow][0] == '#') {
				continue;
			}
			string[] header = lines[currentRow].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);
			if (headerIndex == 0) {
				numCreatures = int.Parse(header[0]);
				if (numCreatures != creatureObjects.Length) {
					Debug.LogError("creature count not consistent!");
				}
				break;
			}
			headerIndex++;
		}
		// Moves past the header line so creature data starts on the next line.
		currentRow++;
		
		for (int cre = 0; cre < numCreatures; cre++) {
			CreatureTemplate def = new CreatureTemplate();
			
			def.gameObject = creatureObjects[cre];
			
			// The light's starting range and intensity are kept so TorchLight can restore them
			// when a light effect runs out.
			Light l = def.gameObject.GetComponentInChildren<Light>();
			if (l != null) {
				def.lightStart[0] = l.range;
				def.lightStart[1] = l.intensity; 
			}
			
			// The scene object stays inactive as a pure template; CreateCreature clones it and
			// RegisterCreature activates the clone.
			def.gameObject.SetActiveRecursively(false);
			
			int lineIndex = 0;
			// Reads two non-comment data lines per creature: lineIndex 0 holds the probabilities
			// and lineIndex 1 the start values, flag and name.
			for (;; currentRow++) {
				if (lines[currentRow][0] == '#') {
					continue;
				}
				string[] currentLine = lines[currentRow].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);
				if (lineIndex == 0) {
					int[] probabilities = new int[(int)Skill.Count];
					for (int i = 0; i < (int)Skill.Count; i++) {
						probabilities[i] = int.Parse(currentLine[i]);					
					}
					
					def.skills.probabilities = Helpers.NormalizeProbabilites(probabilities);
				}
				else if (lineIndex == 1) {
					//read starting skills
					int i;
					for (i = 0; i < (int)Skill.Count; i++) {
						def.skills.start[i] = int.Parse(currentLine[i]);					
					}
					// After the loop, i equals Skill.Count, so this reads the column right
					// after the skills.
					def.flying = (int.Parse(currentLine[i]) == 1);
					
					// Splitting on quotes puts the quoted name in element 1: a line ending in
					// "Bat" yields the numbers first and then Bat.
					def.name = lines[currentRow].Split(Helpers.quoteSplitter, System.StringSplitOptions.RemoveEmptyEntries)[1];
					break;
				}
				lineIndex++;
				
			}
			
			creatureTemplates.Add(def);
			// Moves past the second data line so the next creature starts on a fresh line.
			currentRow++;
		}		
	}
	
	/// <summary>
	/// Every pass of this loop is one creature's turn. It waits for a decision, plays the walk or
	/// the shot, applies per-turn upkeep, waits out card picking, and then advances currentIndex.
	/// </summary>
	private IEnumerator UpdateCreaturesCR() {
		
		// Yielding first gives every pass a fresh frame. No turn starts while there is no creature
		// or the game is won.
		while (true) {
			yield return null;
			
			if (currentIndex < 0 || creatures.Count == 0 || GameMgr.i.gameWon) {
				continue;
			}
			Creature c = creatures[currentIndex];
			// Stays true while the controller decides; the controller clears it once an action is
			// chosen.
			c.acting = true;
			
			// Builds border arrows, but only for a player creature that is not already walking.
			UpdateArrows(c);
			if (c.saveData.isControlledByPlayer) {
				// The player's controller runs once per frame until a click clears acting.
				while(c.acting) {
					ControlCreatureByPlayer(c);
					yield return null;
				}
			}
			else {
				// ControlCreatureByComputer always clears acting, so this loop runs once per turn.
				while(c.acting) {
					ControlCreatureByComputer(c);
					yield return null;
				}
			}
			// The path display and arrows are removed before the chosen action plays out.
			HidePath();
			UpdateArrows(null);
			
			// Gives a level extension started by an arrow click its two seconds before anything
			// else happens.
			if (waitSeconds > 0) {
				yield return new WaitForSeconds(waitSeconds);
				waitSeconds = 0;
			}
			
			
			
			// Walking starts at index 1 because currentPath[0] is the creature's own tile.
			if (c.walking && currentPath != null && currentPath.Length > 0) {
				int currentPathIndex = 1;
				while(c.walking) {
					// The final tile of a path to a creature or decoration is occupied, so that
					// hop performs the attack, talk or use instead of moving the creature.
					bool interacting = (currentPathIndex == currentPath.Length-1 && (focusedCreature != null || focusedDecoration != null));
					Tile t = currentPath[currentPathIndex];
					
					// Hops are fast (0.01 s) for computer creatures whose squared distance to the
					// main character is over 64 and visible (0.3 s) otherwise. A distance of 8
					// gives 64, which is slow; 9 gives 81, which is fast.
					float seconds = 0.01f;
					if (GameMgr.i.mainCharacter == null || c.saveData.isControlledByPlayer || Position.GetSqrDistance(GameMgr.i.mainCharacter.parentTile.absPosition, c.parentTile.absPosition) <= 64) {
						seconds = 0.3f;
					}
					JumpTo oldJump = c.GetComponent<JumpTo>();
					while (oldJump != null) {
						yield return null;						
					}
					
					// A flier over an abyss tile lands at floor height instead of the tile's own
					// position.
					if (c.template.flying && t.type == TileType.Abyss) {
						JumpTo.Now(c.gameObject, new Vector3(t.worldPos.x, CardMgr.i.floorHeight, t.worldPos.z), seconds, interacting);
					}
					else {
						JumpTo.Now(c.gameObject, t.worldPos, seconds, interacting);
					}
					
					// Waits 20% longer than the hop so the jump has finished before tile ownership
					// changes.
					yield return new WaitForSeconds(seconds * 1.2f);
					
					// Only plain hops move tile ownership; an interacting hop leaves the creature
					// on its previous tile.
					if (!interacting) {
						SetOnTile(c, t);
					}
					else if (focusedCreature != null) {
						if (c.saveData.hostile != focusedCreature.saveData.hostile) {
							Attack(c, focusedCreature);
						}
						else {
							TalkTo(c, focusedCreature, seconds);
						}
					}
					else if (focusedDecoration != null) {
						DecorationMgr.i.UseDecoration(focusedDecoration, c);
						
					}
					
					currentPathIndex++;
					
					// Stops at the end of the path or after Steps tiles. With Steps 3 the hops go
					// to indices 1, 2 and 3, and the index then reaches 4, which ends the walk.
					if (currentPathIndex >= currentPath.Length || currentPathIndex >= c.skills[(int)Skill.Steps]+1) {
						c.walking = false;
					}

				}
			}
			else if (focusedCreature != null && c.distanceAttacking && c.saveData.hostile != focusedCreature.saveData.hostile) {
				// Ranged attack: a short hop of one unit toward the target, visible for player or
				// aggressive creatures.
				float seconds = (c.saveData.isControlledByPlayer || c.aggressive) ? 0.3f : 0.01f;
				JumpTo.Now(c.gameObject, c.parentTile.worldPos + (focusedCreature.parentTile.worldPos - c.parentTile.worldPos).normalized, seconds, true);
				yield return new WaitForSeconds(seconds*1.2f);
				
				// Flight time is 0.125 s per unit of distance, so a target 8 units away takes 1 s.
				seconds = (focusedCreature.parentTile.worldPos - c.parentTile.worldPos).magnitude * 0.125f;
				// The first argument picks the projectile: 0 for a bow and 1 for any other ranged
				// weapon.
				ItemMgr.i.FireAt(c.currentWeapon.template.weaponType == WeaponType.Bow ? 0 : 1, c.parentTile.worldPos + Vector3.up*0.5f, focusedCreature.parentTile.worldPos + Vector3.up*0.5f, seconds);
				yield return new WaitForSeconds(seconds);
				Attack(c, focusedCreature);
			}
			
			yield return new WaitForSeconds(0.05f);
			
			// Hunger: a 75% chance each turn to lose one food point.
			if (Random.value < 0.75f) {
				c.Feed(-1);
			}
			// A creature with full above 50 gets a 10% chance per turn to regain one mana.
			if (c.saveData.full > 50 && Random.value > 0.9f) {
				c.ChangeMana(1);
			}
			// Checking the effect object as well as the counter lets the tick after the counter
			// runs out remove the visual.
			if (c.poisonEffect != null || c.saveData.poisonCounter > 0) {
				Poison(c);
			}
			if (c.magicShieldEffect != null || c.saveData.magicShieldCounter > 0) {
				MagicShield(c);
			}
			if (c.invisibilityEffect != null || c.saveData.invisibilityCounter > 0) {
				Invisible(c);
			}
			if (c.saveData.lightCounter > 0) {
				TorchLight(c);
			}
			
			// The aggression counter drops by one per turn, and the target is forgotten once it
			// reaches zero; a missing target forces the counter to zero at once.
			if (c.aggressiveTarget == null) {
				c.aggressiveCounter = 0;
			}
			if (c.aggressiveCounter > 0) {
				c.aggressiveCounter--;
			}
			if (c.aggressiveCounter == 0) {
				c.aggressiveTarget = null;
			}
			
			// Clearing the path keeps SetPath's same-endpoints shortcut from firing on the next
			// creature's stale path.
			currentPath = null;
			
			lineOfSight.SetPosition(0, Vector3.zero);
			lineOfSight.SetPosition(1, Vector3.zero);
			
			c.Sleep();
			
			// The next turn waits while a card is being picked.
			while(CardMgr.i.isPicking) {
				yield return null;
			}
			
			// Wrapping back to the first creature marks a full round, and the game is saved once
			// per round.
			currentIndex++;
			if (currentIndex >= creatures.Count) {				
				currentIndex = 0;
				GameSave.Save();
			}
		}
	}

	
	/// <summary>
	/// Runs every frame of a player turn. Mouse rays set the focus fields, the path preview is
	/// refreshed, and a click picks an arrow, a ranged attack or a walk. Only the arrow,
	/// ranged-attack and walk branches end the turn by clearing acting.
	/// </summary>
	private void ControlCreatureByPlayer(Creature c) {
		int changeCard = -1;
		
		
		bool attack = false;
		// Focus is rebuilt from scratch each frame, so nothing stays focused once the mouse moves
		// away.
		focusedTile = null;
		focusedCreature = null;
		focusedDecoration = null;
		
		// No picking while the mouse is over the GUI, the camera is rotating or a card is being
		// picked; the focus then stays empty.
		if (!(GameMgr.i.mouseOverGUI || GameMgr.i.camIsRotating || CardMgr.i.isPicking)) {
			Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (Physics.Raycast(r, out hit, 500, creatureLayer)) {
				Creature other = hit.collider.GetComponent<Creature>();
				if (other != null && other != c) {
					GameMgr.i.nameText = "There is the " + other.name + " (Level " + other.saveData.level + ").";
					
					// For melee weapons or creatures on the same side, the creature is only a walk
					// target. The last hop then attacks or talks.
					if (!c.CarriesDistanceWeapon() || c.saveData.hostile == other.saveData.hostile) { 
						focusedTile = other.parentTile;
						focusedCreature = other;
					}
					else {
						//check if target is in sight
						
						focusedTile = other.parentTile;
						focusedCreature = other;
						
						// Line of sight uses a ray from one unit above the shooter's tile. Any
						// card geometry, another creature hit first, or a decoration along the way
						// blocks the shot.
						Vector3 direction = other.parentTile.worldPos - c.parentTile.worldPos;
						float distance = direction.magnitude;
						Ray shootRay = new Ray(c.parentTile.worldPos + Vector3.up, direction.normalized);
						RaycastHit hit2;
						if (!Physics.Raycast(shootRay, distance, CardMgr.i.cardLayer)) {
							// If nothing is hit, hit2 keeps its default with a null collider,
							// which counts as a clear line.
							Physics.Raycast(shootRay, out hit2, distance, i.creatureLayer);
							if (hit2.collider == null || hit2.collider.gameObject == other.gameObject) {
								if (!Physics.Raycast(shootRay, distance, DecorationMgr.i.decorationLayer)) {
									focusedTile = other.parentTile;
									focusedCreature = other;
									attack = true;
									
									lineOfSight.SetPosition(0, c.transform.position + Vector3.up * 0.25f);
									lineOfSight.SetPosition(1, other.transform.position + Vector3.up * 0.25f);
								}
							}
						}
					}
				}
			}
			
			// Runs after the creature ray, so when both rays hit, the decoration's tile becomes
			// the focused tile.
			if (Physics.Raycast(r, out hit, 500, DecorationMgr.i.decorationLayer)) {
				UsableDecoration other = hit.collider.GetComponent<UsableDecoration>();
				if (other != null && other != c) {
					focusedTile = other.parentTile;
					focusedDecoration = other;
					
					if (other.template.type == DecorationType.Chest && other.saveData.wasUsed) {
						GameMgr.i.nameText = "There is the empty " + other.template.name + ".";
					}
					else {
						GameMgr.i.nameText = "There is the " + other.template.name + ".";
					}
				}
			}
			
			if (focusedTile == null && Physics.Raycast(r, out hit, 500, CardMgr.i.cardLayer)) {
				// Each tile is two triangles in the card mesh, so halving the triangle index gives
				// the tile: triangle 7 is tile 3.
				int triangleIndex = hit.triangleIndex / 2;
				Card other = hit.collider.GetComponent<Card>();
				if (other != null && triangleIndex < other.tiles.Length) {
					focusedTile = other.tiles[triangleIndex];
					// Only free floor tiles can be walk targets.
					if (focusedTile.type != TileType.Floor || focusedTile.IsOccupied()) {
						focusedTile = null;
					}
					else {
						if (focusedTile.GetItemCount() == 1) {
							GameMgr.i.nameText = "There is an item on the floor.";
						}
						else if (focusedTile.GetItemCount() > 1) {
							GameMgr.i.nameText = "There are items on the floor.";
						}
					}
				}
			}
			// Border arrows are picked only when no tile is focused.
			if (focusedTile == null && Physics.Raycast(r, out hit, 500, arrowLayer)) {
				if (arrows.ContainsKey(hit.collider)) {
					changeCard = arrows[hit.collider];
				}
			}
		}
		
		
		// A visible ranged target needs no walk, so the path and mayWalk are cleared.
		if (c.CarriesDistanceWeapon() && focusedCreature != null && focusedCreature.saveData.hostile != c.saveData.hostile) {
			
			HidePath();
			// The path from before is dropped too, so a held press can't start a walk on it.
			mayWalk = false;
			currentPath = null;
			//dont draw because distance attack has been casted before
		}
		else {
			// SetPath returns early when the start and end tiles are unchanged, so the mesh is not
			// rebuilt every frame. The last tile may be occupied only when aiming at a creature or
			// decoration.
			SetPath(c.parentTile, focusedTile, c.skills[(int)Skill.Steps], focusedCreature != null || focusedDecoration != null, c.template.flying);
		
			lineOfSight.SetPosition(0, Vector3.zero);
			lineOfSight.SetPosition(1, Vector3.zero);
		}
		
		// An arrow click asks GameMgr to extend the level in that direction; success ends the turn
		// and keeps the two-second pause, and failure drops it.
		if (changeCard >= 0 && !GameMgr.i.mouseOverGUI && Input.GetMouseButtonDown(0)) {
			waitSeconds = 2;
			if (GameMgr.i.ExtentLevel(c.parentTile.parentCard, changeCard, waitSeconds)) {
				c.acting = false;
				UpdateArrows(null);
			}
			else {
				c.Message("Further exploration\nnot possible!", 0);
				waitSeconds = 0;
			}
		}
		//enemy found and distance attack
		else if (c.CarriesDistanceWeapon() && focusedCreature != null && focusedCreature.saveData.hostile != c.saveData.hostile && !GameMgr.i.mouseOverGUI && Input.GetMouseButtonDown(0)) {
			// The shot is taken only if the line-of-sight check passed this frame.
			if (attack) {
				c.acting = false;
				c.distanceAttacking = true;
			}
			else {
				c.Message("Can't see enemy!", 1);
				
			}
		}
		//invalid action
		else if (!mayWalk && !GameMgr.i.mouseOverGUI && Input.GetMouseButtonDown(0)) {
			// A click with no walkable path only shows a message, and the turn goes on.
			c.Message("Can't go there!", 1);
		}
		//do action
		else if (mayWalk && !GameMgr.i.mouseOverGUI && Input.GetMouseButton(0)) {
			// GetMouseButton, not GetMouseButtonDown, so holding the button starts the walk as
			// soon as a valid path appears.
			c.acting = false;
			c.walking = true;
		}
	}
	
	
	/// <summary>
	/// Decides in a single call. A creature that was hit chases its attacker while its counter
	/// lasts, otherwise the first aware creature of the other side. With no target no path is set,
	/// so the turn passes without moving.
	/// </summary>
	private void ControlCreatureByComputer(Creature c) {
		focusedTile = null;
		focusedCreature = null;
		focusedDecoration = null;
		
		if (c.aggressiveCounter > 0 && c.aggressiveTarget != null) {
			focusedCreature = c.aggressiveTarget;
		}
		else {		
			List<Creature> aware = c.Aware();
			Creature aggressiveTo = aware.Find (other => c.saveData.hostile != other.saveData.hostile);
			if (aggressiveTo != null) {
				focusedCreature = aggressiveTo;
			}
		}
		if (focusedCreature != null) {
			focusedTile = focusedCreature.parentTile;
			c.walking = true;
			c.aggressive = true;
			SetPath(c.parentTile, focusedTile, c.skills[(int)Skill.Steps], true, c.template.flying);
		}
		
		// Always cleared, so the coroutine's decision loop runs only once for computer creatures.
		c.acting = false;
	}
	
	
	/// <summary>
	/// Returns null when no creature has a turn.
	/// </summary>
	public Creature GetCurrentCreature() {
		if (currentIndex < 0 || creatures.Count == 0) {
			return null;
		}
		return creatures[currentIndex];
	}
	
	/// <summary>
	/// Builds pathVisualizeMaxLength quads of four vertices and two triangles (0,1,2 and 2,3,0).
	/// With 50 quads that is 200 vertices and 300 indices. All start at the origin, so nothing
	/// shows until SetPath moves them.
	/// </summary>
	private void InitializePathMesh() {
		
		Mesh m = new Mesh();
		m.name = "Path Mesh";
		
		int[] tris = new int[pathVisualizeMaxLength * 6];
		Vector3[] verts = new Vector3[pathVisualizeMaxLength * 4];
		Vector2[] uvs = new Vector2[pathVisualizeMaxLength * 4]; 
		Vector3[] normals = new Vector3[pathVisualizeMaxLength * 4];
		for (int i = 0; i < pathVisualizeMaxLength; i++) {
			int prim = i * 6;
			int vert = i * 4;
			
			verts[vert] = Vector3.zero;
			normals[vert] = Vector3.up;
			uvs[vert] = Vector2.zero;
			
			verts[vert+1] = Vector3.zero;
			normals[vert+1] = Vector3.up;
			uvs[vert+1] = Vector2.zero;
			
			verts[vert+2] = Vector3.zero;
			normals[vert+2] = Vector3.up;
			uvs[vert+2] = Vector2.zero;
			
			verts[vert+3] = Vector3.zero;
			normals[vert+3] = Vector3.up;
			uvs[vert+3] = Vector2.zero;
			
			tris[prim] = vert;
			tris[prim+1] = vert+1;
			tris[prim+2] = vert+2;
			
			tris[prim+3] = vert+2;
			tris[prim+4] = vert+3;
			tris[prim+5] = vert;
		}
			
		m.vertices = verts;
		m.normals = normals;
		m.uv = uvs;
		m.triangles = tris;

		pathVisualizeMesh = m;
		
		pathVisualizer = new GameObject("_ PATH");
		pathVisualizer.layer = LayerMask.NameToLayer("Ignore Raycast");
		
		MeshRenderer mr = pathVisualizer.AddComponent<MeshRenderer>();
		MeshFilter mf = pathVisualizer.AddComponent<MeshFilter>();
		mf.sharedMesh = pathVisualizeMesh;
		
		mr.sharedMaterial = pathMaterial;
	}
	
	/// <summary>
	/// Only hides the object; the mesh data stays for the next SetPath.
	/// </summary>
	private void HidePath() {
		pathVisualizer.active = false;
	}
	
	/// <summary>
	/// Finds a path from A to B and sets mayWalk. For the current player creature it also redraws
	/// the path quads, large at the last reachable tile and with good or bad UVs by reach. The
	/// return value is true only when a new path was found.
	/// </summary>
	private bool SetPath(Tile A, Tile B, int maxLength, bool lastMayBeOccupied, bool flying) {
		// Same endpoints as the current path: nothing is redone, and mayWalk and the display keep
		// their earlier state.
		if (currentPath != null && currentPath[0] == A && currentPath[currentPath.Length-1] == B) {
			return false;
		}
	
		mayWalk = false;
		
		HidePath();
		currentPath = null;
		// A missing or identical endpoint leaves no path and mayWalk false.
		if (A == null || B == null || A == B) {
			return false;
		}
		if (Helpers.FindPath(A, B, out currentPath, lastMayBeOccupied, flying)) {
			mayWalk = true;
			
			// Computer creatures get a path but no drawing.
			if (GetCurrentCreature().saveData.isControlledByPlayer) {
				int i = 0;
				Vector3[] verts = pathVisualizeMesh.vertices;
				Vector2[] uvs = pathVisualizeMesh.uv;
				foreach (Tile tile in currentPath) {
					float size = pathTileHalfSize;
					// The large quad marks the last reachable tile. With Steps 3 and a 6-tile path
					// (indices 0–5), tile 3 is large, tiles 0–3 use good UVs and tiles 4–5 bad
					// ones; a path that fits enlarges its final tile.
					if (i == maxLength || (currentPath.Length <= maxLength && i == currentPath.Length-1)) {
						size = pathEndTileHalfSize;
					}  
					
					int vert = i * 4;
					float left = tile.worldPos.x + size;
					float right = tile.worldPos.x - size;
					float top = tile.worldPos.z + size;
					float bottom = tile.worldPos.z - size;
					// The quad is lifted 0.01 above the tile so it draws on top of the floor
					// surface.
					float height = tile.height + 0.01f;
					
					verts[vert + 0] = new Vector3(right,height,bottom);
					verts[vert + 1] = new Vector3(right,height,top);
					verts[vert + 2] = new Vector3(left,height,top);
					verts[vert + 3] = new Vector3(left,height,bottom);
					
					if (i <= maxLength) {
						uvs[vert] = pathUVCoordsGood[0];
						uvs[vert+1] = pathUVCoordsGood[1]; 
						uvs[vert+2] = pathUVCoordsGood[2];
						uvs[vert+3] = pathUVCoordsGood[3];
					}
					else {
						uvs[vert] = pathUVCoordsBad[0];
						uvs[vert+1] = pathUVCoordsBad[1]; 
						uvs[vert+2] = pathUVCoordsBad[2];
						uvs[vert+3] = pathUVCoordsBad[3];
					}
					
					i++;
					// Drawing stops at mesh capacity even if the path is longer.
					if (i >= pathVisualizeMaxLength) {
						break;
					}
				}
				
				// Quads from a longer earlier path are collapsed to the origin so they vanish.
				while (i < oldPathLength) {
					
					int vert = i * 4;
					verts[vert + 0] = Vector3.zero;
					verts[vert + 1] = Vector3.zero;
					verts[vert + 2] = Vector3.zero;
					verts[vert + 3] = Vector3.zero;
					
					i++;
				}
				// Records how many quads are drawn now, for the next call's cleanup.
				oldPathLength = Mathf.Min(currentPath.Length, pathVisualizeMaxLength);
				
				
				pathVisualizeMesh.vertices = verts;
				pathVisualizeMesh.uv = uvs;
				// The vertices moved, so the bounds must be recalculated or culling would use the
				// old box.
				pathVisualizeMesh.RecalculateBounds();
				
				pathVisualizer.active = true;
			}
			return true;
		}
		return false;
		
	}
	
	
	/// <summary>
	/// Rebuilds one creature from its save record, with ReloadData having set reloading.
	/// </summary>
	private void ReloadCreature(GameSaveDataCreature saveData) {
		
		
		// The tile index was stored as x + cardSize * y; with cardSize 8, tile (3,2) is 19.
		Card card = CardMgr.i.cards[new Position(saveData.cardX, saveData.cardY)];
		Creature c = CreateCreature (saveData.index, card.rotatedTiles[saveData.tile], -1);
		
		c.saveData = saveData;
		if (!saveData.isControlledByPlayer) {
			// Computer creatures are rebuilt from level 1 by seeding with the stored seed, so the
			// level-up roll repeats the random draw made at creation.
			c.saveData.level = 1;
			Random.seed = c.saveData.randomSeed;
			// The integer Random.Range excludes its maximum: startLevel 3 gives 4 or 5 level-ups.
			c.AutomaticLevelUp(Random.Range((c.saveData.startLevel-1)*2, c.saveData.startLevel*2), true);
		}
		
		c.SetHostile(c.saveData.hostile);
		
		if (c.saveData.lightCounter > 0) {
			// Restores an active torch light with its remaining duration.
			c.SetLight(15, 1, c.saveData.lightCounter);
		}

		
		if (c.saveData.storyIndex >= 0) {
			c.name = CardMgr.i.story.contents[c.saveData.storyIndex].name;
		}
		
		// Recreates the effect visuals for counters still running.
		CreateEffects(c);
	}
	
	/// <summary>
	/// Clones template n onto tile t and registers it. Outside reloading it also creates a save
	/// record, and for level &gt; 0 it rolls level-ups and items. A null tile returns null with
	/// nothing created.
	/// </summary>
	public Creature CreateCreature (int n, Tile t, int level)
	{		
		if (t == null) {
			return null;
		}
		
		CreatureTemplate template = creatureTemplates[n];
		
		
		GameObject go = (GameObject)Instantiate(template.gameObject);
		Helpers.SetLayer(go, LayerMask.NameToLayer("Creatures"));
		
		Creature c = go.AddComponent<Creature>();
		
		c.name = template.name;
		for (int i = 0; i < c.skills.Length; i++) {
			c.skills[i] = template.skills.start[i];
		}
		c.template = template;
		

				
		// The save record stores the card coordinates and the tile index x + cardSize * y that
		// ReloadCreature reads back.
		if (!reloading) {
			c.saveData = GameSave.AddCreature(t.parentCard.position.x, t.parentCard.position.y, t.position.x + CardMgr.i.cardSize * t.position.y, n);
			c.saveData.startLevel = level;
		}
		
		RegisterCreature (c, t);
		
		if (!reloading && level > 0) {
			// The seed is drawn, stored and applied together so ReloadCreature can repeat the
			// level-up rolls.
			Random.seed = c.saveData.randomSeed = Random.Range (5, 16777216);
			c.AutomaticLevelUp(Random.Range((level-1)*2, level*2), reloading);
			// Items use the seed minus one, a separate stream from the level-up draws.
			Random.seed = c.saveData.randomSeed - 1;
			
			// Random.Range(-2, 2) gives -2..1, so -2 or -1 give no item, 0 gives one and 1 gives
			// two.
			for(int i = Random.Range(-2, 2); i >= 0; i--) {
				ItemMgr.i.CreateRandomItem(c, level);
			}
		}
		
		return c;
	}
	
	public Creature CreateRandomCreature(Tile t, int level) {
		int n = Helpers.GetRandomIndex(CardMgr.i.probabilitiesCreatures);
		
		return CreateCreature(n, t, level);
	}
	
	public void RegisterCreature(Creature c, Tile t) {
		c.gameObject.SetActiveRecursively(true);
		
		SetOnTile(c, t);
		
		c.transform.position = t.worldPos;
		// Each creature faces one of four random directions in steps of 90 degrees.
		c.transform.eulerAngles += new Vector3(0, Random.Range(0, 4) * 90, 0);
		
		creatures.Add(c);
		
		
		
		// The first registered creature starts the turn order.
		if (currentIndex < 0) {
			currentIndex = 0;
		}
	}
	
	/// <summary>
	/// Drops the inventory, removes the creature from the list and save data, fixes currentIndex,
	/// and destroys it either at once or after a death animation.
	/// </summary>
	public void RemoveCreature(Creature c, bool instant) {
		if (c == null) {
			return;
		}
		
		if (c.inventory != null && c.inventory.items != null) {
			for (int i = c.inventory.items.Count-1; i >= 0; i--) {
				// Each item has a 20% chance to land on a neighbouring floor tile, falling back to
				// the creature's own tile when there is none.
				Tile t = (Random.value < 0.2f) ? c.parentTile.GetRandomFloorNeighbour(false) : c.parentTile;
				ItemMgr.i.SetOnTile(c.inventory.items[i], (t != null) ? t : c.parentTile);
			}
		}
		
		
		// Removing a creature before the current one shifts the list, so the index steps back to
		// stay on the same creature ([A,B,C] at 2, remove A, now 1 = C). Removing the current one
		// moves the next creature into its slot, and stepping back lets the end-of-turn increment
		// reach it.
		int removedIndex = creatures.IndexOf(c);
		creatures.Remove(c);
		if (removedIndex < currentIndex) {
			currentIndex--;
		}
		else if (removedIndex == currentIndex) {
			currentIndex--;
		}
		
		c.parentTile.creature = null;
		c.parentTile = null;
		c.saveData.isControlledByPlayer = false;
		
		GameSave.RemoveCreature(c.saveData);
		
		
		// Death animation; Ignore Raycast takes the body out of picking, and the object goes after
		// 3 s, the component after 0.1 s.
		if (!instant) {
			c.Animate(-3);
			c.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
			Destroy(c.gameObject, 3);
			Destroy(c, 0.1f);
		}
		else {
			Destroy(c.gameObject);
		}
	}
	
	/// <summary>
	/// Clears every creature except exception. The saved creature list is rebuilt to hold only that
	/// creature's record.
	/// </summary>
	public void DestroyAllCreatures(Creature exception) {
		
		GameSave.data.creatures.Clear();
		
		foreach(Creature c in creatures) {
			// Tweens are stopped before destroying so none keep driving a removed object.
			iTween.Stop(c.gameObject);
			if (c != exception) {
				Destroy(c.gameObject);
			}
			else {
				// The kept creature is detached from its card and deactivated, so it is not
				// destroyed together with the card's object.
				c.transform.parent = null;
				c.gameObject.SetActiveRecursively(false);
				GameSave.data.creatures.Add(c.saveData);
			}
		}
		creatures.Clear();
		HidePath();
		UpdateArrows(null);
		currentIndex = -1;
	}
	
	/// <summary>
	/// Moves tile ownership, clearing the old tile's reference first so two tiles never point at
	/// one creature. The transform is parented to the tile's card so it follows the card.
	/// </summary>
	public void SetOnTile(Creature c, Tile t) {
		if (c.parentTile != null) {
			c.parentTile.creature = null;			
		}
		t.creature = c;
		
		c.parentTile = t;
		if (t != null && c != null) {
			c.transform.parent = t.parentCard.transform;
		}
		
	}
	
	/// <summary>
	/// Always destroys the existing arrows first, so passing null just clears them. New arrows
	/// appear only on sides where the creature stands on the card border and no neighbouring card
	/// exists.
	/// </summary>
	private void UpdateArrows(Creature c) {
		
		foreach(KeyValuePair<Collider, int> kvp in arrows) {
			Helpers.DestroyRoot(kvp.Key.transform);
			
		}
		arrows.Clear();
		
		if (c == null || !c.saveData.isControlledByPlayer || c.walking) {
			return;
		}
		
		// Sides in order 0 to 3: bottom edge (y = 0), right edge (x max), top edge (y max), left
		// edge (x = 0), matching neighbours[i].
		bool[] borders = {
			c.parentTile.position.y == 0,
			c.parentTile.position.x == CardMgr.i.cardSize-1,
			c.parentTile.position.y == CardMgr.i.cardSize-1,
			c.parentTile.position.x == 0,
		};
		
		for (int i = 0; i < 4; i++) {
			if (borders[i] && c.parentTile.parentCard.neighbours[i] == null) {
				GameObject go = (GameObject)Instantiate(arrowTemplate, c.parentTile.parentCard.transform.position, Quaternion.Euler(0, i * 90, 0));
				go.SetActiveRecursively(true);
				// Each arrow is rotated i * 90 degrees and pushed 0.75 card sizes out from the
				// card centre: 6 units for cardSize 8.
				go.transform.Translate(Vector3.forward * CardMgr.i.cardSize * 0.75f, Space.Self);
				go.name = "Arrow " + i;
				arrows[go.GetComponentInChildren<Collider>()] = i;
			}
		}
	}
	
	/// <summary>
	/// Rolls a hit and its damage. Damage that would bring health to zero or below gives the
	/// attacker experience equal to the victim's level. Otherwise the victim targets the attacker
	/// for FollowingDuration turns.
	/// </summary>
	private void Attack(Creature a, Creature b) {
		
		bool isHit = SkillCalculations.IsHitting(a, b);
		int healthChange = isHit ? SkillCalculations.HitAmount(a, b) : 0;
		
		if (b.saveData.health - healthChange <= 0) {
			a.GiveExperience(b.saveData.level);
		}
		else {
			b.aggressiveTarget = a;
			b.aggressiveCounter = SkillCalculations.FollowingDuration(b.skills);
		}

		b.ChangeHealth(-healthChange, (!isHit) ? "missed" : "no effect");
	}
	
	private void TalkTo(Creature a, Creature b, float seconds) {
		
		GameMgr.i.currentText = (b.saveData.storyIndex < 0) ? string.Empty : CardMgr.i.story.contents[b.saveData.storyIndex].text;
		
		if (GameMgr.i.currentText == string.Empty) {
			// Creatures without story text get one of four lines; Range(0, 4) yields 0–3, so a
			// case always matches.
			switch(Random.Range(0, 4)) {
			case 0:
				GameMgr.i.currentText = b.name + " is in deep thoughts.";
				break;
			case 1:
				GameMgr.i.currentText = b.name + " nods.";
				break;
			case 2:
				GameMgr.i.currentText = b.name + " doesn't say anything.";
				break;
			case 3:
				GameMgr.i.currentText = b.name + " breathes heavily.";
				break;
			}
		}
		
		// The listener hops toward the speaker's tile unless it is already jumping, using floor
		// height over an abyss for a flying speaker.
		if (b.GetComponent<JumpTo>() == null) {
			if (a.template.flying && a.parentTile.type == TileType.Abyss) {
				JumpTo.Now(b.gameObject, new Vector3(a.parentTile.worldPos.x, CardMgr.i.floorHeight, a.parentTile.worldPos.z), seconds, true);
			}
			else {
				JumpTo.Now(b.gameObject, a.parentTile.worldPos, seconds, true);
			}
		}
	}
	
	
	/// <summary>
	/// Per-turn tick: creates the visual while the counter is positive, removes it once the counter
	/// is zero or below, then decrements. With counter 2 the visual appears on tick 1, stays on
	/// tick 2 and is removed on tick 3.
	/// </summary>
	public void MagicShield(Creature c) {
		if (c.saveData.magicShieldCounter <= 0 && c.magicShieldEffect != null) {
			Destroy(c.magicShieldEffect);
			c.magicShieldEffect = null;
		}
		else if (c.saveData.magicShieldCounter > 0 && c.magicShieldEffect == null) {
			c.magicShieldEffect = (GameObject)Instantiate(shieldEffect);
			c.magicShieldEffect.SetActiveRecursively(true);
			c.magicShieldEffect.transform.position = c.transform.position;
			c.magicShieldEffect.transform.parent = c.transform;
		}
		c.saveData.magicShieldCounter--;
	}
	
	/// <summary>
	/// The same tick pattern as MagicShield, plus poisonImpact damage on each call.
	/// </summary>
	public void Poison(Creature c) {
		if (c.saveData.poisonCounter <= 0 && c.poisonEffect != null) {
			Destroy(c.poisonEffect);
			c.poisonEffect = null;
		}
		else if (c.saveData.poisonCounter > 0 && c.poisonEffect == null) {
			c.poisonEffect = (GameObject)Instantiate(i.poisonEffect);
			c.poisonEffect.SetActiveRecursively(true);
			c.poisonEffect.transform.position = c.transform.position;
			c.poisonEffect.transform.parent = c.transform;
		}
		
		c.ChangeHealth(-c.saveData.poisonImpact, string.Empty);
		c.saveData.poisonCounter--;
	}
	
	/// <summary>
	/// The same tick pattern as MagicShield, for invisibility.
	/// </summary>
	public void Invisible(Creature c) {
		if (c.saveData.invisibilityCounter <= 0 && c.invisibilityEffect != null) {
			Destroy(c.invisibilityEffect);
			c.invisibilityEffect = null;
		}
		else if (c.saveData.invisibilityCounter > 0 && c.invisibilityEffect == null) {
			c.invisibilityEffect = (GameObject)Instantiate(i.invisibilityEffect);
			c.invisibilityEffect.SetActiveRecursively(true);
			c.invisibilityEffect.transform.position = c.transform.position;
			c.invisibilityEffect.transform.parent = c.transform;
		}
		c.saveData.invisibilityCounter--;
	}
	
	
	/// <summary>
	/// Creates the missing visuals for active counters without ticking them, as ReloadCreature
	/// needs.
	/// </summary>
	public void CreateEffects(Creature c) {
		if (c.saveData.magicShieldCounter > 0 && c.magicShieldEffect == null) {
			c.magicShieldEffect = (GameObject)Instantiate(shieldEffect);
			c.magicShieldEffect.SetActiveRecursively(true);
			c.magicShieldEffect.transform.position = c.transform.position;
			c.magicShieldEffect.transform.parent = c.transform;
		}
		
		if (c.saveData.poisonCounter > 0 && c.poisonEffect == null) {
			c.poisonEffect = (GameObject)Instantiate(i.poisonEffect);
			c.poisonEffect.SetActiveRecursively(true);
			c.poisonEffect.transform.position = c.transform.position;
			c.poisonEffect.transform.parent = c.transform;
		}
		
		if (c.saveData.invisibilityCounter > 0 && c.invisibilityEffect == null) {
			c.invisibilityEffect = (GameObject)Instantiate(i.invisibilityEffect);
			c.invisibilityEffect.SetActiveRecursively(true);
			c.invisibilityEffect.transform.position = c.transform.position;
			c.invisibilityEffect.transform.parent = c.transform;
		}
	}
	
	/// <summary>
	/// When the counter reaches zero, the template's light range and intensity come back, and 0 is
	/// passed as the remaining duration.
	/// </summary>
	public void TorchLight(Creature c) {
		c.saveData.lightCounter--;
		if (c.saveData.lightCounter <= 0) {
			c.SetLight(c.template.lightStart[0], c.template.lightStart[1], 0);
		}
	}
	
	
	/// <summary>
	/// The reloading flag is held for the whole loop so CreateCreature keeps the stored records,
	/// and turns restart from the first creature.
	/// </summary>
	public void ReloadData() {
		reloading = true;
		foreach (GameSaveDataCreature c in GameSave.data.creatures) {
			ReloadCreature(c);
		}
		currentIndex = 0;
		
		reloading = false;
	}
}
