/*
 * Runs a two-player hide-and-search game on a 19-tile hex board, kept in step between two clients
 * with Photon RPCs. The master client draws the units' start tiles, the tile point values and
 * three item tiles, and sends them to the other client. A turn is a search of one tile followed by
 * a move to a neighbouring tile or the unit's own tile; a round's opening turn only moves. iTween
 * oncomplete callbacks and Invoke timers chain these steps, while TURN, unitposi, dmh and hp are
 * the state both clients keep alike. Finding the opposing unit ends a round, two rounds make a
 * match, a tied match is replayed, and against the CPU Update starts CPU1 coroutines for TURN 2.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// On both clients, index 0 of every per-side array is the master client's unit and index 1 the
/// other client's unit.
/// </summary>
public class UnitControl : Photon.MonoBehaviour
{
    //ユニット
    public GameObject[] units = new GameObject[2];          //ユニットオブジェクト
    /// <summary>
    /// Loop bound for the per-unit arrays; received position arrays must hold at least this many
    /// entries.
    /// </summary>
    private const int unitcount = 2;                        //ユニット数
    //マス
    public GameObject[] hexs = new GameObject[19];          //マスオブジェクト
    private GameObject[] misshexs = new GameObject[19];     //メラメラマス
    /// <summary>
    /// Text labels showing each tile's hp value; a label is hidden when its tile is searched and
    /// shown again when the board is reset.
    /// </summary>
    public GameObject[] hexspoint = new GameObject[19];     //マスの得点
    //エフェクト
    public GameObject[] effects = new GameObject[9];        //エフェクトプレハブ
    public GameObject[] P = new GameObject[4];              //点獲得エフェクト
    //UIオブジェクト
    public GameObject[] result_text = new GameObject[2];
    /// <summary>
    /// Elements 0 and 1 show the match totals of side 0 and side 1, and elements 2 and 3 their
    /// round points, as written by PointDisplay.
    /// </summary>
    public GameObject[] Points = new GameObject[2];
    /// <summary>
    /// Hatena[k] stands in for side k's round points while they are hidden from this client.
    /// </summary>
    public GameObject[] Hatena = new GameObject[2];
    public GameObject[] Names = new GameObject[2];          //名前ラベル
    /// <summary>
    /// A note is shown by sliding it to the origin and hidden at x 15 or -15. Update treats Notes 1
    /// to 4 at the origin as the match being over; Notes[0] leads into this client's turn and
    /// Notes[5] marks the opponent's turn.
    /// </summary>
    public GameObject[] Notes = new GameObject[2];          //ターン進行の紙
    //アイテム
    private GameObject[] ItemIcon = new GameObject[3];
    //奥義アイコン
    private GameObject[] peepicon = new GameObject[2];      //木ノ葉の隠密アイコン
    /// <summary>
    /// Background whose BoxCollider2D, when enabled, catches clicks on empty space as a cancel.
    /// </summary>
    public GameObject bg;
    /// <summary>
    /// Marker over the opponent's unit made by LadarAction, existing only on the client that took
    /// that item.
    /// </summary>
    private GameObject ladaricon;
    public Sprite[] Kakashi = new Sprite[2];                  //隠れているカカシ
    /// <summary>
    /// Slid to y -5.8 to offer the skill and to y -200 to hide it.
    /// </summary>
    public GameObject invbutton;                              //無敵の術ボタン

    /// <summary>
    /// Tile numbers 1 to 19, not hex indices; every lookup into hexs, hp or dmh subtracts one.
    /// </summary>
    private int[] unitposi = new int[2];                  //ユニット現在位置
    /// <summary>
    /// Copied from unitposi just before a move; read by CheckBlast and UnitBright.
    /// </summary>
    private int[] unitposi_a = new int[2];                //1ターン前のユニット位置

    /// <summary>
    /// 1 marks a hex index as a valid pick for the current move or search; rebuilt by AreaDisplay
    /// and AllDisplay and zeroed after each pick.
    /// </summary>
    private int[] moveposs = new int[19];                 //移動可能エリア配列
    /// <summary>
    /// 1 marks a searched tile; such a tile can no longer be searched, moved to or warped to until
    /// the next round resets it to 0.
    /// </summary>
    private int[] dmh = new int[19];                      //メラメラ心の水晶
    /// <summary>
    /// Each entry is 0, 10, 20 or 30; a unit landing on the tile adds it to its side's round
    /// points.
    /// </summary>
    private int[] hp = new int[19];                       //各マスの点数
    private int[] moved = new int[2];                     //移動の有無
    /// <summary>
    /// Direction codes 1 to 6 set by AttackDirectionDicide and read by MoveDicide.
    /// </summary>
    private int[] movedirection = new int[2];             //移動方向
    //参照:[,0,]は自分目線,[,1,]は相手目線の値を格納
    private int[] totalpoint = new int[2];                //総合獲得点
    private int[] roundpoint = new int[2];                //現在の獲得点
    /// <summary>
    /// Per side: 0 no marker, 1 marker just taken, 2 marker in its last turn; SendTurnChange ages
    /// it.
    /// </summary>
    private int[] laderexist = new int[2];
    /// <summary>
    /// Items taken this round by side 0 and side 1; the count picks the next free slot in itemposi.
    /// </summary>
    private int[] itemcount = new int[3];
    /// <summary>
    /// Note slots for taken item icons: the first index is the order of taking (x -1, 0, 1) and the
    /// second the side (y 3.9 for side 0, y 2.5 for side 1).
    /// </summary>
    private Vector3[,] itemposi = new Vector3[3, 2] { { new Vector3(-1.0f, 3.9f, 0), new Vector3(-1.0f, 2.5f, 0) }, { new Vector3(0, 3.9f, 0), new Vector3(0, 2.5f, 0) }, { new Vector3(1.0f, 3.9f, 0), new Vector3(1.0f, 2.5f, 0) } };

    /// <summary>
    /// Action log with the newest entry at index 0, shifted by MessageDisplay.
    /// </summary>
    private string[] message = new string[99];
    private string[] unitname = new string[2];            //ユニットの名前

    /// <summary>
    /// Set by SendIB for the side that uses the skill and cleared when that side's next turn
    /// starts, so it covers the opponent's turn in between.
    /// </summary>
    private bool[] invmode = new bool[2];                 //無敵モード
    /// <summary>
    /// Once true the skill button is not offered to that side again; StageReset leaves it set and
    /// only DrowReGame clears it.
    /// </summary>
    private bool[] invused = new bool[2];                 //無敵スキル使用フラグ

    /// <summary>
    /// 1-based unit picked in MoveArea; SendTurnChange sets it back to 0.
    /// </summary>
    private int selectunit; //キャラ1かキャラ2か.MOVE用?
    /// <summary>
    /// 1 while side 0 (the master's unit) acts and 2 while side 1 acts; both clients flip it
    /// together in SendTurnChange.
    /// </summary>
    private int TURN;//キャラのターン
    /// <summary>
    /// 1 or 2; the end-of-round chain branches on it to start round 2 or to show the result.
    /// </summary>
    private int Round;//何試合目か
    /// <summary>
    /// While true, tile clicks in Update go to AreaDicide.
    /// </summary>
    private bool movemode;//動くときは置く
    /// <summary>
    /// While true and movemode is false, tile clicks in Update go to SearchDicide.
    /// </summary>
    private bool searchmode;//探すときは置く
    /// <summary>
    /// Set when round 2 ends, after which a disconnect no longer shows its note.
    /// </summary>
    private bool gameend;
    /// <summary>
    /// Hex indices 0 to 18 of this round's three items, drawn by ItemSet on the master and received
    /// by SendItemPosi.
    /// </summary>
    private int ladarposi;
    private int warpposi;
    private int peepposi;
    /// <summary>
    /// 0 when no peek is pending, otherwise the TURN value (1 or 2) of the side that took the peek
    /// item.
    /// </summary>
    private int getpeep;
    /// <summary>
    /// Raised by SendWarpPosi so Update repaints the move area after a warp in mode 3.
    /// </summary>
    bool isRPC;

    //対CPU戦用のクラスの参照
    public bool cm = true;
    /// <summary>
    /// CPU1 component on this GameObject; Update starts its coroutines while the CPU holds TURN 2.
    /// </summary>
    private CPU1 cpu1;
    /// <summary>
    /// Set by StageReset so Update starts CPUAction2 once for the CPU's opening turn of round 2.
    /// </summary>
    bool cpuround2 = false;
    /// <summary>
    /// Raised when a find or draw ends round 2 against the CPU.
    /// </summary>
    public bool cpugameset = false;
    /// <summary>
    /// Raised when a find or draw ends round 1 against the CPU; StageReset lowers it again.
    /// </summary>
    public bool cpuroundset = false;

    // Use this for initialization
    void Start ()
    {
        //マッチ画面を飛ばせるように（デバック用）
        if (ModeSelect.MODE == 0)
        {
            // MODE 0 means the match screen was skipped: the scene switches to the CPU mode and
            // joins an offline room so it can run with no matched opponent.
            ModeSelect.MODE = 1;
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.JoinRoom(string.Empty);
        }

        // Fetched once; only used in MODE 1.
        cpu1 = this.gameObject.GetComponent<CPU1>();

        // Registers clips under the keys later passed to Sound.PlaySe.
        Sound.LoadSe("bomb","bomb");
        Sound.LoadSe("item", "se_syutyu");
        Sound.LoadBgm("tap", "tap");
        Sound.LoadSe("find", "hyoushigi2");
        Sound.LoadSe("result", "drum");

        // A match opens with side 0, the master, acting in round 1.
        TURN = 1;
        Round = 1;

        isRPC = false;

        //CPUのとき名前をセット
        if (ModeSelect.MODE == 1)
        {
            // Side 1 is the CPU in MODE 1 and gets a fixed name.
            unitname[1] = "あおた";
        }
        //先攻（マスタークライアント）の時の処理
        if (PhotonNetwork.isMasterClient)
        {
            //名前をセット
            if (string.IsNullOrEmpty(ModeSelect.Name))
            {
                //名前が記入されていなければ、名前固定
                unitname[0] = "ぷれいやー1";
            }
            else
            {
                unitname[0] = ModeSelect.Name;
            }
        
            //相手の名前をセットさせるため、名前を送信
            photonView.RPC("SendName", PhotonTargets.Others, unitname[0]);

            //自分の獲得点を表示
            Points[2].GetComponent<Text>().enabled = true;
            //相手の獲得点を隠す
            Points[3].GetComponent<Text>().enabled = false;
            // The master sees its own round points and a placeholder over the opponent's; the
            // other client's branch below mirrors this.
            Hatena[0].GetComponent<Text>().enabled = false;
            Hatena[1].GetComponent<Text>().enabled = true;

            // Only the master draws items, start tiles and tile points, each sent to the other
            // client, so both boards agree. After the note tween, MoveNote_start opens the
            // master's first turn with a move rather than a search.
            ItemSet();

            //敵味方のポジション設定
            UnitPosiSet();

            //ポイントのランダム化
            HexsPointSet();

            //Notesを表示＋「あなたは、」
            iTween.MoveTo(Notes[0], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f, "oncomplete", "MoveNote_start", "oncompletetarget", this.gameObject));

            //先攻を手前にレイヤーを設定
            photonView.RPC("UnitLayerChange", PhotonTargets.All);

            // Each side gets its own skill button image.
            invbutton.GetComponent<Image>().sprite = Kakashi[0];
        }
        //後攻の時の処理
        else
        {
            //名前をセット
            if (string.IsNullOrEmpty(ModeSelect.Name))
            {
                //名前が記入されていなければ、名前固定
                unitname[1] = "ぷれいやー2";
            }
            else
            {
                unitname[1] = ModeSelect.Name;
            }
            
            //はやく次のターンさせるために、「相手は」を表示させておく
            iTween.MoveTo(Notes[5], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f, "oncomplete", "MoveNote2", "oncompletetarget", this.gameObject));

            //自分の獲得点を隠す
            Points[2].GetComponent<Text>().enabled = false;
            //相手の獲得点を表示
            Points[3].GetComponent<Text>().enabled = true;
            // The mirror of the master's setup: side 1 shows its own round points and hides side
            // 0's.
            Hatena[0].GetComponent<Text>().enabled = true;
            Hatena[1].GetComponent<Text>().enabled = false;

            //「相手が先攻です」の説明文
            ExplanationDisplay("相手の順番です");

            invbutton.GetComponent<Image>().sprite = Kakashi[1];

            //相手の名前をセットさせるため、名前を送信
            photonView.RPC("SendName", PhotonTargets.Others, unitname[1]);
        }
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            for (int i = 0; i < unitcount; i++)
            {

            }
        }
        else
        {
            for (int i = 0; i < unitcount; i++)
            {

            }
        }
    }

    //相手が切断したときの処理
    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        // Before the match is over, Notes[1] slides to the origin, and Update then leaves the
        // scene on the next click.
        if (gameend == false)
        {
            //切断したときは「戻る」を表示させておく
            iTween.MoveTo(Notes[1], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f));
        }
    }

    //相手の名前を受け取る
    [PunRPC]
    void SendName(string name)
    {
        // The received name always belongs to the other slot: side 1 on the master, side 0 on the
        // other client.
        if (PhotonNetwork.isMasterClient)
        {
            unitname[1] = name;
        }
        else
        {
            unitname[0] = name;
        }

        //名前ラベルを更新
        for (int i = 0; i < unitcount; i++)
        {
            // Both labels are refreshed since either slot may just have changed.
            Names[i].GetComponent<Text>().text = unitname[i];
        }
    }

    //ユニットの表示レイヤーを設定
    [PunRPC]
    void UnitLayerChange()
    {
        // Both units first drop to the back layer. The branches below then leave each client
        // drawing its own unit on top and the other behind, whatever TURN is.
        units[0].transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "OffUnit";
        units[1].transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "OffUnit";

        //自分のユニットを手前に
        if (PhotonNetwork.isMasterClient)
        {
            units[0].transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "OnUnit";
        }
        else
        {
            units[1].transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "OnUnit";
        }

        //ターンのユニットを手前に
        if (TURN == 1 && PhotonNetwork.isMasterClient)
        {
            units[0].transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "OnUnit";
            units[1].transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "OffUnit";
        }
        else if (TURN == 2 && !PhotonNetwork.isMasterClient)
        {
            units[0].transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "OffUnit";
            units[1].transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "OnUnit";
        }
    }

    //2回戦の準備
    private void StageReset()
    {
        //対CPU時は2回戦用の処理を呼ぶ
        if (ModeSelect.MODE == 1)
        {
            // Lowers the round-end flag and asks Update to start CPUAction2 for the CPU's opening
            // turn of round 2.
            cpuroundset = false;
            cpuround2 = true;
        }

        //ノート表示を隠しておく
        Notes[0].transform.localPosition = new Vector3(15.0f, 0.0f, 0.0f);
        Notes[5].transform.localPosition = new Vector3(15.0f, 0.0f, 0.0f);

        //2回戦は後攻から
        TURN = 2;
        // Round 2 is opened by side 1 with TURN 2, so each side opens one round; the master still
        // draws the new board below.
        Round++;

        // A peek not used in round 1 does not carry over.
        getpeep = 0;

        //木ノ葉の念写の術
        Destroy(ladaricon);

        // Every tile is turned face up again, its point label shown and its searched flag cleared.
        for (int i = 0; i < misshexs.Length; i++)
        {
            hexspoint[i].SetActive(true);

            hexs[i].transform.localRotation = new Quaternion(0, 0, 0, 1);

            Destroy(misshexs[i]);

            dmh[i] = 0;
        }

        // The master waits while side 1 acts, and the other client gets Notes[0], whose chain ends
        // in MoveButton, so round 2 also opens with a move.
        if (PhotonNetwork.isMasterClient)
        {
            Points[2].GetComponent<Text>().enabled = true;
            Points[3].GetComponent<Text>().enabled = false;
            Hatena[0].GetComponent<Text>().enabled = false;
            Hatena[1].GetComponent<Text>().enabled = true;

            ExplanationDisplay("相手の順番です");

            ItemSet();

            UnitPosiSet();
            HexsPointSet();

            photonView.RPC("UnitLayerChange", PhotonTargets.All);

            iTween.MoveTo(Notes[5], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f, "oncomplete", "MoveNote2", "oncompletetarget", this.gameObject));
        }
        if (!PhotonNetwork.isMasterClient)
        {
            Points[2].GetComponent<Text>().enabled = false;
            Points[3].GetComponent<Text>().enabled = true;
            Hatena[0].GetComponent<Text>().enabled = true;
            Hatena[1].GetComponent<Text>().enabled = false;

            iTween.MoveTo(Notes[0], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f, "oncomplete", "MoveNote_start", "oncompletetarget", this.gameObject));
        }
    }

    //ユニットの初期位置をランダムに決める
    private void UnitPosiSet()
    {
        // Range(1, 20) yields tile numbers 1 to 19, and the two draws are independent. The whole
        // array is then sent, and SendUnitPosi overwrites both entries on the other client.
        for (int i = 0; i < unitcount; i++)
        {
            unitposi[i] = UnityEngine.Random.Range(1, 20);
            units[i].transform.localPosition = hexs[unitposi[i] - 1].transform.position;
            Names[i].GetComponent<Text>().text = unitname[i];
        }

        //位置を送信
        photonView.RPC("SendUnitPosi", PhotonTargets.Others, unitposi);
    }

    /// <summary>
    /// Receiver side of UnitPosiSet; a null, short or out-of-range array is ignored, leaving the
    /// local positions unchanged.
    /// </summary>
    [PunRPC]
    void SendUnitPosi(int[] up)
    {
        if (!IsUnitPositions(up))
        {
            return;
        }

        for (int i = 0; i < unitcount; i++)
        {
            unitposi[i] = up[i];
            units[i].transform.localPosition = hexs[unitposi[i] - 1].transform.position;
            Names[i].GetComponent<Text>().text = unitname[i];
        }
    }

    //マス番号（0始まり）が範囲内か
    private bool IsHexIndex(int i)
    {
        // Takes 0-based hex indices, so callers holding a tile number pass n - 1: tile 19 checks
        // 18 and passes, tile 20 checks 19 and fails.
        return i >= 0 && i < hexs.Length;
    }

    //受信したユニット位置（1始まり）が範囲内か
    private bool IsUnitPositions(int[] up)
    {
        // Null or short arrays fail; entries past unitcount are not checked. Each entry is a tile
        // number, so 1 to 19 pass and 0 fails as index -1.
        if (up == null || up.Length < unitcount)
        {
            return false;
        }
        for (int i = 0; i < unitcount; i++)
        {
            if (!IsHexIndex(up[i] - 1))
            {
                return false;
            }
        }
        return true;
    }

    //各マスの点数をランダムに決める
    private void HexsPointSet()
    {
        // Range(0, 4) gives 0 to 3, so each tile is worth 0, 10, 20 or 30; a draw of 2 gives 20.
        for (int i = 0; i < hexspoint.Length; i++)
        {
            hp[i] = UnityEngine.Random.Range(0, 4) * 10;
            hexspoint[i].GetComponent<Text>().text = hp[i].ToString();
        }

        //点数を送信
        photonView.RPC("SendHexsPoint", PhotonTargets.Others, hp);
    }

    /// <summary>
    /// Takes the master's table only when it holds at least one value per label; otherwise the
    /// local table stays.
    /// </summary>
    [PunRPC]
    void SendHexsPoint(int[] h)
    {
        if (h == null || h.Length < hexspoint.Length)
        {
            return;
        }

        for (int i = 0; i < hexspoint.Length; i++)
        {
            hp[i] = h[i];
            hexspoint[i].GetComponent<Text>().text = hp[i].ToString();
        }
    }

    //得点の表示
    private void PointDisplay()
    {
        // Runs every frame from Update. With four labels, i = 3 shows roundpoint[1], the round
        // points of side 1.
        for (int i = 0; i < Points.Length; i++)
        {
            //総合獲得点
            if (i < 2)
            {
                Points[i].GetComponent<Text>().text = totalpoint[i].ToString();
            }
            //現在の獲得点
            else
            {
                Points[i].GetComponent<Text>().text = roundpoint[i - 2].ToString();
            }
        }
    }

    /// <summary>
    /// Leaves the room and loads the mode select scene; Update calls this when a closing note is
    /// showing.
    /// </summary>
    private void ModoruButton()
    {
        PhotonNetwork.Disconnect();

        SceneManager.LoadScene("ModeSelect");
    }

    /// <summary>
    /// Moves the camera to the result view and shows the winner's name for codes 1 and 2 or a draw
    /// text for 3, the codes ResultProcessing returns; any other value changes nothing.
    /// </summary>
    private void ResultDisplay(int result)
    {
        //自分の勝ち
        if (result == 1)
        {
            GameObject.Find("Main Camera").transform.localPosition = new Vector3(0, 20.0f, -10.0f);

            //勝者の名前を表示
            result_text[0].GetComponent<Text>().text = unitname[0];
        }

        //相手の勝ち
        else if (result == 2)
        {
            GameObject.Find("Main Camera").transform.localPosition = new Vector3(0, 20.0f, -10.0f);

            //勝者の名前を表示
            result_text[0].GetComponent<Text>().text = unitname[1];
        }

        //引き分けの時
        else if (result == 3)
        {
            GameObject.Find("Main Camera").transform.localPosition = new Vector3(0, 20.0f, -10.0f);

            //勝者の名前を隠す
            result_text[0].GetComponent<Text>().text = string.Empty;

            //引き分けとと表示
            result_text[1].GetComponent<Text>().text = "Drow!";
        }
    }

    /// <summary>
    /// Looks the text object up by path on every call, so that path must exist in the scene.
    /// </summary>
    private void ExplanationDisplay(string message)
    {
        GameObject.Find("Debug/Explanation").GetComponent<Text>().text = message;   //説明文を設定
    }

    /// <summary>
    /// Array.Copy with overlapping ranges shifts every entry one place toward the end as if through
    /// a temporary buffer, dropping the entry at index 98; the new message then takes index 0 and
    /// the joined log goes to the scroll view text.
    /// </summary>
    private void MessageDisplay(string newmessage)
    {
        //メッセージログに更新したメッセージを挿入
        Array.Copy(message, 0, message, 1, message.Length - 1);
        message[0] = newmessage;

        //メッセージログを表示
        GameObject.Find("Debug/Value/Scroll View/Viewport/Content/Action").GetComponent<Text>().text = MessageConect();
    }
    /// <summary>
    /// Joins all 99 slots, newest first, each followed by a newline; unfilled slots are null and
    /// contribute only the newline.
    /// </summary>
    private string MessageConect()
    {
        string result = string.Empty;

        //保存してあるメッセージ全てを一つのテキストにして返す

        for (int i = 0; i < message.Length; i++)
        {
            result = result + message[i] + "\n";
        }

        return result;
    }

    /// <summary>
    /// Tints the tile under the unit of the side whose turn it is, as TURN stands on the receiving
    /// client.
    /// </summary>
    [PunRPC]
    void NowTurnUnit()
    {
        //今操作するユニットを赤色に変更
        hexs[unitposi[TURN - 1] - 1].GetComponent<SpriteRenderer>().color = new Color(1.0f, 0.5f, 0.5f);
    }

    /// <summary>
    /// Compares the match totals: 1 when side 0 leads, 2 when side 1 leads, 3 when they are equal.
    /// For example 150 to 120 gives 1.
    /// </summary>
    private int ResultProcessing()
    {
        //自分の獲得点が多いなら１（＝自分の方が勝ち）
        if (totalpoint[0] > totalpoint[1])
        {
            return 1;
        }

        //相手の獲得点が多いなら２（＝相手の方が勝ち）
        else if (totalpoint[0] < totalpoint[1])
        {
            return 2;
        }

        //両者が等しければ引き分け
        else if (totalpoint[0] == totalpoint[1])
        {
            return 3;
        }

        //エラー時のみ0を返す
        return 0;
    }

    //MoveButtonが押されたときの処理
    public void MoveButton()
    {

        //メッセージ番記載---------------------

        string message;
        //対CPU用の判定
        if (ModeSelect.MODE == 1 && TURN == 2)
        {
            // No prompt is shown for the CPU's move in MODE 1.
            message = "";

        }
        else
        {
                message=unitname[TURN - 1] + "は移動したい位置を選んでください";
            ExplanationDisplay(message);
        }

        //移動ボタンなので、移動関数に値を渡す
        MoveArea(units[TURN - 1]);

    }

    //ユニットのスイッチをオンにする
    private void UnitOn()
    {
        // Disabled colliders are not hit by Physics2D.OverlapPoint in Update, so turning units off
        // lets clicks reach the tiles.
        for (int i = 0; i < units.Length; i++)
        {
            units[i].GetComponent<PolygonCollider2D>().enabled = true;
        }
    }

    //ユニットのスイッチをオフにする
    private void UnitOff()
    {
        for (int i = 0; i < units.Length; i++)
        {
            units[i].GetComponent<PolygonCollider2D>().enabled = false;
        }
    }

    //各エリアのスイッチをオンにする
    private void HexOn()
    {
        // Tile colliders must be on for a click in Update to reach AreaDicide or SearchDicide.
        for (int i = 0; i < hexs.Length; i++)
        {
            hexs[i].GetComponent<PolygonCollider2D>().enabled = true;
        }
    }

    //各エリアのスイッチをオフにする
    private void HexOff()
    {
        for (int i = 0; i < hexs.Length; i++)
        {
            hexs[i].GetComponent<PolygonCollider2D>().enabled = false;
        }
    }

    //キャンセルボタンのスイッチをオンにする
    private void CancelOn()
    {
        // With the background collider on, a click on empty space reaches the bg branch in Update.
        bg.GetComponent<BoxCollider2D>().enabled = true;
    }

    //キャンセルボタンのスイッチをオフにする
    private void CancelOff()
    {
        bg.GetComponent<BoxCollider2D>().enabled = false;
    }

    //移動可能エリアの計算
    private void AreaDisplay(int up)
    {
        // Rebuilds moveposs from scratch for tile number up. The switch lists the hex indices of
        // each tile's board neighbours, the tiles forming columns of 3, 4, 5, 4 and 3 numbered
        // along each column; for example tile 5 opens indices 0, 1, 3, 5, 8 and 9, that is tiles
        // 1, 2, 4, 6, 9 and 10.
        for (int i = 0; i < moveposs.Length; i++)
        {
            moveposs[i] = 0;
        }

        //隣接するマスを移動可能に
        switch (up)
        {
            case 1:
                moveposs[1] = 1;
                moveposs[3] = 1;
                moveposs[4] = 1;
                break;
            case 2:
                moveposs[0] = 1;
                moveposs[2] = 1;
                moveposs[4] = 1;
                moveposs[5] = 1;
                break;
            case 3:
                moveposs[1] = 1;
                moveposs[5] = 1;
                moveposs[6] = 1;
                break;
            case 4:
                moveposs[0] = 1;
                moveposs[4] = 1;
                moveposs[7] = 1;
                moveposs[8] = 1;
                break;
            case 5:
                moveposs[0] = 1;
                moveposs[1] = 1;
                moveposs[3] = 1;
                moveposs[5] = 1;
                moveposs[8] = 1;
                moveposs[9] = 1;
                break;
            case 6:
                moveposs[1] = 1;
                moveposs[2] = 1;
                moveposs[4] = 1;
                moveposs[6] = 1;
                moveposs[9] = 1;
                moveposs[10] = 1;
                break;
            case 7:
                moveposs[2] = 1;
                moveposs[5] = 1;
                moveposs[10] = 1;
                moveposs[11] = 1;
                break;
            case 8:
                moveposs[3] = 1;
                moveposs[8] = 1;
                moveposs[12] = 1;
                break;
            case 9:
                moveposs[3] = 1;
                moveposs[4] = 1;
                moveposs[7] = 1;
                moveposs[9] = 1;
                moveposs[12] = 1;
                moveposs[13] = 1;
                break;
            case 10:
                moveposs[4] = 1;
                moveposs[5] = 1;
                moveposs[8] = 1;
                moveposs[10] = 1;
                moveposs[13] = 1;
                moveposs[14] = 1;
                break;
            case 11:
                moveposs[5] = 1;
                moveposs[6] = 1;
                moveposs[9] = 1;
                moveposs[11] = 1;
                moveposs[14] = 1;
                moveposs[15] = 1;
                break;
            case 12:
                moveposs[6] = 1;
                moveposs[10] = 1;
                moveposs[15] = 1;
                break;
            case 13:
                moveposs[7] = 1;
                moveposs[8] = 1;
                moveposs[13] = 1;
                moveposs[16] = 1;
                break;
            case 14:
                moveposs[8] = 1;
                moveposs[9] = 1;
                moveposs[12] = 1;
                moveposs[14] = 1;
                moveposs[16] = 1;
                moveposs[17] = 1;
                break;
            case 15:
                moveposs[9] = 1;
                moveposs[10] = 1;
                moveposs[13] = 1;
                moveposs[15] = 1;
                moveposs[17] = 1;
                moveposs[18] = 1;
                break;
            case 16:
                moveposs[10] = 1;
                moveposs[11] = 1;
                moveposs[14] = 1;
                moveposs[18] = 1;
                break;
            case 17:
                moveposs[12] = 1;
                moveposs[13] = 1;
                moveposs[17] = 1;
                break;
            case 18:
                moveposs[13] = 1;
                moveposs[14] = 1;
                moveposs[16] = 1;
                moveposs[18] = 1;
                break;
            case 19:
                moveposs[14] = 1;
                moveposs[15] = 1;
                moveposs[17] = 1;
                break;
            // A tile number outside 1 to 19 opens no neighbours, leaving only the acting unit's
            // own tile below.
            default:
                break;
        }

        //現在ユニットがいるマスも移動可能に
        moveposs[unitposi[TURN - 1] - 1] = 1;
        // The acting unit's own tile is marked first, so a side may stay put; this uses TURN
        // rather than up, also when CheckUnit passes another unit's tile. The loop then drops
        // searched tiles and colours the rest unless the CPU is acting.
        for (int i = 0; i < moveposs.Length; i++)
        {
        //隠れる術
        if (dmh[i] == 1)
        {
            moveposs[i] = 0;
        }

        //対CPU戦時の処理
        if (ModeSelect.MODE == 1 && TURN == 2)
        {
            // The CPU's area is computed but not coloured.
            continue;
        }
        //判定された移動可能エリアを色表示
        if (moveposs[i] == 1)
        {
            //移動可能の緑色
            if (movemode == true)
            {
            // Green while moving, pink for search targets.
            hexs[i].GetComponent<SpriteRenderer>().color = new Color(0.2f, 1.0f, 0.2f);
            }
            //探す場所は赤色
            else
            {
            hexs[i].GetComponent<SpriteRenderer>().color = new Color(1.0f, 0.75f, 0.75f);
            }
        }

        }
    }

    //全マスを探す対象にする
    private void AllDisplay()
    {
        // Every unsearched tile becomes a search target and nothing is coloured; SearchDicide
        // additionally refuses the searcher's own tile.
        for (int i = 0; i < moveposs.Length; i++)
        {
            moveposs[i] = 1;

            //隠れる術
            if (dmh[i] == 1)
            {
                moveposs[i] = 0;
            }
        }
    }

    //CPU戦の処理----------------------------------------------

    //ランダムにユニット1の移動先を決める
    public int RandomAreaDicide(int unit)
    {
        // Rejection sampling: a random hex index is kept only if it is in moveposs and unsearched,
        // then accepted with chance 4 in 6 for 30 points, 4 in 9 for 20, 4 in 12 for 10 and 4 in
        // 15 for 0, so richer tiles are likelier. Draws repeat until one is accepted, and the
        // result is a 0-based hex index.
        while (true)
        {
            int posi = UnityEngine.Random.Range(0, 19);

            //行ける場所のマスのポイントの点数により、可能性を決定
            if (moveposs[posi] == 1 && dmh[posi] == 0)
            {
                // A tile value other than 0, 10, 20 or 30 leaves rand at 0, which is always
                // accepted.
                int rand = 0;

                if (hp[posi] == 30)
                {
                    rand = UnityEngine.Random.Range(0, 6);
                }
                else if (hp[posi] == 20)
                {
                    rand = UnityEngine.Random.Range(0, 9);
                }
                else if (hp[posi] == 10)
                {
                    rand = UnityEngine.Random.Range(0, 12);
                }
                else if (hp[posi] == 0)
                {
                    rand = UnityEngine.Random.Range(0, 15);
                }

                //決定した場合のみそこを返す
                if (rand < 4)
                {
                    return posi;
                }
            }
        }
    }

    //ランダムにユニット2の移動先を決める
    public int RandomAreaDicide2(int unit)
    {
        // Same weighting as RandomAreaDicide, but moveposs is not consulted: any unsearched tile
        // counts except the one unit 1 stands on, so the pick can lie anywhere on the board.
        while (true)
        {
            int posi = UnityEngine.Random.Range(0, 19);

            //行ける場所のマスのポイントの点数により、可能性を決定
            if (unitposi[1] - 1 != posi && dmh[posi] == 0)
            {
                int rand = 0;

                if (hp[posi] == 30)
                {
                    rand = UnityEngine.Random.Range(0, 6);
                }
                else if (hp[posi] == 20)
                {
                    rand = UnityEngine.Random.Range(0, 9);
                }
                else if (hp[posi] == 10)
                {
                    rand = UnityEngine.Random.Range(0, 12);
                }
                else if (hp[posi] == 0)
                {
                    rand = UnityEngine.Random.Range(0, 15);
                }

                //決定した場合のみそこを返す
                if (rand < 4)
                {
                    return posi;
                }
            }
        }
    }

    //自ユニットの移動範囲に敵ユニットの現在位置があるかチェックする
    public bool CheckUnit(int unit)
    {
        //移動可能エリア確認
        AreaDisplay(unitposi[unit]);

        //敵ユニットの位置が入っていたらすぐに移動範囲に入っている「TRUE」を返す
        for (int i = 0; i < moveposs.Length; i++)
        {
            // moveposs here comes from AreaDisplay for this unit's tile, which also adds the
            // acting unit's tile, drops searched tiles and colours the board unless the CPU acts.
            // For example, with unit 0 on tile 5 and unit 1 on tile 9, index 8 is marked and
            // equals 9 - 1, so the result is true.
            if (moveposs[i] == 1)
            {
                if (unitposi[1 - unit] - 1 == i)
                {
                    return true;
                }
            }
        }

        //敵ユニットの位置がなければすぐに移動範囲に入っていないとして「FALSE」を返す
        return false;
    }

    //1ターン前の位置を参照して隠れる術の方向を返す
    public int CheckBlast(int unit)
    {
        //「0」：動く必要なし　「１～６」：該当方向へ

        //左隣の時
        if (unitposi_a[unit] == 1
            || unitposi_a[unit] == 4 || unitposi_a[unit] == 5
            || unitposi_a[unit] == 8 || unitposi_a[unit] == 9 || unitposi_a[unit] == 10
            || unitposi_a[unit] == 13 || unitposi_a[unit] == 14
            || unitposi_a[unit] == 17)
        {
            // Each test compares the tile this unit left before its last move with both units'
            // current tiles at one fixed tile-number offset, and the first match wins, tested in
            // the order 4, 5, 6, 1, 2, 3. For example, a previous tile of 1 with either unit now
            // on tile 3 gives 4.
            if (unitposi[0] == unitposi_a[unit] + 2 || unitposi[1] == unitposi_a[unit] + 2)
            {
                //右へ
                return 4;
            }
        }

        //左上隣の判定----------------
        if (unitposi_a[unit] == 1 || unitposi_a[unit] == 2 || unitposi_a[unit] == 3 ||
                 unitposi_a[unit] == 8 || unitposi_a[unit] == 9 || unitposi_a[unit] == 10)
        {
            // Columns differ in length, so the same direction needs a different offset per group:
            // +9 from the tiles listed here and +10 from tiles 4 to 6.
            if (unitposi[0] == unitposi_a[unit] + 9 || unitposi[1] == unitposi_a[unit] + 9)
            {
                //右下へ
                return 5;
            }
        }
        if (unitposi_a[unit] == 4 || unitposi_a[unit] == 5 || unitposi_a[unit] == 6)
        {
            if (unitposi[0] == unitposi_a[unit] + 10 || unitposi[1] == unitposi_a[unit] + 10)
            {
                //右下へ
                return 5;
            }
        }

        //左下隣の判定---------------------
        if (unitposi_a[unit] == 1 || unitposi_a[unit] == 2 || unitposi_a[unit] == 3 ||
                 unitposi_a[unit] == 10 || unitposi_a[unit] == 11 || unitposi_a[unit] == 12)
        {
            // Likewise +7 from the tiles listed here and +8 from tiles 5 to 7.
            if (unitposi[0] == unitposi_a[unit] + 7 || unitposi[1] == unitposi_a[unit] + 7)
            {
                //右上へ
                return 6;
            }
        }
        if (unitposi_a[unit] == 5 || unitposi_a[unit] == 6 || unitposi_a[unit] == 7)
        {
            if (unitposi[0] == unitposi_a[unit] + 8 || unitposi[1] == unitposi_a[unit] + 8)
            {
                //右上へ
                Debug.Log(22);

                return 6;
            }
        }

        //右隣の時----------------
       if (unitposi_a[unit] == 3
       || unitposi_a[unit] == 6 || unitposi_a[unit] == 7
            || unitposi_a[unit] == 10 || unitposi_a[unit] == 11 || unitposi_a[unit] == 12
            || unitposi_a[unit] == 15 || unitposi_a[unit] == 16
            || unitposi_a[unit] == 19)
        {
            // The remaining tests mirror the ones above with negative offsets from the tiles on
            // the other side of the board.
            if (unitposi[0] == unitposi_a[unit] - 2 || unitposi[1] == unitposi_a[unit] - 2)
            {
                //左へ
                return 1;
            }
        }

        //右上隣の判定----------------
        if (unitposi_a[unit] == 10 || unitposi_a[unit] == 11 || unitposi_a[unit] == 12 ||
                 unitposi_a[unit] == 17 || unitposi_a[unit] == 18 || unitposi_a[unit] == 19)
        {
            if (unitposi[0] == unitposi_a[unit] - 9 || unitposi[1] == unitposi_a[unit] - 9)
            {
                //左下へ
                return 2;
            }
        }
        if (unitposi_a[unit] == 14 || unitposi_a[unit] == 15 || unitposi_a[unit] == 16)
        {
            if (unitposi[0] == unitposi_a[unit] - 10 || unitposi[1] == unitposi_a[unit] - 10)
            {
                //左下へ
                return 2;
            }
        }

        //右下隣の判定---------------------
        if (unitposi_a[unit] == 8 || unitposi_a[unit] == 9 || unitposi_a[unit] == 10 ||
                 unitposi_a[unit] == 17 || unitposi_a[unit] == 18 || unitposi_a[unit] == 19)
        {
            if (unitposi[0] == unitposi_a[unit] - 7 || unitposi[1] == unitposi_a[unit] - 7)
            {
                //左上へ
                return 3;
            }
        }
        if (unitposi_a[unit] == 13 || unitposi_a[unit] == 14 || unitposi_a[unit] == 15)
        {
            if (unitposi[0] == unitposi_a[unit] - 8 || unitposi[1] == unitposi_a[unit] - 8)
            {
                //左上へ
                return 3;
            }
        }



        // 0 means no test matched.
        return 0;
    }

    //移動可能エリアのマスのからどこに行くか選択する
    public GameObject SelectBlastHex(int unit)
    {
        //自分の方向によって移動先を判断する

        if (CheckBlast(unit) == 1)
        {
            // hexs is 0-based, so hexs[n - 2] is tile n - 1, the tile before it in the same
            // column; a unit on tile 5 gets tile 4. CheckBlast is re-run for each branch and gives
            // the same code each time because no state changes in between.
            return hexs[unitposi[unit] - 2];
        }
        else if(CheckBlast(unit) == 2)
        {
            // Code 2 crosses into the neighbouring column, and the step depends on column length:
            // tile 10 gives hexs[4], tile 5, and tile 5 gives hexs[0], tile 1.
            if (8 <= unitposi[unit] && unitposi[unit] <= 16)
            {
                return hexs[unitposi[unit] - 6];
            }
            else
            {
                return hexs[unitposi[unit] - 5];
            }
        }

        else if (CheckBlast(unit) == 3)
        {
            // Code 3: tile 10 gives hexs[5], tile 6, and tile 5 gives hexs[1], tile 2.
            if (8 <= unitposi[unit] && unitposi[unit] <= 16)
            {
                return hexs[unitposi[unit] - 5];
            }
            else
            {
                return hexs[unitposi[unit] - 4];
            }
        }
        else if (CheckBlast(unit) == 4)
        {
            // hexs[n] is tile n + 1, the next tile along the column.
            return hexs[unitposi[unit]];
        }

        else if (CheckBlast(unit) == 5)
        {
            // Code 5: tile 5 gives hexs[9], tile 10.
            if (4 <= unitposi[unit] && unitposi[unit] <= 12)
            {
                return hexs[unitposi[unit] + 4];
            }
            else
            {
                return hexs[unitposi[unit] + 5];
            }
        }

        else if (CheckBlast(unit) == 6)
        {
            // Code 6: tile 5 gives hexs[8], tile 9.
            if (4 <= unitposi[unit] && unitposi[unit] <= 12)
            {
                return hexs[unitposi[unit] + 3];
            }
            else
            {
                return hexs[unitposi[unit] + 4];
            }
        }

        // With no threat detected (CheckBlast's 0: no need to move), the unit stays on its tile.
        return hexs[unitposi[unit] - 1];
    }

    //ユニットの現在位置を白色に
    private void WhiteHexOnUnit()
    {
        // Clears the highlight under both units only; other tiles keep their colours.
        for (int i = 0; i < unitcount; i++)
        {
            hexs[unitposi[i] - 1].GetComponent<SpriteRenderer>().color = Color.white;
        }
    }

    //移動可能エリア表示
    public void MoveArea(GameObject obj)
    {
        // Only one of the units starts move mode; any other object does nothing. The area is built
        // from the clicked unit's tile, and tile colliders replace unit colliders so the next
        // click in Update lands on a tile.
        for (int i = 0; i < unitcount; i++)
        {
            //どのユニットがどのタップラベルをクリックしたかで判断する
            //ラベルを押したとき
            if (obj == units[i])
            {
                //MoveMode移動準備開始
                movemode = true;

                //選択ユニットを決定
                selectunit = i + 1;

                UnitOff();          //ユニット位置をオフに
                HexOn();            //移動エリア決定位置をオンに

                AreaDisplay(unitposi[i]);       //移動可能エリアを表示する
                break;
            }
        }
    }

    //移動するキャラの方向を決定
    private void MoveDecide2(int unit, int sa)
    {
        //相手キャラ位置座標を格納
        int[] other = new int[3];

        //自分がユニット0のとき
        if (unit == 0)
        {
            // other holds the indices of the units other than unit, which the test below compares
            // the target against.
            other[0] = 1;
            other[1] = 2;
            other[2] = 3;
        }
        //自分がユニット1のとき
        else if (unit == 1)
        {
            other[0] = 0;
            other[1] = 2;
            other[2] = 3;
        }
        //自分がユニット2のとき
        else if (unit == 2)
        {
            other[0] = 0;
            other[1] = 1;
            other[2] = 3;
        }
        //自分がユニット3のとき
        else if (unit == 3)
        {
            other[0] = 0;
            other[1] = 1;
            other[2] = 2;
        }

        //移動先に相手がいたら移動できない
        if (unitposi[unit] + sa != unitposi[other[0]] && unitposi[unit] + sa != unitposi[other[1]] && unitposi[unit] + sa != unitposi[other[2]])
        {
            //位置を移動する
            unitposi[unit] += sa;
            MessageDisplay(unitname[unit] + "の移動");
            iTween.MoveTo(units[unit], hexs[unitposi[unit] - 1].transform.position, 0.5f);
        }
        else
        {
            MessageDisplay(unitname[unit] + "は移動できません");
        }
    }

    //移動の時の行数
    private void MoveDicide(int unit)
    {
        //各ユニットの選択位置と位置に応じて移動できるかの判定方向を確定する
        //真上方向
        if (movedirection[unit] == 1)
        {
            // Turns a direction code into a tile-number step. Code 1 is -1 within the column and
            // is barred on the column heads 1, 4, 8, 13 and 17; code 4 is +1 and is barred on the
            // column ends 3, 7, 12, 16 and 19.
            if (unitposi[unit] != 1 && unitposi[unit] != 4 && unitposi[unit] != 8 && unitposi[unit] != 13 && unitposi[unit] != 17)
            {
                MoveDecide2(unit, -1);
            }
            else
            {
                MessageDisplay(unitname[unit] + "は移動できません");
            }
        }
        //右下方向
        else if (movedirection[unit] == 2)
        {
            // Code 2 crosses columns, so its step depends on the column: tile 10 uses -5 to reach
            // 5, and tile 5 uses -4 to reach 1.
            if (unitposi[unit] >= 5 && unitposi[unit] <= 19 && unitposi[unit] != 7)
            {
                if (unitposi[unit] >= 9 && unitposi[unit] <= 16)
                {
                    MoveDecide2(unit, -5);
                }
                else
                {
                    MoveDecide2(unit, -4);
                }
            }
            else
            {
                MessageDisplay(unitname[unit] + "は移動できません");
            }
        }
        //左下方向
        else if (movedirection[unit] == 3)
        {
            // Code 3: tile 10 uses -4 to reach 6, and tile 5 uses -3 to reach 2.
            if (unitposi[unit] >= 4 && unitposi[unit] <= 19 && unitposi[unit] != 7 && unitposi[unit] != 12)
            {
                if (unitposi[unit] >= 8 && unitposi[unit] <= 16)
                {
                    MoveDecide2(unit, -4);
                }
                else
                {
                    MoveDecide2(unit, -3);
                }
            }
            else
            {
                MessageDisplay(unitname[unit] + "は移動できません");
            }
        }
        //真下方向
        else if (movedirection[unit] == 4)
        {
            if (unitposi[unit] != 3 && unitposi[unit] != 7 && unitposi[unit] != 12 && unitposi[unit] != 16 && unitposi[unit] != 19)
            {
                MoveDecide2(unit, 1);
            }
            else
            {
                MessageDisplay(unitname[unit] + "は移動できません");
            }
        }
        //左上方向
        else if (movedirection[unit] == 5)
        {
            // Code 5: tile 5 uses +5 to reach 10, and tile 2 uses +4 to reach 6.
            if (unitposi[unit] >= 1 && unitposi[unit] <= 15 && unitposi[unit] != 12)
            {
                if (unitposi[unit] >= 4 && unitposi[unit] <= 11)
                {
                    MoveDecide2(unit, 5);
                }
                else
                {
                    MoveDecide2(unit, 4);
                }
            }
            else
            {
                MessageDisplay(unitname[unit] + "は移動できません");
            }
        }
        //右上方向
        else if (movedirection[unit] == 6)
        {
            // Code 6: tile 5 uses +4 to reach 9, and tile 2 uses +3 to reach 5.
            if (unitposi[unit] >= 1 && unitposi[unit] <= 16 && unitposi[unit] != 8 && unitposi[unit] != 13)
            {
                if (unitposi[unit] >= 4 && unitposi[unit] <= 12)
                {
                    MoveDecide2(unit, 4);
                }
                else
                {
                    MoveDecide2(unit, 3);
                }
            }
            else
            {
                MessageDisplay(unitname[unit] + "は移動できません");
            }
        }
    }

    /// <summary>
    /// Tints the start tile, applies the step from MoveDicide, then whitens the whole board and
    /// tints only the tile the unit ends on.
    /// </summary>
    private void MoveAction(int unit)
    {
        //現在動いているキャラの位置を赤に
        hexs[unitposi[unit] - 1].GetComponent<SpriteRenderer>().color = new Color(1.0f, 0.5f, 0.5f);

        //キャラの移動先の行数を決定
        MoveDicide(unit);

        //クリックでユニットの位置が変更した結果移動マスが残ることがあったため、全スプライトを白に戻し、経由した地点を赤く染める。
        for (int i = 0; i < hexs.Length; i++)
        {
            hexs[i].GetComponent<SpriteRenderer>().color = Color.white;
        }
        hexs[unitposi[unit] - 1].GetComponent<SpriteRenderer>().color = new Color(1.0f, 0.5f, 0.5f);
    }

    //移動マスの決定
    //Moveモードの時にタップで動く
    public void AreaDicide(GameObject obj)
    {
        //ラベルを押したとき
        for (int i = 0; i < hexs.Length; i++)
        {
            //移動可能エリアのラベルを押した場合
            if (obj == hexs[i] && moveposs[i] == 1)
            {
                // The peeking side moving onto the opponent's current tile cancels its pending peek.
                if (getpeep == 1 && TURN == 1 && i == unitposi[1] - 1)
                {
                    getpeep = 0;
                }
                else if (getpeep == 2 && TURN == 2 && i == unitposi[0] - 1)
                {
                    getpeep = 0;
                }

                // The chosen tile's points count even when the unit stays on its own tile; for
                // example, index 6 worth 20 adds 20 and sets the tile number to 7.
                roundpoint[TURN - 1] += hp[i];

                // Must run while the unit's transform is still at the old tile, since the
                // direction comes from comparing the two positions.
                AttackDirectionDicide(selectunit - 1, obj);

                #region メッセージ関連が主な個所-------------當字--------------
                // The tile left behind is kept for CheckBlast and UnitBright.
                unitposi_a[selectunit - 1] = unitposi[selectunit - 1];
                unitposi[selectunit - 1] = i + 1;
                moved[selectunit - 1] = 1;

                for (int j = 0; j < hexs.Length; j++)
                {
                    hexs[j].GetComponent<SpriteRenderer>().color = Color.white;
                }
                for (int j = 0; j < moveposs.Length; j++)
                {
                    moveposs[j] = 0;
                }

                // Colliders go back to the units, so no second tile can be picked while the unit
                // tweens.
                CancelOff();//キャンセル無効
                UnitOn();   //敵位置有効
                HexOff();   //移動位置無効

                //移動を送信(unitposi,getpoint)
                photonView.RPC("SendMove", PhotonTargets.Others, unitposi[selectunit - 1], hp[i]);

                //対CPU時の処理
                if (ModeSelect.MODE == 1 && TURN == 2)
                {
                    //移動
                    units[1].transform.localPosition = hexs[i].transform.position;

                    // The CPU's unit jumps without a tween and the turn passes at once; a human
                    // move passes the turn from the tween's oncomplete, so TurnChangeEvent runs
                    // only after the unit arrives.
                    TurnChangeEvent();
                }
                else
                {
                    //移動
                    iTween.MoveTo(units[selectunit - 1], iTween.Hash("position", hexs[i].transform.position, "time", 1f, "oncomplete", "TurnChangeEvent", "oncompletetarget", this.gameObject));

                    GetPointEffect(i, hp[i], 1);
                }
                #endregion 
                // Stops at the first match; a click on a tile outside moveposs does nothing and
                // move mode stays on.
                break;
            }
        }
    }

    /// <summary>
    /// Applied on the receiver to the unit whose turn it is, with points taken from the local hp
    /// table by tile number; the hp argument is only logged. A tile number outside 1 to 19 is
    /// ignored.
    /// </summary>
    [PunRPC]
    void SendMove(int up, int hp)
    {
        Debug.Log(up + ":" + hp);
        if (!IsHexIndex(up - 1))
        {
            return;
        }
        // The previous tile is saved before the overwrite, as on the sending client.
        unitposi_a[TURN - 1] = unitposi[TURN - 1];
        unitposi[TURN - 1] = up;
        roundpoint[TURN - 1] += this.hp[up - 1];

        units[TURN - 1].transform.localPosition = hexs[unitposi[TURN - 1] - 1].transform.position;
    }

    //ターン切り替え処理
    void TurnChangeEvent()
    {
        // Sent to all, the sender included, so both clients flip TURN through the same handler. In
        // MODE 1 cm is raised so Update starts the next CPU coroutine when TURN is 2.
        photonView.RPC("SendTurnChange", PhotonTargets.All);

        if (ModeSelect.MODE == 1)
        {
            cm = true;
        }
    }

    /// <summary>
    /// Hides the notes and the skill button, clears the selection and passes TURN to the other
    /// side. Only the now-acting client gets Notes[0], whose MoveNote chain ends in SearchButton,
    /// so each later turn runs search, then move, then this handler again.
    /// </summary>
    [PunRPC]
    private void SendTurnChange()
    {
        //ノート表示を隠しておく
        Notes[0].transform.localPosition = new Vector3(15.0f, 0.0f, 0.0f);
        Notes[5].transform.localPosition = new Vector3(15.0f, 0.0f, 0.0f);
        invbutton.transform.localPosition = new Vector3(0.0f, -200.0f, 0.0f);

        selectunit = 0;

        movemode = false;

        #region メッセージに関係がある個所----------當字-----------

        // The prompt is cleared before the next side's notes set a new one.
        ExplanationDisplay("");

        //先攻からターン数を変更
        if (TURN == 1)
        {
            TURN = 2;       //後攻のターンに指示を出すため、カウント数を２に

            //無敵スキルモードを初期化
            invmode[1] = false;

            //木ノ葉の念写の術
            if (laderexist[0] == 1)
            {
                // A marker set to 1 during this side's search ages to 2 at the end of that turn
                // and is removed at the end of the same side's next turn.
                laderexist[0] = 2;
            }
            else if (laderexist[0] == 2)
            {
                //3ターン終了
                Destroy(ladaricon);
                laderexist[0] = 0;
            }

            //木ノ葉の隠密を削除
            Destroy(peepicon[0]);
        }
        //後攻からターン数を変更
        else
        {
            TURN = 1;       //先攻のターンに指示を出すため、カウント数を１に
            // The side about to act loses the skill it turned on in its previous turn; it covered
            // only the opponent's turn in between.
            invmode[0] = false;

            //木ノ葉の念写の術
            if (laderexist[1] == 1)
            {
                laderexist[1] = 2;
            }
            else if (laderexist[1] == 2)
            {
                //3ターン終了
                Destroy(ladaricon);
                laderexist[1] = 0;
            }

            //木ノ葉の隠密を削除
            Destroy(peepicon[1]);
        }

        // Item icons still on the board, below y 1 (taken icons sit in the notes at y 2.5 or 3.9),
        // are rebuilt: the acting client sees each item's own prefab effects[i + 2], and the
        // waiting client sees effects[5] on all of them.
        if ((TURN == 1 && PhotonNetwork.isMasterClient) || (TURN == 2 && !PhotonNetwork.isMasterClient))
        {
            //アイテムのエフェクトを撤去
            for (int i = 0; i < ItemIcon.Length; i++)
            {
                Vector3 pos = ItemIcon[i].transform.position;

                if (pos.y < 1.0f)//今見えているマスにはある程度距離がある
                {
                    Destroy(ItemIcon[i]);
                    ItemIcon[i] = (GameObject)Instantiate(effects[i + 2], pos, Quaternion.identity);
                }
            }

            iTween.MoveTo(Notes[0], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f, "oncomplete", "MoveNote", "oncompletetarget", this.gameObject));

            //先攻を手前にレイヤーを設定
            photonView.RPC("UnitLayerChange", PhotonTargets.All);
        }
        else
        {
            //ノート位置関連
            iTween.MoveTo(Notes[5], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f, "oncomplete", "MoveNote2", "oncompletetarget", this.gameObject));
            ExplanationDisplay("相手の順番です");

            //アイテムのエフェクトを撤去
            for (int i = 0; i < ItemIcon.Length; i++)
            {
                Vector3 pos = ItemIcon[i].transform.position;

                if (pos.y < 1.0f)//今見えているマスにはある程度距離がある
                {
                    Destroy(ItemIcon[i]);
                    ItemIcon[i] = (GameObject)Instantiate(effects[5], pos, Quaternion.identity);
                }
            }
        }

        #endregion

        //木ノ葉の隠密
        if ((getpeep == 1 && TURN == 1 && PhotonNetwork.isMasterClient) || (getpeep == 2 && TURN == 2 && !PhotonNetwork.isMasterClient))
        {
            // A pending peek fires only on the client of the side that took it, at the start of
            // that side's turn.
            PeepAction();
        }
    }

    /// <summary>
    /// Runs when the turn note has arrived; after a 0.8 s delay it slides the note off and then
    /// opens the search prompt through SearchButton.
    /// </summary>
    private void MoveNote()
    {
        //すぐにキャンセルしないようにちょっと遅らせる
        iTween.MoveTo(Notes[0], iTween.Hash("position", new Vector3(-15, 0, 0), "time", 0.5f, "delay", 0.8f, "oncomplete", "SearchButton", "oncompletetarget", this.gameObject));
    }

    /// <summary>
    /// Same slide-off, but ends in MoveButton; used for a round's opening turn, which has no
    /// search.
    /// </summary>
    private void MoveNote_start()
    {
        //すぐにキャンセルしないようにちょっと遅らせる
        iTween.MoveTo(Notes[0], iTween.Hash("position", new Vector3(-15, 0, 0), "time", 0.5f, "delay", 0.8f, "oncomplete", "MoveButton", "oncompletetarget", this.gameObject));
    }

    /// <summary>
    /// Slide-off for the waiting side's note; it starts no action.
    /// </summary>
    private void MoveNote2()
    {
        //すぐにキャンセルしないようにちょっと遅らせる
        iTween.MoveTo(Notes[5], iTween.Hash("position", new Vector3(-15, 0, 0), "time", 0.5f, "delay", 0.8f));
    }

    //ポイントの獲得演出 mode 1:攻撃 2:探す
    private void GetPointEffect(int i, int point, int mode)
    {
        // Mode 1 places the label on tile i; any other mode places it at the acting unit, not
        // using i. The label rises by 1 with an elastic ease and is destroyed after 1 second.
        GameObject p;
        if (mode == 1)
        {
            p = (GameObject)Instantiate(effects[0], hexs[i].transform.position, Quaternion.identity);
        }
        else
        {
            p = (GameObject)Instantiate(effects[0], units[TURN - 1].transform.position, Quaternion.identity);
        }
        p.transform.FindChild("Text").gameObject.GetComponent<Text>().text = "+" + point;
        iTween.MoveBy(p, iTween.Hash("y", 1, "easeType", "easeOutElastic", "delay", 0f));
        Destroy(p, 1);
    }

    //攻撃マスの決定
    private void AttackAction(int unit)
    {
        //現在動いているキャラの位置を赤に
        hexs[unitposi[unit] - 1].GetComponent<SpriteRenderer>().color = new Color(1.0f, 0.5f, 0.5f);

    }

    //攻撃方向を決定,参照したユニットの方向から見たobj(マス)の場所
    private void AttackDirectionDicide(int j, GameObject obj)
    {
        //左上方向
        if (units[j].transform.position.x > obj.transform.position.x)
        {
            //左側
            if (units[j].transform.position.y > obj.transform.position.y)
            {
                // The code comes from where the tile lies relative to the unit: left and lower
                // gives 6, left and higher 2, left at equal height 1; right and lower 5, right and
                // higher 3, right at equal height 4. A tile at exactly the unit's x changes
                // nothing, and outside move mode nothing changes either.
                if (movemode == true)
                {
                    movedirection[j] = 6;
                }
            }
            //上側（詰み防止で見た目とexplanationで変わるように）
            else if (units[j].transform.position.y < obj.transform.position.y)
            {
                if (movemode == true)
                {
                    movedirection[j] = 2;
                }
            }
            //ターンが変わった場合の移動が着弾予定地のままの処理
            else
            {
                if (movemode == true)
                {
                    movedirection[j] = 1;
                }
            }
        }
        //右下方向
        else if (units[j].transform.position.x < obj.transform.position.x)
        {
            //左側
            if (units[j].transform.position.y > obj.transform.position.y)
            {
                if (movemode == true)
                {
                    movedirection[j] = 5;
                }
            }
            //上側（詰み防止で見た目とexplanationで変わるように）
            else if (units[j].transform.position.y < obj.transform.position.y)
            {
                if (movemode == true)
                {
                    movedirection[j] = 3;
                }
            }
            //ターンが変わった場合の移動が着弾予定地のままの処理
            else
            {
                if (movemode == true)
                {
                    movedirection[j] = 4;
                }
            }
        }
        Debug.Log(j + ":" + movedirection[j]);
    }

    //ターン数により探すマスの選定に被りがあるかの選定
    public void SearchDicide(GameObject obj)
    {
        // A tile qualifies only if AllDisplay marked it, it is unsearched and the searcher is not
        // on it; other clicks leave search mode open. Whitening the board and zeroing moveposs
        // before the flip keeps a second click from being accepted.
        for (int i = 0; i < hexs.Length; i++)
        {
            //自分のいるマスでない　かつ　選択したマスが探せるエリアの時
            if (obj == hexs[i] && moveposs[i] == 1 && dmh[i] == 0 && unitposi[TURN - 1] - 1 != i)
            {
                for (int j = 0; j < hexs.Length; j++)
                {
                    hexs[j].GetComponent<SpriteRenderer>().color = Color.white;
                }
                for (int j = 0; j < moveposs.Length; j++)
                {
                    moveposs[j] = 0;
                }
                RotationHex(obj, i);
                break;
            }
        }
    }

    //探すボタン用関数
    public void SearchButton()
    {
        //メッセージ番記載---------------------

        string message;
        
        //対CPU用の判定
        if (ModeSelect.MODE == 1 && TURN == 2)
        {
            // No prompt is shown for the CPU's search in MODE 1.
            message = "";
        }
        else
        {
            message = unitname[TURN - 1] + "は探す位置を選んでください";
            ExplanationDisplay(message);
        }

        // Tile colliders on and unit colliders off, so the next click in Update reaches
        // SearchDicide.
        HexOn();
        UnitOff();
        searchmode = true;
        AllDisplay();
    }

    //探すマスを回転させる
    //回転完了後に探した結果を判定する
    private void RotationHex(GameObject obj, int i)
    {
        // iTween hands oncompleteparams to the oncomplete method, so SearchCheck receives the tile
        // index and object in a Hashtable once the one-second flip ends. The point label is hidden
        // at once, and the other client is told to flip the same tile.
        Hashtable initiParams = new Hashtable();
        Hashtable instanceParams = new Hashtable();

        instanceParams.Add("i", i);
        instanceParams.Add("obj", obj);

        initiParams.Add("x", 90);
        initiParams.Add("y", 90);
        initiParams.Add("time", 1f);
        initiParams.Add("islocal", true);
        initiParams.Add("oncomplete", "SearchCheck");
        initiParams.Add("oncompletetarget", this.gameObject);
        initiParams.Add("oncompleteparams", instanceParams);

        hexspoint[i].SetActive(false);
        iTween.RotateTo(obj, initiParams);      //回転させる処理
        photonView.RPC("SendRotation", PhotonTargets.Others, i);
    }

    /// <summary>
    /// Flip with no callback: only the searching client decides the outcome in SearchCheck.
    /// </summary>
    [PunRPC]
    private void SendRotation(int i)
    {
        if (!IsHexIndex(i))
        {
            return;
        }

        iTween.RotateTo(hexs[i], iTween.Hash("x", 90, "y", 90, "time", 1f, "islocal", true));

        //相手も同じように回る
    }

    private void SearchCheck(Hashtable param)
    {
        // Runs only on the searching client. A hit is the opponent's tile, so side 0 hits when the
        // index equals unitposi[1] - 1; the turn is not passed and SendSearch2 gets the finder's
        // side, 0 for TURN 1. If the opponent had the skill on, the searcher goes on to move.
        if (TURN == 1 && ((int)param["i"] == unitposi[1] - 1))
        {
            CancelOff();
            UnitOn();
            HexOff();
            searchmode = false;

            //ターンを渡さず、その場所を消す
            photonView.RPC("SendSearch2", PhotonTargets.All, (int)param["i"],0);

            //パイルバンカー処理
            if (invmode[1])
            {
                MoveButton();
            }
        }
        else if (TURN == 2 && ((int)param["i"] == unitposi[0] - 1))
        {
            CancelOff();
            UnitOn();
            HexOff();
            searchmode = false;

            //ターンを渡さず、その場所を消す
            photonView.RPC("SendSearch2", PhotonTargets.All, (int)param["i"],1);

            //パイルバンカー処理
            if (invmode[0])
            {
                MoveButton();
            }
        }
        else
        {
            // A miss. MateProcessing counts searched tiles before this one is marked, so with 17
            // already searched a further miss ends the round as a draw through SendSearch3;
            // otherwise the tile is marked on both clients and the searcher moves next.
            if (MateProcessing())
            {
                photonView.RPC("SendSearch3", PhotonTargets.All);
                return;
            }
            CancelOff();
            UnitOn();
            HexOff();
            searchmode = false;

            //ターンを渡す
            photonView.RPC("SendSearch1", PhotonTargets.All, (int)param["i"]);

            MoveButton();
        }
    }

    [PunRPC]
    private void SendSearch1(int i)
    {
        if (!IsHexIndex(i))
        {
            return;
        }

        // Marks the tile searched on both clients, removing it from search, movement and warp
        // targets until the board resets.
        dmh[i] = 1;

        //探す時の演出
        {
            //念写の術の処理
            if (ladarposi == i)
            {
                Sound.PlaySe("item", -1);

                LadarAction();
            }

            //空間自在の術の処理
            if (warpposi == i)
            {
                Sound.PlaySe("item", -1);

                // Only the master draws the warp tile and then sends both positions, so both
                // clients end with the master's result.
                if (PhotonNetwork.isMasterClient)
                {
                    WarpAction(1);
                    photonView.RPC("SendWarpPosi", PhotonTargets.Others, unitposi);
                }

                if (TURN == 1)
                {
                    // itemcount picks the note slot; for example side 0's second item goes to
                    // itemposi[1, 0], at (0, 3.9).
                    itemcount[0]++;

                    ItemIcon[1].GetComponent<SpriteRenderer>().sortingLayerName = "Effect";
                    ItemIcon[1].transform.localScale = new Vector3(0.35f, 0.35f, 1);

                    //プレイヤーのノート位置に移動
                    iTween.MoveTo(ItemIcon[1], itemposi[itemcount[0] - 1, 0], 1.0f);
                }
                else if (TURN == 2)
                {
                    itemcount[1]++;

                    ItemIcon[1].GetComponent<SpriteRenderer>().sortingLayerName = "Effect";
                    ItemIcon[1].transform.localScale = new Vector3(0.35f, 0.35f, 1);

                    //プレイヤーのノート位置に移動
                    iTween.MoveTo(ItemIcon[1], itemposi[itemcount[1] - 1, 1], 1.0f);
                }
            }

            //木ノ葉の隠密の処理
            if (peepposi == i)
            {
                Sound.PlaySe("item", -1);

                // Stores the searching side so SendTurnChange can show the peek at the start of
                // its next turn.
                getpeep = TURN;

                if (TURN == 1)
                {
                    itemcount[0]++;

                    ItemIcon[2].GetComponent<SpriteRenderer>().sortingLayerName = "Effect";
                    ItemIcon[2].transform.localScale = new Vector3(0.35f, 0.35f, 1);

                    //プレイヤーのノート位置に移動
                    iTween.MoveTo(ItemIcon[2], itemposi[itemcount[0] - 1, 0], 1.0f);
                }
                else if (TURN == 2)
                {
                    itemcount[1]++;

                    ItemIcon[2].GetComponent<SpriteRenderer>().sortingLayerName = "Effect";
                    ItemIcon[2].transform.localScale = new Vector3(0.35f, 0.35f, 1);

                    //プレイヤーのノート位置に移動
                    iTween.MoveTo(ItemIcon[2], itemposi[itemcount[1] - 1, 1], 1.0f);
                }
            }
        }

        //無敵の術ボタンを表示
        if (TURN == 1 && invused[0] == false && PhotonNetwork.isMasterClient)
        {
            // The skill button appears after a search, only on the acting client and only while
            // that side has not used the skill.
            iTween.MoveTo(invbutton, new Vector3(0f, -5.8f, 0f), 0.5f);
        }
        else if (TURN == 2 && invused[1] == false && !PhotonNetwork.isMasterClient)
        {
            iTween.MoveTo(invbutton, new Vector3(0f, -5.8f, 0f), 0.5f);
        }
    }

    [PunRPC]
    private void SendSearch2(int i, int unit)
    {
        if (!IsHexIndex(i) || unit < 0 || unit >= unitcount)
        {
            return;
        }

        // unit is the finder and the hidden unit is the other side, so the hidden side's invmode
        // decides. With the skill on, the tile is spent and the hidden unit is warped by the
        // master instead of being found, unless only two tiles remain, and the round goes on.
        if ((unit == 0 && invmode[1]) || (unit == 1 && invmode[0]))
        {
            Sound.PlaySe("bomb", -1);
            dmh[i] = 1;

            //パイルバンカー処理
            ExplanationDisplay("変わり身の術！");

            if (TURN == 1)
            {
                //エフェクト処理
                GameObject Explosion = (GameObject)Instantiate(effects[6], units[1].transform.position, Quaternion.identity);
                Destroy(Explosion, 2);

                //エフェクト処理
                GameObject Bunshin = (GameObject)Instantiate(effects[8], units[1].transform.position, Quaternion.identity);
                Destroy(Bunshin, 2);
            }
            else if (TURN == 2)
            {
                //エフェクト処理
                GameObject Explosion = (GameObject)Instantiate(effects[6],units[0].transform.position, Quaternion.identity);
                Destroy(Explosion, 2);

                //エフェクト処理
                GameObject Bunshin = (GameObject)Instantiate(effects[7], units[0].transform.position, Quaternion.identity);
                Destroy(Bunshin, 2);
            }

            //空間自在の術の処理
            if (PhotonNetwork.isMasterClient)
            {
                // Mode 2 moves the unit not holding TURN, the hidden one, to a random unsearched
                // tile.
                WarpAction(2);
                photonView.RPC("SendWarpPosi", PhotonTargets.Others, unitposi);
            }

            //念写の術の処理
            if (ladarposi == i)
            {
                Sound.PlaySe("item", -1);

                LadarAction();
            }

            //空間自在の術の処理
            if (warpposi == i)
            {
                Sound.PlaySe("item", -1);

                if (PhotonNetwork.isMasterClient)
                {
                    WarpAction(1);
                    photonView.RPC("SendWarpPosi", PhotonTargets.Others, unitposi);
                }

                if (TURN == 1)
                {
                    itemcount[0]++;

                    ItemIcon[1].GetComponent<SpriteRenderer>().sortingLayerName = "Effect";
                    ItemIcon[1].transform.localScale = new Vector3(0.35f, 0.35f, 1);

                    //プレイヤーのノート位置に移動
                    iTween.MoveTo(ItemIcon[1], itemposi[itemcount[0] - 1, 0], 1.0f);
                }
                else if (TURN == 2)
                {
                    itemcount[1]++;

                    ItemIcon[1].GetComponent<SpriteRenderer>().sortingLayerName = "Effect";
                    ItemIcon[1].transform.localScale = new Vector3(0.35f, 0.35f, 1);

                    //プレイヤーのノート位置に移動
                    iTween.MoveTo(ItemIcon[1], itemposi[itemcount[1] - 1, 1], 1.0f);
                }
            }

            //木ノ葉の隠密の処理
            if (peepposi == i)
            {
                Sound.PlaySe("item", -1);

                getpeep = TURN;

                if (TURN == 1)
                {
                    itemcount[0]++;

                    ItemIcon[2].GetComponent<SpriteRenderer>().sortingLayerName = "Effect";
                    ItemIcon[2].transform.localScale = new Vector3(0.35f, 0.35f, 1);

                    //プレイヤーのノート位置に移動
                    iTween.MoveTo(ItemIcon[2], itemposi[itemcount[0] - 1, 0], 1.0f);
                }
                else if (TURN == 2)
                {
                    itemcount[1]++;

                    ItemIcon[2].GetComponent<SpriteRenderer>().sortingLayerName = "Effect";
                    ItemIcon[2].transform.localScale = new Vector3(0.35f, 0.35f, 1);

                    //プレイヤーのノート位置に移動
                    iTween.MoveTo(ItemIcon[2], itemposi[itemcount[1] - 1, 1], 1.0f);
                }
            }

            //無敵の術ボタンを表示
            if (TURN == 1 && invused[0] == false && PhotonNetwork.isMasterClient)
            {
                iTween.MoveTo(invbutton, new Vector3(0f, -5.8f, 0f), 0.5f);
            }
            else if (TURN == 2 && invused[1] == false && !PhotonNetwork.isMasterClient)
            {
                iTween.MoveTo(invbutton, new Vector3(0f, -5.8f, 0f), 0.5f);
            }
        }
        else
        {
            // A real find: both round scores are revealed, every item icon is swapped for its own
            // prefab at its current place and scale, and both units are drawn on top.
            Sound.PlaySe("find", -1);


            //見つけた時の演出
            Points[2].GetComponent<Text>().enabled = true;//先攻
            Points[3].GetComponent<Text>().enabled = true;
            Hatena[0].GetComponent<Text>().enabled = false;
            Hatena[1].GetComponent<Text>().enabled = false;

            for (int m = 0; m < ItemIcon.Length; m++)
            {
                Vector3 pos = ItemIcon[m].transform.position;
                Vector3 siz = ItemIcon[m].transform.localScale;
                Destroy(ItemIcon[m]);
                ItemIcon[m] = (GameObject)Instantiate(effects[m + 2], pos, Quaternion.identity);
                ItemIcon[m].transform.localScale = siz;
            }

            units[0].transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "OnUnit";
            units[1].transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "OnUnit";

            ExplanationDisplay(unitname[unit] + "が見つけたぞ！");
            // The finder gains 100 before PointSum moves round points into the totals and zeroes
            // them; round points of 40 and 30 with side 0 finding add 140 and 30 to the totals.
            roundpoint[unit] += 100;
            GetPointEffect(i, 100, 2);

            PointSum();
            //対CPU時に終了と表示するための情報
            if (ModeSelect.MODE == 1)
            {
                // Tells the CPU side whether the whole match or only round 1 has ended.
                if (Round == 2)
                {
                    cpugameset = true;
                }
                else if (Round == 1)
                {
                    cpuroundset = true;
                }
            }

            //終了処理
            //キャラ非表示
            Invoke("FindProcessing1", 2.0f);
        }
    }

    /// <summary>
    /// Ends the round with no finder and no bonus; round points still go into the totals and the
    /// same FindProcessing chain follows.
    /// </summary>
    [PunRPC]
    private void SendSearch3()
    {
        //対CPU時に終了と表示するための情報
        if (ModeSelect.MODE == 1)
        {
            if (Round == 2)
            {
                cpugameset = true;
            }
            else if (Round == 1)
            {
                cpuroundset = true;
            }
        }

        Sound.PlaySe("hakken", -1);


        //見つけた時の演出
        Points[2].GetComponent<Text>().enabled = true;//先攻
        Points[3].GetComponent<Text>().enabled = true;
        Hatena[0].GetComponent<Text>().enabled = false;
        Hatena[1].GetComponent<Text>().enabled = false;

        for (int m = 0; m < ItemIcon.Length; m++)
        {
            Vector3 pos = ItemIcon[m].transform.position;
            Vector3 siz = ItemIcon[m].transform.localScale;
            Destroy(ItemIcon[m]);
            ItemIcon[m] = (GameObject)Instantiate(effects[m + 2], pos, Quaternion.identity);
            ItemIcon[m].transform.localScale = siz;
        }

        units[0].transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "OnUnit";
        units[1].transform.FindChild("s").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "OnUnit";

        ExplanationDisplay("引き分け！");

        PointSum();

        //終了処理
        //キャラ非表示
        Invoke("FindProcessing1", 2.0f);
    }

    /// <summary>
    /// Runs 2 seconds after a tied match; resets flags, board and TURN and, unlike StageReset, also
    /// clears skill use. totalpoint is left as it is, and since the totals were equal only the
    /// replay's points decide the winner.
    /// </summary>
    private void DrowReGame()
    {
        ExplanationDisplay(string.Empty);

        //無敵フラグ初期化
        invmode[0] = false;
        invmode[1] = false;
        invused[0] = false;
        invused[1] = false;

        cm = true;

        cpuround2 = false;
        cpugameset = false;
        cpuroundset = false;
        movemode = false;//動くときは置く
        searchmode = false;//探すときは置く
        gameend = false;

        //ノート表示を隠しておく
        Notes[0].transform.localPosition = new Vector3(15.0f, 0.0f, 0.0f);
        Notes[5].transform.localPosition = new Vector3(15.0f, 0.0f, 0.0f);

        getpeep = 0;

        //木ノ葉の念写の術
        Destroy(ladaricon);

        // Tiles are turned face up and marked unsearched, as in StageReset.
        for (int i = 0; i < misshexs.Length; i++)
        {
            hexspoint[i].SetActive(true);

            hexs[i].transform.localRotation = new Quaternion(0, 0, 0, 1);

            dmh[i] = 0;
        }

        // The replay starts as a fresh round 1 with the master acting first.
        TURN = 1;
        Round = 1;
        isRPC = false;

        //先攻の時の処理
        if (PhotonNetwork.isMasterClient)
        {
            Points[2].GetComponent<Text>().enabled = true;
            Points[3].GetComponent<Text>().enabled = false;
            Hatena[0].GetComponent<Text>().enabled = false;
            Hatena[1].GetComponent<Text>().enabled = true;

            ItemSet();

            UnitPosiSet();
            HexsPointSet();

            //Notesを表示＋「あなたは、」
            iTween.MoveTo(Notes[0], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f, "oncomplete", "MoveNote_start", "oncompletetarget", this.gameObject));

            //先攻を手前にレイヤーを設定
            photonView.RPC("UnitLayerChange", PhotonTargets.All);

            invbutton.GetComponent<Image>().sprite = Kakashi[0];
        }
        //後攻の時の処理
        else
        {
            //はやく次のターンさせるために、「相手は」を表示させておく
            iTween.MoveTo(Notes[5], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f, "oncomplete", "MoveNote2", "oncompletetarget", this.gameObject));

            Points[2].GetComponent<Text>().enabled = false;
            Points[3].GetComponent<Text>().enabled = true;
            Hatena[0].GetComponent<Text>().enabled = true;
            Hatena[1].GetComponent<Text>().enabled = false;

            //「相手が先攻です」の説明文
            ExplanationDisplay("相手の順番です");

            invbutton.GetComponent<Image>().sprite = Kakashi[1];
        }
    }

    //終了処理1度目
    private void FindProcessing1()
    {
        // First step of the end-of-round chain, 2 seconds after the find or draw; in round 2 it
        // marks the match over, so a later disconnect no longer shows its note.
        if (Round == 1)
        {
            ExplanationDisplay("二回戦を始めます");
        }
        else if (Round == 2)
        {
            ExplanationDisplay("終了！");
            gameend = true;
        }

        Invoke("FindProcessing2", 2.0f);
    }

    //終了処理2度目
    //結果表示か2回戦開始か。
    private void FindProcessing2()
    {
        // In round 2 the result code picks the note: code 1 means side 0 won, so the master slides
        // in Notes[2] and the other client Notes[3], and code 2 swaps them. In MODE 3 each client
        // counts the game, counts a win only if it won, and then saves the counters.
        if (Round == 2)
        {
            Sound.PlaySe("result", -1);


            //1の時は先攻が勝ち
            if (ResultProcessing() == 1)
            {
                //自分が先攻なら
                if (PhotonNetwork.isMasterClient)
                {
                    iTween.MoveTo(Notes[2], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f));
                    if (ModeSelect.MODE == 3)//対人Win
                    {
                        ModeSelect.WinCount++;
                        ModeSelect.GameCount++;
                    }
                }
                //自分が後攻なら
                else
                {
                    iTween.MoveTo(Notes[3], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f));
                    if (ModeSelect.MODE == 3)
                    {
                        ModeSelect.GameCount++;
                    }
                }

                if (ModeSelect.MODE == 3)
                {
                    KiiManage.saveKiiData();
                }
                return;
            }
            if (ResultProcessing() == 2)
            {
                //自分が先攻なら
                if (PhotonNetwork.isMasterClient)
                {
                    iTween.MoveTo(Notes[3], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f));
                    if (ModeSelect.MODE == 3)
                    {
                        ModeSelect.GameCount++;
                    }
                }
                //自分が後攻なら
                else
                {
                    iTween.MoveTo(Notes[2], iTween.Hash("position", new Vector3(0, 0, 0), "time", 0.5f));
                    if (ModeSelect.MODE == 3)
                    {
                        ModeSelect.GameCount++;
                        ModeSelect.WinCount++;
                    }
                }

                if (ModeSelect.MODE == 3)
                {
                    KiiManage.saveKiiData();
                }
                return;
            }
            // A tie calls for a full replay 2 seconds later.
            if (ResultProcessing() == 3)
            {
                //引き分けの時再試合
                ExplanationDisplay("引き分けのため再試合を行います");

                Invoke("DrowReGame", 2.0f);
            }
        }
        //2回戦の準備
        else
        {
            // After round 1 the board is rebuilt for round 2.
            StageReset();
        }
    }

    /// <summary>
    /// True when exactly 2 of the 19 tiles remain unsearched, that is 17 marked; with 16 marked it
    /// returns false.
    /// </summary>
    private bool MateProcessing()
    {
        int countDMH = 0;

        for (int i = 0; i < dmh.Length; i++)
        {
            if (dmh[i] == 1)
            {
                countDMH++;
            }
        }

        //残り得点マス２つのとき終了判定
        if (countDMH == dmh.Length - 2)
        {
            return true;
        }

        return false;
    }

    //ラウンドごとの得点を積算するための処理
    private void PointSum()
    {
        // Called once per round end on each client, moving each side's round points into its total
        // and zeroing them.
        for (int i = 0; i < unitcount; i++)
        {
            totalpoint[i] += roundpoint[i];
            roundpoint[i] = 0;
        }
    }

    /// <summary>
    /// Only the taker's client gets the marker over the opponent's unit, while both clients count
    /// the item and move its icon into the taker's note row.
    /// </summary>
    private void LadarAction()
    {
        if (TURN == 1)
        {
            //味方の位置に表示するように
            if (PhotonNetwork.isMasterClient)
            {
                ladaricon = (GameObject)Instantiate(effects[1], units[1].transform.position, Quaternion.identity);
            }

            // Starts at 1; SendTurnChange ages it to 2 and then removes the marker.
            laderexist[0] = 1;
            itemcount[0]++;

            ItemIcon[0].transform.localScale = new Vector3(0.35f, 0.35f, 1);
            ItemIcon[0].GetComponent<SpriteRenderer>().sortingLayerName = "Effect";

            //プレイヤーのノート位置に移動
            iTween.MoveTo(ItemIcon[0], itemposi[itemcount[0] - 1, 0], 1.0f);
        }
        else if (TURN == 2)
        {
            //味方の位置に表示するように
            if (!PhotonNetwork.isMasterClient)
            {
                ladaricon = (GameObject)Instantiate(effects[1], units[0].transform.position, Quaternion.identity);
            }

            laderexist[1] = 1;
            itemcount[1]++;

            ItemIcon[0].GetComponent<SpriteRenderer>().sortingLayerName = "Effect";
            ItemIcon[0].transform.localScale = new Vector3(0.35f, 0.35f, 1);

            //プレイヤーのノート位置に移動
            iTween.MoveTo(ItemIcon[0], itemposi[itemcount[1] - 1, 1], 1.0f);
        }
    }


    /// <summary>
    /// Called only from master-only branches. The three item tiles are drawn independently, so two
    /// items can share a tile; positions are sent before ItemIconSet so the other client has them
    /// when it builds icons.
    /// </summary>
    private void ItemSet()
    {
        //木ノ葉の念写の術
        Destroy(ladaricon);
        Destroy(peepicon[0]);
        Destroy(peepicon[1]);


        //アイテム件フィールドエフェクトをランダムに配置
        ladarposi = UnityEngine.Random.Range(0, 19);
        warpposi = UnityEngine.Random.Range(0, 19);
        peepposi = UnityEngine.Random.Range(0, 19);

        Debug.Log(ladarposi);
        Debug.Log(warpposi);
        Debug.Log(peepposi);

        //棋譜表示ようにアイテムのエフェクトを表示
        photonView.RPC("SendItemPosi", PhotonTargets.Others, ladarposi, warpposi, peepposi);
        photonView.RPC("ItemIconSet", PhotonTargets.All);
    }

    [PunRPC]
    void ItemIconSet()
    {
        // Runs on both clients at each round's start, so each one's item count starts again.
        itemcount[0] = 0;
        itemcount[1] = 0;

        // Icons from the previous round are destroyed before new ones are made.
        for (int i = 0; i < ItemIcon.Length; i++)
        {
            if (ItemIcon[i] != null)
            {
                Destroy(ItemIcon[i]);
            }
        }

        // The acting client sees each item's own prefab; the waiting client sees one placeholder
        // prefab on all three tiles.
        if ((TURN == 1 && PhotonNetwork.isMasterClient) || (TURN == 2 && !PhotonNetwork.isMasterClient))
        {
            ItemIcon[0] = (GameObject)Instantiate(effects[2], hexs[ladarposi].transform.position, Quaternion.identity);
            ItemIcon[1] = (GameObject)Instantiate(effects[3], hexs[warpposi].transform.position, Quaternion.identity);
            ItemIcon[2] = (GameObject)Instantiate(effects[4], hexs[peepposi].transform.position, Quaternion.identity);
        }
        else
        {
            ItemIcon[0] = (GameObject)Instantiate(effects[5], hexs[ladarposi].transform.position, Quaternion.identity);
            ItemIcon[1] = (GameObject)Instantiate(effects[5], hexs[warpposi].transform.position, Quaternion.identity);
            ItemIcon[2] = (GameObject)Instantiate(effects[5], hexs[peepposi].transform.position, Quaternion.identity);
        }
    }

    /// <summary>
    /// All three indices must be valid or none is taken.
    /// </summary>
    [PunRPC]
    void SendItemPosi(int lp, int wp, int pp)
    {
        if (!IsHexIndex(lp) || !IsHexIndex(wp) || !IsHexIndex(pp))
        {
            return;
        }

        ladarposi = lp;
        warpposi = wp;
        peepposi = pp;
    }

    /// <summary>
    /// Does nothing once only two tiles are unsearched. Mode 1 moves the acting unit and mode 2 the
    /// other one; each redraws Range(1, 20) until it hits an unsearched tile, and the unit jumps
    /// there without a tween. The other unit's tile is not excluded.
    /// </summary>
    private void WarpAction(int mode)
    {
        if (MateProcessing())
        {
            return;//この時は移動先がなくなるのでスルー
        }

        if (mode == 1)
        {
            unitposi[TURN - 1] = UnityEngine.Random.Range(1, 20);

            while (dmh[unitposi[TURN - 1] - 1] == 1)
            {
                unitposi[TURN - 1] = UnityEngine.Random.Range(1, 20);
            }

            units[TURN - 1].transform.localPosition = hexs[unitposi[TURN - 1] - 1].transform.position;
        }
        else if (mode == 2)
        {
            //無敵の術対策バージョン

            //相手側の場合
            if (TURN == 2)
            {
                //相手の位置を変動
                unitposi[0] = UnityEngine.Random.Range(1, 20);

                while (dmh[unitposi[0] - 1] == 1)
                {
                    unitposi[0] = UnityEngine.Random.Range(1, 20);
                }

                units[0].transform.localPosition = hexs[unitposi[0] - 1].transform.position;
            }

            //自分相手の場合
            else if (TURN == 1)
            {
                //相手の位置を変動
                unitposi[1] = UnityEngine.Random.Range(1, 20);

                while (dmh[unitposi[1] - 1] == 1)
                {
                    unitposi[1] = UnityEngine.Random.Range(1, 20);
                }

                units[1].transform.localPosition = hexs[unitposi[1] - 1].transform.position;
            }
        }
    }

    /// <summary>
    /// Takes the master's positions for both units and raises isRPC so Update repaints the move
    /// area.
    /// </summary>
    [PunRPC]
    void SendWarpPosi(int[] up)
    {
        if (!IsUnitPositions(up))
        {
            return;
        }

        for (int i = 0; i < unitcount; i++)
        {
            unitposi[i] = up[i];
            units[i].transform.localPosition = hexs[unitposi[i] - 1].transform.position;
        }

        isRPC = true;
    }

    /// <summary>
    /// Consumes the peek and shows a label with the points of the opponent's current tile, for
    /// example +20 if that tile is worth 20; side 0's label sits at y 2.45 and side 1's at y 3.9.
    /// SendTurnChange destroys it when that side's turn ends.
    /// </summary>
    private void PeepAction()
    {
        getpeep = 0;

        //相手のいるマスの点数を表示
        if (TURN == 1)
        {
            peepicon[0] = (GameObject)Instantiate(effects[0], new Vector3(2.1f, 2.45f, 0), Quaternion.identity);
            peepicon[0].transform.FindChild("Text").gameObject.GetComponent<Text>().text = "+" + hp[unitposi[1] - 1];
        }
        else if (TURN == 2)
        {
            peepicon[1] = (GameObject)Instantiate(effects[0], new Vector3(2.1f, 3.9f, 0), Quaternion.identity);
            peepicon[1].transform.FindChild("Text").gameObject.GetComponent<Text>().text = "+" + hp[unitposi[0] - 1];
        }
    }

    /// <summary>
    /// Sent to all so both clients flag the acting side the same way.
    /// </summary>
    private void InvincibleButton()
    {
        photonView.RPC("SendIB", PhotonTargets.All);
    }

    /// <summary>
    /// The acting side's skill stays on until its next turn starts, and the button is not offered
    /// to it again this match.
    /// </summary>
    [PunRPC]
    private void SendIB()
    {
        invmode[TURN - 1] = true;

        if (TURN == 1)
        {
            invused[0] = true;
        }
        else if(TURN == 2)
        {
            invused[1] = true;
        }

        //ボタン消す
        invbutton.transform.localPosition = new Vector3(0.0f, -200.0f, 0.0f);
    }

    //ユニットの今選択できる場所を明るくする
    private void UnitBright(int unit)
    {
        // For unit, tints the tile it left (unitposi_a); for every other unit, tints its current
        // tile.
        for (int i = 0; i < unitcount; i++)
        {
            if (i == unit)
            {
                hexs[unitposi_a[unit] - 1].GetComponent<SpriteRenderer>().color = new Color(1.0f, 0.75f, 0.75f);
            }
            else
            {
                hexs[unitposi[i] - 1].GetComponent<SpriteRenderer>().color = new Color(1.0f, 0.75f, 0.75f);
            }
        }
    }

    //デバック用の戻るボタン
    private void DebugModoruButton()
    {
        Sound.PlaySe("tap", -1);

        PhotonNetwork.Disconnect();

        SceneManager.LoadScene("ModeSelect");
    }

    // Update is called once per frame
    void Update()
    {
        // In MODE 1 the CPU acts while TURN is 2: cpuround2 starts CPUAction2 once for round 2's
        // opening turn, otherwise cm lets CPUAction start once per CPU turn until TurnChangeEvent
        // raises cm again.
        if (ModeSelect.MODE == 1)
        {
            //CPUターンの呼び出し
            if (TURN == 2 && cpuround2)
            {
                cm = false;
                cpu1.StartCoroutine("CPUAction2", 1);
                cpuround2 = false;
            }
            else if (TURN == 2 && cm == true)
            {
                cpu1.StartCoroutine("CPUAction", 1);
                cm = false;
            }
        }

        if (ModeSelect.MODE == 3)
        {
            // After a warp sync in MODE 3, the acting client repaints its move area from its new
            // tile.
            if (movemode == true && isRPC)
            {
                if ((TURN == 1 && PhotonNetwork.isMasterClient) || (TURN == 2 && !PhotonNetwork.isMasterClient))
                {
                    //同期完了時に対象エリアの色を更新
                    for (int i = 0; i < hexs.Length; i++)
                    {
                        hexs[i].GetComponent<SpriteRenderer>().color = Color.white;
                    }
                    AreaDisplay(unitposi[TURN - 1]);

                    isRPC = false;
                }
            }
        }

        //得点を表示
        PointDisplay();
        
        // A click first checks whether a closing note, 1 to 4, sits at the origin and if so leaves
        // the scene. Otherwise the point is tested against enabled 2D colliders: bg cancels, and
        // any other hit goes to AreaDicide in move mode or SearchDicide in search mode, which
        // ignore objects that are not valid tiles.
        if (Input.GetMouseButtonDown(0))
        {
            //対戦が終了したときはタップで自動で戻る
            if (Notes[1].transform.position == new Vector3(0, 0, 0) || Notes[2].transform.position == new Vector3(0, 0, 0)
                || Notes[3].transform.position == new Vector3(0, 0, 0) || Notes[4].transform.position == new Vector3(0, 0, 0))
            {
                ModoruButton();
            }
            else
            {
                //マウスポジションから見えない壁にコライダーを与えレイキャスト
                Vector3 clickPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                Collider2D c2d = Physics2D.OverlapPoint((Vector2)clickPosition);
                if (c2d)
                {
                    //レイキャストで選択されたオブジェクト
                    GameObject result = c2d.transform.gameObject;

                    //BGボタンを押したとき
                    if (result == bg)
                    {
                        CancelOff();
                    }

                    //移動エリアを押したとき
                    else if (movemode)
                    {
                        AreaDicide(result);
                    }

                    //探すエリアを押したとき
                    else if (searchmode)
                    {
                        SearchDicide(result);
                    }
                }

            }
        }
    }
}
