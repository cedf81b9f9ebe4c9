/*
 * Plays a game against the computer through host commands (press, tap, wait), then checks it by
 * reading UnitControl's private arrays by reflection and the text the host prints. Unit 0 is the
 * player and unit 1 the computer. unitposi holds tile numbers 1 to 19, while hexs, hp, dmh,
 * moveposs and hexspoint are indexed by tile minus one, and a dmh of 1 marks a searched tile.
 * Where the computer's random search must be known, NextCpuSearch peeks at it under a fixed seed.
 * The last tests call the rule methods directly and set fields to build exact cases.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A game against the computer, played from the title as the host runs it, and the rules it rests on.</summary>
public class OfflineGameTests : GameTest
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// These are the prompts for the name the game uses when none is typed, as in StartFromTitle
    /// without commands.
    /// </summary>
    const string Search = "ぷれいやー1は探す位置を選んでください", Move = "ぷれいやー1は移動したい位置を選んでください";

    /// <summary>
    /// The getters look the controller up on every use. Posi, Dmh, Hp, Total and RoundPoint hand
    /// back the controller's own arrays, so writing an element changes the running game, which Put
    /// and the draw setup rely on.
    /// </summary>
    static UnitControl Uc => Controller<UnitControl>();
    static int[] Posi => Field<int[]>(Uc, "unitposi");
    static int[] Dmh => Field<int[]>(Uc, "dmh");
    static int[] Hp => Field<int[]>(Uc, "hp");
    static int[] Total => Field<int[]>(Uc, "totalpoint");
    static int[] RoundPoint => Field<int[]>(Uc, "roundpoint");
    static string Said => Text("Debug/Explanation");

    /// <summary>Runs host commands and fails on any error a script logged meanwhile (the engine logs and goes on).</summary>
    static void Run(string commands)
    {
        // Console output is swapped only for the host run, and the finally puts it back even when
        // Host.Run throws.
        TextWriter was = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { Host.Run(commands); }
        finally { Console.SetOut(was); }
        Assert.DoesNotContain("Error:", log.ToString());
    }

    /// <summary>Calls a UnitControl method by name, letting its exceptions through.</summary>
    static object Call(string method, params object[] args)
    {
        // Reflection wraps a thrown exception in TargetInvocationException; rethrowing the inner
        // one lets a test assert on or see the real exception.
        try { return typeof(UnitControl).GetMethod(method, Any).Invoke(Uc, args); }
        catch (TargetInvocationException e) { throw e.InnerException; }
    }

    static void Set(string field, object value)
    {
        typeof(UnitControl).GetField(field, Any).SetValue(Uc, value);
    }

    static void StartFromTitle(string commands = "")
    {
        // A non-empty prefix must end in a newline. The three seconds cover the load up to the
        // first move prompt.
        Run(commands + "press CPU\nwait 3");
    }

    /// <summary>The tiles that show green, read from the screen.</summary>
    static int[] Green()
    {
        // Scenes.Show prints one line per tile. The regex keeps the number of each line marked
        // green.
        return Regex.Matches(Scenes.Show(), @"tile (\d+): \S+ green").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
    }

    /// <summary>The tiles touching tile n on the host's board (centres one apart), and n itself.</summary>
    static int[] Around(int n)
    {
        Vector3 c = Uc.hexs[n - 1].transform.position;
        return Enumerable.Range(1, 19).Where(k =>
        {
            Vector3 p = Uc.hexs[k - 1].transform.position;
            // The comparison uses squared distance. Neighbours one apart give 1, and the tile
            // itself gives 0. The next ring, at the square root of 3 or at 2, gives 3 or 4, so the
            // 1.1 bound keeps only the touching ring.
            return (p.x - c.x) * (p.x - c.x) + (p.y - c.y) * (p.y - c.y) < 1.1f;
        }).ToArray();
    }

    static bool On(int unit, int tile)
    {
        return Uc.units[unit].transform.position == Uc.hexs[tile - 1].transform.position;
    }

    static bool Flipped(int tile)
    {
        // A rotation's w is 1 when unturned, and below 0.99 once turned by more than about 16
        // degrees. The hidden score label must agree with that.
        return Uc.hexs[tile - 1].transform.localRotation.w < 0.99f && !Uc.hexspoint[tile - 1].activeInHierarchy;
    }

    static void Put(int unit, int tile)
    {
        // Both the recorded tile and the unit's place change, so the game's checks and On agree on
        // where it stands.
        Posi[unit] = tile;
        Uc.units[unit].transform.localPosition = Uc.hexs[tile - 1].transform.position;
    }

    /// <summary>The tile the computer's next search picks: the seed is set again after the peek, so its search repeats it.</summary>
    static int NextCpuSearch()
    {
        UnityEngine.Random.InitState(7);
        int tile = Uc.RandomAreaDicide2(1) + 1;
        UnityEngine.Random.InitState(7);
        return tile;
    }

    /// <summary>From the move prompt: moves to a green tile that the computer's coming search misses, and plays its turn.</summary>
    static void MoveAndLetTheComputerMiss()
    {
        // The player avoids both the tile the computer will search and the computer's own tile.
        // This way the computer's turn ends in a miss and play comes back to the player's search.
        int pick = NextCpuSearch();
        Run("tap " + Green().First(t => t != pick && t != Posi[1]) + "\nwait 4.5");
        Run("wait 3");
        Assert.Equal(Search, Said);
    }

    static int Unsearched()
    {
        // This is the lowest-numbered tile that is not searched and not under either unit. First
        // throws if there is none.
        return Enumerable.Range(1, 19).First(t => Dmh[t - 1] == 0 && t != Posi[0] && t != Posi[1]);
    }

    [Fact]
    public void CpuButtonLoadsTheGameWithBoardNamesItemsAndMovePrompt()
    {
        Load("ModeSelect");
        StartFromTitle("type NameField0 hanzo\npress Decide0\n");
        Assert.Equal("Game", Engine.sceneName);
        Assert.True(On(0, Posi[0]) && On(1, Posi[1]));
        // Every tile's shown score is one of the four values the board deals.
        Assert.All(Uc.hexspoint, p => Assert.Contains(p.GetComponent<Text>().text, new[] { "0", "10", "20", "30" }));
        Assert.Equal("hanzo", Text("Canvas/Name1"));
        Assert.Equal("あおた", Text("Canvas/Name2"));
        foreach (string item in new[] { "RadarItem", "WarpItem", "PeepItem" })
        {
            Assert.Contains(Uc.hexs, h => h.transform.position == GameObject.Find(item).transform.position);
        }
        // Notes[0] sits at x -15, left of the board.
        Assert.Equal(new Vector3(-15, 0, 0), Uc.Notes[0].transform.position);
        Assert.Equal("hanzoは移動したい位置を選んでください", Said);
        Assert.Equal(Around(Posi[0]), Green());
    }

    [Fact]
    public void TappingAGreenTileMovesScoresAndPassesTheTurn()
    {
        Load("ModeSelect");
        StartFromTitle();
        // The highest-scoring touching tile is picked, so the "+score" effect shows a nonzero
        // number.
        int to = Green().Where(t => t != Posi[0]).OrderBy(t => Hp[t - 1]).Last();
        Assert.True(Hp[to - 1] > 0);
        // At 0.2 seconds the score effect is already shown. The following second completes the
        // move and passes the turn.
        Run("tap " + to + "\nwait 0.2");
        Assert.Equal("+" + Hp[to - 1], Text("PointEffect/Text"));
        Run("wait 1");
        Assert.True(Posi[0] == to && On(0, to));
        Assert.Equal(Hp[to - 1], RoundPoint[0]);
        Assert.Equal(Hp[to - 1].ToString(), Text("Canvas/Round1"));
        Assert.Equal("相手の順番です", Said);
    }

    [Fact]
    public void ComputerSearchesATileThenMovesAndThePlayerSearches()
    {
        Load("ModeSelect");
        StartFromTitle();
        int pick = NextCpuSearch(), from = Posi[1];
        Run("tap " + Green().First(t => t != pick) + "\nwait 3.5");
        // At 3.5 seconds the computer's search has hidden the tile's score but not yet flipped it,
        // and the computer has not moved.
        Assert.True(!Uc.hexspoint[pick - 1].activeInHierarchy && Posi[1] == from);
        Run("wait 1");
        Assert.True(Flipped(pick));
        Assert.Equal(1, Dmh[pick - 1]);
        Run("wait 3");
        Assert.Contains(Posi[1], Around(from));
        Assert.True(On(1, Posi[1]));
        Assert.Equal(Search, Said);
    }

    [Fact]
    public void SearchMissTriggersItemsAndOffersTheDecoyAndFindingEndsTheRound()
    {
        Load("ModeSelect");
        StartFromTitle();
        MoveAndLetTheComputerMiss();
        int miss = Unsearched(), from = Posi[0];
        // The item fields hold 0-based tile indexes. Setting all three onto the miss tile makes
        // one search set off the radar, the warp and the peep at once.
        Set("ladarposi", miss - 1);
        Set("warpposi", miss - 1);
        Set("peepposi", miss - 1);
        Run("tap " + miss + "\nwait 2");
        Assert.True(Flipped(miss));
        Assert.Equal(1, Dmh[miss - 1]);
        Assert.Equal(Uc.units[1].transform.position, GameObject.Find("Radar").transform.position);
        // The warp has moved the player to an unsearched tile other than the one it searched from.
        Assert.True(Posi[0] != from && On(0, Posi[0]) && Dmh[Posi[0] - 1] == 0);
        Assert.Equal(new Vector3(0, -5.8f, 0), Uc.invbutton.transform.position);
        Assert.Equal(Move, Said);
        // After a warp, green is limited to the touching tiles that are still unsearched.
        Assert.Equal(Around(Posi[0]).Where(t => Dmh[t - 1] == 0), Green());
        MoveAndLetTheComputerMiss();
        // The peep effect is found by its fixed spot and shows the score of the tile the computer
        // stands on.
        GameObject peep = Engine.objects.Single(o => o.name == "PointEffect" && o.transform.position == new Vector3(2.1f, 2.45f, 0));
        Assert.Equal("+" + Hp[Posi[1] - 1], peep.transform.FindChild("Text").gameObject.GetComponent<Text>().text);
        int before = RoundPoint[0];
        Run("tap " + Posi[1] + "\nwait 1.5");
        Assert.Equal("ぷれいやー1が見つけたぞ！", Said);
        // Finding the computer adds 100 to the round points already scored, and the sum goes into
        // the total.
        Assert.Equal(before + 100, Total[0]);
        Assert.True(Uc.Points[2].GetComponent<Text>().enabled && Uc.Points[3].GetComponent<Text>().enabled);
        Run("wait 2");
        Assert.Equal("二回戦を始めます", Said);
    }

    [Fact]
    public void ArmedDecoyWarpsThePlayerAwayWhenTheComputerPicksItsTile()
    {
        Load("ModeSelect");
        StartFromTitle();
        MoveAndLetTheComputerMiss();
        // The decoy button is offered after the player's miss. Pressing it arms the decoy and
        // moves the button off screen.
        Run("tap " + Unsearched() + "\nwait 2\npress DecoyButton");
        Assert.True(Field<bool[]>(Uc, "invmode")[0]);
        Assert.Equal(new Vector3(0, -200, 0), Uc.invbutton.transform.position);
        Run("tap " + Green()[0] + "\nwait 1.5");
        int pick = NextCpuSearch();
        // The player is placed on the tile the computer is about to search, so that search hits
        // the armed decoy.
        Put(0, pick);
        Run("wait 3");
        Assert.Equal("変わり身の術！", Said);
        Assert.Equal(1, Dmh[pick - 1]);
        Assert.True(Posi[0] != pick && On(0, Posi[0]));
        // The decoy saves the player: the computer scores nothing and the player is moved off the
        // searched tile.
        Assert.Equal(0, Total[1]);
        Run("wait 3");
        Assert.Equal(Search, Said);
    }

    [Fact]
    public void TwoRoundsEndInAResultOrAReplayAndATapReturnsToTheTitle()
    {
        Load("ModeSelect");
        StartFromTitle();
        MoveAndLetTheComputerMiss();
        // Both units on one tile and all but it and one other searched: searching the other ends the round drawn.
        Put(0, Posi[1]);
        int last = Unsearched();
        // Seventeen tiles end up marked searched, leaving only the shared tile and last
        // unsearched.
        for (int t = 1; t <= 19; t++) Dmh[t - 1] = t == last || t == Posi[0] ? 0 : 1;
        Run("tap " + last + "\nwait 1.5");
        Assert.Equal("引き分け！", Said);
        Run("wait 2");
        Assert.Equal("二回戦を始めます", Said);
        Run("wait 2.1");
        Assert.Equal("相手の順番です", Said);
        // Round two opens on the computer's turn, TURN 2.
        Assert.Equal(2, Field<int>(Uc, "Round"));
        Assert.Equal(2, Field<int>(Uc, "TURN"));
        int from = Posi[1];
        Run("wait 4");
        Assert.Equal(Search, Said);
        Assert.Contains(Posi[1], Around(from));
        // Round two starts on a fresh board with no tile turned over.
        Assert.DoesNotContain(Enumerable.Range(1, 19), Flipped);
        // Equal totals after round 2 replay from round 1.
        Total[1] = Total[0] + RoundPoint[0] + 100 - RoundPoint[1];
        Run("tap " + Posi[1] + "\nwait 3.5");
        Assert.Equal("終了！", Said);
        Run("wait 2");
        Assert.Equal("引き分けのため再試合を行います", Said);
        Run("wait 4");
        // A tie replays the game from round one.
        Assert.Equal(1, Field<int>(Uc, "Round"));
        Assert.Equal(Move, Said);
        // A replayed game won in round 2 shows the win note, and a tap returns to the title.
        MoveAndLetTheComputerMiss();
        // Ten seconds carry play through the end of round one and the computer's opening turn of
        // round two.
        Run("tap " + Posi[1] + "\nwait 10");
        Assert.Equal(Search, Said);
        Run("tap " + Posi[1] + "\nwait 6");
        // Notes[2] is the win note and Notes[3] the lose note. The one that comes to the centre
        // matches the totals.
        Assert.Equal(new Vector3(0, 0, 0), Uc.Notes[Total[0] > Total[1] ? 2 : 3].transform.position);
        Run("tap 0 0\nwait 0.1");
        Assert.Equal("ModeSelect", Engine.sceneName);
    }

    [Fact]
    public void GameSceneOpenedDirectlyPlaysOfflineAgainstTheComputer()
    {
        Load("Game");
        Run("wait 3");
        // With no mode chosen, the game scene picks mode 1 and an offline room by itself.
        Assert.True(ModeSelect.MODE == 1 && PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
        Assert.Equal("ぷれいやー1", Text("Canvas/Name1"));
        Assert.Equal("あおた", Text("Canvas/Name2"));
        Assert.Equal(Move, Said);
        MoveAndLetTheComputerMiss();
        // Only the computer's one search has turned a tile over.
        Assert.Single(Enumerable.Range(1, 19), Flipped);
    }

    [Fact]
    public void AreaDisplayAllowsTheTouchingTilesAndTheOwn()
    {
        Load("Game");
        int[] moveposs = Field<int[]>(Uc, "moveposs");
        // The rows hold 3, 4, 5, 4 and 3 tiles. Tile 1 touches 2, 4 and 5; tile 4 touches 1, 5, 8
        // and 9; middle tile 10 touches six. Each list includes the tile itself.
        foreach ((int tile, int[] allowed) in new[] { (1, new[] { 1, 2, 4, 5 }), (4, new[] { 1, 4, 5, 8, 9 }), (10, new[] { 5, 6, 9, 10, 11, 14, 15 }) })
        {
            Posi[0] = tile;
            Call("AreaDisplay", tile);
            Assert.Equal(allowed, Enumerable.Range(1, 19).Where(t => moveposs[t - 1] == 1));
        }
    }

    [Fact]
    public void ComputerPicksOnlyAllowedTiles()
    {
        Load("Game");
        Set("TURN", 2);
        Put(1, 10);
        Put(0, 5);
        // This marks tiles 9, 14 and 4 searched. Tiles 9 and 14 touch 10, so they drop out of its
        // moves while the player's tile 5 stays allowed.
        Dmh[8] = Dmh[13] = Dmh[2] = 1;
        Call("AreaDisplay", 10);
        // Two hundred draws give the random choice room to stray. Each draw must stay among the
        // allowed moves and land on an unsearched search tile other than the computer's own.
        for (int n = 0; n < 200; n++)
        {
            Assert.Contains(Uc.RandomAreaDicide(1) + 1, new[] { 5, 6, 10, 11, 15 });
            int search = Uc.RandomAreaDicide2(1) + 1;
            Assert.True(search != 10 && Dmh[search - 1] == 0);
        }
        Put(1, 19);
        // SelectBlastHex(1) gives the hex of the computer's current tile.
        Assert.Same(Uc.hexs[18], Uc.SelectBlastHex(1));
    }

    [Fact]
    public void MateProcessingEndsAtTwoTilesLeft()
    {
        Load("Game");
        for (int t = 0; t < 16; t++) Dmh[t] = 1;
        // Sixteen searched tiles leave three open, which does not end the round. Seventeen leave
        // two, which does.
        Assert.False((bool)Call("MateProcessing"));
        Dmh[16] = 1;
        Assert.True((bool)Call("MateProcessing"));
    }

    [Fact]
    public void ResultProcessingGivesWinLoseOrDraw()
    {
        Load("Game");
        foreach ((int mine, int theirs, int result) in new[] { (130, 120, 1), (120, 130, 2), (120, 120, 3) })
        {
            Total[0] = mine;
            Total[1] = theirs;
            // The results are 1 for a win, 2 for a loss and 3 for a draw.
            Assert.Equal(result, Call("ResultProcessing"));
        }
    }

    [Fact]
    public void PointSumMovesRoundPointsIntoTheTotals()
    {
        Load("Game");
        Total[0] = 50;
        Total[1] = 20;
        RoundPoint[0] = 130;
        RoundPoint[1] = 40;
        Call("PointSum");
        Assert.Equal(new[] { 180, 60 }, Total);
        // Round points go into the totals, e.g. 50 + 130 = 180, and are then cleared for the next
        // round.
        Assert.Equal(new[] { 0, 0 }, RoundPoint);
    }

    [Fact]
    public void RpcHandlersTurnAwayOutOfRangeTilesAndPositions()
    {
        Load("Game");
        // Valid tile indexes run 0 to 18.
        Assert.Equal(new[] { false, true, true, false }, new[] { -1, 0, 18, 19 }.Select(i => (bool)Call("IsHexIndex", i)));
        Assert.Equal(new[] { false, false, false, false, true },
            new[] { null, new[] { 1 }, new[] { 0, 5 }, new[] { 1, 20 }, new[] { 1, 19 } }.Select(up => (bool)Call("IsUnitPositions", (object)up)));
        string before = State();
        // Each call below carries a tile, index or array out of range. None of them may change the
        // state string, and the hex score array must have all 19 entries.
        Call("SendUnitPosi", new[] { 0, 20 });
        Call("SendWarpPosi", new[] { 20, 1 });
        Call("SendMove", 20, 10);
        Call("SendItemPosi", 0, 19, 0);
        Call("SendRotation", -1);
        Call("SendSearch1", 19);
        Call("SendHexsPoint", new int[18]);
        Assert.Equal(before, State());
        Call("SendHexsPoint", Enumerable.Repeat(30, 19).ToArray());
        Assert.All(Hp, p => Assert.Equal(30, p));
    }

    /// <summary>Positions, tile scores, searched tiles and item tiles, as one string.</summary>
    static string State()
    {
        // Any change to positions, scores, searched marks or item places shows up as a different
        // string.
        return string.Join(",", Posi.Concat(Hp).Concat(Dmh).Concat(new[] { "ladarposi", "warpposi", "peepposi" }.Select(f => Field<int>(Uc, f))));
    }
}
