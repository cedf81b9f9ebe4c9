// Stands in for the PUN utility types the scripts use: InputToEvent (what the mouse points at), SupportLogging
// (logs the client's state and traffic at an interval) and PunTeams (the team property and its values).
using UnityEngine;

public class InputToEvent : MonoBehaviour
{
    public static GameObject goPointedAt;

    void Update()
    {
        Collider2D pointed = Physics2D.OverlapPoint((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
        goPointedAt = pointed ? pointed.gameObject : null;
    }
}

public class SupportLogging : MonoBehaviour
{
    public bool LogTrafficStats;

    void Start()
    {
        if (LogTrafficStats)
        {
            Invoke("LogStats", 10);
        }
    }

    void LogStats()
    {
        Debug.Log(string.Format("SupportLogger {0} In: {1} messages, {2} bytes. Out: {3} messages, {4} bytes.", PhotonNetwork.connectionStateDetailed, PhotonNetwork.messagesIn, PhotonNetwork.bytesIn, PhotonNetwork.messagesOut, PhotonNetwork.bytesOut));
        Invoke("LogStats", 10);
    }
}

public class PunTeams : MonoBehaviour
{
    public enum Team : byte { none, red, blue }

    public const string TeamPlayerProp = "team";
}
