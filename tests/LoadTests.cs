/*
 * Checks what loading the plug-in registered: eight extra difficulty tiers with their indices,
 * icons, tokens and log lines, the content pack, and the chained rule descriptions. It also checks
 * that a run installs tier hooks only up to its own level, and that ending the run removes them.
 * Hook counts are read by reflection from the private static event fields behind each hook.
 */
using System;
using System.Linq;
using System.Reflection;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

namespace EclipseExtended.Tests
{
    public class LoadTests : GameTest
    {
        [Fact]
        public void J1_LoadAddsEightTiersAboveEclipse8()
        {
            // Instances must appear in the same order as the registered tier types.
            Assert.Equal(Main.customEclipseTiers, Main.customEclipseTierInstances.Select(tier => tier.GetType()));
            Sprite placeholder = LegacyResourcesAPI.Load<Sprite>("textures/difficultyicons/texDifficultyEasyIconDisabled");
            for (int i = 0; i < 8; i++)
            {
                CustomEclipseTier tier = Main.customEclipseTierInstances[i];
                // Worked case: i = 0 gives tier 9 on index 11, with previous index 10, which
                // matches Eclipse(9) = 9 + 2.
                Assert.Equal(9 + i, tier.Tier);
                Assert.Equal((DifficultyIndex)(11 + i), tier.EclipseDifficultyIndex);
                Assert.Equal((DifficultyIndex)(10 + i), tier.PreviousEclipseDifficultyIndex);
                Assert.Same(tier.EclipseDifficultyDef, DifficultyAPI.difficultyDefinitions[tier.EclipseDifficultyIndex]);
                Assert.Equal(3f, tier.EclipseDifficultyDef.scalingValue);
                Assert.Equal($"GROOVYECLIPSE_{i}_NAME", tier.EclipseDifficultyDef.nameToken);
                // All four icons must be the very same placeholder sprite object.
                Assert.All(new[] { tier.EclipseIcon, tier.GoldEclipseIcon, tier.UnearnedEclipseIcon, tier.EclipseDifficultyDef.iconSprite }, icon => Assert.Same(placeholder, icon));
                Assert.Contains($"Added Eclipse ({9 + i})", Plugin.LoadLog);
            }
            Assert.Equal(8, DifficultyAPI.difficultyDefinitions.Count);
            Assert.Equal(16, EclipseRun.maxEclipseLevel);
            // The highest new index is 18, so the standard count must reach 19.
            Assert.Equal(19, DifficultyCatalog.standardDifficultyCount);
            Assert.Contains("up to a maximum of <style=cIsUtility>16</style> times", Language.GetString("ECLIPSE_GAMEMODE_DESCRIPTION"));
        }

        [Fact]
        public void J2_ContentPackHoldsTheWavePrefabAndTheEmptyChestSound()
        {
            // Exactly one loaded pack may carry the plug-in's identifier.
            ContentPack pack = Assert.Single(ContentManager.allLoadedContentPacks, p => p.identifier == "com.elrizo.EclipseExtended");
            Assert.Contains(ExtraBossWave.ExtraBossWavePrefab, pack.networkedObjectPrefabs);
            Assert.Contains(EmptyChests.nseEmptyChest, pack.networkSoundEventDefs);
        }

        [Fact]
        public void J3_DifficultyRuleNamesTheTiersAndChainsTheirDescriptions()
        {
            RuleDef rule = RuleDef.FromDifficulty();

            string previous = Language.GetString("ECLIPSE_8_DESCRIPTION");
            Assert.Equal("ECLIPSE_7_DESCRIPTION<style=cSub>\n<mspace=0.5em>(8)</mspace> The Bazaar Between Time is <style=cIsHealth>abandoned</style></style>", previous);
            for (int tier = 9; tier <= 16; tier++)
            {
                RuleChoiceDef choice = Assert.Single(rule.choices, c => c.difficultyIndex == Eclipse(tier));
                Assert.Equal($"Eclipse ({tier})", Language.GetString(choice.tooltipNameToken));
                // Each tier's body is the previous tier's actual text plus one styled line for the
                // new tier, so each step checks only its own addition; for example, tier 9 appends
                // "(9)" and its description after the Eclipse 8 text.
                string expected = previous + $"<style=cSub>\n<mspace=0.5em>({tier})</mspace> {Main.customEclipseTierInstances[tier - 9].Description}</style>";
                // Only the last tier's body starts with the quote.
                if (tier == 16) expected = "\"You only celebrate in the light... because I allow it.\" \n\n" + expected;
                previous = Language.GetString(choice.tooltipBodyToken);
                Assert.Equal(expected, previous);
            }
        }

        [Fact]
        public void J4_RunInstallsTheTiersUpToItsLevelAndItsEndUninstallsThem()
        {
            StartRun(Eclipse(11));
            // Eclipse(11) is index 13, so tiers 9 to 11 install one handler each on the first
            // three hooks, and tiers 12 to 15 install none.
            Assert.Equal(new[] { 1, 1, 1, 0, 0, 0, 0 }, TierHooks());

            EndRun();
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0 }, TierHooks());

            StartRun(Eclipse(8));
            // Eclipse 8 is below every added tier, so no hook gains a handler.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0 }, TierHooks());
        }

        /// <summary>How many handlers each of Eclipse 9 to 15 has on a hook its Install adds.</summary>
        static int[] TierHooks() => new[]
        {
            Handlers(typeof(On.RoR2.TeleporterInteraction), "Start"),
            Handlers(typeof(On.RoR2.EliteDef), "IsAvailable"),
            Handlers(typeof(On.RoR2.DirectorCardCategorySelection), "GenerateDirectorCardWeightedSelection"),
            Handlers(typeof(On.RoR2.HoldoutZoneController), "OnEnable"),
            Handlers(typeof(On.RoR2.DamageColor), "FindColor"),
            Handlers(typeof(On.RoR2.ChestBehavior), "ItemDrop"),
            Handlers(typeof(RecalculateStatsAPI), "GetStatCoefficients"),
        };

        /// <summary>
        /// Reads the private static delegate behind the named event; a null delegate has no
        /// subscribers and counts as 0.
        /// </summary>
        static int Handlers(Type type, string eventName) =>
            ((Delegate)type.GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.GetInvocationList().Length ?? 0;
    }
}
