/*
 * Reads decoration templates from a text asset at startup, places decoration objects on tiles, and
 * records each new one in the game save so it can be rebuilt later. Each template points at a
 * prefab in decorationObjects. CreateDecoration clones that prefab onto a tile and, for usable
 * types, attaches a UsableDecoration that UseDecoration later acts on according to the template
 * type. ReloadData sends saved entries back through CreateDecoration with the reloading flag set,
 * so no new save records are written and the saved rotation is applied.
 */
using UnityEngine;
using System.Collections.Generic;

public class DecorationMgr : MonoBehaviour
{
    public static DecorationMgr i;
    /// <summary>
    /// True only while ReloadData runs; CreateDecoration checks it to skip save writes and its own
    /// random rotation.
    /// </summary>
    bool reloading = false;
    public GameObject[] decorationObjects;
    public TextAsset decorationDefinitions;
    [System.NonSerialized]
    public List<DecorationTemplate> decorationTemplates = new List<DecorationTemplate>();
    [System.NonSerialized]
    public List<UsableDecoration> usableDecos = new List<UsableDecoration>();
    /// <summary>
    /// Holds a bit mask, not a layer index: a Decorations layer at index 9 gives 1 &lt;&lt; 9 =
    /// 512.
    /// </summary>
    [System.NonSerialized]
    public int decorationLayer;


    void Awake()
    {
        i = this;

        foreach (GameObject dObj in decorationObjects)
        {
            // The source prefabs are kept inactive and on the built-in Ignore Raycast layer;
            // CreateDecoration activates each clone and moves it to the Decorations layer.
            dObj.layer = LayerMask.NameToLayer("Ignore Raycast");
            dObj.SetActiveRecursively(false);
        }

        decorationLayer = 1 << LayerMask.NameToLayer("Decorations");

        InitializeDecorationDefinitions();
    }

    void InitializeDecorationDefinitions()
    {
        string s = decorationDefinitions.text;
        // lines
        string[] l = s.Split(Helpers.linesSplitter, System.StringSplitOptions.RemoveEmptyEntries);
        // The local i shadows the static instance field and serves as the shared line cursor for
        // both reading loops below.
        int i = 0;
        int total = 0;
        int loaded = 0;
        // reading count
        for (; ; i++)
        {
            // Lines whose first character is '#' are skipped; empty lines were already removed by
            // the split, so index 0 exists.
            if (l[i][0] == '#')
                continue;

            // parse the line in parts
            string[] pc = l[i].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);

            switch (loaded)
            {
                case 0:
                    total = int.Parse(pc[0]);
                    break;
            }

            loaded++;

            if (loaded == 1)
                break;
        }


        // Step past the count line, where the loop above stopped.
        i++;

        for (int k = 0; k < total; k++)
        {

            DecorationTemplate dt = new DecorationTemplate();

            loaded = 0;
            // Reads exactly one non-comment line per template. Each line holds a prefab index and
            // a type number, so "3 2 ..." selects decorationObjects[3] and DecorationType 2. The
            // name is the second piece after splitting on Helpers.quoteSplitter. If fewer lines
            // remain than the stated count, l[i] goes out of range and throws.
            for (; ; i++)
            {
                // comment
                if (l[i][0] == '#')
                    continue;


                // parse the line in parts
                string[] pc = l[i].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);

                switch (loaded)
                {
                    // object nr
                    case 0:
                        dt.gameObject = decorationObjects[int.Parse(pc[0])];
                        dt.type = (DecorationType)(int.Parse(pc[1]));
                        dt.name = l[i].Split(Helpers.quoteSplitter, System.StringSplitOptions.RemoveEmptyEntries)[1];
                        break;
                }

                loaded++;
                if (loaded == 1)
                    break;
            }

            decorationTemplates.Add(dt);

