/*
 * Tests the title scene, its cloud records and the class selection scene by loading scenes,
 * driving input through newline-separated Host.Run commands and then checking stored data and
 * on-screen state. Cloud state is read back by querying every object in the "appBasicData" bucket,
 * and local state through PlayerPrefs. A page counts as visible when it sits at its canvas origin.
 * The ranking table is read as ten rows of text cells. The manual is checked through the sprite on
 * its panel.
 */
using System;
using System.IO;
using System.Linq;
using KiiCorp.Cloud.Storage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TitleTests : GameTest
{
    /// <summary>
    /// Only a page whose transform sits exactly at the local origin counts as shown; a page moved
    /// anywhere else reads as hidden.
    /// </summary>
    static bool Shown(string page)
    {
        return GameObject.Find("Canvas/" + page).transform.localPosition == new Vector3(0, 0, 0);
    }

    /// <summary>
    /// An empty KiiQuery matches every object, so the result length is the total number of stored
    /// player records.
    /// </summary>
    static KiiObject[] Records()
    {
        return Kii.Bucket("appBasicData").Query(new KiiQuery()).ToArray();
    }

    /// <summary>
    /// Reads one cell from each of the rows Rank1 to Rank10, so index 0 holds the top-ranked entry.
    /// </summary>
    static string[] Column(string cell)
    {
        return Enumerable.Range(1, 10).Select(i => Text("Canvas/Page1/Rank" + i + "/" + cell)).ToArray();
    }

    [Fact]
    public void FirstStartRegistersAndAsksForAName()
    {
        Load("ModeSelect");
        // Single fails unless exactly one record exists, so a first start must create one record
        // and no more.
        KiiObject record = Records().Single();
        Assert.Equal(0, (int)record["gamecount"]);
        Assert.Equal(0, (int)record["wincount"]);
        Assert.Equal("", (string)record["playername"]);
        Assert.True(PlayerPrefs.HasKey("userID") && PlayerPrefs.HasKey("userPW"));
        Assert.True(Shown("Page6") && !Shown("Page0"));
    }

    [Fact]
    public void NextStartLoadsTheRecord()
    {
        Load("ModeSelect");
        ModeSelect.GameCount = 5;
        ModeSelect.WinCount = 3;
        ModeSelect.Name = "hanzo";
        KiiManage.saveKiiData();
        PlayerPrefs.SetString("playername", "hanzo");
        // The local counts are zeroed after saving, so the 5 and 3 shown after the reload can only
        // come from the stored record.
        ModeSelect.GameCount = ModeSelect.WinCount = 0;
        Load("ModeSelect");
        Assert.Single(Records());
        Assert.Equal("hanzo", ModeSelect.Name);
        Assert.True(Shown("Page0"));
        Assert.Equal("5", Text("Canvas/Page0/GameCount"));
        Assert.Equal("3", Text("Canvas/Page0/WinCount"));
    }

    [Fact]
    public void UnreachableCloudStartsOfflineAndStillKeepsNameAndReset()
    {
        // The store path points into a folder that does not exist, so loading fails and the scene
        // must fall back to offline mode.
        Environment.SetEnvironmentVariable("KII_STORE", Path.Combine(dir, "missing", "kii-store.json"));
        Load("ModeSelect");
        Assert.Equal("ロードに失敗しました\nオフラインモードで開始します", Text("Canvas/LoadMessage"));
        Host.Run("wait 2");
        Assert.Null(GameObject.Find("Canvas/Page0/Online"));
        Assert.Null(GameObject.Find("Canvas/Page0/GameCount"));
        Assert.NotNull(GameObject.Find("Canvas/Page0/Reload"));

        // The name is still stored locally while offline.
        Host.Run("type NameField1 kage\npress Decide1");
        Assert.Equal("kage", PlayerPrefs.GetString("playername"));
        ModeSelect before = Controller<ModeSelect>();
        // Reset counts as done when the scene comes back with a new controller instance.
        Host.Run("press ResetYes\nwait 0.1");
        Assert.NotSame(before, Controller<ModeSelect>());
        Assert.False(PlayerPrefs.HasKey("playername"));

        before = Controller<ModeSelect>();
        Host.Run("wait 2\npress Reload\nwait 0.1");
        Assert.NotSame(before, Controller<ModeSelect>());
    }

    [Fact]
    public void RankingListsTheTopPlayersByWins()
    {
        foreach (int wins in new[] { 2, 7, 4 })
        {
            // Each pass uses its own prefs file, so it starts as a separate player and adds its
            // own record.
            Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(dir, wins + ".json"));
            Load("ModeSelect");
            ModeSelect.WinCount = wins;
            ModeSelect.GameCount = 10;
            Host.Run("type NameField0 p" + wins + "\npress Decide0");
        }
        // Rows are ordered by wins, highest first: wins 2, 7 and 4 list as p7, p4, p2.
        Assert.Equal(new[] { "p7", "p4", "p2" }, Column("Name").Take(3));
        Assert.Equal(new[] { "7", "4", "2" }, Column("Win").Take(3));
        Load("ModeSelect");
        // With three records, the fourth row stays empty after a fresh load.
        Assert.Equal(new[] { "p7", "p4", "p2", "" }, Column("Name").Take(4));
        Assert.Equal("10", Column("Game")[0]);
    }

    [Fact]
    public void DecidedNameIsSavedAndShown()
    {
        Load("ModeSelect");
        Host.Run("type NameField0 hanzo\npress Decide0");
        Assert.Equal("hanzo", (string)Records().Single()["playername"]);
        Assert.Equal("hanzo", PlayerPrefs.GetString("playername"));
        Assert.Equal("hanzo", Text("Canvas/Page0/PlayerName"));
        Assert.All(Controller<ModeSelect>().playername, f => Assert.Equal("hanzo", f.text));
        Assert.True(Shown("Page0") && !Shown("Page6"));
    }

    [Fact]
    public void ResetClearsTheRecordAndStartsAsANewPlayer()
    {
        Load("ModeSelect");
        ModeSelect.WinCount = ModeSelect.GameCount = 4;
        Host.Run("type NameField0 hanzo\npress Decide0");
        string user = PlayerPrefs.GetString("userID");
        Host.Run("press ResetYes\nwait 0.1");
        KiiObject[] records = Records();
        // The reset keeps the old record and registers a new one, so two exist. The first record
        // returned must be the blank one, and the user ID must change.
        Assert.Equal(2, records.Length);
        Assert.Equal(new[] { 0, 0 }, new[] { (int)records[0]["wincount"], (int)records[0]["gamecount"] });
        Assert.Equal("", (string)records[0]["playername"]);
        Assert.NotEqual(user, PlayerPrefs.GetString("userID"));
        Assert.True(Shown("Page6"));
    }

    [Fact]
    public void PagesShowOneAtATimeAndBackReturnsToTheTitle()
    {
        Load("ModeSelect");
        Host.Run("press Ranking");
        // Exactly one of Page0 through Page6 may be at the origin at a time.
        Assert.Equal(new[] { "Page1" }, Enumerable.Range(0, 7).Select(i => "Page" + i).Where(Shown));
        Host.Run("press RankingBack");
        Assert.True(Shown("Page0") && !Shown("Page1"));
        Host.Run("press Manual\npress ManualNext\npress Back2");
        Assert.True(Shown("Page0") && !Shown("Page2"));
        // Leaving the manual after stepping forward brings it back to its first image when it is
        // shown again.
        Assert.Equal("manual0", GameObject.Find("Canvas/Page2/ManualPanel").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void ManualStepsAndWrapsBothWays()
    {
        Load("ModeSelect");
        Func<string> page = () => GameObject.Find("Canvas/Page2/ManualPanel").GetComponent<Image>().sprite.name;
        // Stepping back from manual0 wraps to manual5, and stepping forward from manual5 wraps to
        // manual0.
        Host.Run("press ManualBefore");
        Assert.Equal("manual5", page());
        Host.Run("press ManualNext");
        Assert.Equal("manual0", page());
        Host.Run("press ManualNext\npress ManualNext");
        Assert.Equal("manual2", page());
    }

    [Theory]
    [InlineData(1, 2)]
    [InlineData(2, 4)]
    public void ClassSelectRecordsEachUnitsClass(int mode, int units)
    {
        // Mode 1 asks for 2 units and mode 2 for 4.
        ModeSelect.MODE = mode;
        Load("ClassSelect");
        for (int i = 0; i < units; i++)
        {
            Assert.Equal("scene ClassSelect", Scenes.Show().Split('\n')[0]);
            Assert.Equal("ユニット" + (i + 1) + "のクラスを決めてください", Text("Canvas/Text"));
            // The button index cycles 2, 1, 0, 2 for units 1 to 4, and it must be stored as that
            // unit's class.
            Host.Run("press Class" + (2 - i % 3));
            Assert.Equal(2 - i % 3, ClassSelect.CLASS[i]);
        }
        // After the last unit the active scene becomes Game.
        Assert.Equal("scene Game", Scenes.Show().Split('\n')[0]);
    }
}
