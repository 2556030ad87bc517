using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The host's part of the start: makes the loadScreen scene's root object and runs the frame
    /// loop for the seconds given (default 20), printing the log, each scene change and, at the
    /// end, the signed-in user.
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

            var wizard = new GameObject("AdventureFrameworkGrandWizard").AddComponent<AdventureFrameworkGrandWizard>();
            EngineHost.Run(seconds);

            UserDetails user = wizard.user;
            Console.WriteLine("== signed in: {0}, user {1}: {2} coins, {3} flower dust, {4} lives, level {5}; scene {6}",
                wizard.IsAuthenticated, user.UserId, user.Coins, user.FlowerDust, user.CurrentLives, user.CurrentLevel, Application.loadedLevelName);
        }
    }
}
