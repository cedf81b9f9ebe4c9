/*
 * Checks both ways the program starts: the title scene loads with Page6 centred, and the game
 * scene opened on its own plays offline in mode 1, giving a move prompt and green tiles after
 * three seconds.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void TitleStartsAfterTheCloudLoad()
    {
        Load("ModeSelect");
        Assert.Contains("scene ModeSelect", Scenes.Show());
        Assert.Equal(new Vector3(0, 0, 0), GameObject.Find("Canvas/Page6").transform.localPosition);
    }

    [Fact]
    public void GameStartsOfflineAgainstTheComputer()
    {
        Load("Game");
        Host.Run("wait 3");
        Assert.Equal(1, ModeSelect.MODE);
        Assert.True(PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
        Assert.EndsWith("は移動したい位置を選んでください", Text("Debug/Explanation"));
        Assert.Contains(" green", Scenes.Show());
    }
}