            i++;
        }

    }

    void ReloadDecoration(int n, Tile t, int rotation, GameSaveDataUsableDecoration saveData)
    {
        GameObject go = CreateDecoration(n, t);

        // Uses the same usable-type test as CreateDecoration, so only usable types get the saved
        // record with its wasUsed state.
        if (decorationTemplates[n].type != DecorationType.None && decorationTemplates[n].type != DecorationType.Torch)
        {

            UsableDecoration ud = go.GetComponent<UsableDecoration>();
            ud.saveData = saveData;
        }

        // A saved rotation of 3 turns the object by 270 degrees about Y.
        go.transform.eulerAngles += new Vector3(0, rotation * 90, 0);


    }

    /// <summary>
    /// Returns null when there is no tile or the tile is marked noDecoArea.
    /// </summary>
    public GameObject CreateDecoration(int n, Tile t)
    {
        if (t == null)
            return null;

        if (t.noDecoArea)
            return null;

        DecorationTemplate dt = decorationTemplates[n];
        GameObject go = (GameObject)Instantiate(dt.gameObject);
        go.SetActiveRecursively(true);
        go.name = dt.name;
        // A random quarter turn from 0 to 3, since the integer Random.Range excludes its maximum.
        int rotation = Random.Range(0, 4);

        if (dt.type != DecorationType.None && dt.type != DecorationType.Torch)
        {
            UsableDecoration ud = go.AddComponent<UsableDecoration>();
            ud.template = dt;
            SetOnTile(ud, t);

            usableDecos.Add(ud);

            Helpers.SetLayer(go, LayerMask.NameToLayer("Decorations"));

            if (!reloading)
                ud.saveData = GameSave.AddUsableDecoration(t.parentCard.position.x, t.parentCard.position.y, t.position.x + CardMgr.i.cardSize * t.position.y, n, rotation);
        }
        else
        {
            SetOnTile(go, t);
            // A torch ignores the random turn and faces a random side whose neighbour exists and
            // whose tile type is not None.
            if (dt.type == DecorationType.Torch)
            {
                // 0 up
                // 1 right
                // 2 bottom
                // 3 left
                List<int> orientations = new List<int>();

                if (t.neighbours[0] != null && t.neighbours[0].type != TileType.None)
                    orientations.Add(0);
                if (t.neighbours[1] != null && t.neighbours[1].type != TileType.None)
                    orientations.Add(1);
                if (t.neighbours[2] != null && t.neighbours[2].type != TileType.None)
                    orientations.Add(2);
                if (t.neighbours[3] != null && t.neighbours[3].type != TileType.None)
                    orientations.Add(3);

                rotation = orientations[Random.Range(0, orientations.Count)];
            }

            Helpers.SetLayer(go, LayerMask.NameToLayer("Decorations"));

            if (!reloading)
                GameSave.AddDecoration(t.parentCard.position.x, t.parentCard.position.y, t.position.x + CardMgr.i.cardSize * t.position.y, n, rotation);

        }

        if (!reloading)
            go.transform.eulerAngles += new Vector3(0, rotation * 90, 0);

        return go;

    }

    public void RemoveDecoration(UsableDecoration ud)
    {
        usableDecos.Remove(ud);

        iTween.Stop(ud.gameObject);
        Destroy(ud.gameObject);
    }

    /// <summary>
    /// Empties both save lists. Only the usable decorations tracked in usableDecos are destroyed
    /// here.
    /// </summary>
    public void DestroyAllDecorations()
    {
        GameSave.data.decorations.Clear();
        GameSave.data.usableDecorations.Clear();

        foreach (UsableDecoration ud in usableDecos)
        {
            iTween.Stop(ud.gameObject);
            Destroy(ud.gameObject);
        }
        usableDecos.Clear();
    }

    /// <summary>
    /// Links tile and decoration both ways and parents the object to the card, so it moves with the
    /// card.
    /// </summary>
    public void SetOnTile(UsableDecoration ud, Tile t)
    {
        // ud.parentTile
        ud.parentTile = t;
        // t.decoration
        t.hasDecoration = true;
        t.usableDecoration = ud;

        ud.transform.parent = t.parentCard.transform;
        ud.transform.position = t.worldPos;
    }

    /// <summary>
    /// Plain decorations only set the tile flag and leave usableDecoration as it was.
    /// </summary>
    public void SetOnTile(GameObject go, Tile t)
    {
        // t.decoration
        t.hasDecoration = true;

        go.transform.parent = t.parentCard.transform;
        go.transform.position = t.worldPos;
    }

    /// <summary>
    /// Fountains can be used again and again. A chest drops loot only while wasUsed is false.
    /// wasUsed is set at the end for every type.
    /// </summary>
    public void UseDecoration(UsableDecoration ud, Creature c)
    {
        switch (ud.template.type)
        {
            case DecorationType.FountainHealth:
                c.ChangeHealth(5, string.Empty);
                break;
            case DecorationType.FountainMana:
                c.ChangeMana(5);
                break;

            case DecorationType.Chest:
                if (!ud.saveData.wasUsed)
                {
                    int maxItems = 4 ;
                    if (Random.value < .1f)
                    {
                        maxItems = 10;
                    }
                    // The loop counts down to 0 inclusive, so one more item drops than the start
                    // value. With maxItems 4 the start is 1 to 3, giving 2 to 4 items. With 10 it
                    // gives 2 to 10 items.
                    for (int i = Random.Range(1, maxItems); i >= 0; i--)
                    {
                        Tile t = ud.parentTile.GetRandomFloorNeighbour(false);
                        ItemMgr.i.CreateRandomItem(t, GameSave.data.dungeonLevel);
                    }

                    // There is a 5% chance that a creature also spawns next to the chest.
                    if (Random.value < .05f)
                    {
                        Tile t = ud.parentTile.GetRandomFloorNeighbour(true);
                        CreatureMgr.i.CreateRandomCreature(t, GameSave.data.dungeonLevel);

                    }
                }
                else
                {
                    c.Message("Empty!", 0);
                }
                break;

			case DecorationType.Ladder:
				GameMgr.i.NextLevel();
				break;
            case DecorationType.End:
                GameMgr.i.gameWon = true;
                break;
        }

        ud.saveData.wasUsed = true;
    }
    #region Save and Load

    public void ReloadData()
    {
        // Set before iterating, so CreateDecoration does not append new entries to the very save
        // lists being enumerated. Plain entries pass null because they have no usable state.
        reloading = true;
        foreach (GameSaveDataDecoration gsdd in GameSave.data.decorations)
        {
            Card card = CardMgr.i.cards[new Position(gsdd.cardX, gsdd.cardY)];

            ReloadDecoration(gsdd.index, card.rotatedTiles[gsdd.tile], gsdd.rotation, null);
        }

        foreach (GameSaveDataUsableDecoration gsdud in GameSave.data.usableDecorations)
        {
            Card card = CardMgr.i.cards[new Position(gsdud.cardX, gsdud.cardY)];

            ReloadDecoration(gsdud.index, card.rotatedTiles[gsdud.tile], gsdud.rotation, gsdud);
        }
        reloading = false;
    }

    #endregion

}
