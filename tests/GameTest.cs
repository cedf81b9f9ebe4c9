/*
 * Gives every test class a common start. The constructor points the Kii store and PlayerPrefs
 * files into a new temporary folder, clears the logged-in Kii user, the ModeSelect statics and the
 * Photon connection, seeds Random with 1 and registers the scenes. The helpers then load a scene,
 * read UI text and reach a component or field by reflection. Parallel runs are turned off because
 * these statics and environment variables are shared across the whole process.
 */
using System;
using System.IO;
using System.Reflection;
using KiiCorp.Cloud.Storage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts as a fresh host would: its own PlayerPrefs and Kii store files, no one logged in, no mode chosen.</summary>
public abstract class GameTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and store files.
    /// </summary>
    protected readonly string dir = Directory.CreateTempSubdirectory().FullName;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("KII_STORE", Path.Combine(dir, "kii-store.json"));
        Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(dir, "playerprefs.json"));
        typeof(KiiUser).GetProperty("CurrentUser").SetValue(null, null);
        ModeSelect.MODE = ModeSelect.GameCount = ModeSelect.WinCount = 0;
        ModeSelect.Name = null;
        PhotonNetwork.Disconnect();
        UnityEngine.Random.InitState(1);
        Scenes.Register();
    }

    protected void Load(string scene)
    {
        Engine.LoadNow(scene);
        Host.Run("wait 0.1");
    }

    protected static string Text(string path)
    {
        return GameObject.Find(path).GetComponent<Text>().text;
    }

    protected static T Controller<T>()
    {
        return GameObject.Find("Controller").GetComponent<T>();
    }

    protected static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }
}
