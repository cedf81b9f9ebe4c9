/*
 * Signs the player into Kii at startup and fills ModeSelect's static profile fields. Start reuses
 * credentials stored in PlayerPrefs or creates random ones, then tries to register them. A
 * successful registration is treated as a new player (log in, create a data object), a failed one
 * as a returning player (log in, load data). Each path reports LoadComplete or LoadFailure to
 * ModeSelect and, on failure, calls OfflineMode two seconds later. saveKiiData and
 * Call_CreateRanking work on the same appBasicData bucket.
 */
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using System;
using System.Security.Cryptography;
using KiiCorp.Cloud.Storage;
using UnityEngine.SceneManagement;

using Random = UnityEngine.Random;

public class KiiManage : MonoBehaviour
{
    /// <summary>
    /// Ten-character user name and six-character password, either restored from PlayerPrefs or
    /// produced by randomCodeGenerate.
    /// </summary>
    string kiiUserName;
    string KiiPassWord;
    ModeSelect ms;
    void Start()
    {
        ms = GameObject.Find("Controller").GetComponent<ModeSelect>();
        if(PlayerPrefs.HasKey("userID"))
        {
            kiiUserName = PlayerPrefs.GetString("userID");
            KiiPassWord = PlayerPrefs.GetString("userPW");
        }
        else
        {
            kiiUserName = randomCodeGenerate(10);
            KiiPassWord = randomCodeGenerate(6);
        }
        // Registering already-stored credentials fails, which routes returning players to the load
        // branch; any other registration failure lands there too.
        bool createFlag = RegistUser(kiiUserName,KiiPassWord);
        if(createFlag)
        {
            Debug.Log("create new data");
            bool loginflag = loginUser(kiiUserName, KiiPassWord);
            if(loginflag)
            {
                bool dataInitialize = kiiDataInitialize();
                // One retry before giving up.
                if(!dataInitialize)dataInitialize = kiiDataInitialize();
                if(!dataInitialize)
                {
                    ms.LoadFailure();
                    // Invoke finds SetOfflineButton by name and runs it after two seconds.
                    Invoke("SetOfflineButton",2.0f);
                }
                if(dataInitialize)
                {
                    // Credentials are saved only once the data object exists, so a failed first
                    // run generates fresh ones next time.
                    PlayerPrefs.SetString("userID", kiiUserName);
                    PlayerPrefs.SetString("userPW", KiiPassWord);
                    ms.LoadComplete();
                }
            }
            else
            {
                ms.LoadFailure();
                Invoke("SetOfflineButton",2.0f);
            }
        }
        else
        {
            Debug.Log("loading sever data");
            bool loginflag = loginUser(kiiUserName, KiiPassWord);
            if(loginflag)
            {
                bool dataload = loadKiiData();
                // One retry of the query before giving up.
                if(!dataload)dataload = loadKiiData();
                if(!dataload)
                {
                    ms.LoadFailure();
                    Invoke("SetOfflineButton",2.0f);
                }
                if(dataload)
                {
                    ms.LoadComplete();
                }
            }
            else
            {
                ms.LoadFailure();
                Invoke("SetOfflineButton",2.0f);
            }
        }
    }

    void ReLoad()
    {
        SceneManager.LoadScene("ModeSelect");
    }

    void SetOfflineButton()
    {
        ms.OfflineMode();
    }

    /// <summary>
    /// Returns false instead of throwing, logging the exception with the user name.
    /// </summary>
    public bool loginUser(string userName,string password)
    {
        try
        {
            KiiUser.LogIn(userName, password);
            Debug.Log("succese user login : " + userName);
        }
        catch(Exception e)
        {
            Debug.LogError("failed user login : " + userName + " : " + e);
            return false;
        }
        return true;
    }

    public bool RegistUser(string userName , string password)
    {
        // Invalid names or passwords are rejected before any network call and reported as a failed
        // registration.
        if(!KiiUser.IsValidUserName(userName) || !KiiUser.IsValidPassword(password))
        {
            Debug.Log("Failed user regist : " + userName + " : " );
            return false;
        }
        KiiUser.Builder builder = KiiUser.BuilderWithName(userName);
        KiiUser user = builder.Build();
        try
        {
            user.Register(password);
            Debug.Log("Succese user regist : " + userName);
        }
        catch(Exception e)
        {
            Debug.Log("Failed user regist : " + userName + " : " + e);
            return false;
        }
        return true;
    }

