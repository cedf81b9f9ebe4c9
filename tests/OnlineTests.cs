/*
 * Plays online matches between two players. This test process is one of them, driving its own
 * engine. The other is a second copy of the host, started with dotnet, fed commands on standard
 * input and read from its standard output. Both connect to a local server started for each test.
 * Until advances this side's frames in real time while it waits on a condition, so both sides keep
 * exchanging messages. The child inherits this process's environment, so it shares the server
 * address and the Kii store but gets its own PlayerPrefs file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using KiiCorp.Cloud.Storage;
using UnityEngine;
using Xunit;

/// <summary>This test is one player; the other is a host process fed commands; both meet at a server stand-in on a free port.</summary>
public class OnlineTests : GameTest, IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose a free port, which server.Port then reports.
    /// </summary>
    readonly PhotonServer server = PhotonServer.Start("127.0.0.1:0");
    readonly StringBuilder output = new StringBuilder();
    Process other;

    public OnlineTests()
    {
        // Set before any scene loads, so this side and the child both connect to this test's
        // server.
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + server.Port);
    }

    public void Dispose()
    {
        // Cleanup runs whether the test passed or failed, so no child process or connection
        // outlives it.
        if (other != null && !other.HasExited) other.Kill();
        PhotonNetwork.Disconnect();
        server.Stop();
    }

    void StartOther(string name)
    {
        // The child is run in the test's folder, so it uses the same Kii store file as this side.
        // Only PlayerPrefs is redirected to a separate file.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", typeof(Host).Assembly.Location) { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir };
        start.Environment["PLAYERPREFS"] = Path.Combine(dir, "other.json");
        other = Process.Start(start);
        // Output lines arrive on another thread, hence the lock around the shared builder.
        other.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        other.BeginOutputReadLine();
        Tell("type NameField0 " + name + "\npress Decide0\npress Online");
    }

    void Tell(string commands)
    {
        other.StandardInput.WriteLine(commands);
    }

    /// <summary>The other player's screen, as its `show` prints it.</summary>
    string OtherShow()
    {
        int from;
        // Only output after this mark counts, so an earlier screen is not read by mistake.
        lock (output) from = output.Length;
        // The child rejects "end" as an unknown command. That reply marks where the show output is
        // complete.
        Tell("show\nend");
        // The wait runs this side's frames, so the match keeps moving while the child answers.
        Until(() => { lock (output) return output.ToString().IndexOf("unknown command: end", from) >= 0; });
        lock (output) return output.ToString().Substring(from);
    }

    /// <summary>Runs this player's frames in real time until the condition holds.</summary>
    static void Until(Func<bool> condition, double seconds = 20, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
    {
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (!condition())
        {
            // The timeout is checked against the time of the last frame. The message gives the
            // caller's line and this side's current prompt.
            if (last > seconds) Assert.Fail("timed out at line " + line + " " + Explanation());
            Thread.Sleep(10);
            // Each frame advances by the real time since the last one, e.g. about 0.01 seconds
            // after a 10 ms sleep.
            Engine.Frame((float)(clock.Elapsed.TotalSeconds - last));
            last = clock.Elapsed.TotalSeconds;
        }
    }

    static string Explanation()
    {
        return Text("Debug/Explanation");
    }

    UnitControl Match()
    {
        Load("ModeSelect");
        Host.Run("type NameField0 alice\npress Decide0\npress Online");
        // alice enters the room first, so she is the master and player 1 before bob joins.
        Until(() => PhotonNetwork.inRoom);
        StartOther("bob");
        // The match is ready once both players are in the game scene and alice holds the move
        // prompt.
        Until(() => Engine.sceneName == "Game" && Explanation().StartsWith("aliceは移動"));
        return Controller<UnitControl>();
    }

    static int[] Positions(UnitControl uc)
    {
        return Field<int[]>(uc, "unitposi");
    }

    [Fact]
    public void MatchingCreatesARoomTheSecondPlayerJoins()
    {
        Load("ModeSelect");
        Host.Run("press Online");
        // While searching for a match, the wait note is centred and every mode button is disabled.
        Assert.Equal(new Vector3(0, 0, 0), GameObject.Find("Canvas/WaitNote").transform.localPosition);
        Assert.All(Controller<ModeSelect>().buttons, b => Assert.False(b.GetComponent<UnityEngine.UI.Button>().enabled));
        Until(() => PhotonNetwork.inRoom);
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal(1, PhotonNetwork.room.playerCount);
        // A lone player stays on the title until a second player joins.
        Assert.Equal("scene ModeSelect", Scenes.Show().Split('\n')[0]);
        StartOther("bob");
        Until(() => Engine.sceneName == "Game");
        Assert.Equal(2, PhotonNetwork.room.playerCount);
        Until(() => OtherShow().Contains("scene Game"));
        Until(() => Explanation().EndsWith("は移動したい位置を選んでください"));
        Assert.Contains("相手の順番です", OtherShow());
    }

    [Fact]
    public void WholeGameReachesBothSidesAndSavesTheResults()
    {
        UnitControl uc = Match();
        string mine = Scenes.Show();
        Until(() => OtherShow().Contains("Name1: alice"));
        string theirs = OtherShow();
        // Each side shows only its own unit, and green tiles only for the one moving. The lines
        // are therefore compared with green read as white and the unit part cut off.
        Func<string, string[]> board = s => s.Split('\n').Where(l => l.StartsWith("tile") || l.StartsWith("text Canvas/Name")).Select(l => l.Replace(" green", " white").Split(" Unit")[0]).ToArray();
        Assert.Equal(board(mine), board(theirs));
        Assert.DoesNotContain("Unit2", mine);
        Assert.DoesNotContain("Unit1", theirs);
        // bob's screen shows the three items as hidden.
        Assert.Equal(3, theirs.Split('\n').Count(l => l.StartsWith("HiddenItem")));

        // Round 1: alice moves; bob misses, arms the decoy and stays; alice's find turns into bob's warp.
        int[] moveposs = Field<int[]>(uc, "moveposs");
        // Indexes in moveposs are tile minus one, so 1 is added back. The first allowed tile other
        // than alice's own is chosen.
        int to = Enumerable.Range(0, 19).First(i => moveposs[i] == 1 && i != Positions(uc)[0] - 1) + 1;
        Host.Run("tap " + to);
        Until(() => Explanation() == "相手の順番です");
        Assert.DoesNotContain("Unit1", OtherShow());
        // The first tile with neither unit on it is one bob's search must miss.
        int miss = Enumerable.Range(1, 19).First(t => !Positions(uc).Contains(t));
        Tell("wait 2.5\ntap " + miss);
        Until(() => Field<int[]>(uc, "dmh")[miss - 1] == 1);
        // After the miss bob arms the decoy and taps his own tile, so he stays where he is.
        Tell("wait 0.5\npress DecoyButton\ntap " + Positions(uc)[1]);
        Until(() => Explanation().StartsWith("aliceは探す"));
        int hidden = Positions(uc)[1];
        Host.Run("tap " + hidden);
        Until(() => Explanation().StartsWith("aliceは移動"));
        // Searching bob's tile sets off his decoy, so he is moved rather than found.
        Assert.NotEqual(hidden, Positions(uc)[1]);
        Assert.Contains("変わり身の術！", OtherShow());
        // bob's own screen shows his unit on the tile he was moved to.
        Assert.Contains("Unit2", OtherShow().Split('\n').First(l => l.StartsWith("tile " + Positions(uc)[1] + ":")));

        // alice stays; bob finds her, then starts round 2 and stays; alice finds him.
        Host.Run("tap " + Positions(uc)[0]);
        Until(() => Explanation() == "相手の順番です");
        Tell("wait 2.5\ntap " + Positions(uc)[0]);
        Until(() => Explanation() == "bobが見つけたぞ！");
        // bob's find ends round one, and the round counter turns to 2.
        Until(() => Field<int>(uc, "Round") == 2);
        // bob picks a tile that keeps the totals apart, or a draw would replay the game.
        int[] total = Field<int[]>(uc, "totalpoint"), hp = Field<int[]>(uc, "hp");
        // AreaDisplay fills the same moveposs array read above, now for bob's tile.
        Engine.Call(uc, "AreaDisplay", new object[] { Positions(uc)[1] });
        // alice will finish by finding bob for 100, since she has not moved in round 2. With
        // totals of 150 and 120, a tile worth 130 would tie them at 250, so such tiles are
        // skipped.
        int bobTo = Enumerable.Range(0, 19).First(i => moveposs[i] == 1 && total[1] + hp[i] != total[0] + 100) + 1;
        Tell("wait 2.5\ntap " + bobTo);
        Until(() => Explanation().StartsWith("aliceは探す"));
        Assert.Equal(bobTo, Positions(uc)[1]);
        Host.Run("tap " + bobTo);
        Until(() => GameObject.Find("WinNote").transform.position == new Vector3(0, 0, 0) || GameObject.Find("LoseNote").transform.position == new Vector3(0, 0, 0));

        bool won = GameObject.Find("WinNote").transform.position == new Vector3(0, 0, 0);
        string end = OtherShow();
        // The other side shows the opposite note and the same totals.
        Assert.Contains((won ? "LoseNote" : "WinNote") + " at (0, 0, 0)", end);
        Assert.Contains("Total1: " + Text("Canvas/Total1") + "\n", end.Replace("\r", ""));
        Assert.Contains("Total2: " + Text("Canvas/Total2") + "\n", end.Replace("\r", ""));
        Assert.Equal(new[] { 1, won ? 1 : 0 }, new[] { ModeSelect.GameCount, ModeSelect.WinCount });
        // Both sides wrote to the one shared store, so the query returns a record for each player.
        // Exactly one of them counts a win.
        KiiObject[] records = Kii.Bucket("appBasicData").Query(new KiiQuery()).ToArray();
        Assert.Equal(new[] { 1, 1 }, records.Select(r => (int)r["gamecount"]));
        Assert.Equal(1, records.Sum(r => (int)r["wincount"]));

        Host.Run("tap 0 0\nwait 0.1");
        // Back on the title, the count and the ranking reflect the saved records.
        Assert.Equal("1", Text("Canvas/Page0/GameCount"));
        Assert.Equal(won ? "alice" : "bob", Text("Canvas/Page1/Rank1/Name"));
        Assert.Equal(new[] { "1", "0" }, new[] { Text("Canvas/Page1/Rank1/Win"), Text("Canvas/Page1/Rank2/Win") });
    }

    [Fact]
    public void SecondPlayerCountsItemsAfreshInRoundTwo()
    {
        StartOther("alice");
        // This time the child starts first, so it becomes player 1 (alice) and this side plays bob
        // as player 2.
        Until(() => OtherShow().Contains("player 1"));
        Load("ModeSelect");
        Host.Run("type NameField0 bob\npress Decide0\npress Online");
        Until(() => Engine.sceneName == "Game" && OtherShow().Contains("aliceは移動"));
        UnitControl uc = Controller<UnitControl>();

        // alice stays; bob takes an item from a tile neither stands on and moves off her tile; alice finds him.
        Tell("tap " + Positions(uc)[0]);
        Until(() => Explanation().StartsWith("bobは探す"));
        // The item fields hold 0-based indexes. bob searches the first item tile with no unit on
        // it, so the search takes the item.
        Host.Run("tap " + new[] { "ladarposi", "peepposi", "warpposi" }.Select(f => Field<int>(uc, f) + 1).First(t => !Positions(uc).Contains(t)));
        Until(() => Explanation().StartsWith("bobは移動"));
        Assert.NotEqual(0, Field<int[]>(uc, "itemcount").Sum());
        // A warp is rolled on alice's side; bob looks a moment before he taps, as a player does.
        Stopwatch look = Stopwatch.StartNew();
        // Frames keep running during the half second, so alice's side has time to send its roll.
        Until(() => look.ElapsedMilliseconds > 500);
        int[] moveposs = Field<int[]>(uc, "moveposs");
        Host.Run("tap " + Enumerable.Range(1, 19).First(t => moveposs[t - 1] == 1 && t != Positions(uc)[0]));
        Until(() => OtherShow().Contains("aliceは探す"));
        Tell("tap " + Positions(uc)[1]);
        Until(() => Field<int>(uc, "Round") == 2);
        // Once round 2 has started, the item counts are expected to drop back to zero.
        Until(() => Field<int[]>(uc, "itemcount").Sum() == 0);
    }

    [Fact]
    public void OpponentLeavingShowsTheBackNote()
    {
        Match();
        // The child quits, so alice's side loses its opponent mid-game.
        Tell("quit");
        Until(() => GameObject.Find("BackNote").transform.position == new Vector3(0, 0, 0));
        Host.Run("tap 0 0\nwait 0.1");
        Assert.Equal("scene ModeSelect", Scenes.Show().Split('\n')[0]);
        // A tap on the back note returns to the title and leaves the room.
        Assert.False(PhotonNetwork.inRoom);
    }

    [Fact]
    public void TapWhileWaitingCancelsTheSearch()
    {
        Load("ModeSelect");
        Host.Run("press Online");
        Until(() => PhotonNetwork.inRoom);
        // A tap while waiting moves the wait note off and gives the buttons back.
        Host.Run("tap 0 0");
        Assert.Equal(new Vector3(0, 200, 0), GameObject.Find("Canvas/WaitNote").transform.localPosition);
        Assert.False(PhotonNetwork.inRoom);
        Assert.All(Controller<ModeSelect>().buttons, b => Assert.True(b.GetComponent<UnityEngine.UI.Button>().enabled));
    }

    [Fact]
    public void NoServerGivesTheButtonsBack()
    {
        // With the server stopped, the connection fails and the title has to recover by itself.
        server.Stop();
        Load("ModeSelect");
        Host.Run("press Online");
        Until(() => GameObject.Find("Canvas/WaitNote").transform.localPosition != new Vector3(0, 0, 0));
        Assert.All(Controller<ModeSelect>().buttons, b => Assert.True(b.GetComponent<UnityEngine.UI.Button>().enabled));
    }

    [Fact]
    public void ServerTimeShowsTheOffsetAndFetchesAgain()
    {
        Load("ModeSelect");
        Host.Run("add ServerTime\npress Online");
        Until(() => PhotonNetwork.connectedAndReady);
        // The offset label is read as a number of milliseconds. Loopback keeps it under a second.
        Until(() => Engine.labels.Any(l => l.StartsWith("Time Offset: ") && Math.Abs(int.Parse(l.Substring(13))) < 1000) && Engine.labels.Contains("[fetch]"));
        int sent = PhotonNetwork.messagesOut;
        // Pressing the fetch label sends exactly one message.
        Host.Run("gui fetch");
        Assert.Equal(sent + 1, PhotonNetwork.messagesOut);
    }

    [Fact]
    public void ConnectingStatusShowsUntilJoined()
    {
        Load("ModeSelect");
        Host.Run("add ShowStatusWhenConnecting\npress Online");
        // On loopback the lobby may already answer in the first frame; the label shows the state of that frame.
        Assert.NotEqual(PeerState.Joined, PhotonNetwork.connectionStateDetailed);
        Assert.Contains("Status: " + PhotonNetwork.connectionStateDetailed, Engine.labels);
        Assert.StartsWith("Connecting", Engine.labels[0]);
        Until(() => PhotonNetwork.inRoom);
        Host.Run("wait 0.1");
        // Once the room is joined, the status component turns itself off.
        Assert.False(GameObject.Find("ShowStatusWhenConnecting").GetComponent<ShowStatusWhenConnecting>().enabled);
    }

    [Fact]
    public void ScoreReachesTheOtherPlayer()
    {
        Match();
        PhotonNetwork.player.SetScore(5);
        // 5 plus 2 makes 7, and the other side must see the sum for player 1.
        PhotonNetwork.player.AddScore(2);
        Until(() => OtherShow().Contains("player 1 score=7"));
    }

    [Fact]
    public void TeamReachesTheOtherPlayerOnlyWhenItChanges()
    {
        Match();
        PhotonNetwork.player.SetTeam(PunTeams.Team.red);
        int sent = PhotonNetwork.messagesOut;
        PhotonNetwork.player.SetTeam(PunTeams.Team.red);
        // Setting the same team again sends nothing.
        Assert.Equal(sent, PhotonNetwork.messagesOut);
        Until(() => OtherShow().Contains("player 1 team=1"));
        // The master sets the other player's team, and its own stays.
        PhotonPlayer bob = PhotonNetwork.room.players.First(p => p != PhotonNetwork.player);
        bob.SetTeam(PunTeams.Team.blue);
        // As master, alice can set bob's team (blue, 2) without changing her own red (1).
        Assert.Equal(PunTeams.Team.red, PhotonNetwork.player.GetTeam());
        Until(() => OtherShow().Contains("player " + bob.ID + " team=2"));
    }
}
