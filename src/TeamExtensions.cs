using ExitGames.Client.Photon;
using UnityEngine;

public static class TeamExtensions
{
    /// <summary>Get the team a player is in. Note: you can access the team by string PunTeams.TeamPlayerProp, too.</summary>
    public static PunTeams.Team GetTeam(this PhotonPlayer player)
    {
        object team;
        if (player.customProperties.TryGetValue(PunTeams.TeamPlayerProp, out team))
        {
            return (PunTeams.Team)(byte)team;
        }

        return PunTeams.Team.none;
    }

    public static void SetTeam(this PhotonPlayer player, PunTeams.Team team)
    {
        // This only logs a warning; the property is still set.
        if (!PhotonNetwork.connectedAndReady)
        {
            Debug.LogWarning("JoinTeam was called in state: " + PhotonNetwork.connectionStateDetailed + ". Not connectedAndReady.");
        }

        PunTeams.Team current = player.GetTeam();
        // The property is only sent when the team actually changes, so repeated calls cause no
        // network update.
        if (current != team)
        {
            // Set new role to the player and send update event to all others
            Hashtable props = new Hashtable()
            {
                {PunTeams.TeamPlayerProp, (byte)team}
            };
            player.SetCustomProperties(props);
        }
    }
}
