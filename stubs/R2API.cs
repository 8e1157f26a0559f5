// Stand-in for the R2API library (namespaces R2API, R2API.Utils, R2API.Networking): a small working replacement of what the plug-in calls; it is not R2API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public static class R2API
    {
        public const string PluginGUID = "r2api";
    }

    public static class LanguageAPI
    {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        static readonly List<LanguageOverlay> overlays = new List<LanguageOverlay>();

        public static void Add(string key, string value) => strings[key] = value;

        /// <summary>A string that wins over the token's own until removed: in one language, or in all where none is named.</summary>
        public static LanguageOverlay AddOverlay(string key, string value, string language = null)
        {
            var overlay = new LanguageOverlay(key, value, language);
            overlays.Add(overlay);
            return overlay;
        }

        internal static string Find(string key, string language) =>
            overlays.LastOrDefault(o => o.key == key && (o.language == null || o.language == language))?.value ?? (strings.TryGetValue(key, out string value) ? value : null);

        public class LanguageOverlay
        {
            internal readonly string key;
            internal readonly string value;
            internal readonly string language;

            internal LanguageOverlay(string key, string value, string language)
            {
                this.key = key;
                this.value = value;
                this.language = language;
            }

            public void Remove() => overlays.Remove(this);
        }
    }

    public static class PrefabAPI
    {
        /// <summary>A copy of the object that is a prefab: in no scene, so its behaviours wake only in the copies made of it.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork)
        {
            GameObject prefab = GameObject.Clone(g, null, false);
            prefab.name = nameToSet;
            return prefab;
        }
    }

    public static class DifficultyAPI
    {
        public static Dictionary<DifficultyIndex, DifficultyDef> difficultyDefinitions = new Dictionary<DifficultyIndex, DifficultyDef>();

        /// <summary>Its part of the difficulty rule: a choice for each of its difficulties above index 11.</summary>
        internal static void AddChoices(RuleDef ruleDef)
        {
            foreach (DifficultyIndex difficultyIndex in difficultyDefinitions.Keys.Where(i => (int)i > 11).OrderBy(i => i)) ruleDef.AddDifficultyChoice(difficultyIndex);
        }
    }

    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        public class StatHookEventArgs
        {
            public float baseAttackSpeedAdd;
        }

        /// <summary>What the handlers add to a body's stats; CharacterBody.RecalculateStats applies it.</summary>
        internal static StatHookEventArgs Collect(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }
}

namespace R2API.Utils
{
    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        public string[] SubmoduleNames { get; }

        public R2APISubmoduleDependency(params string[] submoduleNames) => SubmoduleNames = submoduleNames;
    }

    /// <summary>The networking submodule's name for R2APISubmoduleDependency; its API is R2API.Networking.NetworkingAPI.</summary>
    public static class NetworkingAPI { }

    public static class CommandHelper
    {
        /// <summary>Registers the calling assembly's [ConCommand] methods with the game console.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddToConsoleWhenReady()
        {
            foreach (MethodInfo method in Assembly.GetCallingAssembly().GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                foreach (ConCommandAttribute command in method.GetCustomAttributes<ConCommandAttribute>())
                    RoR2.Console.RegisterCommand(command.commandName, (Action<ConCommandArgs>)Delegate.CreateDelegate(typeof(Action<ConCommandArgs>), method));
            }
        }
    }
}

namespace R2API.Networking
{
    public enum NetworkDestination { Clients = 1, Server = 2 }

    /// <summary>
    /// Messages between server and clients. A message sent is written into bytes and waits;
    /// the clients get the waiting ones when DeliverWaitingMessages is called.
    /// </summary>
    public static class NetworkingAPI
    {
        static readonly List<Type> messageTypes = new List<Type>();
        static readonly Queue<byte[]> waitingMessages = new Queue<byte[]>();

        public static void RegisterMessageType<TMessage>() where TMessage : INetMessage, new()
        {
            if (!messageTypes.Contains(typeof(TMessage))) messageTypes.Add(typeof(TMessage));
        }

        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            var writer = new NetworkWriter();
            writer.Write(messageTypes.IndexOf(message.GetType()));
            message.Serialize(writer);
            waitingMessages.Enqueue(writer.ToArray());
        }

        /// <summary>Stand-in only: what a client does with the waiting messages when they arrive.</summary>
        public static void DeliverWaitingMessages()
        {
            while (waitingMessages.Count > 0)
            {
                var reader = new NetworkReader(waitingMessages.Dequeue());
                var message = (INetMessage)Activator.CreateInstance(messageTypes[reader.ReadInt32()]);
                message.Deserialize(reader);
                message.OnReceived();
            }
        }
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }
}
