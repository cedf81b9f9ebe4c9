// The start: does the engine's part of running the game. It registers the scenes (Scenes.cs), loads ModeSelect
// (or the scene named on the command line), runs frames in real time and reads typed commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Seconds still to run for the last `wait` command. Step takes each frame's time off it. While
    /// it is above zero, Main starts no new command and Run keeps stepping.
    /// </summary>
    static double waitLeft;

    public static void Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        Scenes.Register();
        Engine.LoadNow(args.Length > 0 ? args[0] : "ModeSelect");
        // Console input is read on a background thread and handed over through this collection, so
        // every command runs on the main thread between frames. When input ends, quit is queued,
        // which ends the loop.
        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true }.Start();
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (!Application.quit)
        {
            // Each frame gets the real time since the last one, which is at least the 15 ms slept.
            Thread.Sleep(15);
            double now = clock.Elapsed.TotalSeconds;
            Step((float)(now - last));
            last = now;
            // At most one command starts per frame, and none starts while a wait is running.
            if (waitLeft <= 0 && lines.TryTake(out string command)) Do(command);
        }
    }

    /// <summary>Runs commands one a line, with time advanced at once: at least one frame for each, and a wait's frames.</summary>
    public static void Run(string commands)
    {
        foreach (string line in commands.Split('\n'))
        {
            Do(line.Trim());
            // Every line gets one 0.02 s step even if it set no wait. A line of wait 0.1 runs six
            // steps, because five float steps of 0.02 leave a sliver above zero.
            do Step(0.02f); while (waitLeft > 0);
        }
    }

    static void Step(float deltaTime)
    {
        Engine.Frame(deltaTime);
        waitLeft -= deltaTime;
    }

    public static void Do(string line)
    {
        // The line splits into at most three words, so the third keeps its spaces: type NameField0
        // red fox sets the text to red fox.
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string arg = words.Length > 1 ? words[1] : null;
        // A failing command, such as a bad number or an unknown object or type, is reported and
        // the host keeps running.
        try
        {
            Command(line, words, arg);
        }
        catch (Exception e)
        {
            Console.WriteLine("can't do " + line + ": " + e.Message);
        }
    }

    static void Command(string line, string[] words, string arg)
    {
        switch (words[0])
        {
            case "press":
                Button button = Engine.objects.Where(o => o.name == arg).Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b != null);
                if (button == null || !button.Press()) Console.WriteLine("can't press " + arg);
                break;
            case "tap":
                // One argument is a tile number counted from 1, as show prints it. Two arguments
                // are world coordinates.
                if (words.Length == 2) Scenes.TapTile(int.Parse(arg));
                else Input.Tap(float.Parse(arg), float.Parse(words[2]));
                break;
            case "type":
                GameObject.Find(arg).GetComponent<InputField>().text = words.Length > 2 ? words[2] : string.Empty;
                break;
            case "key":
                Input.Key(Enum.Parse<KeyCode>(arg));
                break;
            case "gui":
                // The whole rest of the line becomes the caption, spaces included.
                Engine.pressedCaption = line.Substring(4).Trim();
                break;
            case "add":
                Scenes.Add(arg, words.Length > 2 ? words[2] : null);
                break;
            case "scene":
                Engine.LoadScene(arg);
                break;
            case "wait":
                waitLeft = double.Parse(arg);
                break;
            case "show":
                Console.Write(Scenes.Show());
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
    }
}
