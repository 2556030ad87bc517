using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The host's part of the start: makes the loadScreen scene's root object (again whenever the
    /// scene loads again) and runs the frame loop for the seconds given (default 20), printing the
    /// log, each scene change and, at the end, the signed-in user.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 20f;
            EngineHost.SetDataFolder(Path.Combine(Path.GetTempPath(), "game-player-data"));
            EngineHost.LogHandler = Console.WriteLine;
            EngineHost.LevelLoaded += scene =>
            {
                Console.WriteLine("== scene loaded: " + scene);
                // Loaded again (signed out), the scene makes its root object again.
                if (scene == "loadScreen")
                {
                    new GameObject("AdventureFrameworkGrandWizard").AddComponent<AdventureFrameworkGrandWizard>();
                }
            };
            EngineHost.SetLoadedLevel("loadScreen");

            new GameObject("AdventureFrameworkGrandWizard").AddComponent<AdventureFrameworkGrandWizard>();
            EngineHost.Run(seconds);

            AdventureFrameworkGrandWizard wizard = AdventureFrameworkGrandWizard.Instance;
            UserDetails user = wizard.user;
            Console.WriteLine("== signed in: {0}, user {1}: {2} coins, {3} flower dust, {4} lives, level {5}; scene {6}",
                wizard.IsAuthenticated, user.UserId, user.Coins, user.FlowerDust, user.CurrentLives, user.CurrentLevel, Application.loadedLevelName);
        }
    }
}
