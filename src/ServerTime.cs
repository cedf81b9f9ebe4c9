/*
 * Shows the difference in milliseconds between Photon's server timestamp and the local
 * Environment.TickCount, with a button that refetches the server time.
 */
using System;
using UnityEngine;

public class ServerTime : MonoBehaviour
{
    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(Screen.width/2 - 100, 0, 200,30));
        GUILayout.Label(String.Format("Time Offset: {0}", PhotonNetwork.ServerTimestamp - Environment.TickCount));
        if (GUILayout.Button("fetch"))
        {
            PhotonNetwork.FetchServerTimestamp();
        }
        GUILayout.EndArea();
    }
}
