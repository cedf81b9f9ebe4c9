/*
 * Drives a computer-controlled unit by replaying the human input sequence on the sibling
 * UnitControl: press a button, then decide a hex. The coroutines pause two seconds between steps
 * and rely on uc having been set in Start before they are started.
 */
using System.Collections;
using UnityEngine;
using ExitGames.Client.Photon;

public class CPU1 : MonoBehaviour
{

    private UnitControl uc;

    void Start()
    {
        uc = this.gameObject.GetComponent<UnitControl>();
        
    }

    /// <summary>
    /// Searches first, then moves only if neither cpugameset nor cpuroundset was raised during the
    /// search and the pause after it.
    /// </summary>
    public IEnumerator CPUAction(int unit)
    {
        yield return new WaitForSeconds(2.0f);

        CPUSearchD(unit);
        yield return new WaitForSeconds(2.0f);

        if (!uc.cpugameset && !uc.cpuroundset)
        {
            CPUMoveD(unit);
        }
        yield return new WaitForSeconds(2.0f);
    }

    public IEnumerator CPUAction2(int unit)
    {
        yield return new WaitForSeconds(2.0f);

        CPUMoveD(unit);

        yield return new WaitForSeconds(2.0f);
        // Set only after the move and its trailing two-second wait have finished.
        uc.cm = true;
    }

    void CPUMoveD(int unit)
    {
        
        uc.MoveButton();
        uc.MoveArea(uc.units[unit]);
        uc.AreaDicide(uc.hexs[uc.RandomAreaDicide(unit)]);
    }

    void CPUMoveD2(int unit)
    {


        // A zero from CheckBlast picks a random hex; any other value lets SelectBlastHex supply
        // the target.
        if (uc.CheckBlast(unit) == 0)
        {


            uc.MoveButton();
            uc.AreaDicide(uc.hexs[uc.RandomAreaDicide(unit)]);
        }
        else
        {
            uc.MoveButton();
            uc.AreaDicide(uc.SelectBlastHex(unit));
        }
    }

    void CPUSearchD(int unit)
    {
        uc.SearchButton();
        uc.SearchDicide(uc.hexs[uc.RandomAreaDicide2(unit)]);
    }

    void Update()
    {

    }




}
