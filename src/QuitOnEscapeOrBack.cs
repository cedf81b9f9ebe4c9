using UnityEngine;

public class QuitOnEscapeOrBack : MonoBehaviour {

	// Update is called once per frame
	void Update () {
        // On Android, Unity reports the Back button as KeyCode.Escape.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
