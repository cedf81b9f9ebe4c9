/*
 * Stores each player's score as a Photon custom player property under the key "score", so every
 * client in the room reads the same value through these extension methods.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class PunPlayerScores : MonoBehaviour
{
    /// <summary>
    /// Scoring must be synchronized, so the players don't have different scores locally. Use of ExitGames.Client.Photon.Hashtable.
    /// </summary>
    public const string PlayerScoreProp = "score";
}


public static class ScoreExtensions
{
    public static void SetScore(this PhotonPlayer player, int newScore)
    {
        Hashtable scoreProp = new Hashtable();
        scoreProp[PunPlayerScores.PlayerScoreProp] = newScore;
        player.SetCustomProperties(scoreProp);
    }

    public static void AddScore(this PhotonPlayer player, int scoreToAddToCurrent)
    {
        // Builds on the value this client currently knows; a cached 3 plus 2 sends 5.
        int current = player.GetScore();
        current = current + scoreToAddToCurrent;

        Hashtable scoreProp = new Hashtable();
        scoreProp[PunPlayerScores.PlayerScoreProp] = current;
        player.SetCustomProperties(scoreProp);
    }

    public static int GetScore(this PhotonPlayer player)
    {
        object score;
        if (player.customProperties.TryGetValue(PunPlayerScores.PlayerScoreProp, out score))
        {
            // The cast assumes an int was stored, as SetScore and AddScore do.
            return (int) score;
        }

        // A player who never had a score set reads as 0.
        return 0;
    }
}