	/// <summary>
	/// Fills three parallel arrays of UI objects with the top ten players by wincount. The query is
	/// asynchronous, so the texts change when the callback runs; on error nothing is updated. Each
	/// array needs an element for every returned result, up to ten.
	/// </summary>
	public static void Call_CreateRanking(GameObject[] Name,GameObject[] Win,GameObject[] Game)
	{
        KiiBucket bucket = Kii.Bucket("appBasicData");
        KiiQuery query = new KiiQuery();
        query.SortByDesc("wincount");
        query.Limit = 10;
        bucket.Query(query, delegate(KiiQueryResult<KiiObject> result, Exception e)
        {
            if(e != null)
            {
                Debug.Log("error" + e);
                return;
            }
            
            var i = 0;
            foreach(var btObj in result){
                Name[i].GetComponent<Text>().text = btObj.GetString("playername");
                Win[i].GetComponent<Text>().text = btObj.GetString("wincount");
                Game[i].GetComponent<Text>().text = btObj.GetString("gamecount");
                i++;
                
                string name = btObj.GetString("playername");
                Debug.Log("name:" +name);
                // These typed reads only feed the log lines.
                int win = btObj.GetInt("wincount");
                Debug.Log("win:" + win);
                int game = btObj.GetInt("gamecount");
                Debug.Log("game:" + game);
            }
        
        });
	}
    /// <summary>
    /// Creates an object with zero counts and an empty name right after login; loadKiiData and
    /// saveKiiData later find it by its _owner field matching the current user.
    /// </summary>
    bool kiiDataInitialize()
    {
        KiiBucket bucket = Kii.Bucket("appBasicData");
        KiiObject obj = bucket.NewKiiObject();
        obj["gamecount"] = 0;
        obj["wincount"] = 0;
        obj["playername"] = string.Empty;
        try
        {
            obj.Save();
        }
        catch(Exception e)
        {
            Debug.LogError(e);
            return false;
        }
        return true;
    }

    bool loadKiiData()
    {
        string currentUserID = KiiUser.CurrentUser.ID;
        // If several objects match, the last one's values win; if none match, the statics keep
        // their values and the method still returns true.
        KiiQuery query = new KiiQuery(KiiClause.Equals("_owner", currentUserID));
        try
        {
            KiiQueryResult<KiiObject> result = Kii.Bucket("appBasicData").Query(query);
            foreach(KiiObject obj in result)
            {
                // Each cast throws if the field is missing or of another type, which is caught and
                // reported as false.
                ModeSelect.GameCount = (int)obj["gamecount"];
                ModeSelect.WinCount = (int)obj["wincount"];
                ModeSelect.Name = (string)obj["playername"];
            }
        }
        catch(System.Exception e)
        {
            Debug.Log(e);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Writes the static profile into every object owned by the current user, saving each; any
    /// exception, including one from reading the current user, stops the loop and returns false.
    /// </summary>
    public static bool saveKiiData()
    {
        try
        {
            string currentUserID = KiiUser.CurrentUser.ID;
            KiiQuery query = new KiiQuery(KiiClause.Equals("_owner", currentUserID));
            KiiQueryResult<KiiObject> result = Kii.Bucket("appBasicData").Query(query);
            foreach(KiiObject obj in result)
            {
                obj["gamecount"] = ModeSelect.GameCount;
                obj["wincount"] = ModeSelect.WinCount;
                obj["playername"] = ModeSelect.Name;
                obj.Save();
            }
        }
        catch(System.Exception e)
        {
            Debug.Log(e);
            return false;
        }
        return true;
    }

    string randomCodeGenerate(int codeLength)
    {
        var characters = "0123456789abcdefghijklmnopqrstuvwxyz";
        var result = "";
        // Rejection sampling: with 36 characters, 256 % 36 is 4, so limit is 252, which is 7 × 36.
        // Bytes 252 to 255 are redrawn, leaving each character exactly seven byte values and equal
        // odds.
        var limit = 256 - (256 % characters.Length);
        var buffer = new byte[1];
        using (var rng = RandomNumberGenerator.Create())
        {
            for (var i = 0; i < codeLength; i++) {
                do { rng.GetBytes(buffer); } while (buffer[0] >= limit);
                var index = buffer[0] % characters.Length;
                result += characters.Substring(index, 1);
            }
        }
        return result;
    }

    void Update()
    {

    }
}
