/*
 * Drives the title screen's mode selection, name entry, ranking display and matchmaking. Pages and
 * the waiting notice are shown by moving them to the local origin and hidden by moving them away.
 * Picking mode 3 connects to Photon, joins a random room or creates a two-player room, and loads
 * the Game scene once Update sees two players. Any other mode switches Photon to offline mode and
 * loads Game at once. The player name is kept in PlayerPrefs and in the static Name, and saved
 * through KiiManage along with the static win and game counts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ModeSelect : Photon.MonoBehaviour
{
    public GameObject[] buttons = new GameObject[3];
    public GameObject[] page = new GameObject[3];
    public GameObject[] counts = new GameObject[2];
    public GameObject[] Rname = new GameObject[10];
    public GameObject[] Rwin = new GameObject[10];
    public GameObject[] Rgame = new GameObject[10];
    public InputField[] playername = new InputField[2];
    public Sprite[] manuals = new Sprite[6];
    public GameObject loadmessage;
    public GameObject waitnote;
    public GameObject PN;
    public GameObject ManualPanel;


    /// <summary>
    /// Holds the last mode passed to ModeButton; mode 3 is the online match, every other value
    /// plays offline.
    /// </summary>
    public static int MODE;
    public static int GameCount;    //対戦回数
    public static int WinCount;     //勝利回数

    public static string Name;      //プレイヤーネーム


    /// <summary>
    /// Puts the name saved in PlayerPrefs into every name field, so all of them start with the same
    /// text.
    /// </summary>
    void Start()
    {
        Sound.LoadSe("start", "start");
        Sound.LoadSe("tap", "tap");

        for (int i = 0; i < playername.Length; i++)
        {
            playername[i].GetComponent<InputField>().text = PlayerPrefs.GetString("playername");
        }
    }

    /// <summary>
    /// Photon calls this after ConnectUsingSettings reaches the lobby. Joining a random room either
    /// succeeds or leads to OnPhotonRandomJoinFailed.
    /// </summary>
    void OnJoinedLobby()
    {
        PhotonNetwork.JoinRandomRoom();
    }
    /// <summary>
    /// No open room was found, so this client creates one with room for two, and the next joiner
    /// can find it at random. Update then waits for the second player.
    /// </summary>
    void OnPhotonRandomJoinFailed()
    {
        RoomOptions roomOptions = new RoomOptions();
        roomOptions.isVisible = true;
        roomOptions.isOpen = true;
        roomOptions.maxPlayers = 2;

        PhotonNetwork.CreateRoom(string.Empty, roomOptions, null);
        Debug.Log("nyusitu");
    }

    /// <summary>
    /// Undoes what ModeButton did for mode 3: hides the waiting notice and enables the buttons
    /// again so another mode can be chosen.
    /// </summary>
    private void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        waitnote.transform.localPosition = new Vector3(0, 200, 0);

        PhotonNetwork.Disconnect();

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].GetComponent<Button>().enabled = true;
        }
    }


    public void ModeButton(int mode)
    {
        MODE = mode;

        if (MODE == 3)
        {
            Sound.PlaySe("tap");

            // Showing the notice at the origin also marks the waiting state that Update checks, so
            // a click there can cancel the search.
            waitnote.transform.localPosition = new Vector3(0, 0, 0);

            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].GetComponent<Button>().enabled = false;
            }

            // Raises Photon's send and serialize rates to 60 per second before connecting, so they
            // hold for the match.
            PhotonNetwork.sendRate = 60;
            PhotonNetwork.sendRateOnSerialize = 60;

            // The string is the game version; Photon only matches clients that pass the same one.
            PhotonNetwork.ConnectUsingSettings("0.1");
        }
        else
        {
            Sound.PlaySe("start");

            // Offline mode must be on before JoinRoom, so the room is made locally without a
            // server.
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.JoinRoom(string.Empty);

            SceneManager.LoadScene("Game");
        }
    }

    /// <summary>
    /// Hides every page and then shows the chosen one; the order lets a single page stay visible.
    /// </summary>
    public void TitleSelectButton(int button)
    {
        Sound.PlaySe("tap");

        for (int i = 0; i < page.Length; i++)
        {
            page[i].transform.localPosition = new Vector3(0, 20, 0);
        }

        page[button].transform.localPosition = new Vector3(0, 0, 0);


    }

    /// <summary>
    /// Takes the name from the chosen field, saves it both remotely and in PlayerPrefs, returns to
    /// page 0, copies the name into every field, and rebuilds the ranking so the new name appears.
    /// </summary>
    public void DecideButton(int field)
    {
        Sound.PlaySe("tap");

        Debug.Log(Name);
        Name = playername[field].text;
        KiiManage.saveKiiData();

        PlayerPrefs.SetString("playername", playername[field].text);

        for (int i = 1; i < page.Length; i++)
        {
            page[i].transform.localPosition = new Vector3(0, 20, 0);
        }
        page[0].transform.localPosition = new Vector3(0, 0, 0);

        for (int i = 0; i < playername.Length; i++)
        {
            playername[i].GetComponent<InputField>().text = PlayerPrefs.GetString("playername");
        }

        KiiManage.Call_CreateRanking(Rname, Rwin, Rgame);

        
    }

    /// <summary>
    /// Zeroes the counts and name, wipes all PlayerPrefs, saves those empty values remotely, then
    /// reloads the scene so Start reads the cleared name.
    /// </summary>
    void ResetButton()
    {
        WinCount = 0;
        GameCount = 0;
        Name = string.Empty;
        PlayerPrefs.DeleteAll();
        KiiManage.saveKiiData();
        SceneManager.LoadScene("ModeSelect");
    }

    void ModoruButton()
    {
        Sound.PlaySe("tap");

        page[0].transform.localPosition = new Vector3(0, 0, 0);
        page[1].transform.localPosition = new Vector3(0, 20, 0);
    }

    /// <summary>
    /// Goes back to page 0 and sets the manual to its first image, so it opens at the start next
    /// time.
    /// </summary>
    void TitleBackButton()
    {
        Sound.PlaySe("tap");

        for (int j = 1; j < page.Length; j++)
        {
            page[j].transform.localPosition = new Vector3(0, 20, 0);
        }
        page[0].transform.localPosition = new Vector3(0, 0, 0);

        ManualPanel.GetComponent<Image>().sprite = manuals[0];
    }

    /// <summary>
    /// Called once loading is done. An empty saved name sends the player to name entry; otherwise
    /// the title page is shown.
    /// </summary>
    public void LoadComplete()
    {
        KiiManage.Call_CreateRanking(Rname, Rwin, Rgame);

        if (PlayerPrefs.GetString("playername") == string.Empty)
        {
            for (int j = 0; j < page.Length - 1; j++)
            {
                page[j].transform.localPosition = new Vector3(0, 20, 0);
            }
            page[6].transform.localPosition = new Vector3(0, 0, 0);
        }
        else
        {
            for (int i = 1; i < page.Length; i++)
            {
                page[i].transform.localPosition = new Vector3(0, 20, 0);
            }
            page[0].transform.localPosition = new Vector3(0, 0, 0);
        }
    }

    /// <summary>
    /// Only changes the message text; no page is moved here.
    /// </summary>
    public void LoadFailure()
    {
        loadmessage.GetComponent<Text>().text = "ロードに失敗しました\nオフラインモードで開始します";
    }

    public void OfflineMode()
    {
        buttons[0].SetActive(false);
        buttons[3].SetActive(true);
        counts[0].SetActive(false);
        counts[1].SetActive(false);

        for (int i = 1; i < page.Length; i++)
        {
            page[i].transform.localPosition = new Vector3(0, 20, 0);
        }
        page[0].transform.localPosition = new Vector3(0, 0, 0);
    }

    void CountDisplay()
    {
        counts[0].GetComponent<Text>().text = GameCount.ToString();
        counts[1].GetComponent<Text>().text = WinCount.ToString();
    }

    /// <summary>
    /// Steps through the six manual images and wraps from the last to the first. If the panel shows
    /// none of them, nothing changes.
    /// </summary>
    void ManualNextButton()
    {
        if (ManualPanel.GetComponent<Image>().sprite == manuals[0])
        {
            ManualPanel.GetComponent<Image>().sprite = manuals[1];
        }
        else if (ManualPanel.GetComponent<Image>().sprite == manuals[1])
        {
            ManualPanel.GetComponent<Image>().sprite = manuals[2];
        }
        else if (ManualPanel.GetComponent<Image>().sprite == manuals[2])
        {
            ManualPanel.GetComponent<Image>().sprite = manuals[3];
        }
        else if (ManualPanel.GetComponent<Image>().sprite == manuals[3])
        {
            ManualPanel.GetComponent<Image>().sprite = manuals[4];
        }
        else if (ManualPanel.GetComponent<Image>().sprite == manuals[4])
        {
            ManualPanel.GetComponent<Image>().sprite = manuals[5];
        }
        else if (ManualPanel.GetComponent<Image>().sprite == manuals[5])
        {
            ManualPanel.GetComponent<Image>().sprite = manuals[0];
        }

    }

    /// <summary>
    /// The reverse of ManualNextButton: it steps back and wraps from the first image to the last.
    /// </summary>
    void ManualBeforeButton()
    {
        if (ManualPanel.GetComponent<Image>().sprite == manuals[5])
        {
            ManualPanel.GetComponent<Image>().sprite = manuals[4];
        }
        else if (ManualPanel.GetComponent<Image>().sprite == manuals[4])
        {
            ManualPanel.GetComponent<Image>().sprite = manuals[3];
        }
        else if (ManualPanel.GetComponent<Image>().sprite == manuals[3])
        {
            ManualPanel.GetComponent<Image>().sprite = manuals[2];
        }
        else if (ManualPanel.GetComponent<Image>().sprite == manuals[2])
        {
            ManualPanel.GetComponent<Image>().sprite = manuals[1];
        }
        else if (ManualPanel.GetComponent<Image>().sprite == manuals[1])
        {
            ManualPanel.GetComponent<Image>().sprite = manuals[0];
        }
        else if (ManualPanel.GetComponent<Image>().sprite == manuals[0])
        {
            ManualPanel.GetComponent<Image>().sprite = manuals[5];
        }

    }

    /// <summary>
    /// Redraws the counts and name label each frame, so changes made elsewhere show up without an
    /// extra call.
    /// </summary>
    void Update()
    {
        CountDisplay();
        PN.GetComponent<Text>().text = PlayerPrefs.GetString("playername");

        // A click while the waiting notice is shown cancels the online search, the same way a
        // failed connection does.
        if (Input.GetMouseButtonDown(0) && waitnote.transform.localPosition == new Vector3(0, 0, 0))
        {
            waitnote.transform.localPosition = new Vector3(0, 200, 0);

            PhotonNetwork.Disconnect();

            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].GetComponent<Button>().enabled = true;
            }
        }

        if (!PhotonNetwork.inRoom) { return; }

        // Both players are in the room, so the match begins. Offline play never reaches this
        // check, because ModeButton has already loaded Game.
        if (PhotonNetwork.room.playerCount == 2)
        {
            Sound.PlaySe("start");
            SceneManager.LoadScene("Game");
        }
    }
}
