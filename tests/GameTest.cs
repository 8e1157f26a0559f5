using System;
using System.Collections.Generic;
using System.IO;
using R2API.Networking;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

// The tiers are singletons: the plug-in loads once per test process, and the tests share it one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EclipseExtended.Tests
{
    /// <summary>The plug-in, created as the mod loader creates it, and the game started around it.</summary>
    static class Plugin
    {
        /// <summary>What the plug-in logged while it loaded.</summary>
        internal static readonly string LoadLog;
        internal static readonly EliteDef Poison = Elite("Poison"), Haunted = Elite("Haunted");
        internal static readonly CombatDirector.EliteTierDef BasicTier, PostLoopTier;

        static Plugin()
        {
            // The game's elites and elite tiers, which the game's CombatDirector init finds.
            RoR2Content.Elites.Lightning = Elite("Lightning");
            RoR2Content.Elites.Ice = Elite("Ice");
            RoR2Content.Elites.Fire = Elite("Fire");
            DLC1Content.Elites.Earth = Elite("Earth");
            RoR2Content.Elites.Poison = Poison;
            RoR2Content.Elites.Haunted = Haunted;
            EliteDef[] basic = { RoR2Content.Elites.Lightning, RoR2Content.Elites.Ice, RoR2Content.Elites.Fire, DLC1Content.Elites.Earth };
            EliteCatalog.eliteDefs = new[] { basic[0], basic[1], basic[2], basic[3], Poison, Haunted };
            BasicTier = new CombatDirector.EliteTierDef { eliteTypes = basic, costMultiplier = CombatDirector.baseEliteCostMultiplier };
            PostLoopTier = new CombatDirector.EliteTierDef { eliteTypes = new[] { Poison, Haunted }, costMultiplier = CombatDirector.baseEliteCostMultiplier * 6f };
            CombatDirector.eliteTiers = new[] { BasicTier, PostLoopTier };

            LoadLog = CaptureLog(() => new GameObject("BepInEx_Manager").AddComponent<Main>());
            RoR2Application.StartUp();
        }

        static EliteDef Elite(string name)
        {
            var elite = ScriptableObject.CreateInstance<EliteDef>();
            elite.name = name;
            elite.damageBoostCoefficient = 6f;
            elite.healthBoostCoefficient = 18f;
            return elite;
        }

        internal static void Load() { }

        internal static string CaptureLog(Action action)
        {
            TextWriter console = System.Console.Out;
            var log = new StringWriter();
            System.Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(console);
            }
            return log.ToString();
        }
    }

    /// <summary>Each test plays the game's part on the server, in a scene of its own that goes when it ends.</summary>
    public abstract class GameTest : IDisposable
    {
        readonly List<Scene> scenes = new List<Scene>();

        protected GameTest()
        {
            Plugin.Load();
            NetworkServer.active = true;
            RoR2Application.isInMultiPlayer = false;
            NetworkingAPI.DeliverWaitingMessages();
            Activate("test");
        }

        protected static DifficultyIndex Eclipse(int level) => (DifficultyIndex)(level + 2);

        /// <summary>A new scene holding the roots, made the active one.</summary>
        protected Scene Activate(string name, params GameObject[] roots)
        {
            Scene scene = SceneManager.CreateScene(name);
            foreach (GameObject root in roots) SceneManager.MoveGameObjectToScene(root, scene);
            scenes.Add(scene);
            SceneManager.SetActiveScene(scene);
            return scene;
        }

        protected static Run StartRun(DifficultyIndex difficulty)
        {
            Run run = new GameObject("Run").AddComponent<Run>();
            run.selectedDifficulty = difficulty;
            run.Start();
            return run;
        }

        protected static void EndRun() => UnityEngine.Object.Destroy(Run.instance.gameObject);

        /// <summary>A child object under the parent, along the '/' separated path.</summary>
        protected static Transform Child(Transform parent, string path, params Type[] components)
        {
            foreach (string name in path.Split('/'))
            {
                Transform child = parent.Find(name);
                if (!child)
                {
                    child = new GameObject(name, components).transform;
                    child.SetParent(parent);
                }
                parent = child;
            }
            return parent;
        }

        public void Dispose()
        {
            foreach (Scene scene in scenes)
                foreach (GameObject root in scene.GetRootGameObjects()) UnityEngine.Object.Destroy(root);
            NetworkServer.active = true;
        }
    }
}
