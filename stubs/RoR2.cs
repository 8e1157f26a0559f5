// Stand-in for the game itself (namespace RoR2: difficulties, language, rules, runs, profiles, console, content, start-up): a plain host playing the game's part; it is not the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using R2API;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard, Eclipse1, Eclipse2, Eclipse3, Eclipse4, Eclipse5, Eclipse6, Eclipse7, Eclipse8 }

    public class DifficultyDef
    {
        public float scalingValue;
        public string nameToken;
        public string iconPath;
        public string descriptionToken;
        public Color color;
        public string serverTag;
        public bool countsAsHardMode;
        public bool foundIconSprite;
        public Sprite iconSprite;

        public DifficultyDef(float scalingValue, string nameToken, string iconPath, string descriptionToken, Color color, string serverTag, bool countsAsHardMode)
        {
            this.scalingValue = scalingValue;
            this.nameToken = nameToken;
            this.iconPath = iconPath;
            this.descriptionToken = descriptionToken;
            this.color = color;
            this.serverTag = serverTag;
            this.countsAsHardMode = countsAsHardMode;
        }
    }

    public static class DifficultyCatalog
    {
        public static int standardDifficultyCount = 11;

        /// <summary>The game's own difficulties, Easy to Eclipse 8; Eclipse n's tokens are ECLIPSE_n_NAME and ECLIPSE_n_DESCRIPTION.</summary>
        static readonly DifficultyDef[] builtInDefs = Enumerable.Range(0, 11).Select(i =>
        {
            string token = i < 3 ? "DIFFICULTY_" + ((DifficultyIndex)i).ToString().ToUpperInvariant() : "ECLIPSE_" + (i - 2);
            // Every difficulty here gets the same colour and no icon path or server tag, so
            // iconSprite stays null and foundIconSprite false. The game gives each difficulty an
            // icon and a server tag, and gives Easy and Normal colours of their own.
            return new DifficultyDef(Math.Min(i + 1, 3), token + "_NAME", null, token + "_DESCRIPTION", ColorCatalog.GetColor(ColorCatalog.ColorIndex.HardDifficulty), null, i >= 2);
        }).ToArray();

        /// <summary>The game's own definitions up to Eclipse 8, DifficultyAPI's above them.</summary>
        public static DifficultyDef GetDifficultyDef(DifficultyIndex difficultyIndex) =>
            (int)difficultyIndex < builtInDefs.Length ? builtInDefs[(int)difficultyIndex] : DifficultyAPI.difficultyDefinitions.TryGetValue(difficultyIndex, out DifficultyDef def) ? def : null;
    }

    public static class ColorCatalog
    {
        public enum ColorIndex { HardDifficulty }

        public static Color GetColor(ColorIndex colorIndex) => new Color(0.94f, 0.36f, 0.31f);
    }

    public class Language
    {
        public string name;

        public static Language currentLanguage { get; private set; }
        public static event Action onCurrentLanguageChanged;

        public static void SetCurrentLanguage(string languageName)
        {
            currentLanguage = new Language { name = languageName };
            onCurrentLanguageChanged?.Invoke();
        }

        /// <summary>LanguageAPI's overlay or string for the token; a token with none reads as itself.</summary>
        public static string GetString(string token) => LanguageAPI.Find(token, currentLanguage?.name) ?? token;

        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
    }

    public class RuleChoiceDef
    {
        public string localName;
        public object extraData;
        public bool excludeByDefault;
        public Sprite sprite;
        public string spritePath;
        public string tooltipNameToken;
        public Color tooltipNameColor;
        public string tooltipBodyToken;
        public DifficultyIndex difficultyIndex = DifficultyIndex.Invalid;
        public string serverTag;
    }

    public class RuleDef
    {
        public readonly List<RuleChoiceDef> choices = new List<RuleChoiceDef>();

        /// <summary>The difficulty rule: the game's choices for its own difficulties, then R2API's for DifficultyAPI's.</summary>
        public static RuleDef FromDifficulty() => On.RoR2.RuleDef.Chain_FromDifficulty(() =>
        {
            var ruleDef = new RuleDef();
            for (int i = 0; i <= (int)DifficultyIndex.Eclipse8; i++) ruleDef.AddDifficultyChoice((DifficultyIndex)i);
            DifficultyAPI.AddChoices(ruleDef);
            return ruleDef;
        })();

        public RuleChoiceDef AddChoice(string choiceName, object extraData = null, bool excludeByDefault = false)
        {
            var choice = new RuleChoiceDef { localName = choiceName, extraData = extraData, excludeByDefault = excludeByDefault };
            choices.Add(choice);
            return choice;
        }

        internal void AddDifficultyChoice(DifficultyIndex difficultyIndex)
        {
            DifficultyDef difficultyDef = DifficultyCatalog.GetDifficultyDef(difficultyIndex);
            RuleChoiceDef choice = AddChoice(Language.GetString(difficultyDef.nameToken));
            choice.sprite = difficultyDef.iconSprite;
            choice.tooltipNameToken = difficultyDef.nameToken;
            choice.tooltipNameColor = difficultyDef.color;
            choice.tooltipBodyToken = difficultyDef.descriptionToken;
            choice.difficultyIndex = difficultyIndex;
            choice.serverTag = difficultyDef.serverTag;
        }
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        public static event Action<Run> onRunStartGlobal;
        public static event Action<Run> onRunDestroyGlobal;

        public DifficultyIndex selectedDifficulty { get; set; }
        public int stageClearCount;
        public int loopClearCount;
        public float difficultyCoefficient = 1f;
        public float compensatedDifficultyCoefficient = 1f;
        /// <summary>The ending the run's game over was begun with.</summary>
        public GameEndingDef gameOverEnding;

        public void OnEnable() => instance = this;
        public void Start() => onRunStartGlobal?.Invoke(this);

        public void OnDestroy()
        {
            onRunDestroyGlobal?.Invoke(this);
            if (instance == this) instance = null;
        }

        /// <summary>
        /// This only records the ending, whereas the game's Run also starts its game-over sequence
        /// here.
        /// </summary>
        public void BeginGameOver(GameEndingDef gameEndingDef) => gameOverEnding = gameEndingDef;

        /// <summary>The stand-in has no effects to show.</summary>
        public GameObject GetTeleportEffectPrefab(GameObject bodyObject) => null;
    }

    public class EclipseRun : Run
    {
        public static int maxEclipseLevel = 8;
        public static int minUnlockableEclipseLevel = 2;

        /// <summary>Where everyone goes when the run is over: in single player, back to the eclipse menu.</summary>
        public void HandlePostRunDestination() =>
            On.RoR2.EclipseRun.Chain_HandlePostRunDestination(self => NetworkManager.singleton.ServerChangeScene("eclipseworld"))(this);
    }

    public class GameEndingDef : ScriptableObject { }

    public static class RoR2Content
    {
        public static class GameEndings
        {
            public static GameEndingDef MainEnding = ScriptableObject.CreateInstance<GameEndingDef>();
        }

        public static class Elites
        {
            public static EliteDef Lightning, Ice, Fire, Poison, Haunted;
        }

        public static class Items
        {
            public static ItemDef ExtraLife, Ghost, HealthDecay;
        }

        /// <summary>Makes and registers Eclipse.&lt;survivor&gt;.n for n from minEclipseLevel to maxEclipseLevel.</summary>
        public static UnlockableDef[] CreateEclipseUnlockablesForSurvivor(SurvivorDef survivorDef, int minEclipseLevel, int maxEclipseLevel) =>
            On.RoR2.RoR2Content.Chain_CreateEclipseUnlockablesForSurvivor((survivor, min, max) =>
                Enumerable.Range(min, max - min + 1).Select(n => UnlockableCatalog.Register("Eclipse." + survivor.cachedName + "." + n)).ToArray())(survivorDef, minEclipseLevel, maxEclipseLevel);
    }

    public static class DLC1Content
    {
        public static class Elites
        {
            public static EliteDef Earth;
        }

        public static class Items
        {
            public static ItemDef ExtraLifeVoid;
        }
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
    }

    public static class UnlockableCatalog
    {
        static readonly Dictionary<string, UnlockableDef> unlockableDefs = new Dictionary<string, UnlockableDef>();

        public static UnlockableDef GetUnlockableDef(string name) => unlockableDefs.TryGetValue(name, out UnlockableDef def) ? def : null;

        internal static UnlockableDef Register(string name)
        {
            if (!unlockableDefs.TryGetValue(name, out UnlockableDef def))
            {
                def = ScriptableObject.CreateInstance<UnlockableDef>();
                def.name = def.cachedName = name;
                unlockableDefs[name] = def;
            }
            return def;
        }
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
    }

    public static class SurvivorCatalog
    {
        public static SurvivorDef[] survivorDefs = new SurvivorDef[0];
        public static int survivorCount => survivorDefs.Length;
    }

    public class UserProfile
    {
        public static event Action<UserProfile, UnlockableDef> onUnlockableGranted;

        public string name;
        public bool loggedIn;
        public List<string> achievementsList = new List<string>();
        /// <summary>Set when a save has been asked for.</summary>
        public bool saveRequested;
        readonly List<UnlockableDef> unlockables = new List<UnlockableDef>();

        public bool HasUnlockable(UnlockableDef unlockableDef) => unlockables.Contains(unlockableDef);

        public void GrantUnlockable(UnlockableDef unlockableDef)
        {
            if (HasUnlockable(unlockableDef)) return;
            unlockables.Add(unlockableDef);
            onUnlockableGranted?.Invoke(this, unlockableDef);
        }

        public void RevokeUnlockable(UnlockableDef unlockableDef) =>
            On.RoR2.UserProfile.Chain_RevokeUnlockable((self, def) => self.unlockables.Remove(def))(this, unlockableDef);

        public void OnLogin() => On.RoR2.UserProfile.Chain_OnLogin(self => self.loggedIn = true)(this);

        /// <summary>
        /// This only sets the flag and nothing is written, whereas the game saves the profile soon
        /// after the request.
        /// </summary>
        public void RequestEventualSave() => saveRequested = true;
    }

    public class LocalUser
    {
        public UserProfile userProfile;
    }

    public static class LocalUserManager
    {
        public static readonly List<LocalUser> localUsersList = new List<LocalUser>();

        public static LocalUser GetFirstLocalUser() => localUsersList.FirstOrDefault();
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ConCommandAttribute : Attribute
    {
        public string commandName;
        public string helpText;
    }

    public struct ConCommandArgs
    {
        public List<string> userArgs;

        public string GetArgString(int index) => userArgs[index];
        /// <summary>
        /// A missing or malformed argument throws ArgumentOutOfRangeException or FormatException
        /// here, whereas the game's ConCommandArgs reports it as a console command error.
        /// </summary>
        public int GetArgInt(int index) => int.Parse(userArgs[index], CultureInfo.InvariantCulture);
    }

    /// <summary>The game console: a typed line runs the registered command of that name with the rest of the line as its arguments.</summary>
    public class Console
    {
        static readonly Dictionary<string, Action<ConCommandArgs>> commands = new Dictionary<string, Action<ConCommandArgs>>(StringComparer.OrdinalIgnoreCase);

        internal static void RegisterCommand(string commandName, Action<ConCommandArgs> command) => commands[commandName] = command;

        public static void SubmitCmd(string text)
        {
            string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (commands.TryGetValue(words[0], out Action<ConCommandArgs> command)) command(new ConCommandArgs { userArgs = words.Skip(1).ToList() });
            else System.Console.WriteLine("Command \"" + words[0] + "\" not found.");
        }
    }

    public static class RoR2Application
    {
        public static bool isInMultiPlayer;
        public static Xoroshiro128Plus rng = new Xoroshiro128Plus(0UL);
        public static event Action onFixedUpdate;

        /// <summary>The game's fixed step.</summary>
        public static void FixedUpdate() => onFixedUpdate?.Invoke();

        /// <summary>
        /// What the game does at start-up, as the plug-in sees it: it loads the content packs, runs
        /// the [SystemInitializer] methods and sets the current language.
        /// </summary>
        public static void StartUp(string languageName = "en")
        {
            ContentManager.LoadContent();
            SystemInitializerAttribute.Execute();
            Language.SetCurrentLanguage(languageName);
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class SystemInitializerAttribute : HG.Reflection.SearchableAttribute
    {
        public Type[] dependencies;

        public SystemInitializerAttribute(params Type[] dependencies) => this.dependencies = dependencies;

        /// <summary>Runs each [SystemInitializer] method of the assemblies built against the game.</summary>
        internal static void Execute()
        {
            // The dependencies given to the attribute are ignored, so methods run in the order
            // reflection lists them. The game runs each initializer only after those of the types
            // it names.
            string gameAssembly = typeof(SystemInitializerAttribute).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == gameAssembly)))
            {
                foreach (MethodInfo method in assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                {
                    if (method.IsDefined(typeof(SystemInitializerAttribute))) method.Invoke(null, null);
                }
            }
        }
    }

    public static class LegacyResourcesAPI
    {
        /// <summary>
        /// Any path, even one the game lacks, gives a blank asset named after its file, whereas the
        /// game's loader gives null for a path with no asset.
        /// </summary>
        public static T Load<T>(string path) where T : UnityEngine.Object => BlankAssets.Get<T>(path);
    }

    public enum ItemTag { Any }

    public enum ItemTier { NoTier }

    public class ItemDef : ScriptableObject
    {
        public bool canRemove;
        public string descriptionToken;
        public bool hidden;
        public string loreToken;
        public string nameToken;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public string pickupToken;
        public ItemTag[] tags;
        public ItemTier deprecatedTier;
        public UnlockableDef unlockableDef;
    }

    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public bool isDebuff;
        public BuffIndex buffIndex = BuffIndex.None;
    }

    public class EffectDef { }

    public class EquipmentDef : ScriptableObject { }

    public enum NetworkSoundEventIndex { Invalid = -1 }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        /// <summary>Given when the content is loaded.</summary>
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
    }
}

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public abstract class ContentLoadArgs
    {
        public float progress;

        public void ReportProgress(float newProgress) => progress = newProgress;
    }

    public class LoadStaticContentAsyncArgs : ContentLoadArgs { }

    public class GetContentPackAsyncArgs : ContentLoadArgs
    {
        public ContentPack output;
    }

    public class FinalizeAsyncArgs : ContentLoadArgs { }

    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        readonly List<T> assets = new List<T>();

        public void Add(T[] newAssets) => assets.AddRange(newAssets);
        public IEnumerator<T> GetEnumerator() => assets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<GameObject> networkedObjectPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.itemDefs.Add(src.itemDefs.ToArray());
            dest.buffDefs.Add(src.buffDefs.ToArray());
            dest.effectDefs.Add(src.effectDefs.ToArray());
            dest.networkedObjectPrefabs.Add(src.networkedObjectPrefabs.ToArray());
            dest.networkSoundEventDefs.Add(src.networkSoundEventDefs.ToArray());
        }
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;
        public static readonly List<ContentPack> allLoadedContentPacks = new List<ContentPack>();

        /// <summary>Collects the providers, runs their three steps in turn, then indexes the network sound events.</summary>
        internal static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            providers.ForEach(provider => MonoBehaviour.RunToEnd(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs())));
            foreach (IContentPackProvider provider in providers)
            {
                var args = new GetContentPackAsyncArgs { output = new ContentPack() };
                MonoBehaviour.RunToEnd(provider.GenerateContentPackAsync(args));
                allLoadedContentPacks.Add(args.output);
            }
            providers.ForEach(provider => MonoBehaviour.RunToEnd(provider.FinalizeAsync(new FinalizeAsyncArgs())));
            // Only network sound events get indices here, and each BuffDef keeps BuffIndex.None.
            // The game's catalogs give buffs, items and the rest of the loaded content their
            // indices too.
            int soundIndex = 0;
            foreach (NetworkSoundEventDef soundDef in allLoadedContentPacks.SelectMany(pack => pack.networkSoundEventDefs)) soundDef.index = (NetworkSoundEventIndex)soundIndex++;
        }
    }
}
