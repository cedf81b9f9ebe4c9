// What each scene's file holds in the Unity editor, built in code: the objects the scripts look up or are handed,
// and each button wired to the handler its Inspector names. Also the board taps and the text screen for `show`.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// These hold the last Game scene built; TapTile and Show read them.
    /// </summary>
    static GameObject[] tiles, notes, units;
    static GameObject decoy;
    /// <summary>
    /// The order matters: index 0, PointEffect, is the only one given a Text child. Show also uses
    /// these names to pick which objects to list by position.
    /// </summary>
    static string[] effects = { "PointEffect", "Radar", "RadarItem", "WarpItem", "PeepItem", "HiddenItem", "Explosion", "Decoy1", "Decoy2" };

    public static void Register()
    {
        Engine.scenes["ModeSelect"] = BuildModeSelect;
        Engine.scenes["ClassSelect"] = BuildClassSelect;
        Engine.scenes["Game"] = BuildGame;
    }

    /// <summary>
    /// The parent is set before the position, so x and y are relative to the parent.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, float x = 0, float y = 0)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static GameObject Label(string name, GameObject parent, string text = "", float x = 0, float y = 0)
    {
        GameObject go = Make(name, parent, x, y);
        go.AddComponent<Text>().text = text;
        return go;
    }

    /// <summary>
    /// The arguments are fixed when the scene is built: Press("CPU", title, ms, "ModeButton", 1)
    /// makes each press call ModeButton(1) on ms.
    /// </summary>
    static GameObject Press(string name, GameObject parent, Component target, string method, params object[] args)
    {
        GameObject go = Make(name, parent);
        go.AddComponent<Button>().onClick = () => Engine.Call(target, method, args);
        return go;
    }

    /// <summary>
    /// Items are made for indices 0 to count-1, in that order. The array is assigned only after all
    /// are made, so make can't read it.
    /// </summary>
    static T[] Many<T>(int count, Func<int, T> make)
    {
        return Enumerable.Range(0, count).Select(make).ToArray();
    }

    /// <summary>
    /// Every scene starts with a camera at z -10, a Canvas and a Controller. The Controller,
    /// returned here, carries the scene's scripts.
    /// </summary>
    static GameObject Scene(out GameObject canvas)
    {
        Make("Main Camera", null, 0, 0).AddComponent<Camera>().transform.localPosition = new Vector3(0, 0, -10);
        canvas = Make("Canvas");
        return Make("Controller");
    }

    static void BuildModeSelect()
    {
        GameObject controller = Scene(out GameObject canvas);
        ModeSelect ms = controller.AddComponent<ModeSelect>();
        KiiManage km = controller.AddComponent<KiiManage>();
        // Page0 sits at the origin and the other six at y 20. Show counts more than 10 away from
        // the camera as off screen, so those pages read as off screen until moved.
        ms.page = Many(7, i => Make("Page" + i, canvas, 0, i == 0 ? 0 : 20));
        GameObject title = ms.page[0];
        // The order is Online, CPU, Ranking, Reload, and Reload starts inactive.
        ms.buttons = new[] { Press("Online", title, ms, "ModeButton", 3), Press("CPU", title, ms, "ModeButton", 1), Press("Ranking", title, ms, "TitleSelectButton", 1), Press("Reload", title, km, "ReLoad") };
        ms.buttons[3].SetActive(false);
        Press("Manual", title, ms, "TitleSelectButton", 2);
        Press("NameChange", title, ms, "TitleSelectButton", 3);
        Press("ResetMenu", title, ms, "TitleSelectButton", 4);
        Press("Credit", title, ms, "TitleSelectButton", 5);
        ms.counts = new[] { Label("GameCount", title), Label("WinCount", title) };
        ms.PN = Label("PlayerName", title);
        // Each of Rank1 to Rank10 under page 1 gets a Name label. The next two lines hang Win and
        // Game under the same RankN through that label's parent.
        ms.Rname = Many(10, i => Label("Name", Make("Rank" + (i + 1), ms.page[1])));
        ms.Rwin = Many(10, i => Label("Win", ms.Rname[i].transform.parent.gameObject));
        ms.Rgame = Many(10, i => Label("Game", ms.Rname[i].transform.parent.gameObject));
        Press("RankingBack", ms.page[1], ms, "ModoruButton");
        // The manual sprites are bare named objects; Show prints the name of the one ManualPanel's
        // Image holds.
        ms.manuals = Many(6, i => new Sprite { name = "manual" + i });
        ms.ManualPanel = Make("ManualPanel", ms.page[2]);
        ms.ManualPanel.AddComponent<Image>().sprite = ms.manuals[0];
        Press("ManualNext", ms.page[2], ms, "ManualNextButton");
        Press("ManualBefore", ms.page[2], ms, "ManualBeforeButton");
        // Index 0 is the field on page 6 and index 1 the field on page 3, matching the indices
        // Decide0 and Decide1 pass.
        ms.playername = new[] { Make("NameField0", ms.page[6]).AddComponent<InputField>(), Make("NameField1", ms.page[3]).AddComponent<InputField>() };
        Press("Decide0", ms.page[6], ms, "DecideButton", 0);
        Press("Decide1", ms.page[3], ms, "DecideButton", 1);
        Press("ResetYes", ms.page[4], ms, "ResetButton");
        // Back2 to Back5 go on pages 2 to 5.
        for (int i = 2; i <= 5; i++) Press("Back" + i, ms.page[i], ms, "TitleBackButton");
        ms.loadmessage = Label("LoadMessage", canvas, "", 0, -3);
        // At y 200 the wait note starts off screen.
        ms.waitnote = Label("WaitNote", canvas, "対戦相手を探しています", 0, 200);
    }

    static void BuildClassSelect()
    {
        GameObject controller = Scene(out GameObject canvas);
        Label("Text", canvas);
        ClassSelect cs = controller.AddComponent<ClassSelect>();
        // The three buttons call ClassButton with 0, 1 and 2.
        for (int c = 0; c < 3; c++) Press("Class" + c, canvas, cs, "ClassButton", c);
    }

    static void BuildGame()
    {
        GameObject controller = Scene(out GameObject canvas);
        UnitControl uc = controller.AddComponent<UnitControl>();
        controller.AddComponent<CPU1>();
        // ownerId stays 0, so in the Photon stub this is a scene view and is mine only on the
        // master client.
        controller.AddComponent<PhotonView>().viewID = 1;
        // Five columns of 3, 4, 5, 4 and 3 tiles, numbered downwards, so that the neighbours of AreaDisplay touch; the
        // board stays below y 1, under the note slots where UnitControl puts collected items.
        int[] columns = { 3, 4, 5, 4, 3 };
        // For i = 8, k becomes 8, then 5 after the first column and 1 after the second, so c = 2
        // and Hex9 is placed at x 0, y (5-1)/2 - 1 - 1.5 = -0.5. Tiles span x ±1.732 and y -3.5 to
        // 0.5.
        tiles = uc.hexs = Many(19, i =>
        {
            int c = 0, k = i;
            while (k >= columns[c]) k -= columns[c++];
            GameObject hex = Make("Hex" + (i + 1), null, (c - 2) * 0.866f, (columns[c] - 1) / 2f - k - 1.5f);
            hex.AddComponent<SpriteRenderer>();
            // The collider's width equals the column spacing, so neighbouring columns' colliders
            // meet without gaps.
            hex.AddComponent<PolygonCollider2D>().size = new Vector2(0.866f, 1);
            return hex;
        });
        // The Point labels are children of the hexes, so Show leaves them out of its text list and
        // reports them per tile instead.
        uc.hexspoint = Many(19, i => Label("Point", tiles[i]));
        // Units start at y -10, away from every tile, so Show lists no unit on a tile until one is
        // moved there.
        units = uc.units = Many(2, i => Make("Unit" + (i + 1), null, 0, -10));
        foreach (GameObject unit in units)
        {
            unit.AddComponent<PolygonCollider2D>();
            // The sprite sits on a child named s, which Shown looks up to read its sorting layer.
            Make("s", unit).AddComponent<SpriteRenderer>();
        }
        uc.effects = Many(9, i =>
        {
            GameObject effect = Make(effects[i]);
            effect.AddComponent<SpriteRenderer>();
            if (i == 0) Label("Text", effect);
            // UnitControl is given what Engine.Template returns for each built effect.
            return Engine.Template(effect);
        });
        string[] notesNames = { "YourTurnNote", "BackNote", "WinNote", "LoseNote", "DrawNote", "TheirTurnNote" };
        // At x 15 every note starts off screen.
        notes = uc.Notes = Many(6, i => Make(notesNames[i], null, 15, 0));
        // The order is Total1, Total2, Round1, Round2.
        uc.Points = Many(4, i => Label(i < 2 ? "Total" + (i + 1) : "Round" + (i - 1), canvas));
        uc.Hatena = Many(2, i => Label("Hatena" + (i + 1), canvas, "？"));
        uc.Names = Many(2, i => Label("Name" + (i + 1), canvas));
        uc.result_text = new[] { Label("Winner", canvas, "", 0, 20), Label("Draw", canvas, "", 0, 20) };
        uc.bg = Make("BG");
        // The background's collider starts disabled.
        uc.bg.AddComponent<BoxCollider2D>().enabled = false;
        uc.Kakashi = Many(2, i => new Sprite { name = "kakashi" + i });
        decoy = uc.invbutton = Press("DecoyButton", null, uc, "InvincibleButton");
        decoy.AddComponent<Image>();
        // At y -200 the decoy button starts off screen; Show also prints its position.
        decoy.transform.localPosition = new Vector3(0, -200, 0);
        GameObject debug = Make("Debug");
        Label("Explanation", debug);
        // With this nesting, Show prints the label's path as Debug/Value/Scroll
        // View/Viewport/Content/Action.
        Label("Action", Make("Content", Make("Viewport", Make("Scroll View", Make("Value", debug)))));
        Press("DebugBack", debug, uc, "DebugModoruButton");
    }

    public static void TapTile(int n)
    {
        // n counts from 1, so a number outside 1 to 19 throws, and Do reports it.
        Vector3 p = tiles[n - 1].transform.position;
        Input.Tap(p.x, p.y);
    }

    /// <summary>Adds a component to the named object (or a new one), handing a GUISkin field a skin with one custom style, as the Inspector would.</summary>
    public static void Add(string type, string objectName)
    {
        // The game scripts' assembly is searched first, then the engine's. The first type with
        // that simple name wins, and if none has it First throws.
        Type t = new[] { typeof(UnitControl).Assembly, typeof(GameObject).Assembly }.SelectMany(a => a.GetTypes()).First(x => x.Name == type);
        GameObject go = objectName == null ? new GameObject(type) : GameObject.Find(objectName);
        Component c = go.AddComponent(t);
        foreach (var f in t.GetFields().Where(f => f.FieldType == typeof(GUISkin)))
        {
            // Each public GUISkin field gets its own new skin with a single default style.
            f.SetValue(c, new GUISkin { customStyles = new[] { new GUIStyle() } });
        }
    }

    static string Path(Transform t)
    {
        // A Rank3 name label prints as Canvas/Page1/Rank3/Name.
        return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }

    static string Colour(Color c)
    {
        // Any colour that is not pure white is judged by green alone. For example, (1, 0.5, 0.5)
        // gives red and (1, 0.8, 0.8) gives pink.
        return c.r == 1 && c.g == 1 && c.b == 1 ? "white" : c.g == 1 ? "green" : c.g == 0.5f ? "red" : "pink";
    }

    // A unit on the sorting layer OffUnit is hidden behind the board.
    static bool Shown(GameObject unit)
    {
        // This works only for objects built with an s child, as the units are.
        return unit.transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName != "OffUnit";
    }

    public static string Show()
    {
        StringBuilder s = new StringBuilder("scene " + Engine.sceneName + "\n");
        Vector3 eye = Camera.main.transform.position;
        foreach (GameObject go in Engine.objects.Where(o => o.activeInHierarchy))
        {
            Vector3 p = go.transform.position;
            // Only x and y are compared, so the camera's z of -10 plays no part.
            string where = Math.Abs(p.x - eye.x) > 10 || Math.Abs(p.y - eye.y) > 10 ? " (off screen)" : "";
            Text text = go.GetComponent<Text>();
            // Texts that are disabled or empty are skipped, and line breaks print as " / ".
            if (text != null && text.enabled && text.text != "" && !(go.transform.parent?.name ?? "").StartsWith("Hex"))
                s.AppendLine("text " + Path(go.transform) + where + ": " + text.text.Replace("\n", " / "));
            InputField field = go.GetComponent<InputField>();
            if (field != null) s.AppendLine("field " + go.name + where + ": " + field.text);
            Button button = go.GetComponent<Button>();
            // Buttons are listed even when disabled, with a mark.
            if (button != null) s.AppendLine("button " + go.name + (button.enabled ? "" : " (disabled)") + where);
            Image image = go.GetComponent<Image>();
            if (image != null && image.enabled && image.sprite != null) s.AppendLine("image " + go.name + where + ": " + image.sprite.name);
        }
        if (Engine.sceneName == "Game" && tiles[0])
        {
            for (int i = 0; i < 19; i++)
            {
                GameObject label = tiles[i].transform.FindChild("Point").gameObject;
                // A unit counts as on a tile only at exactly the tile's position and only while it
                // is not hidden behind the board.
                string on = string.Concat(units.Where(u => u.transform.position == tiles[i].transform.position && Shown(u)).Select(u => " " + u.name));
                // A w below 0.99 means the tile is turned by more than about 16 degrees. A hidden
                // point label prints hidden instead of its text.
                s.AppendLine(string.Format("tile {0}: {1} {2}{3}{4}", i + 1, label.activeInHierarchy ? label.GetComponent<Text>().text : "hidden",
                    Colour(tiles[i].GetComponent<SpriteRenderer>().color), tiles[i].transform.localRotation.w < 0.99f ? " flipped" : "", on));
            }
            foreach (GameObject go in notes.Append(decoy).Concat(Engine.objects.Where(o => effects.Contains(o.name) && o.name != "PointEffect")))
                s.AppendLine(go.name + " at " + go.transform.position);
        }
        // Outside a room no players are listed.
        foreach (PhotonPlayer p in PhotonNetwork.inRoom ? PhotonNetwork.room.players : new System.Collections.Generic.List<PhotonPlayer>())
            s.AppendLine("player " + p.ID + string.Concat(p.customProperties.Select(c => " " + c.Key + "=" + c.Value)));
        foreach (string label in Engine.labels) s.AppendLine("gui " + label);
        return s.ToString();
    }
}
