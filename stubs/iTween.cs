// Stands in for iTween, the tweening library: after delay + time the object holds its end value, and oncomplete is
// sent to its target (with oncompleteparams); nothing is sent for an object destroyed meanwhile.
using System;
using System.Collections;
using UnityEngine;

public static class iTween
{
    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable();
        for (int i = 0; i < args.Length; i += 2)
        {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        MoveTo(target, Hash("position", position, "time", time));
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Tween(target, args, () =>
        {
            if (args["islocal"] is true) target.transform.localPosition = (Vector3)args["position"];
            else target.transform.position = (Vector3)args["position"];
        });
    }

    public static void MoveBy(GameObject target, Hashtable args)
    {
        // Here and in RotateTo only x and y are read, and z is left as it was or set to zero,
        // unlike iTween, which also takes z.
        Tween(target, args, () => target.transform.localPosition += new Vector3(Value(args, "x", 0), Value(args, "y", 0), 0));
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        Tween(target, args, () => target.transform.localRotation = Quaternion.Euler(Value(args, "x", 0), Value(args, "y", 0), 0));
    }

    static float Value(Hashtable args, string key, float otherwise)
    {
        return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : otherwise;
    }

    static void Tween(GameObject target, Hashtable args, Action end)
    {
        Engine.Schedule(Value(args, "delay", 0) + Value(args, "time", 1), target, () =>
        {
            end();
            if (args.ContainsKey("oncomplete"))
            {
                GameObject receiver = args.ContainsKey("oncompletetarget") ? (GameObject)args["oncompletetarget"] : target;
                receiver.SendMessage((string)args["oncomplete"], args["oncompleteparams"]);
            }
        });
    }
}
