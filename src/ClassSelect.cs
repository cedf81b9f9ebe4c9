/*
 * Records a class choice for each unit in turn, then loads the Game scene after two choices in
 * mode 1 or four in mode 2.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Random = UnityEngine.Random;

public class ClassSelect: MonoBehaviour
{
    /// <summary>
    /// Static so the chosen classes survive the scene load; four slots cover mode 2.
    /// </summary>
    public static int [] CLASS = new int[4];
    int nowselectunit;

    void Start()
    {
        TextDisplay();
    }

    void TextDisplay()
    {
        GameObject.Find("Canvas/Text").GetComponent<Text>().text = "ユニット"+(nowselectunit+1)+"のクラスを決めてください";
    }

    public void ClassButton(int c)
    {
        CLASS[nowselectunit] = c;
        // Advanced before the count check, so the check sees how many choices are already made.
        nowselectunit++;
        if(ModeSelect.MODE==1)
        {
            if(nowselectunit==2)SceneManager.LoadScene("Game");
            else TextDisplay();
        }
        else if(ModeSelect.MODE==2)
        {
            if(nowselectunit==4)SceneManager.LoadScene("Game");
            else TextDisplay();
        }
    }


    void Update()
    {

    }
}
