using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The host's part of the start: makes the loadScreen scene's root object and runs the frame
    /// loop for the seconds given (default 20), printing the log and each scene change.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 20f;
            EngineHost.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-player-data"));
            EngineHost.LogHandler = Console.WriteLine;
            EngineHost.LevelLoaded += scene => Console.WriteLine("== scene loaded: " + scene);
            EngineHost.SetLoadedLevel("loadScreen");

            new GameObject("AdventureFrameworkGrandWizard").AddComponent<AdventureFrameworkGrandWizard>();
            EngineHost.Run(seconds);
        }
    }
}
