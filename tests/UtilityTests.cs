/*
 * Tests utility components and player extensions by loading scenes, adding components through
 * Host.Run and checking results, some of them in captured console output. The components cover
 * object picking, traffic logging, quitting on Escape, and score and team values kept in the local
 * Photon player's custom properties.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class UtilityTests : GameTest
{
    /// <summary>
    /// Console.Out is restored in finally, so output goes back to the console even when the action
    /// throws.
    /// </summary>
    static string Logged(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    [Fact]
    public void PointedAtObjectShowsItsViewId()
    {
        Load("Game");
        // The BoxCollider2D gives the tap at 0,0 something to hit on Controller.
        Host.Run("add PointedAtGameObjectInfo Controller\nadd BoxCollider2D Controller\ntap 0 0\nwait 0.1");
        Assert.NotNull(Controller<InputToEvent>());
        Assert.Equal("Controller", InputToEvent.goPointedAt.name);
        Assert.Contains("ViewID 1 scene mine", Engine.labels);
    }

    [Fact]
    public void SupportLoggerKeepsOneLoggerThatLogsTraffic()
    {
        Load("ModeSelect");
        Host.Run("add SupportLogger");
        // Just over ten seconds of waiting is expected to produce at least one traffic line.
        string log = Logged(() => Host.Run("wait 10.1"));
        Assert.Contains("SupportLogger " + PhotonNetwork.connectionStateDetailed + " In: " + PhotonNetwork.messagesIn + " messages", log);
        Load("ClassSelect");
        // Adding the logger again in another scene must still leave a single PunSupportLogger
        // object.
        Host.Run("add SupportLogger\nwait 0.1");
        Assert.Single(Engine.objects, o => o.name == "PunSupportLogger" && o.GetComponent<SupportLogging>() != null);
    }

    [Fact]
    public void EscapeQuits()
    {
        Load("ClassSelect");
        Host.Run("add QuitOnEscapeOrBack\nwait 0.1\nkey Escape");
        Assert.True(Application.quit);
        // The quit flag is cleared so it does not carry over into later tests.
        Application.quit = false;
    }

    [Fact]
    public void ScoreStartsAtZeroAndAdds()
    {
        PhotonPlayer player = PhotonNetwork.player;
        // With the properties cleared the score reads 0; setting 5 and adding 2 gives 7.
        player.customProperties.Clear();
        Assert.Equal(0, player.GetScore());
        player.SetScore(5);
        player.AddScore(2);
        Assert.Equal(7, player.GetScore());
    }

    [Fact]
    public void TeamWarnsWhenNotConnected()
    {
        PhotonNetwork.player.customProperties.Clear();
        Assert.Equal(PunTeams.Team.none, PhotonNetwork.player.GetTeam());
        // Setting a team while not connected logs a warning but still changes the team read back
        // locally.
        string log = Logged(() => PhotonNetwork.player.SetTeam(PunTeams.Team.blue));
        Assert.Contains("JoinTeam was called in state: ", log);
        Assert.Equal(PunTeams.Team.blue, PhotonNetwork.player.GetTeam());
    }
}
