using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Backend;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Game
{
    /// <summary>
    /// Runs the game as the Player joins it: the server stand-in in-process (started once), and for
    /// each test a fresh engine and data folder, so a new device id signs in as a new player.
    /// </summary>
    public static class GameHost
    {
        private static readonly HttpClient client = new HttpClient();
        private static GameServer server;

        /// <summary>The Debug lines of the current test.</summary>
        public static readonly List<string> Log = new List<string>();

        public static GameServer Server
        {
            get
            {
                if (server == null)
                {
                    server = new GameServer(GameServer.PortFromSettings());
                    try
                    {
                        server.Start();
                    }
                    catch (System.Net.HttpListenerException)
                    {
                        // Another test run on this machine serves the port: its stand-in answers the same.
                    }
                }
                return server;
            }
        }

        /// <summary>A fresh engine in the loadScreen scene with an empty data folder, or the given one (a restart).</summary>
        public static void Fresh(string dataFolder = null)
        {
            EngineHost.Reset();
            // The wizard subscribes these in Awake and, in the game, lives as long as the process: a
            // new test's wizard starts with them empty, as a new process would.
            foreach (FieldInfo field in typeof(FacebookWrapper).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                {
                    field.SetValue(null, null);
                }
            }
            EngineHost.SetDataFolder(dataFolder ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString()));
            Log.Clear();
            EngineHost.LogHandler = line => { lock (Log) { Log.Add(line); } };
            EngineHost.SetLoadedLevel("loadScreen");
            // The game state is a static too: a new test starts with its default, as a new process would.
            GameStateContainer.currentState = default(GameState);
        }

        /// <summary>Fresh, then the loadScreen scene's root object, as the Player makes it.</summary>
        public static AdventureFrameworkGrandWizard Start(string dataFolder = null)
        {
            Server.ToString();
            Fresh(dataFolder);
            return new GameObject("AdventureFrameworkGrandWizard").AddComponent<AdventureFrameworkGrandWizard>();
        }

        /// <summary>Start, then frames until the player is signed in, the user info is filled and the level results are loaded.</summary>
        public static AdventureFrameworkGrandWizard SignIn()
        {
            AdventureFrameworkGrandWizard wizard = Start();
            Assert.True(RunUntil(() => wizard.IsAuthenticated && wizard.user.UserId > 0 && !LevelService.Loading), "sign-in did not finish");
            return wizard;
        }

        public static bool RunUntil(Func<bool> done, float seconds = 10)
        {
            return EngineHost.RunUntil(done, seconds);
        }

        /// <summary>The server's reply to a route the game calls with only the signed-in player's token.</summary>
        public static JObject ServerReply(string path)
        {
            string body = new JObject { ["Token"] = AdventureFrameworkGrandWizard.Instance.AuthToken }.ToString();
            HttpResponseMessage reply = client.PostAsync(AdventureFrameworkGrandWizard.Endpoint + path, new StringContent(body, Encoding.UTF8, "application/json")).Result;
            return JObject.Parse(reply.Content.ReadAsStringAsync().Result);
        }

        /// <summary>A new object under parent (a root object when parent is null), as a scene holds it.</summary>
        public static GameObject Child(GameObject parent, string name, bool active = true)
        {
            GameObject g = new GameObject(name);
            g.transform.parent = parent != null ? parent.transform : null;
            g.SetActive(active);
            return g;
        }
    }
}
