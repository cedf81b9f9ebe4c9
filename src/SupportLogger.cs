using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// Attach this to a GameObject in your scene to aid in support situations (compile on device, use logcat).
/// Once running, this creates a non-destroyable object which logs information in regular intervals.
/// These messages list two Stats from the PUN client, the Traffic and DebugOut Stats: https://doc.photonengine.com/en/pun/current/troubleshooting/debug-stats
/// </summary>
/// <remarks>
/// This class is based on the PhotonStatsGui (comes with PUN) but uses regular .NET classes and can persist between scenes.
/// </remarks>
public class SupportLogger : MonoBehaviour
{
    public bool LogTrafficStats = true;


    public void Start()
    {
        // Finding the logger by name means only one logger exists across scene loads. After the
        // first one, later LogTrafficStats values are ignored.
        GameObject logger = GameObject.Find("PunSupportLogger");
        if (logger == null)
        {
            logger = new GameObject("PunSupportLogger");
            DontDestroyOnLoad(logger);
            SupportLogging supportLogger = logger.AddComponent<SupportLogging>();
            supportLogger.LogTrafficStats = this.LogTrafficStats;
        }
    }
}
