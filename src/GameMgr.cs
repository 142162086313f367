/*
 * Runs the game's top-level flow as a Unity singleton: it owns the orbiting camera, the
 * immediate-mode GUI, the music, and starting, restarting and advancing levels. Start builds a
 * camera pivot and lays out every GUI rectangle. Each frame, Update reads keys and drives
 * CameraControl and ScreenWatching. OnGUI draws the title screen, the win screen, or the HUD with
 * its inventory, floor pickup, death, help, dialog and level-up panels. StartGame and ExtentLevel
 * start coroutines that create cards through CardMgr, wait for their tweens to finish, and then
 * fill them with decorations, items and creatures, keeping progress in GameSave.data and saving
 * it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Other objects reach the instance through the static field i, which Awake assigns; if several
/// instances exist, the last one to wake wins.
/// </summary>
public class GameMgr : MonoBehaviour
{
  //
  // Singleton
  //
  public static GameMgr i;

  //
  // Public stuff
  //
  public float                    camMinZoom = 3;
  /// <summary>
  /// These bounds clamp camZoomFactor, the camera's distance from the pivot along camLookAtVec;
  /// with 3 and 20 the starting distance is 3 + 17 * 0.25 = 7.25.
  /// </summary>
  public float                    camMaxZoom = 20;
  /// <summary>
  /// Direction from the pivot to the camera; Start normalizes it, so (0, 1, -1) gives a 45 degree
  /// view from above and behind.
  /// </summary>
  public Vector3                  camLookAtVec = new Vector3(0, 1, -1);
  /// <summary>
  /// Filled from Camera.main in Start rather than from the Inspector.
  /// </summary>
  [System.NonSerialized]
  public Camera                   camMain;
  /// <summary>
  /// True only in frames where the right mouse button is held; CameraControl clears it at the start
  /// of every frame.
  /// </summary>
  [System.NonSerialized]
  public bool                     camIsRotating = false;
  /// <summary>
  /// While set, CameraControl re-centres the pivot on the main character every frame; any unshifted
  /// horizontal or vertical input clears it.
  /// </summary>
  public bool                     camIsLocked;

  //
  // Private globals
  //
  private bool                    gameStarted = false;
  /// <summary>
  /// Pivot object created in Start; the camera is its child, so rotating or moving this transform
  /// orbits or pans the view.
  /// </summary>
  private Transform               camDummy;

  /// <summary>
  /// Current camera distance from the pivot, kept between camMinZoom and camMaxZoom by every zoom
  /// path.
  /// </summary>
  private float                   camZoomFactor;

  /// <summary>
  /// Last screen size passed to SetResolution; ScreenWatching compares the screen against it to lay
  /// everything out again after a resize.
  /// </summary>
  private Position                savedResolution = new Position(800, 600);
  /// <summary>
  /// The message font follows the screen height, while the GUI fonts are computed from a fixed 480
  /// and do not change with the window.
  /// </summary>
  private int                     fontMessagesHeight;
  private int                     fontGUIHeight;
  private int                     fontGUIBiggerHeight;
  /// <summary>
  /// Percentages used by SetResolution; for example, 5 on a 600-pixel-high screen gives 30-pixel
  /// messages.
  /// </summary>
  public float                    fontMessagesPercent = 5.0f;
  public float                    fontGUIPercent = 3.0f;

  /// <summary>
  /// Template for floating messages; Start hides it and CreateShortMessage clones it.
  /// </summary>
  public GUIText                  message;

  /// <summary>
  /// Player creature; OnGUI shows the death screen when it is null while help is closed and no
  /// start is in progress.
  /// </summary>
  [System.NonSerialized]
  public Creature                 mainCharacter;
  /// <summary>
  /// Inventory item whose detail panel is open; while it is set, that panel replaces the item grid.
  /// </summary>
  private Item                    selectedItem;

  public GUIStyle                 windowStyle;
  public GUIStyle                 buttonStyle;
  public GUIStyle                 itemStyle;
  public GUIStyle                 labelStyle;
  public GUIStyle                 infoStyle;
  public GUIStyle                 nameTextStyle;
  public GUIStyle                 deathStyle;
  public GUIStyle                 dialogStyle;
  /// <summary>
  /// Four textures indexed by OnGUI as health background, health fill, mana background and mana
  /// fill.
  /// </summary>
  public Texture2D[]              healthAndMana = new Texture2D[4];
  /// <summary>
  /// This rectangle and the ones below are rebuilt by SetResolution.
  /// </summary>
  private Rect                    inventoryWindow;
  private Rect                    inventoryGroup;
  private Rect                    pickupWindow;
  private Rect                    nameWindow;
  private Rect                    pickupGroup;
  private Rect                    waitButton;
  private Rect                    focusButton;
  private Rect                    infoLabel;
  private Rect                    healthBar;
  private Rect                    manaBar;
  /// <summary>
  /// Five stat panels laid side by side to the right of the inventory.
  /// </summary>
  private Rect[]                  skillsWindows = new Rect[5];
  private Rect                    dialogWindow;
  private Rect                    helpWindow;
  /// <summary>
  /// Rebuilt on every OnGUI call from the panels drawn in that call, so it only reflects what is
  /// currently on screen.
  /// </summary>
  [System.NonSerialized]
  public bool                     mouseOverGUI = false;

  private Vector2                 inventoryScrollPosition = new Vector2();
  /// <summary>
  /// Hover caption; Update empties it every frame, so whatever sets it has to set it again each
  /// frame for OnGUI to keep showing it.
  /// </summary>
  [System.NonSerialized]
  public string                   nameText = string.Empty;
  /// <summary>
  /// Text for the dialog box; while it is non-empty and help is closed, the box stays up until
  /// Close empties it.
  /// </summary>
  [System.NonSerialized]
  public string                   currentText = string.Empty;
  /// <summary>
  /// Accumulated inside OnGUI while the death condition holds; the death dialog appears once it
  /// passes 4, and InitGame resets it.
  /// </summary>
  private float                   deathTime = 0;
  /// <summary>
  /// Count of pending level-ups; each Finish in LevelUpGUI spends one.
  /// </summary>
  [System.NonSerialized]
  public int                      levelUp = 0;
  /// <summary>
  /// Attribute chosen for the +1 main increase, or -1 while none is chosen.
  /// </summary>
  private int                     levelUpChosenMain = -1;
  /// <summary>
  /// How many of the three skill points are assigned in the current level-up.
  /// </summary>
  private int                     levelUpChosenSub = 0;
  /// <summary>
  /// Per-skill increases staged in the level-up dialog, indexed by SkillCalculations.Skill and
  /// added to the character on Finish.
  /// </summary>
  private int[]                   levelUpChosenSkills = new int[(int)SkillCalculations.Skill.Count];
  /// <summary>
  /// Story slots not yet placed on this level: 0 stands for the closing card, and n &gt; 0 stands
  /// for story.contents[n - 1].
  /// </summary>
  private List<int>               storyContentLeft;
  /// <summary>
  /// Stays true until a title-screen button is pressed; meanwhile Update ignores input and OnGUI
  /// draws only the title.
  /// </summary>
  private bool                    firstStart = true;
  /// <summary>
  /// Help overlay visibility, toggled with H; it starts shown and ReloadData clears it.
  /// </summary>
  [System.NonSerialized]
  public bool                     help = true;
  public Texture2D                logo;
  /// <summary>
  /// When set, OnGUI draws only the win screen, whose button clears the flag and moves on to the
  /// next level.
  /// </summary>
  [System.NonSerialized]
  public bool                     gameWon = false;
  /// <summary>
  /// Multiplier for mouse-drag rotation, chosen per platform in Start.
  /// </summary>
  private float                   rotationSpeed;
  /// <summary>
  /// Music on or off, toggled with M; InitMusic returns immediately while it is false.
  /// </summary>
  private bool                    music = true;

  //
  // Sounds
  //
  public AudioSource              audioSource;
  /// <summary>
  /// Pool from which InitMusic picks one clip at random.
  /// </summary>
  public AudioClip[]              songs;

  /// <summary>
  /// Style with no visuals, used for the invisible clickable area in the help window.
  /// </summary>
  private GUIStyle emptyButtonStyle = new GUIStyle();

  //
  // Save game
  //
  public GameSave                 gameSave;

  //
  // MonoBehaviour implementation
  //
  void Awake()
  {
    // Assigned in Awake so that other objects can already use GameMgr.i in their Start methods.
    i = this;
    // Turns off the GUILayout pass; every panel here uses fixed rectangles, so GUILayout calls are
    // not available in OnGUI.
    useGUILayout = false;
    gameSave = new GameSave();
  }

  void Start()
  {
    camMain = Camera.main;
    // The pivot is created at the origin, so the world position set below equals the camera's
    // local offset once it is parented.
    camDummy = new GameObject("Camera Dummy").transform;
    camZoomFactor = camMinZoom + (camMaxZoom - camMinZoom) * 0.25f;
    camLookAtVec.Normalize();
    // The camera is placed at camLookAtVec * zoom, aimed at the pivot and then parented to it, so
    // later zoom changes only need to touch localPosition.
    camMain.transform.position = camLookAtVec * camZoomFactor;
    camMain.transform.LookAt(camDummy);
    camMain.transform.parent = camDummy;

    // Lays out fonts and rectangles once for the current screen; ScreenWatching repeats this
    // whenever the size changes.
    SetResolution(Screen.width, Screen.height);

    // The template is parked on this object at zero scale and deactivated, so it never shows up by
    // itself.
    message.transform.parent = transform;
    message.transform.position = Vector3.zero;
    message.transform.localScale = Vector3.zero;
    message.gameObject.SetActiveRecursively(false);

    // Tweens this object from Vector3.up back to its current position over half a second.
    iTween.MoveFrom(gameObject, Vector3.up, 0.5f);

    // Mouse rotation uses 0.05 on the macOS editor and players and 0.25 on every other platform.
    if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
    {
      rotationSpeed = 0.05f;
    }
    else
    {
      rotationSpeed = 0.25f;
    }
  }

  /// <summary>
  /// Clears per-run GUI state (death timer, texts, selected item) and rebuilds the full list of
  /// story slots.
  /// </summary>
  private void InitGame()
  {
    deathTime = 0;

    currentText = string.Empty;
    nameText = string.Empty;
    selectedItem = null;

    storyContentLeft = new List<int>();
    // Adds slots 0 through contents.Length; with 3 contents the list is {0, 1, 2, 3}, where 0 is
    // the closing card.
    for(int i = 0; i < CardMgr.i.story.contents.Length+1; i++)
    {
      storyContentLeft.Add(i);
    }
  }

  /// <summary>
  /// Fades the volume to 0 over 0.8 seconds instead of stopping the clip, and does so only while a
  /// clip is playing.
  /// </summary>
  private void StopMusic()
  {
    if(audioSource.clip != null && audioSource.isPlaying)
    {
      iTween.AudioTo(audioSource.gameObject, iTween.Hash("volume", 0.0f, "time", 0.8f));
    }
  }

  private void InitMusic()
  {
    if(!music)
    {
      return;
    }

    if(songs != null && songs.Length > 0)
    {
      // Integer Random.Range excludes its maximum, so any index from 0 to songs.Length - 1 can be
      // chosen.
      audioSource.clip = songs[Random.Range(0, songs.Length)];
      audioSource.Play();
      // Fades the volume up to 0.5 over one second.
      iTween.AudioTo(audioSource.gameObject, iTween.Hash("volume", 0.5f, "time", 1.0f));
    }
  }

  /// <summary>
  /// Centres the camera on the origin, where the first card is created, and sets gameStarted so the
  /// death screen stays hidden while StartGameCR builds the level.
  /// </summary>
  private void StartGame()
  {
    FocusCamera(Vector3.zero);
    gameStarted = true;
    InitGame();
    StartCoroutine("StartGameCR");
  }

  private IEnumerator StartGameCR()
  {
    StopMusic();

    // Each level starts with 20 exploration cards for ExtentLevel to spend and with no story
    // content recorded as placed.
    GameSave.data.dungeonCards = 20;
    GameSave.data.storyContentPlaced.Clear();

    Card card = null;
    // A negative firstCard means the story has no fixed opening card, so a random one goes to grid
    // (0, 0) with a random rotation from 0 to 3.
    if(CardMgr.i.story.firstCard < 0)
    {
      card = CardMgr.i.CreateRandomCard(0, 0, Random.Range(0, 4));
    }
    else
    {
      card = CardMgr.i.CreateCard(CardMgr.i.story.firstCard, 0, 0, Random.Range(0, 4));
    }
    card.Animate(0.5f);

    // Waits until every tween on the card has finished, so its tiles are in their final place
    // before anything is put on them.
    while(iTween.Count(card.gameObject) > 0)
    {
      yield return null;
    }

    yield return new WaitForSeconds(0.05f);

    // The opening decoration takes a random free tile, and the player appears on a floor neighbour
    // of that tile.
    Tile ladder = card.GetRandomFreeTile(true);

    DecorationMgr.i.CreateDecoration(CardMgr.i.story.firstDecoration, ladder);

    // A null character means a new run; after NextLevel the existing character is registered on
    // the new map and keeps its stats and inventory.
    if(mainCharacter == null)
    {
      mainCharacter = CreatureMgr.i.CreateCreature(0, ladder.GetRandomFloorNeighbour(true), -1);
      mainCharacter.saveData.isControlledByPlayer = true;
      // Starting stats for a new character; items 0 and 10 are equipped, while 18 and 15 only go
      // into the inventory.
      mainCharacter.skills[(int)SkillCalculations.Skill.MaxHealth] = 10;
      mainCharacter.skills[(int)SkillCalculations.Skill.MaxMana] = 10;
      mainCharacter.skills[(int)SkillCalculations.Skill.Speed] = 2;
      mainCharacter.saveData.hostile = false;

      Item tmpItem;

      tmpItem = ItemMgr.i.CreateItem(0, mainCharacter, GameSave.data.dungeonLevel);
      mainCharacter.Equip(tmpItem);

      tmpItem = ItemMgr.i.CreateItem(10, mainCharacter, GameSave.data.dungeonLevel);
      mainCharacter.Equip(tmpItem);

      ItemMgr.i.CreateItem(18, mainCharacter, GameSave.data.dungeonLevel);

      ItemMgr.i.CreateItem(15, mainCharacter, GameSave.data.dungeonLevel);
    }
    else
    {
      CreatureMgr.i.RegisterCreature(mainCharacter, ladder.GetRandomFloorNeighbour(true));
    }
    GameSave.data.mainCharacterSkills = mainCharacter.skills;
    mainCharacter.Animate(0.8f);

    // Waits just past the 0.8-second entrance animation before scattering three random items on
    // free tiles.
    yield return new WaitForSeconds(0.805f);

    for(int i = 0; i < 3; i++)
    {
      ItemMgr.i.CreateRandomItem(card.GetRandomFreeTile(false), GameSave.data.dungeonLevel);
    }

    mainCharacter.Message("Dungeon Level " + GameSave.data.dungeonLevel + " reached:\n" + CardMgr.i.nameOfLevel, 0, 0.5f);
    // Clearing gameStarted here allows the death screen to appear again if mainCharacter becomes
    // null.
    gameStarted = false;

    InitMusic();

    GameSave.Save();
  }

  /// <summary>
  /// Restarts the game.
  /// </summary>
  public void RestartGame()
  {
    // Resets the save, returns to level 1 and drops the character so StartGameCR creates a fresh
    // one; every manager is emptied before ChangeToLevel(0) and StartGame run.
    gameSave.Reset();
    
    levelUp = 0;
    GameSave.data.dungeonLevel = 1;
    mainCharacter = null;
    DecorationMgr.i.DestroyAllDecorations();
    CreatureMgr.i.DestroyAllCreatures(null);
    ItemMgr.i.DestroyAllItems(null);
    CardMgr.i.DestroyAllCards();
    CardMgr.i.ChangeToLevel(0);
    StartGame();
  }

  /// <summary>
  /// Goes to the next level.
  /// </summary>
  public void NextLevel()
  {
    // The main character and its inventory items are passed to the destroy calls, while everything
    // else is cleared; ChangeToLevel takes a zero-based index, so level 2 loads index 1.
    GameSave.data.dungeonLevel++;
    DecorationMgr.i.DestroyAllDecorations();
    CreatureMgr.i.DestroyAllCreatures(mainCharacter);
    ItemMgr.i.DestroyAllItems(mainCharacter.inventory.items);
    CardMgr.i.DestroyAllCards();
    CardMgr.i.ChangeToLevel(GameSave.data.dungeonLevel-1);
    StartGame();
  }

  void Update()
  {
    // Cleared before anything else in the frame, so a caption only survives if it is set again
    // during this frame.
    nameText = string.Empty;
    // Input is ignored entirely until the title screen has been dismissed.
    if(firstStart)
    {
      return;
    }
    if(Input.GetKeyDown(KeyCode.H))
    {
      help = !help;
    }
    if(mainCharacter != null && Input.GetKeyDown(KeyCode.F))
    {
      // F toggles the camera: if it is unlocked, Focus locks it onto the character; if it is
      // locked, it is freed.
      if(camIsLocked == false) Focus();
      else camIsLocked = false;
    }
    // R ends the player's turn only while the player is acting, the same as the Rest button in
    // OnGUI.
    if(mainCharacter != null && mainCharacter.acting && Input.GetKeyDown(KeyCode.R))
    {
      mainCharacter.Message("Wait a turn ...", 0);
      mainCharacter.acting = false;
    }
    if(Input.GetKeyDown(KeyCode.M))
    {
      music = !music;
      if(music)
      {
        InitMusic();
      }
      else
      {
        StopMusic();
      }
    }

    CameraControl();
    ScreenWatching();
  }

  void OnGUI()
  {
    mouseOverGUI = false;
    // Converts the bottom-up Input.mousePosition into the top-down GUI coordinates that
    // Rect.Contains expects.
    Vector2 mousePos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

    // The title and win screens replace the whole HUD and return early.
    if(firstStart)
    {
      FirstStartGUI(mousePos);
      return;
    }

    if(gameWon)
    {
      GameWonGUI(mousePos);
      return;
    }

    // Beginn GUI Drawing
    for(int i = 0; i < skillsWindows.Length; i++)
    {
      mouseOverGUI = mouseOverGUI || skillsWindows[i].Contains(mousePos);
    }

    mouseOverGUI = mouseOverGUI || inventoryWindow.Contains(mousePos);

    GUI.Label(infoLabel, "Dungeon Level: " + GameSave.data.dungeonLevel + " | Exploration Cards: " + GameSave.data.dungeonCards, infoStyle);

    if(mainCharacter != null)
    {
      GUI.DrawTexture(healthBar, healthAndMana[0]);
      Rect bar = healthBar;
      // Shrinks the fill by the missing fraction: health 5 of 10 removes half the width, and full
      // health removes nothing.
      bar.width -= healthBar.width * (1.0f - ((float)mainCharacter.saveData.health/mainCharacter.skills[(int)SkillCalculations.Skill.MaxHealth]));
      GUI.DrawTexture(bar, healthAndMana[1]);

      GUI.DrawTexture(manaBar, healthAndMana[2]);
      Rect mana = manaBar;
      mana.width -= manaBar.width * (1.0f - ((float)mainCharacter.saveData.mana/mainCharacter.skills[(int)SkillCalculations.Skill.MaxMana]));
      GUI.DrawTexture(mana, healthAndMana[3]);

      string outText;
      outText = "Level " + mainCharacter.saveData.level + "\n";
      // XP needed for the next level is 2 * (level + 1)^2, so a level 2 character shows x/18.
      outText += "XP: " + mainCharacter.saveData.experience + "/" + ((mainCharacter.saveData.level+1)*(mainCharacter.saveData.level+1)*2) + "\n";
      outText += "H: " + mainCharacter.saveData.health + "/" + mainCharacter.skills[(int)SkillCalculations.Skill.MaxHealth] + "\n";
      outText += "M: " + mainCharacter.saveData.mana + "/" + mainCharacter.skills[(int)SkillCalculations.Skill.MaxMana] + "\n";
      GUI.Label(skillsWindows[0], outText, windowStyle);

      outText = "Str: " + mainCharacter.skills[(int)SkillCalculations.Skill.Str];
      // Weapon impact and bonusMalus follow Str and Dex with an explicit sign, for example Str:
      // 4(+2), Dex: 3(-1) or (+0) when the value is zero.
      outText += (mainCharacter.currentWeapon != null) ? "(" + ((mainCharacter.currentWeapon.impact >= 0) ? "+" : string.Empty) + mainCharacter.currentWeapon.impact + ")" : string.Empty;
      outText += "\n";
      outText += "Dex: " + mainCharacter.skills[(int)SkillCalculations.Skill.Dex];
      outText += (mainCharacter.currentWeapon != null) ? "(" + ((mainCharacter.currentWeapon.bonusMalus >= 0) ? "+" : string.Empty) + mainCharacter.currentWeapon.bonusMalus + ")" : string.Empty;
      outText += "\n";
      outText += "Int: " + mainCharacter.skills[(int)SkillCalculations.Skill.Int] + "\n";
      GUI.Label(skillsWindows[1], outText, windowStyle);

      outText = "Blade: " + mainCharacter.skills[(int)SkillCalculations.Skill.Blade] + "\n";
      outText += "Blunt: " + mainCharacter.skills[(int)SkillCalculations.Skill.Blunt] + "\n";
      outText += "Bow: " + mainCharacter.skills[(int)SkillCalculations.Skill.Bow] + "\n";
      GUI.Label(skillsWindows[2], outText, windowStyle);

      int armourAddon = mainCharacter.ArmourPower();
      // The armour bonus is appended only when it is nonzero, whereas the weapon values appear
      // whenever a weapon is equipped.
      outText = "Block: " + mainCharacter.skills[(int)SkillCalculations.Skill.Block] + ((armourAddon != 0) ? "(" + ((armourAddon>0) ? "+" : string.Empty) + armourAddon + ")": string.Empty) + "\n";
      outText += "Speed: " + mainCharacter.skills[(int)SkillCalculations.Skill.Speed] + "\n";
      outText += "Dodge: " + mainCharacter.skills[(int)SkillCalculations.Skill.Dodge] + "\n";
      GUI.Label(skillsWindows[3], outText, windowStyle);

      // Each status keeps its own line, left empty when the status is inactive, so the hunger word
      // always lands on the fourth line.
      outText = (mainCharacter.saveData.poisonCounter > 0) ? "poisened!\n" : "\n";
      outText += (mainCharacter.saveData.magicShieldCounter > 0) ? "protected\n" : "\n";
      outText += (mainCharacter.saveData.invisibilityCounter > 0) ? "invisible\n" : "\n";
      outText += mainCharacter.GetHungrynessAdjective();
      GUI.Label(skillsWindows[4], outText, windowStyle);

      if(nameText != string.Empty)
      {
        GUI.Label(nameWindow, nameText, nameTextStyle);
      }

      // Items use 32-pixel cells; the 190-pixel inventory window gives 5 columns, and the floor
      // pickup row uses the same limit.
      float size = 32;
      int width = (int)(inventoryWindow.width / size);

      GUI.Label(inventoryWindow, string.Empty, windowStyle);
      if(mainCharacter.inventory.GetCount() > 0)
      {
        // With an item selected, a large icon, its name, a use button and a drop button replace
        // the grid.
        if(selectedItem != null)
        {
          bool useItem = false;

          GUI.BeginGroup(inventoryGroup);
          Rect itemPosition = new Rect(0, 0, size * 2, size * 2);
          bool equipped = mainCharacter.HasEquipped(selectedItem);
          // GUI.Toggle returns the flipped state when clicked, so a result different from the
          // equipped flag means the icon was clicked, which here only closes the panel.
          if(equipped != GUI.Toggle(itemPosition, equipped, ItemMgr.i.textures[selectedItem.template.pictureIndex], itemStyle))
          {
            useItem = true;
          }

          GUI.Label(new Rect(2 * size, 0, size * 4, size * 2 / 3), selectedItem.GetName(mainCharacter.skills[(int)SkillCalculations.Skill.Int]), labelStyle);

          string usage = Item.GetVerb(selectedItem.template.type);
          // The verb of an equipped item gets the prefix "un".
          if(mainCharacter.HasEquipped(selectedItem)) usage = "un" + usage;

          // The use button appears only during the player's turn and only for item types whose
          // verb is not empty.
          if(mainCharacter.acting && usage != string.Empty)
            if(GUI.Button(new Rect(2 * size, 1 * size * 2 / 3, size * 3, size * 2 / 3), usage, buttonStyle))
            {
              ItemMgr.i.UseItem(selectedItem, mainCharacter);
              useItem = true;
              GameSave.Save();
            }
          if(mainCharacter.acting && GUI.Button(new Rect(2 * size, 2 * size * 2 / 3, size * 3, size * 2 / 3), "drop", buttonStyle))
          {
            // Dropping is allowed only while the player's tile holds fewer than 5 items; otherwise
            // the character reports that there is no room.
            if(mainCharacter.parentTile.GetItemCount() < 5)
            {
              ItemMgr.i.SetOnTile(selectedItem, mainCharacter.parentTile);
              // Dropped gear is also removed from the weapon slot and the five armour slots and its
              // saved equipped flag is cleared, so no equipped reference points at a floor item.
              if(selectedItem == mainCharacter.currentWeapon)
              {
                mainCharacter.currentWeapon = null;
              }
              selectedItem.saveData.equipped = false;
              for(int i = 0; i < (int)ArmourType.Count; i++)
              {
                if(selectedItem == mainCharacter.currentArmour[i])
                {
                  mainCharacter.currentArmour[i] = null;
                }
              }
              mainCharacter.Message("Dropped " + selectedItem.GetName(mainCharacter.skills[(int)SkillCalculations.Skill.Int]) + ".", -1);
              useItem = true;
              GameSave.Save();
            }
            else
            {
              mainCharacter.Message("No room!", 1);
            }
          }

          GUI.EndGroup();

          // Using, dropping or clicking the icon closes the panel, so the grid returns on the next
          // GUI call.
          if(useItem)
          {
            selectedItem = null;
          }
        }
        else
        {
          List<Item> items = mainCharacter.inventory.items;
          Rect groupContent = inventoryGroup;
          groupContent.x = groupContent.y = 0;
          groupContent.width = size * width;
          // Content height rounds up to whole rows: 7 items in 5 columns give 1 + 6 / 5 = 2 rows,
          // or 64 pixels.
          groupContent.height = size * (1 + (items.Count - 1) / width);

          inventoryScrollPosition = GUI.BeginScrollView(inventoryGroup, inventoryScrollPosition, groupContent);
          for(int i = 0; i < items.Count; i++)
          {
            // Item i goes to column i % width and row i / width, so item 6 sits in column 1 of row
            // 1.
            Rect itemPosition = new Rect((i % width) * size, (i / width) * size, size, size);
            bool used = mainCharacter.HasEquipped(items[i]);
            // A click flips the toggle's state; the first clicked item opens its panel and the
            // loop stops.
            if(used != GUI.Toggle(itemPosition, used, ItemMgr.i.textures[items[i].template.pictureIndex], itemStyle))
            {
              selectedItem = items[i];
              break;
            }
          }
          GUI.EndScrollView();
        }
      }

      // The floor pickup panel and the Rest and Focus buttons appear only when CreatureMgr reports
      // the player as the current creature.
      if(CreatureMgr.i.GetCurrentCreature() == mainCharacter)
      {
        if(mainCharacter.parentTile.items != null && mainCharacter.acting)
        {
          mouseOverGUI = mouseOverGUI || pickupWindow.Contains(mousePos);
          GUI.Label(pickupWindow, "Items on floor:", windowStyle);

          GUI.BeginGroup(pickupGroup);
          // Walks the tile's item list from the end, so the last items in the list come first, and
          // shows at most width (5) icons in one row.
          for(int i = mainCharacter.parentTile.items.Count-1, j = 0; i >= 0 && j < width; i--, j++)
          {
            Rect itemPosition = new Rect(j * size, 24, size, size);
            if(GUI.Toggle(itemPosition, false, ItemMgr.i.textures[mainCharacter.parentTile.items[i].template.pictureIndex], itemStyle))
            {
              // Pickup is refused with "Too heavy!" once the inventory holds InventoryMax items
              // for the character's current skills.
              if(mainCharacter.inventory.GetCount() < SkillCalculations.InventoryMax(mainCharacter.skills))
              {
                mainCharacter.Message("Picked up " + mainCharacter.parentTile.items[i].GetName(mainCharacter.skills[(int)SkillCalculations.Skill.Int]) + ".", -1);
                ItemMgr.i.PutInInventory(mainCharacter.parentTile.items[i], mainCharacter.inventory);
                GameSave.Save();
                // At most one item is picked up per GUI call.
                break;
              }
              else
              {
                mainCharacter.Message("Too heavy!", 1);
              }
            }
          }
          GUI.EndGroup();

          // The Rest and Focus buttons sit 10 pixels below the pickup panel when it is shown, and
          // below the inventory otherwise.
          waitButton.y = 10 + pickupWindow.yMax;
          focusButton.y = 10 + pickupWindow.yMax;
        }
        else
        {
          waitButton.y = 10 + inventoryWindow.yMax;
          focusButton.y = 10 + inventoryWindow.yMax;
        }

        if(mainCharacter.acting)
        {
          mouseOverGUI = mouseOverGUI || waitButton.Contains(mousePos);
          if(GUI.Button(waitButton, "(R)est", buttonStyle))
          {
            mainCharacter.Message("Wait a turn ...", 0);
            mainCharacter.acting = false;
          }
        }
        mouseOverGUI = mouseOverGUI || focusButton.Contains(mousePos);
        // The same rectangle is the Free button while the camera is locked and the Focus button
        // while it is not; only one of them is drawn per call.
        if(camIsLocked && GUI.Button(focusButton, "(F)ree", buttonStyle))
        {
          camIsLocked = false;
        }
        else if(camIsLocked == false && GUI.Button(focusButton, "(F)ocus", buttonStyle))
        {
          Focus();
        }
      }
    }
    else if(!help && !gameStarted && mainCharacter == null)
    {
      deathTime += Time.deltaTime;
      if(deathTime > 4)
      {
        mouseOverGUI = mouseOverGUI || dialogWindow.Contains(mousePos);
        GUI.Label(dialogWindow, "CONGRATULATIONS!\nYOU DIED A HEROIC DEATH\nAND WILL NOW BE\nREMEMBERED FOR CENTURIES\nIN DWARVEN HISTORY!", deathStyle);
        // Any new run starts through RestartGame, which resets the save to level 1.
        if(GUI.Button(new Rect(Screen.width * 0.5f - 120, Screen.height * 0.5f - 100 + 150, 240, 35), "... or start again!", buttonStyle))
        {
          RestartGame();
        }
      }
    }

    // Help takes priority over dialog text, and dialog text over level-up, so at most one of these
    // three centred panels is drawn.
    if(help)
    {
      HelpGUI(mousePos);
    }
    else if(mainCharacter != null && currentText != string.Empty)
    {
      mouseOverGUI = mouseOverGUI || dialogWindow.Contains(mousePos);
      GUI.Label(dialogWindow, currentText, dialogStyle);
      if(GUI.Button(new Rect(Screen.width * 0.5f - 80, Screen.height * 0.5f - 100 + 150, 160, 35), "Close", buttonStyle))
      {
        currentText = string.Empty;
      }
    }
    else if(mainCharacter != null && levelUp > 0)
    {
      LevelUpGUI(mousePos);
    }
  }

  //
  // Private//Protected/Internal stuff
  //
  private void CameraControl()
  {
    // Right-dragging rotates the pivot around the world up axis, and the resulting yaw is stored
    // in GameSave so that ReloadData can restore it.
    camIsRotating = false;
    // holding the right mouse key - drag to rotate camera
    if(Input.GetMouseButton(1))
    {
      camIsRotating = true;
      camDummy.RotateAround(Vector3.up, Input.GetAxis("Mouse X") * rotationSpeed);
      GameSave.data.cameraRotation = camDummy.eulerAngles.y;
    }
    // With Shift held, the horizontal axis rotates the view and the vertical axis zooms instead of
    // panning.
    if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
    {
      if(Input.GetAxis("Horizontal") != 0)
      {
        camDummy.RotateAround(Vector3.up, Time.deltaTime * 5 * Input.GetAxis("Horizontal"));
        GameSave.data.cameraRotation = camDummy.eulerAngles.y;
      }
    }

    // mouse wheel - zoom in/out
    if(Input.GetAxis("Mouse ScrollWheel") != 0)
    {
      // Scrolling forward shrinks the distance; the result is clamped and applied along
      // camLookAtVec.
      camZoomFactor -= 5 * Input.GetAxis("Mouse ScrollWheel");
      camZoomFactor = Mathf.Min(camMaxZoom, Mathf.Max(camMinZoom, camZoomFactor));
      camMain.transform.localPosition = camLookAtVec * camZoomFactor;
    }
    if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
    {
      if(Input.GetAxis("Vertical") != 0)
      {
        // Keyboard zoom changes the distance by 0.75 * 15 = 11.25 units per second at full axis,
        // clamped the same way.
        camZoomFactor -= 0.75f * Input.GetAxis("Vertical") * Time.deltaTime * 15;
        camZoomFactor = Mathf.Min(camMaxZoom, Mathf.Max(camMinZoom, camZoomFactor));
        camMain.transform.localPosition = camLookAtVec * camZoomFactor;
      }
    }

    // WASD - move around
    Vector3 moveVec = Vector3.zero;
    // Panning happens only without Shift, and any pan input releases the camera lock.
    if(Input.GetKey(KeyCode.LeftShift) == false && Input.GetKey(KeyCode.RightShift) == false)
    {
      if(Input.GetAxis("Horizontal") != 0)
      {
        camIsLocked = false;
        moveVec += Input.GetAxis("Horizontal") * Vector3.right;
      }
      if(Input.GetAxis("Vertical") != 0)
      {
        camIsLocked = false;
        moveVec += Input.GetAxis("Vertical") * Vector3.forward;
      }
    }
    if(moveVec != Vector3.zero)
    {
      // Pan speed grows with zoom: at distance 7.25, a full axis moves the pivot 8.25 units per
      // second in world X or Z.
      moveVec *= Time.deltaTime * (camZoomFactor + 1);
      camDummy.Translate(moveVec, Space.World);
    }

    // Locked mode re-centres on the character after all manual input has been handled.
    if(mainCharacter != null)
    {
      if(camIsLocked == true) FocusCamera(mainCharacter.transform.position);
    }
  }

  /// <summary>
  /// Moves the pivot to the given point flattened to y = 0, and the camera follows as its child.
  /// </summary>
  public void FocusCamera(Vector3 pos)
  {
    camDummy.position = new Vector3(pos.x, 0, pos.z);
  }

  /// <summary>
  /// Locks the camera and has the character say one of seven random lines, passing a random seconds
  /// value between 0.1 and 0.4.
  /// </summary>
  private void Focus()
  {
    camIsLocked = true;
    if(camIsLocked)
    {
      float seconds = Random.value * 0.3f + 0.1f;
      switch(Random.Range(0, 7))
      {
      case 0:
        mainCharacter.Message("What's up?", -1, seconds);
        break;
      case 1:
        mainCharacter.Message("Nice game, isn't it?", -1, seconds);
        break;
      case 2:
        mainCharacter.Message("I need a stronger weapon!", -1, seconds);
        break;
      case 3:
        mainCharacter.Message("Ah! There I am!", -1, seconds);
        break;
      case 4:
        mainCharacter.Message("Exciting times, these days.", -1, seconds);
        break;
      case 5:
        mainCharacter.Message("Meh ...", -1, seconds);
        break;
      case 6:
        mainCharacter.Message("Beer is my air! *burps*", -1, seconds);
        break;
      }
    }
  }

  /// <summary>
  /// Clones the hidden template, gives it the current message font size, activates it and attaches
  /// a ShortMessage set up with the start position, the seconds and a maxHeight of 0.75.
  /// </summary>
  public ShortMessage CreateShortMessage(string text, Vector3 startPos, float seconds)
  {
    GameObject go = Instantiate(message.gameObject) as GameObject;
    go.name = "Message " + text;
    go.guiText.text = text;
    go.guiText.fontSize = fontMessagesHeight;
    go.SetActiveRecursively(true);
    ShortMessage mes = go.AddComponent<ShortMessage>();
    mes.position = startPos;
    mes.seconds = seconds;
    mes.maxHeight = 0.75f;
    return mes;
  }

  /// <summary>
  /// Spends one exploration card and adds a neighbouring card; with none left it returns false and
  /// changes nothing. It returns true before the card exists, because the coroutine finishes over
  /// later frames.
  /// </summary>
  public bool ExtentLevel(Card c, int newNeighbour, float seconds)
  {
    if(GameSave.data.dungeonCards <= 0) return false;
    GameSave.data.dungeonCards--;

    StartCoroutine(ExtentLevelCR(c, newNeighbour, seconds));
    return true;
  }

  private IEnumerator ExtentLevelCR(Card c, int newNeighbour, float seconds)
  {
    // Neighbour codes relative to card c's grid position: 0 is +y, 1 is +x, 2 is -y and 3 is -x.
    Position pos = c.position;
    pos.x += (newNeighbour == 1) ? 1 : 0;
    pos.x -= (newNeighbour == 3) ? 1 : 0;
    pos.y += (newNeighbour == 0) ? 1 : 0;
    pos.y -= (newNeighbour == 2) ? 1 : 0;

    bool isLastCard = false;
    CardMgr.Story.Content storyContent = null;
    Card card = null;
    int storyIndex = -1;
    // A story slot is forced once the remaining cards, already reduced by ExtentLevel, are no more
    // than the slots left; otherwise it is drawn with a 1 in (8 + slots) chance. For example, with
    // 4 slots the chance is 1 in 12 until 4 cards remain, and then every extension places one, so
    // all slots fit before the cards run out.
    if(storyContentLeft.Count > 0 && (GameSave.data.dungeonCards <= storyContentLeft.Count || Random.Range(0, 8+storyContentLeft.Count) == 0))
    {
      storyIndex = storyContentLeft[Random.Range(0, storyContentLeft.Count)];
      storyContentLeft.Remove(storyIndex);
      GameSave.data.storyContentPlaced.Add(storyIndex);

      // Slot 0 is the closing card: the story's lastCard, or a random card if lastCard is
      // negative, marked as important.
      if(storyIndex == 0)
      {
        isLastCard = true;
        if(CardMgr.i.story.lastCard >= 0)
        {
          card = CardMgr.i.CreateCard(CardMgr.i.story.lastCard, pos.x, pos.y, Random.Range(0, 4));
        }
        else
        {
          card = CardMgr.i.CreateRandomCard(pos.x, pos.y, Random.Range(0, 4));
        }
        card.isImportant = true;
      }
      else
      {
        // Other slots map to contents[index - 1]; if the content's card is negative, a random card
        // is created below and the content is still placed on it.
        storyContent = CardMgr.i.story.contents[storyIndex-1];
        if(storyContent.card >= 0)
        {
          card = CardMgr.i.CreateCard(storyContent.card, pos.x, pos.y, Random.Range(0, 4));
        }
      }
    }
    if(card == null)
    {
      card = CardMgr.i.CreateRandomCard(pos.x, pos.y, Random.Range(0, 4));
    }
    // The card animates in over half the given time, and population waits for its tweens just as
    // StartGameCR does.
    card.Animate(seconds * 0.5f);

    while(iTween.Count(card.gameObject) > 0)
    {
      yield return null;
    }

    yield return new WaitForSeconds(0.05f);

    // The closing card gets only the story's final decoration, dropped in from 20 units above.
    if(isLastCard)
    {
      GameObject go = DecorationMgr.i.CreateDecoration(CardMgr.i.story.lastDecoration, card.GetRandomFreeTile(true));
      iTween.MoveFrom(go, iTween.Hash("time", seconds * 0.29f * Random.value + 0.2f, "position", go.transform.position + Vector3.up * 20, "easetype", iTween.EaseType.easeOutCirc));
    }
    else
    {
      // The loop runs numDecorations + 1 times; because integer Random.Range excludes the maximum,
      // the count falls between min + 1 and max.
      int numDecorations = Random.Range(CardMgr.i.numOfDecorationsMin, CardMgr.i.numOfDecorationsMax);
      for(int i = numDecorations; i >= 0; i--)
      {
        int decoIndex = Helpers.GetRandomIndex(CardMgr.i.probabilitiesDecorations);
        GameObject go = null;
        // Torches go on wall tiles and every other decoration goes on free floor; a null result
        // gets no drop animation.
        if(DecorationMgr.i.decorationTemplates[decoIndex].type != DecorationType.Torch)
        {
          go = DecorationMgr.i.CreateDecoration(decoIndex, card.GetRandomFreeTile(true));
        }
        else
        {
          go = DecorationMgr.i.CreateDecoration(decoIndex, card.GetRandomWallTile());
        }
        if(go != null)
        {
          iTween.MoveFrom(go, iTween.Hash("time", seconds * 0.29f * Random.value + 0.2f, "position", go.transform.position + Vector3.up * 20, "easetype", iTween.EaseType.easeOutCirc));
        }
      }
    }

    // Item content places its asset one dungeon level higher and tags the item with its content
    // index; otherwise random items appear at the current level on level 1, or half the time on
    // deeper levels, and at a random level from 1 to dungeonLevel - 1 the rest of the time.
    if(storyContent != null && storyContent.isNPC == false)
    {
      Item item = ItemMgr.i.CreateItem(storyContent.assetIndex, card.GetRandomFreeTile(false), GameSave.data.dungeonLevel+1);
      item.saveData.storyIndex = storyIndex-1;
    }
    else
    {
      int numItems = Random.Range(CardMgr.i.numOfItemsMin, CardMgr.i.numOfItemsMax);
      for(int i = 0; i < numItems; i++)
      {
        if(GameSave.data.dungeonLevel <= 1 || Random.value < 0.5f)
        {
          ItemMgr.i.CreateRandomItem(card.GetRandomFreeTile(false), GameSave.data.dungeonLevel);
        }
        else
        {
          ItemMgr.i.CreateRandomItem(card.GetRandomFreeTile(false), Random.Range(1, GameSave.data.dungeonLevel));
        }
      }
    }
    // NPC content spawns one non-hostile creature named after its content entry, one level higher;
    // any other card gets hostile enemies instead.
    if(storyContent != null && storyContent.isNPC == true)
    {
      Creature cr = CreatureMgr.i.CreateCreature(storyContent.assetIndex, card.GetRandomFreeTile(false), GameSave.data.dungeonLevel+1);
      if(cr != null)
      {
        cr.SetHostile(false);
        cr.saveData.storyIndex = storyIndex-1;
        cr.name = CardMgr.i.story.contents[storyIndex-1].name;
        cr.Animate(seconds * 0.29f);
      }
    }
    else
    {
      int numEnemies = Random.Range(CardMgr.i.numOfCreaturesMin, CardMgr.i.numOfCreaturesMax);
      // Half the time the whole group is one creature type drawn from probabilitiesCreatures,
      // otherwise each creature is random; either way numEnemies + 1 spawns are attempted.
      if(Random.value < 0.5f)
      {
        int enemyIndex = Helpers.GetRandomIndex(CardMgr.i.probabilitiesCreatures);
        for(int i = numEnemies; i >= 0; i--)
        {
          Creature cr = CreatureMgr.i.CreateCreature(enemyIndex, card.GetRandomFreeTile(false), GameSave.data.dungeonLevel);
          if(cr != null)
          {
            cr.Animate(seconds * 0.29f * Random.value + 0.2f);
            cr.SetHostile(true);
          }
        }
      }
      else
      {
        for(int i = numEnemies; i >= 0; i--)
        {
          Creature cr = CreatureMgr.i.CreateRandomCreature(card.GetRandomFreeTile(false), GameSave.data.dungeonLevel);
          if(cr != null)
          {
            cr.Animate(seconds * 0.29f * Random.value + 0.2f);
            cr.SetHostile(true);
          }
        }
      }
    }

    GameSave.Save();
  }

  /// <summary>
  /// Without a save, the title screen offers Start; with a save, it offers Continue, and holding
  /// Shift wipes the save first. A save is resumed only if it loads and contains a
  /// player-controlled creature; any other outcome restarts the game.
  /// </summary>
  private void FirstStartGUI(Vector2 mousePos)
  {
    mouseOverGUI = mouseOverGUI || dialogWindow.Contains(mousePos);
    GUI.Label(dialogWindow, "\nWelcome to ...\n\n\n\n\n\n\n", dialogStyle);
    GUI.DrawTexture(new Rect((Screen.width - logo.width) / 2, (Screen.height - logo.height) / 2 - 10, logo.width, logo.height), logo);
    if(gameSave.HasSave() == false)
    {
      if(GUI.Button(new Rect(Screen.width * 0.5f - 80, Screen.height * 0.5f - 100 + 150, 160, 35), "Start!", buttonStyle))
      {
        firstStart = false;
        RestartGame();
      }
    }
    else
    {
      if(GUI.Button(new Rect(Screen.width * 0.5f - 110, Screen.height * 0.5f - 100 + 150, 220, 35), "Continue! (Hold Shift for Reset.)", buttonStyle))
      {
        firstStart = false;
        if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
          gameSave.Reset();
        }
        if(gameSave.Load() && GameSave.data.creatures.Exists(c => c.isControlledByPlayer))
        {
          ReloadData();
        }
        else
        {
          RestartGame();
        }
      }
    }
  }

  /// <summary>
  /// Win screen; its button clears gameWon and continues with NextLevel, keeping the character.
  /// </summary>
  private void GameWonGUI(Vector2 mousePos)
  {
    mouseOverGUI = mouseOverGUI || dialogWindow.Contains(mousePos);
    GUI.Label(dialogWindow, "YOU TOUCH THE BAPTISTERY AND GET A FEEL OF COMPLETENESS. YOU KNOW NOW THAT YOUR SEARCH IS OVER. THE ARTIFACTS, IF THEY EVER WHERE THERE, ARE MEANINGLESS ...\n\nSLOWLY, YOU WAKE UP.\n", dialogStyle);
    if(GUI.Button(new Rect(Screen.width * 0.5f - 80, Screen.height * 0.5f - 100 + 150, 160, 35), "HUH!?", buttonStyle))
    {
      gameWon = false;
      NextLevel();
    }
  }

  /// <summary>
  /// The help texts are placed at fixed offsets inside helpWindow through BeginGroup, and OK closes
  /// the panel.
  /// </summary>
  private void HelpGUI(Vector2 mousePos)
  {
    mouseOverGUI = mouseOverGUI || helpWindow.Contains(mousePos);
    GUI.Label(helpWindow, "\nPitman Krumb v1.1 (H)elp & Credits\n\n\n\n\n\n\n\n\n\n\nVisit STUDIO.EXAMPLE!\n\n", dialogStyle);
    float len = helpWindow.width - 20;
    GUI.BeginGroup(helpWindow);
    GUI.Label(new Rect(10, 45, len, 15), "Camera Move: W/A/S/D", labelStyle);
    GUI.Label(new Rect(10, 62, len, 15), "Camera Rotate: Right Click + Drag (Alternative: Shift + A/D)", labelStyle);
    GUI.Label(new Rect(10, 79, len, 15), "Camera Zoom: Mouse Wheel (Alternative: Shift + W/S)", labelStyle);
    GUI.Label(new Rect(10, 96, len, 15), "Player Move/Interact: Point & Left Click", labelStyle);
    GUI.Label(new Rect(10, 125, len, 15), "\t\t\t   YOUR QUEST IS: SEARCH FOR SOME ARTIFACTS!", labelStyle);
    GUI.Label(new Rect(10, 155, len, 15), "Graphics, Game Design, Testing: Alex Sample", labelStyle);
    GUI.Label(new Rect(10, 172, len, 15), "Game Design, Scripting: Chris Sample", labelStyle);
    GUI.Label(new Rect(10, 189, len, 15), "Music by Sam Composer (http://www.music.example/)", labelStyle);
    // An invisible button over the lower text opens the web page; it ignores a click in a frame
    // where the right mouse button is pressed down.
    if(!Input.GetMouseButtonDown(1) && GUI.Button(new Rect((helpWindow.width - len/2.75f) / 2, 216, len/2.75f, 22), string.Empty, emptyButtonStyle))
    {
      Application.OpenURL("http://www.studio.example");
    }
    GUI.EndGroup();
    if(GUI.Button(new Rect(Screen.width * 0.5f - 50, Screen.height * 0.5f - 100 + 200, 100, 35), "OK!", buttonStyle))
    {
      help = false;
    }
  }

  /// <summary>
  /// The player picks one of Str, Dex or Int and spends exactly three points across seven skills:
  /// MaxHealth moves in steps of 5, MaxMana in steps of 3 and the others by 1.
  /// </summary>
  private void LevelUpGUI(Vector2 mousePos)
  {
    mouseOverGUI = mouseOverGUI || dialogWindow.Contains(mousePos);
    GUI.Label(dialogWindow, "\nIncrease Str/Dex/Int and 3 Skills!\n\n\n\n\n\n\n", dialogStyle);

    GUI.BeginGroup(dialogWindow);
    // Three equal columns: (400 - 10) / 3 - 10 = 120 pixels each, separated by 10-pixel gaps.
    float len = (dialogWindow.width - 10) / 3 - 10;
    // A toggle returns true while it is selected, so the extra check only fires when switching to
    // this attribute; the three toggles act as radio buttons.
    if(GUI.Toggle(new Rect(10 + 0 * len, 42, len, 35), (levelUpChosenMain == (int)SkillCalculations.Skill.Str), "Strength", buttonStyle) && levelUpChosenMain != (int)SkillCalculations.Skill.Str)
    {
      levelUpChosenMain = (int)SkillCalculations.Skill.Str;
    }
    if(GUI.Toggle(new Rect(20 + 1 * len, 42, len, 35), (levelUpChosenMain == (int)SkillCalculations.Skill.Dex), "Dexterity", buttonStyle) && levelUpChosenMain != (int)SkillCalculations.Skill.Dex)
    {
      levelUpChosenMain = (int)SkillCalculations.Skill.Dex;
    }
    if(GUI.Toggle(new Rect(30 + 2 * len, 42, len, 35), (levelUpChosenMain == (int)SkillCalculations.Skill.Int), "Intelligence", buttonStyle) && levelUpChosenMain != (int)SkillCalculations.Skill.Int)
    {
      levelUpChosenMain = (int)SkillCalculations.Skill.Int;
    }

    GUI.Label(new Rect(10 + 0 * len + 40, 79, len, 25), "MaxHealth: " + levelUpChosenSkills[(int)SkillCalculations.Skill.MaxHealth], labelStyle);
    // Minus works only while the staged value is positive and gives one point back; plus works
    // only while fewer than 3 points are spent.
    if(GUI.Button(new Rect(10 + 0 * len +  0, 81, 20, 20), "-", buttonStyle) && levelUpChosenSkills[(int)SkillCalculations.Skill.MaxHealth] > 0)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.MaxHealth] -= 5;
      levelUpChosenSub--;
    }
    if(GUI.Button(new Rect(10 + 0 * len + 20, 81, 20, 20), "+", buttonStyle) && levelUpChosenSub < 3)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.MaxHealth] += 5;
      levelUpChosenSub++;
    }
    GUI.Label(new Rect(10 + 0 * len + 40, 101, len, 25), "MaxMana: " + levelUpChosenSkills[(int)SkillCalculations.Skill.MaxMana], labelStyle);
    if(GUI.Button(new Rect(10 + 0 * len +  0, 103, 20, 20), "-", buttonStyle) && levelUpChosenSkills[(int)SkillCalculations.Skill.MaxMana] > 0)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.MaxMana] -= 3;
      levelUpChosenSub--;
    }
    if(GUI.Button(new Rect(10 + 0 * len + 20, 103, 20, 20), "+", buttonStyle) && levelUpChosenSub < 3)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.MaxMana] += 3;
      levelUpChosenSub++;
    }

    GUI.Label(new Rect(20 + 1 * len + 40, 79, len, 25), "Blade: " + levelUpChosenSkills[(int)SkillCalculations.Skill.Blade], labelStyle);
    if(GUI.Button(new Rect(20 + 1 * len +  0, 81, 20, 20), "-", buttonStyle) && levelUpChosenSkills[(int)SkillCalculations.Skill.Blade] > 0)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.Blade]--;
      levelUpChosenSub--;
    }
    if(GUI.Button(new Rect(20 + 1 * len + 20, 81, 20, 20), "+", buttonStyle) && levelUpChosenSub < 3)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.Blade]++;
      levelUpChosenSub++;
    }
    GUI.Label(new Rect(20 + 1 * len + 40, 101, len, 25), "Blunt: " + levelUpChosenSkills[(int)SkillCalculations.Skill.Blunt], labelStyle);
    if(GUI.Button(new Rect(20 + 1 * len +  0, 103, 20, 20), "-", buttonStyle) && levelUpChosenSkills[(int)SkillCalculations.Skill.Blunt] > 0)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.Blunt]--;
      levelUpChosenSub--;
    }
    if(GUI.Button(new Rect(20 + 1 * len + 20, 103, 20, 20), "+", buttonStyle) && levelUpChosenSub < 3)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.Blunt]++;
      levelUpChosenSub++;
    }
    GUI.Label(new Rect(20 + 1 * len + 40, 123, len, 25), "Bow: " + levelUpChosenSkills[(int)SkillCalculations.Skill.Bow], labelStyle);
    if(GUI.Button(new Rect(20 + 1 * len +  0, 125, 20, 20), "-", buttonStyle) && levelUpChosenSkills[(int)SkillCalculations.Skill.Bow] > 0)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.Bow]--;
      levelUpChosenSub--;
    }
    if(GUI.Button(new Rect(20 + 1 * len + 20, 125, 20, 20), "+", buttonStyle) && levelUpChosenSub < 3)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.Bow]++;
      levelUpChosenSub++;
    }

    GUI.Label(new Rect(30 + 2 * len + 40, 79, len, 25), "Block: " + levelUpChosenSkills[(int)SkillCalculations.Skill.Block], labelStyle);
    if(GUI.Button(new Rect(30 + 2 * len +  0, 81, 20, 20), "-", buttonStyle) && levelUpChosenSkills[(int)SkillCalculations.Skill.Block] > 0)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.Block]--;
      levelUpChosenSub--;
    }
    if(GUI.Button(new Rect(30 + 2 * len + 20, 81, 20, 20), "+", buttonStyle) && levelUpChosenSub < 3)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.Block]++;
      levelUpChosenSub++;
    }
    GUI.Label(new Rect(30 + 2 * len + 40, 101, len, 25), "Speed: " + levelUpChosenSkills[(int)SkillCalculations.Skill.Speed], labelStyle);
    if(GUI.Button(new Rect(30 + 2 * len +  0, 103, 20, 20), "-", buttonStyle) && levelUpChosenSkills[(int)SkillCalculations.Skill.Speed] > 0)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.Speed]--;
      levelUpChosenSub--;
    }
    if(GUI.Button(new Rect(30 + 2 * len + 20, 103, 20, 20), "+", buttonStyle) && levelUpChosenSub < 3)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.Speed]++;
      levelUpChosenSub++;
    }
    GUI.Label(new Rect(30 + 2 * len + 40, 123, len, 25), "Dodge: " + levelUpChosenSkills[(int)SkillCalculations.Skill.Dodge], labelStyle);
    if(GUI.Button(new Rect(30 + 2 * len +  0, 125, 20, 20), "-", buttonStyle) && levelUpChosenSkills[(int)SkillCalculations.Skill.Dodge] > 0)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.Dodge]--;
      levelUpChosenSub--;
    }
    if(GUI.Button(new Rect(30 + 2 * len + 20, 125, 20, 20), "+", buttonStyle) && levelUpChosenSub < 3)
    {
      levelUpChosenSkills[(int)SkillCalculations.Skill.Dodge]++;
      levelUpChosenSub++;
    }
    GUI.EndGroup();

    // Finish appears only when an attribute is chosen and all three points are spent; for example,
    // Str with MaxHealth +10 and Bow +1 adds 1 Str, 10 MaxHealth and 1 Bow.
    if(levelUpChosenMain != -1 && levelUpChosenSub == 3)
    {
      if(GUI.Button(new Rect(Screen.width * 0.5f - 80, Screen.height * 0.5f - 100 + 150, 160, 35), "Finish!", buttonStyle))
      {
        mainCharacter.skills[levelUpChosenMain]++;
        for(int i = 0; i < levelUpChosenSkills.Length; i++)
        {
          mainCharacter.skills[i] += levelUpChosenSkills[i];
        }
        // One pending level-up is spent and the staging state is reset for the next one.
        levelUp--;
        levelUpChosenMain = -1;
        levelUpChosenSub = 0;
        levelUpChosenSkills = new int[(int)SkillCalculations.Skill.Count];
        // Health and mana are refilled to the new maximums.
        mainCharacter.saveData.health = mainCharacter.skills[(int)SkillCalculations.Skill.MaxHealth];
        mainCharacter.saveData.mana = mainCharacter.skills[(int)SkillCalculations.Skill.MaxMana];
        mainCharacter.Message("Level " + mainCharacter.saveData.level + " reached!", -1);
      }
    }
  }

  /// <summary>
  /// Called from Update, so any resize is picked up within a frame.
  /// </summary>
  private void ScreenWatching()
  {
    if(Screen.width != savedResolution.x || Screen.height != savedResolution.y)
    {
      SetResolution(Screen.width, Screen.height);
    }
  }

  /// <summary>
  /// Only the message font depends on h; the other rectangles use fixed pixel sizes, and the info
  /// label, bars and dialogs are anchored to Screen.width and Screen.height.
  /// </summary>
  private void SetResolution(int w, int h)
  {
    fontMessagesHeight = (int)(h * fontMessagesPercent * 0.01f);

    // 480 * 3% = 14.4, truncated to 14; the bigger font is 14.4 * 1.2 = 17.28, truncated to 17.
    fontGUIHeight = (int)(480 * fontGUIPercent * 0.01f);
    fontGUIBiggerHeight = (int)(480 * fontGUIPercent * 0.01f * 1.2f);
    windowStyle.fontSize = fontGUIHeight;
    buttonStyle.fontSize = fontGUIHeight;
    labelStyle.fontSize = fontGUIHeight;
    infoStyle.fontSize = fontGUIBiggerHeight;

    inventoryWindow = new Rect(10, 10, 190, 64 + 10);
    // The inner group area is the window minus the window style's padding.
    inventoryGroup = windowStyle.padding.Remove(inventoryWindow);

    pickupWindow = new Rect(inventoryWindow.x, inventoryWindow.yMax + 10, inventoryWindow.width, 64 + 4);
    pickupGroup = windowStyle.padding.Remove(pickupWindow);

    // Focus and Wait each take half the panel width minus 5 pixels, shrunk by the button style's
    // overflow, with Wait to the right of Focus.
    focusButton = buttonStyle.overflow.Remove(new Rect(10, 10 + inventoryWindow.yMax, pickupWindow.width * .5f - 5, 25));
    waitButton = buttonStyle.overflow.Remove(new Rect(8 + focusButton.xMax, 10 + inventoryWindow.yMax, pickupWindow.width * .5f - 5, 25));

    // 380 pixels split into 5 panels of 76 each, starting 10 pixels to the right of the inventory
    // at x = 210.
    int width = 380/skillsWindows.Length;
    for(int i = 0; i < skillsWindows.Length; i++)
    {
      skillsWindows[i] = new Rect(10 + inventoryWindow.xMax + width * i, 10, width, 64 + 10);
    }
    nameWindow = new Rect(skillsWindows[0].xMin, 10 + skillsWindows[0].yMax, 380, 25);

    // The info label runs along the bottom edge, tall enough for the bigger font plus 8 pixels.
    infoLabel = new Rect(10, Screen.height - fontGUIBiggerHeight - 10-8, Screen.width - 20, fontGUIBiggerHeight + 8);

    float healthbarWidth = Screen.width * 0.2f;
    // Each bar is 20% of the screen width; health sits left of mana at the bottom right.
    healthBar = new Rect(Screen.width - healthbarWidth*2 - 12, Screen.height - 10 - 4, healthbarWidth, -fontGUIBiggerHeight);
    manaBar = new Rect(Screen.width - healthbarWidth*1 -  8, Screen.height - 10 - 4, healthbarWidth, -fontGUIBiggerHeight);

    // The dialog and help panels are centred, 400 by 200 and 400 by 300 pixels.
    dialogWindow = new Rect(Screen.width * 0.5f - 200, Screen.height * 0.5f - 100, 400, 200);

    helpWindow = new Rect(Screen.width * 0.5f - 200, Screen.height * 0.5f - 150, 400, 300);

    savedResolution.x = w;
    savedResolution.y = h;
  }

  /// <summary>
  /// Rebuilds the world from GameSave.data: each manager reloads its objects, the main character
  /// gets its saved skills, help closes, music restarts and the camera returns to the character
  /// with the saved yaw.
  /// </summary>
  private void ReloadData()
  {
    CardMgr.i.ReloadData();
    DecorationMgr.i.ReloadData();
    CreatureMgr.i.ReloadData();
    ItemMgr.i.ReloadData();
    // The reloaded player is taken from index 0 of the creature list.
    mainCharacter = CreatureMgr.i.creatures[0];
    mainCharacter.skills = GameSave.data.mainCharacterSkills;
    help = false;
    // InitGame also resets the death timer, the texts and the selected item for the resumed run.
    InitGame();
    // The story slots already placed on this level are not drawn again.
    storyContentLeft.RemoveAll(GameSave.data.storyContentPlaced.Contains);
    InitMusic();
    FocusCamera(mainCharacter.transform.position);
    camDummy.eulerAngles = new Vector3(0, GameSave.data.cameraRotation, 0);
  }
}
