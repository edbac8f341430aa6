// The player's command line: Player [--scene NAME] [--platform NAME] [--build N] [--frames N] [step ...]
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = "IntroScene";
        int frames = 150, build = 0;
        var platform = RuntimePlatform.LinuxEditor;
        var steps = new System.Collections.Generic.List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--scene": scene = args[++i]; break;
                case "--build": build = int.Parse(args[++i]); break;
                case "--frames": frames = int.Parse(args[++i]); break;
                case "--platform": platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[++i]); break;
                default: steps.Add(args[i]); break;
            }
        }
        Host.Echo = true;
        NovelServer.GameServer.Start();
        Host.Start(scene);
        Application.platform = platform;
        // The build number that the store build carries (Unity's bundle version code).
        BuildVersionManager.Instance._androidBuildVersion = BuildVersionManager.Instance._iosBuildVersion = build;
        try
        {
            foreach (var step in steps)
            {
                Console.WriteLine("> " + step);
                Host.Do(step);
            }
            Host.Frames(frames);
        }
        catch (Exception e)
        {
            Console.WriteLine("Step failed: " + e.Message);
            Console.WriteLine(Host.Screen());
            return 1;
        }
        Console.WriteLine(Host.Screen());
        if (!Application.quitRequested) Engine.Quit();
        return 0;
    }
}
