/*
 * Shows a 400 by 100 box centred on screen with animated connection progress and Photon's detailed
 * state, and turns itself off once that state reaches Joined.
 */
using UnityEngine;

/// <summary>Purely informational connection status display. Shows some of the values from PhotonNetwork.</summary>
public class ShowStatusWhenConnecting : MonoBehaviour
{
    public GUISkin Skin;


    void OnGUI()
    {
        if (this.Skin != null)
        {
            GUI.skin = this.Skin;
        }

        float width = 400;
        float height = 100;
        Rect statusRect = new Rect((Screen.width - width) / 2, (Screen.height - height) / 2, width, height);

        GUILayout.BeginArea(statusRect, GUI.skin.box);
        // customStyles[0] requires the active skin to define at least one custom style.
        GUILayout.Label("Connecting" + this.GetConnectingDots(), GUI.skin.customStyles[0]);

        GUILayout.Label("Status: " + PhotonNetwork.connectionStateDetailed);
        GUILayout.EndArea();

        if (PhotonNetwork.connectionStateDetailed == PeerState.Joined)
        {
            // Disabling the component stops OnGUI, so the box disappears.
            this.enabled = false;
        }
    }

    private string GetConnectingDots()
    {
        string dots = string.Empty;
        // Gives 0 to 3 dots, cycling every 4/3 seconds; at 1.0 s, 3 % 4 is 3, giving " . . .".
        for (int i = (int) (Time.timeSinceLevelLoad*3)%4; i > 0; i--)
        {
            dots += " .";
        }

        return dots;
    }
}
