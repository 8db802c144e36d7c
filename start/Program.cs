using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Stubs;
using UnityEngine.SceneManagement;

/// <summary>
/// The program: boots the game headless, prints the App's log, and runs the engine loop until the
/// game quits, or for the seconds of game time given as its one argument.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Host.Echo = true;
        Boot.Start();
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Scene loaded: " + scene.name);
        if (args.Length > 0)
        {
            Host.RunSeconds(float.Parse(args[0], CultureInfo.InvariantCulture));
            return 0;
        }
        var clock = Stopwatch.StartNew();
        for (var frame = 1; !Host.QuitRequested; frame++)
        {
            Host.Frame();
            var wait = frame * Host.FrameStep - clock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }
        return 0;
    }
}
