/*
 * Draws a tooltip beside the mouse with the PhotonView ID, scene flag and ownership of whatever
 * object InputToEvent reports under the pointer.
 */
using UnityEngine;

[RequireComponent(typeof(InputToEvent))]
public class PointedAtGameObjectInfo : MonoBehaviour
{
    void OnGUI()
    {
        if (InputToEvent.goPointedAt == null)
        {
            return;
        }

        PhotonView view = InputToEvent.goPointedAt.GetPhotonView();
        if (view != null)
        {
            // Mouse y counts from the bottom but GUI y from the top, so it is flipped; the label
            // sits 5 px right of and 15 px above the cursor.
            GUI.Label(new Rect(Input.mousePosition.x + 5, Screen.height - Input.mousePosition.y - 15, 300, 30), string.Format("ViewID {0} {1}{2}", view.viewID, view.isSceneView ? "scene " : string.Empty, view.isMine ? "mine" : "owner: " + view.ownerId ));
        }
    }
}
