/*
 * Tests for the plugin's eclipse menu, post-run destination and final boss health. Each test
 * builds a few scene objects or starts a run with the GameTest helpers (Activate, StartRun,
 * EndRun), then asserts on what the plugin changed. Each test sets any static state it depends on,
 * such as RoR2Application.isInMultiPlayer or NetworkServer.active, before the calls it checks.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace EclipseExtended.Tests
{
    public class MainTests : GameTest
    {
        [Fact]
        public void J5_EclipseMenuGetsAMedalRowForTheTiers()
        {
            var menu = new GameObject("MENU", typeof(RectTransform));
            // The second test reuses this exact path under a root with another name and expects
            // nothing to change, so the root's name is what separates the two cases.
            var rightPanel = (RectTransform)Child(menu.transform, "EclipseRunMenu/Main Panel/RightPanel", typeof(RectTransform));
            Transform medalPanel = Child(rightPanel, "MedalPanel", typeof(RectTransform), typeof(VerticalLayoutGroup));
            // Ten medals go in the existing row, but the added row is expected to keep only eight
            // active, one per custom tier.
            for (int i = 0; i < 10; i++) Child(medalPanel, "HorizontalLayout/Medal" + i, typeof(RectTransform), typeof(EclipseDifficultyMedalDisplay));

            Activate("eclipseworld", menu);

            Assert.Equal(-980f, rightPanel.offsetMin.y);
            Assert.False(medalPanel.GetComponent<VerticalLayoutGroup>().childForceExpandHeight);
            // Two children: the existing row plus one new row.
            Assert.Equal(2, medalPanel.childCount);
            Transform row = medalPanel.GetChild(1);
            for (int i = 0; i < 10; i++)
            {
                GameObject medal = row.GetChild(i).gameObject;
                // Medals 8 and 9 of the new row are expected to be hidden, and the first eight
                // show levels 9 to 16 (9 + i).
                Assert.Equal(i < 8, medal.activeSelf);
                if (i >= 8) continue;
                CustomEclipseTier tier = Main.customEclipseTierInstances[i];
                var display = medal.GetComponent<EclipseDifficultyMedalDisplay>();
                Assert.Equal(9 + i, display.eclipseLevel);
                Assert.Same(tier.GoldEclipseIcon, display.completeSprite);
                Assert.Same(tier.EclipseIcon, display.incompleteSprite);
                Assert.Same(tier.UnearnedEclipseIcon, display.unearnedSprite);
            }
            // The first medal of the existing row still shows level 0, so the level changes apply
            // only to the new row.
            Assert.Equal(0, medalPanel.GetChild(0).GetChild(0).GetComponent<EclipseDifficultyMedalDisplay>().eclipseLevel);
        }

        [Fact]
        public void J5_EclipseWorldWithoutAMenuIsLeftAlone()
        {
            var other = new GameObject("NotTheMenu");
            Child(other.transform, "EclipseRunMenu/Main Panel/RightPanel/MedalPanel/HorizontalLayout");

            Activate("eclipseworld", other);

            // The MedalPanel still has only its one row, so nothing was added.
            Assert.Equal(1, other.transform.Find("EclipseRunMenu/Main Panel/RightPanel/MedalPanel").childCount);
        }

        [Fact]
        public void J8_EndOfAnEclipseRunSendsAMultiplayerServerToTheLobby()
        {
            NetworkManager manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            EclipseRun run = new GameObject("Run").AddComponent<EclipseRun>();
            RoR2Application.isInMultiPlayer = true;

            // This first call runs with the server active, as the later switch to false shows, so
            // a multiplayer server gets "lobby".
            run.HandlePostRunDestination();
            Assert.Equal("lobby", manager.networkSceneName);

            manager.networkSceneName = null;
            NetworkServer.active = false;
            // A multiplayer client (server inactive) is expected to leave the scene name unset.
            run.HandlePostRunDestination();
            Assert.Null(manager.networkSceneName);

            RoR2Application.isInMultiPlayer = false;
            run.HandlePostRunDestination();
            // Single-player gets "eclipseworld" even with NetworkServer.active still false.
            Assert.Equal("eclipseworld", manager.networkSceneName);
        }

        [Fact]
        public void J9_FinalBossHealthIsRaisedTo1400AtEclipse()
        {
            StartRun(DifficultyIndex.Eclipse1);

            CharacterBody brother = SpawnBrother(1000f);

            Assert.Equal(1400f, brother.baseMaxHealth);
            // The per-level growth is scaled by the same ratio as the base: 300 × 1400 / 1000 =
            // 420.
            Assert.Equal(420f, brother.levelMaxHealth);
            // No BrotherHealthIncrease component is expected on the spawned body.
            Assert.False(brother.GetComponent<BrotherHealthIncrease>());
        }

        [Fact]
        public void J9_FinalBossHealthIsLeftBelowEclipseAndAbove1400()
        {
            StartRun(DifficultyIndex.Eclipse1);
            // A base of 2000 is already above 1400 and stays unchanged.
            Assert.Equal(2000f, SpawnBrother(2000f).baseMaxHealth);
            EndRun();

            StartRun(DifficultyIndex.Normal);
            CharacterBody brother = SpawnBrother(1000f);
            Assert.Equal(1000f, brother.baseMaxHealth);
            // Below eclipse, both the base (1000) and the growth (300) keep their prefab values.
            Assert.Equal(300f, brother.levelMaxHealth);
        }

        /// <summary>A copy of the game's final boss prefab, which has a CharacterBody, as a stage spawns it.</summary>
        static CharacterBody SpawnBrother(float baseMaxHealth)
        {
            GameObject prefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/BrotherBody");
            // The loaded prefab is changed in place, so each call overwrites the health values the
            // previous call left on it.
            CharacterBody body = prefab.GetComponent<CharacterBody>() ?? prefab.AddComponent<CharacterBody>();
            body.baseMaxHealth = baseMaxHealth;
            body.levelMaxHealth = 300f;
            // The plugin's change is expected on the instance, not on the prefab.
            return Object.Instantiate(prefab).GetComponent<CharacterBody>();
        }
    }
}
