/*
 * Plugin entry point that extends Eclipse beyond its built-in levels. Awake loads the asset
 * bundle, raises the game's eclipse and standard difficulty counts and installs hooks. It then
 * creates one instance per type in customEclipseTiers, numbering them from tier 9 and chaining
 * each to the previous difficulty index. The hooks fill in names and cumulative descriptions when
 * the difficulty rule is built, add a medal row to the eclipse menu and create unlockables for the
 * extra levels. They also mirror custom eclipse unlockables into each profile's achievementsList
 * so they can be restored at login. A console command sets a survivor's eclipse level by granting
 * and revoking those unlockables.
 */
using BepInEx;
using RoR2;
using RoR2.Achievements;
using R2API;
using R2API.Utils;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Decalicious;
using UnityEngine.Rendering.PostProcessing;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using BepInEx.Configuration;
using BepInEx.Logging;
using HG;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using RoR2.ContentManagement;

namespace EclipseExtended {
    [BepInDependency(R2API.R2API.PluginGUID, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.sheen.EclipseMultiplayer", BepInDependency.DependencyFlags.SoftDependency)]

    [BepInPlugin("com.elrizo.EclipseExtended", "EclipseExtended", "1.0.1")]
    [R2APISubmoduleDependency(nameof(LanguageAPI), nameof(PrefabAPI), nameof(DifficultyAPI), nameof(RecalculateStatsAPI), nameof(NetworkingAPI))]
    public class Main : BaseUnityPlugin {
        public static Main instance;
        public static ManualLogSource GroovyLogger;
        public static AssetBundle GroovyAssetBundle;
        public static ConfigFile GroovyConfig;

        /// <summary>
        /// Array order fixes the tier numbers and difficulty order: the first entry becomes tier 9
        /// and the eighth becomes tier 16.
        /// </summary>
        public static Type[] customEclipseTiers = new Type[] {
            typeof(ExtraBossWave), typeof(EarlyElites), typeof(CheapChampions), typeof(BlindOutsideTeleporter), typeof(YouFellOff), typeof(EmptyChests), typeof(EliteAttackSpeed), typeof(NewPermanentDamage)
        };

        /// <summary>
        /// Filled by CustomEclipseTier.Init in the same order as customEclipseTiers.
        /// </summary>
        public static List<CustomEclipseTier> customEclipseTierInstances = new List<CustomEclipseTier>();

        /// <summary>
        /// Content collected during tier setup and registered later through ContentPacks.
        /// </summary>
        internal static List<ItemDef> itemDefContent = new List<ItemDef>();
        internal static List<BuffDef> buffDefContent = new List<BuffDef>();
        internal static List<EffectDef> effectDefContent = new List<EffectDef>();
        internal static List<GameObject> networkedObjectContent = new List<GameObject>();
        internal static List<NetworkSoundEventDef> networkSoundEventDefContent = new List<NetworkSoundEventDef>();

        public void Awake() {
            instance = this;
            GroovyLogger = Logger;
            GroovyConfig = Config;
            // The bundle is expected next to the plugin DLL; its path is the DLL path with the
            // file name swapped.
            GroovyAssetBundle = AssetBundle.LoadFromFile(
                System.Reflection.Assembly.GetExecutingAssembly().Location.Replace("EclipseExtended.dll", "eclipseextendedassets")
            );
            Eclipse8Patch.Init();

            BrotherHealthIncrease.Init();

            // Raised by the number of custom tiers (eight here). This also sets the cap shown in
            // the description below and the one used by the console command.
            EclipseRun.maxEclipseLevel += customEclipseTiers.Length;

            // standardDifficultyCount decides excludeByDefault in RuleDef_FromDifficulty. It is
            // raised by the tier count only when it is already at least 11.
            if (DifficultyCatalog.standardDifficultyCount >= 11) {
                DifficultyCatalog.standardDifficultyCount += customEclipseTiers.Length;
            }

            LanguageAPI.Add("ECLIPSE_GAMEMODE_DESCRIPTION", "<style=cIsUtility>Eclipse</style> is a gamemode that adds stacking challenge modifiers to your run.\n\nEach time you <style=cIsUtility>beat the game</style>, your Eclipse level <style=cIsUtility>permanently increases</style> with that Survivor, up to a maximum of <style=cIsUtility>" + EclipseRun.maxEclipseLevel.ToString() + "</style> times.");

            // Hooks go in before the tiers are created, since they read customEclipseTierInstances
            // only when they fire.
            SetHooks();

            // The first custom tier chains onto Eclipse 8, the highest built-in eclipse level.
            DifficultyIndex previousEclipseDifficultyIndex = DifficultyIndex.Eclipse8;
            for (int i = 0; i < customEclipseTiers.Length; i++) { // Initialize custom eclipse tiers
                CustomEclipseTier tierInstance = (CustomEclipseTier)Activator.CreateInstance(customEclipseTiers[i]);
                // i = 0 gives tier 9, right after Eclipse 8.
                tierInstance.Tier = 9 + i;
                tierInstance.Init();
                // Set after Init, which does not read it. The next tier takes this tier's index as
                // its predecessor.
                tierInstance.PreviousEclipseDifficultyIndex = previousEclipseDifficultyIndex;
                previousEclipseDifficultyIndex = tierInstance.EclipseDifficultyIndex;
            }

            // Created after the tier loop, so any ItemDef a tier adds through GenericHiddenItem is
            // already in itemDefContent.
            new ContentPacks().Init();

            CommandHelper.AddToConsoleWhenReady();
        }
        [ConCommand(commandName = "set_eclipse_level", helpText = "Sets a survivor's eclipse level. Usage: set_eclipse_level <survivor> <level>")]
        public static void CCSetEclipseLevel(ConCommandArgs args) {
            // Matched as a lowercase substring of each survivor's cachedName, and the first
            // survivor that matches is used.
            string survivorCommandArg = args.GetArgString(0).ToLower();

            GroovyLogger.LogInfo(survivorCommandArg);

            for (int i = 0; i < SurvivorCatalog.survivorCount; i++) {
                SurvivorDef survivor = SurvivorCatalog.survivorDefs[i];
                if (survivor.cachedName.ToLower().Contains(survivorCommandArg)) {
                    // Clamped into the range 0 to maxEclipseLevel, so out-of-range input sets the
                    // nearest bound.
                    int targetLevel = Mathf.Clamp(args.GetArgInt(1), 0, EclipseRun.maxEclipseLevel);
                    LocalUser firstLocalUser = LocalUserManager.GetFirstLocalUser();
                    StringBuilder stringBuilder = HG.StringBuilderPool.RentStringBuilder();
                    for (int j = EclipseRun.minUnlockableEclipseLevel; j <= EclipseRun.maxEclipseLevel + 1; j++) {
                        stringBuilder.Clear();
                        stringBuilder.Append("Eclipse.").Append(survivor.cachedName).Append(".").AppendInt(j, 1U, uint.MaxValue);
                        UnlockableDef unlockableDef = UnlockableCatalog.GetUnlockableDef(stringBuilder.ToString());
                        GroovyLogger.LogInfo(unlockableDef.cachedName);
                        bool hasUnlockable = firstLocalUser.userProfile.HasUnlockable(unlockableDef);
                        // Unlockable j should be held exactly when j <= targetLevel + 1. For a
                        // target of 10, entries up to 11 are kept or granted and those from 12 on
                        // are revoked. Only entries whose state differs are changed.
                        if (hasUnlockable != (j <= targetLevel + 1)) {
                            if (hasUnlockable) {
                                firstLocalUser.userProfile.RevokeUnlockable(unlockableDef);
                            } else {
                                firstLocalUser.userProfile.GrantUnlockable(unlockableDef);
                            }
                        }
                    }
                    HG.StringBuilderPool.ReturnStringBuilder(stringBuilder);
                    return;
                }
            }
            // Reached only when no survivor matched; an active run is then ended with the main
            // ending.
            if (Run.instance) {
                Run.instance.BeginGameOver(RoR2Content.GameEndings.MainEnding);
            }
        }

        private void SetHooks() {
            On.RoR2.EclipseRun.HandlePostRunDestination += EclipseRun_HandlePostRunDestination;
            On.RoR2.RuleDef.FromDifficulty += RuleDef_FromDifficulty;
            SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;

            On.RoR2.UserProfile.OnLogin += UserProfile_OnLogin;
            UserProfile.onUnlockableGranted += UserProfile_onUnlockableGranted;
            On.RoR2.UserProfile.RevokeUnlockable += UserProfile_RevokeUnlockable;
            On.RoR2.RoR2Content.CreateEclipseUnlockablesForSurvivor += RoR2Content_CreateEclipseUnlockablesForSurvivor;
        }

        private void EclipseRun_HandlePostRunDestination(On.RoR2.EclipseRun.orig_HandlePostRunDestination orig, EclipseRun self) {
            // Single player keeps the game's own behavior. In multiplayer only the server acts,
            // sending everyone to the lobby scene, while clients return without doing anything.
            if (!RoR2Application.isInMultiPlayer) {
                orig(self);
            } else {
                if (!NetworkServer.active) {
                    return;
                }
                NetworkManager.singleton.ServerChangeScene("lobby");
            }
        }

        private void SceneManager_activeSceneChanged(Scene oldScene, Scene newScene) {
            if (newScene.name == "eclipseworld") {
                GameObject menuRoot = CustomEclipseTier.FindRootObject(newScene.GetRootGameObjects(), "MENU");
                if (menuRoot) {
                    // The right panel's bottom offset is set to -980 and its top offset to 0, so
                    // the panel grows downward to fit an extra medal row.
                    RectTransform medalLayoutRoot = (RectTransform)menuRoot.transform.Find("EclipseRunMenu/Main Panel/RightPanel");
                    if (medalLayoutRoot) {
                        medalLayoutRoot.offsetMin = new Vector2(medalLayoutRoot.offsetMin.x, -980);
                        medalLayoutRoot.offsetMax = new Vector2(medalLayoutRoot.offsetMax.x, 0);
                        var medalPanel = medalLayoutRoot.Find("MedalPanel");
                        if (medalPanel) {
                            var verticalLayout = medalPanel.GetComponent<VerticalLayoutGroup>();
                            // Without forced height expansion, rows keep their own height instead
                            // of being stretched to fill the panel.
                            verticalLayout.childForceExpandHeight = false;
                            var templateHorizontalLayout = medalPanel.transform.Find("HorizontalLayout").gameObject;
                            // A clone of the existing medal row is appended to the panel for the
                            // custom tiers.
                            var newHorizontalLayout = Instantiate(templateHorizontalLayout, medalPanel);
                            for (int i = 0; i < newHorizontalLayout.transform.childCount; i++) {
                                var medal = newHorizontalLayout.transform.GetChild(i);
                                // Medal i shows custom tier i. Medals beyond the number of custom
                                // tiers are hidden, and tiers beyond the number of medals get no
                                // medal.
                                if (i < customEclipseTierInstances.Count) {
                                    CustomEclipseTier tierInstance = customEclipseTierInstances[i];
                                    var medalDisplay = medal.GetComponent<EclipseDifficultyMedalDisplay>();
                                    // eclipseLevel takes the tier number, e.g. 9 for the first
                                    // custom tier, before Refresh redraws the medal with the
                                    // assigned sprites.
                                    medalDisplay.eclipseLevel = tierInstance.Tier;
                                    medalDisplay.completeSprite = tierInstance.GoldEclipseIcon;
                                    medalDisplay.incompleteSprite = tierInstance.EclipseIcon;
                                    medalDisplay.unearnedSprite = tierInstance.UnearnedEclipseIcon;
                                    medalDisplay.Refresh();
                                } else {
                                    medal.gameObject.SetActive(false);
                                }
                            }
                        }
                    }
                }
            }
        }

        private RuleDef RuleDef_FromDifficulty(On.RoR2.RuleDef.orig_FromDifficulty orig) {
            var overlays = new List<LanguageAPI.LanguageOverlay>();

            for (int i = 0; i < customEclipseTierInstances.Count; i++) { // Overlay for each difficulty token
                // While these overlays are in place, each custom name token resolves to its
                // difficulty index's text, and that text is what the localName comparison below
                // checks against.
                var difficultyOverlay = LanguageAPI.AddOverlay(customEclipseTierInstances[i].EclipseDifficultyDef.nameToken, customEclipseTierInstances[i].EclipseDifficultyIndex.ToString());
                overlays.Add(difficultyOverlay);
            }

            var ruleDef = orig();

            for (int i = 0; i < customEclipseTierInstances.Count; i++) {
                var difficultyDef = customEclipseTierInstances[i].EclipseDifficultyDef;
                for (int j = 0; j < ruleDef.choices.Count; j++) {
                    if (ruleDef.choices[j].localName == Language.GetString(difficultyDef.nameToken)) {
                        // A custom choice is excluded by default when its index is at or beyond
                        // standardDifficultyCount. With the count raised to 19, index 11 is
                        // offered; with the count at 11, it is not.
                        ruleDef.choices[j].excludeByDefault = (int)customEclipseTierInstances[i].EclipseDifficultyIndex >= DifficultyCatalog.standardDifficultyCount;
                    }
                }

                // Add to Run Rule Menu
                if (customEclipseTierInstances[i].EclipseDifficultyIndex == (DifficultyIndex)11) {
                    // Only the custom tier at index 11 gets a choice added here, built from its
                    // DifficultyDef fields.
                    var difficultyIndex = customEclipseTierInstances[i].EclipseDifficultyIndex;
                    var choice = ruleDef.AddChoice(difficultyIndex.ToString(), null, false);
                    if (difficultyDef.foundIconSprite) {
                        choice.sprite = difficultyDef.iconSprite;
                    } else {
                        choice.spritePath = difficultyDef.iconPath;
                    }
                    choice.tooltipNameToken = difficultyDef.nameToken;
                    choice.tooltipNameColor = difficultyDef.color;
                    choice.tooltipBodyToken = difficultyDef.descriptionToken;
                    choice.difficultyIndex = difficultyIndex;
                    choice.serverTag = difficultyDef.serverTag;
                    choice.excludeByDefault = (int)difficultyIndex >= DifficultyCatalog.standardDifficultyCount;
                }
            }

            // Removed before the real names are registered, so later lookups see the names set
            // below.
            foreach (var overlay in overlays)
                overlay.Remove();

            for (int i = 0; i < customEclipseTierInstances.Count; i++) {
                CustomEclipseTier tierInstance = customEclipseTierInstances[i];
                LanguageAPI.Add(tierInstance.EclipseDifficultyDef.nameToken, "Eclipse (" + tierInstance.Tier.ToString() + ")");
                // Runs in tier order, so each tier's predecessor already has its text from an
                // earlier pass of this loop, and each description therefore contains every lower
                // tier's line. For the first custom tier the predecessor is Eclipse 8's built-in
                // text.
                string previousDescription = Language.GetStringFormatted(DifficultyCatalog.GetDifficultyDef(tierInstance.PreviousEclipseDifficultyIndex).descriptionToken);
                // Example: tier 10's text is tier 9's full text followed by a line with "(10)" and
                // tier 10's own Description.
                string description = previousDescription + "<style=cSub>\n<mspace=0.5em>(" + tierInstance.Tier.ToString() + ")</mspace> " + tierInstance.Description + "</style>";
                description = tierInstance.ModifyDescriptionString(description);
                LanguageAPI.Add(tierInstance.EclipseDifficultyDef.descriptionToken, description);
                Main.GroovyLogger.LogInfo("Added Language for Eclipse (" + tierInstance.Tier.ToString() + ")");
            }

            return ruleDef;
        }

        // Every time a profile logs in, check all eclipse unlockables and manually correct ones that don't have it
        private void UserProfile_OnLogin(On.RoR2.UserProfile.orig_OnLogin orig, UserProfile self) {
            // Captured before orig, so the repair runs only when the profile moves into the
            // logged-in state.
            bool userWasLoggedInAlready = self.loggedIn;

            orig(self);

            if (!userWasLoggedInAlready) {
                // achievementsList serves as the persistent record. If granting a missing
                // unlockable here raises onUnlockableGranted, that handler finds the name already
                // listed and adds nothing.
                foreach (string unlockable in self.achievementsList) {
                    if (IsGroovyEclipseUnlockable(unlockable)) {
                        UnlockableDef unlockableDef = UnlockableCatalog.GetUnlockableDef(unlockable);
                        if (unlockableDef != null && !self.HasUnlockable(unlockableDef)) {
                            GroovyLogger.LogWarning($"{self.name} is missing unlockable for {unlockable}, granting!");
                            self.GrantUnlockable(unlockableDef);
                        }
                    }
                }
            }
        }

        private void UserProfile_onUnlockableGranted(UserProfile userProfile, UnlockableDef unlockableDef) {
            string unlockable = unlockableDef.cachedName;
            // Mirrors each newly granted custom eclipse unlockable into achievementsList once,
            // then requests a save so the next login can restore it.
            if (IsGroovyEclipseUnlockable(unlockable) && !userProfile.achievementsList.Contains(unlockable)) {
                userProfile.achievementsList.Add(unlockable);
                userProfile.RequestEventualSave();
                GroovyLogger.LogInfo("Granting persistent unlockable for: " + unlockable);
            }
        }

        private void UserProfile_RevokeUnlockable(On.RoR2.UserProfile.orig_RevokeUnlockable orig, UserProfile self, UnlockableDef unlockableDef) {
            // orig runs first; the mirror entry is then removed so the next login does not grant
            // it back.
            orig(self, unlockableDef);

            string unlockable = unlockableDef.cachedName;
            if (IsGroovyEclipseUnlockable(unlockable) && self.achievementsList.Contains(unlockable)) {
                self.achievementsList.Remove(unlockable);
                self.RequestEventualSave();
                GroovyLogger.LogInfo("Revoking persistent unlockable for: " + unlockable);
            }
        }

        private bool IsGroovyEclipseUnlockable(string identifier) {
            // Matches names that start with "Eclipse." and contain any tier number plus one; e.g.
            // tier 9 matches Eclipse.<survivor>.10.
            return identifier.StartsWith("Eclipse.") && customEclipseTierInstances.Any(tier => identifier.Contains((tier.Tier + 1).ToString()));
        }

        private UnlockableDef[] RoR2Content_CreateEclipseUnlockablesForSurvivor(On.RoR2.RoR2Content.orig_CreateEclipseUnlockablesForSurvivor orig, SurvivorDef survivorDef, int minEclipseLevel, int maxEclipseLevel) {
            // Raises the upper bound by the number of custom tiers, so unlockables exist for the
            // extra levels.
            return orig(survivorDef, minEclipseLevel, maxEclipseLevel + customEclipseTiers.Length);
        }
    }
}
