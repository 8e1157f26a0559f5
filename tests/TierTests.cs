/*
 * Tests for the tier effects from eclipse 9 to 15: an extra boss wave at the teleporter, early
 * elite copies, cheap non-boss champion cards, vision outside holdout zones, player damage falloff
 * with range, empty chests, and faster monster elites. Each test starts a run at the level under
 * test and builds only the components that effect reads. Static catalogs or tiers changed inside a
 * test are restored in a finally block, because later tests share them.
 */
using System.Linq;
using R2API.Networking;
using RoR2;
using RoR2.Audio;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace EclipseExtended.Tests
{
    public class TierTests : GameTest
    {
        /// <summary>
        /// Returns a bare body with a team and position. Callers that need damage taken add a
        /// HealthComponent themselves.
        /// </summary>
        static CharacterBody Body(string name, TeamIndex team, Vector3 position)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.position = position;
            gameObject.AddComponent<TeamComponent>().teamIndex = team;
            return gameObject.AddComponent<CharacterBody>();
        }

        [Fact]
        public void J11_ExtraBossWaveHoldsTheTeleportersBossesUntilItIsBeaten()
        {
            StartRun(Eclipse(9)).compensatedDifficultyCoefficient = 4f;
            var teleporterObject = new GameObject("Teleporter");
            HoldoutZoneController zone = teleporterObject.AddComponent<HoldoutZoneController>();
            var bossGroup = new GameObject("BossGroup", typeof(CombatSquad)).AddComponent<BossGroup>();
            CombatDirector director = new GameObject("BossDirector").AddComponent<CombatDirector>();
            // The director starts disabled so the test can see the wave turn it on.
            director.enabled = false;
            TeleporterInteraction teleporter = teleporterObject.AddComponent<TeleporterInteraction>();
            teleporter.holdoutZoneController = zone;
            teleporter.bossGroup = bossGroup;
            teleporter.bossDirector = director;
            teleporter.shrineBonusStacks = 1;

            teleporter.Start();
            // Start is expected to create the wave controller's static instance.
            ExtraBossWave.ExtraBossWaveController wave = ExtraBossWave.ExtraBossWaveController.instance;
            Assert.True(wave);

            zone.charge = 0.4f;
            // At 40% charge the wave has not started: the director stays off and has no credit.
            MonoBehaviour.Tick("FixedUpdate");
            Assert.False(director.enabled);
            Assert.Equal(0f, director.monsterCredit);

            zone.charge = 0.6f;
            // Between 40% and 60% charge the wave starts. The test does not pin down the exact
            // threshold.
            MonoBehaviour.Tick("FixedUpdate");
            Assert.True(director.enabled);
            // The director is pointed at the wave's own squad, spawns bosses and targets the
            // teleporter object.
            Assert.Same(wave.combatSquad, director.combatSquad);
            Assert.Equal(2400f, director.monsterCredit);
            Assert.True(director.nextSpawnAsBoss);
            Assert.Same(teleporterObject, director.currentSpawnTarget);

            bossGroup.combatSquad.TriggerDefeat();
            // While the wave squad is alive, defeating the teleporter's boss group does not count:
            // its defeatedServer stays false and monsters are not cleared.
            teleporter.UpdateMonstersClear();
            Assert.False(bossGroup.combatSquad.defeatedServer);
            Assert.False(teleporter.monstersCleared);

            wave.combatSquad.TriggerDefeat();
            // The boss group is defeated again after the wave, since its first defeat did not
            // count.
            bossGroup.combatSquad.TriggerDefeat();
            teleporter.UpdateMonstersClear();
            Assert.True(bossGroup.combatSquad.defeatedServer);
            Assert.True(teleporter.monstersCleared);
        }

        [Fact]
        public void J12_PostLoopEliteCopiesJoinTheBasicTierBetweenStage2AndTheFirstLoop()
        {
            // The catalog holds six elites before the two plugin copies, which sit at indices 6
            // and 7. Their coefficients are Poison's and Haunted's scaled by fixed factors.
            EliteDef[] copies = EliteCatalog.eliteDefs.Skip(6).ToArray();
            Assert.Equal(new[] { Plugin.Poison, Plugin.Haunted }.Select(e => e.damageBoostCoefficient * 0.4167f), copies.Select(e => e.damageBoostCoefficient));
            Assert.Equal(new[] { Plugin.Poison, Plugin.Haunted }.Select(e => e.healthBoostCoefficient * 0.3055f), copies.Select(e => e.healthBoostCoefficient));
            Assert.Equal(new[] { (EliteIndex)6, (EliteIndex)7 }, copies.Select(e => e.eliteIndex));

            Run run = StartRun(Eclipse(10));
            // Starting the run appends the copies after the basic tier's four entries.
            Assert.Equal(copies, Plugin.BasicTier.eliteTypes.Skip(4));
            // Availability rule checked step by step: not on the first stage, yes once one stage
            // is cleared, no again after a loop. The original Poison stays available after the
            // loop.
            Assert.False(copies[0].IsAvailable());
            run.stageClearCount = 1;
            Assert.True(copies[0].IsAvailable());
            run.loopClearCount = 1;
            Assert.False(copies[1].IsAvailable());
            Assert.True(Plugin.Poison.IsAvailable());

            EndRun();
            // Ending the run removes the copies again, back to four entries.
            Assert.Equal(4, Plugin.BasicTier.eliteTypes.Length);
        }

        [Fact]
        public void J12_WithoutAPostLoopTierNothingIsAdded()
        {
            // eliteTiers is static, so the finally block puts both tiers back for other tests.
            CombatDirector.eliteTiers = new[] { Plugin.BasicTier };
            try
            {
                string log = Plugin.CaptureLog(() => EarlyElites.instance.AddEliteTier());
                Assert.Contains("Could not locate post loop elite tier", log);
                // The catalog still has eight defs, so no new copies were registered.
                Assert.Equal(8, EliteCatalog.eliteDefs.Length);
            }
            finally
            {
                CombatDirector.eliteTiers = new[] { Plugin.BasicTier, Plugin.PostLoopTier };
            }
        }

        [Fact]
        public void J13_ChampionsGetACheapNonBossCopyOfTheirCard()
        {
            StartRun(Eclipse(11));
            var selection = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            var champion = new DirectorCard { spawnCard = SpawnCard("Titan", true), selectionWeight = 2 };
            var monster = new DirectorCard { spawnCard = SpawnCard("Lemurian", false), selectionWeight = 3 };
            selection.cards.AddRange(new[] { champion, monster });

            WeightedSelection<DirectorCard> choices = selection.GenerateDirectorCardWeightedSelection();

            // Three choices: the two cards plus one appended copy of the champion.
            Assert.Equal(3, choices.Count);
            Assert.Same(champion, choices.GetChoice(0).value);
            // The champion's own weight drops to nearly zero, while the monster keeps 3.
            Assert.InRange(choices.GetChoice(0).weight, 0f, 1e-6f);
            Assert.Same(monster, choices.GetChoice(1).value);
            Assert.Equal(3f, choices.GetChoice(1).weight);
            var cheap = (CharacterSpawnCard)choices.GetChoice(2).value.spawnCard;
            // The copy takes the champion's weight of 2, costs 99, is forbidden as a boss and
            // shares its prefab. The original card's cost of 300 is untouched.
            Assert.Equal(2f, choices.GetChoice(2).weight);
            Assert.Equal(99, cheap.directorCreditCost);
            Assert.True(cheap.forbiddenAsBoss);
            Assert.Same(champion.spawnCard.prefab, cheap.prefab);
            Assert.Equal(300, champion.spawnCard.directorCreditCost);

            // A second generation returns the same copy object, so copies are reused rather than
            // remade.
            Assert.Same(cheap, selection.GenerateDirectorCardWeightedSelection().GetChoice(2).value.spawnCard);
        }

        static CharacterSpawnCard SpawnCard(string name, bool champion)
        {
            var body = new GameObject(name + "Body").AddComponent<CharacterBody>();
            // Champion status sits on the body that the card's master prefab points to.
            body.isChampion = champion;
            var master = new GameObject(name + "Master").AddComponent<CharacterMaster>();
            master.bodyPrefab = body.gameObject;
            var card = ScriptableObject.CreateInstance<CharacterSpawnCard>();
            card.name = "csc" + name;
            card.prefab = master.gameObject;
            card.directorCreditCost = 300;
            return card;
        }

        [Fact]
        public void J14_AlliesOutsideAnEnabledZoneAreBlinded()
        {
            StartRun(Eclipse(12));
            CharacterBody inside = Body("Inside", TeamIndex.Player, new Vector3(5f, 0f, 0f));
            CharacterBody outside = Body("Outside", TeamIndex.Player, new Vector3(50f, 0f, 0f));
            HoldoutZoneController zone = new GameObject("Zone").AddComponent<HoldoutZoneController>();
            // The zone stays at the origin, so "Inside" (5 units) is within the radius of 10 and
            // "Outside" (50 units) is not.
            zone.currentRadius = 10f;

            RoR2Application.FixedUpdate();
            // Players outside the zone are limited to 60 units of vision. Those inside have no
            // limit.
            Assert.Equal(60f, outside.visionDistance);
            Assert.Equal(float.PositiveInfinity, inside.visionDistance);

            // Moving to 3 units from the zone restores unlimited vision on the next update.
            outside.transform.position = new Vector3(0f, 3f, 0f);
            RoR2Application.FixedUpdate();
            Assert.Equal(float.PositiveInfinity, outside.visionDistance);

            outside.transform.position = new Vector3(50f, 0f, 0f);
            RoR2Application.FixedUpdate();
            zone.enabled = false;
            RoR2Application.FixedUpdate();
            outside.RecalculateStats();
            // Once the zone is disabled, an update plus a stat recalculation lifts the limit for
            // everyone.
            Assert.Equal(float.PositiveInfinity, outside.visionDistance);
            Assert.Equal(float.PositiveInfinity, inside.visionDistance);
        }

        [Fact]
        public void J15_PlayerDamageFallsOffWithRangeAndClientsFadeItsColour()
        {
            StartRun(Eclipse(13));
            HealthComponent victim = Body("Victim", TeamIndex.Monster, Vector3.zero).gameObject.AddComponent<HealthComponent>();
            CharacterBody player = Body("Player", TeamIndex.Player, Vector3.zero);
            // The hit lands 35 units from the attacker at the origin.
            var hit = new DamageInfo { damage = 100f, attacker = player.gameObject, inflictor = player.gameObject, position = new Vector3(35f, 0f, 0f) };

            victim.TakeDamage(hit);

            // The falloff leaves 75% of the damage, and the victim is expected to be left at 25
            // health.
            Assert.Equal(75f, hit.damage, 4);
            Assert.Equal(25f, victim.health, 4);
            // Resetting to 1 first makes sure the 0.75 seen below came from the delivered message.
            YouFellOff.lastRecievedFalloffFactor = 1f;
            NetworkServer.active = false;
            // With the server off, delivery acts as a client receiving the falloff message.
            NetworkingAPI.DeliverWaitingMessages();
            Assert.Equal(0.75f, YouFellOff.lastRecievedFalloffFactor);
            // The client tints the default damage colour by the factor on all four channels, alpha
            // included.
            Assert.Equal(new Color(0.75f, 0.75f, 0.75f, 0.75f), DamageColor.FindColor(DamageColorIndex.Default));
        }

        [Fact]
        public void J15_ImpactProjectilesMeasureFromTheAttackerAndMonstersHitInFull()
        {
            StartRun(Eclipse(13));
            HealthComponent victim = Body("Victim", TeamIndex.Monster, Vector3.zero).gameObject.AddComponent<HealthComponent>();
            CharacterBody player = Body("Player", TeamIndex.Player, Vector3.zero);
            var projectile = new GameObject("Projectile", typeof(ProjectileSingleTargetImpact));
            projectile.transform.position = new Vector3(100f, 0f, 0f);
            var shot = new DamageInfo { damage = 100f, attacker = player.gameObject, inflictor = projectile, position = new Vector3(5f, 0f, 0f) };
            victim.TakeDamage(shot);
            // Distance is taken from the attacker at the origin to the hit 5 units away, not from
            // the projectile 100 units away, so no falloff applies.
            Assert.Equal(100f, shot.damage);

            CharacterBody monster = Body("Monster", TeamIndex.Monster, Vector3.zero);
            var bite = new DamageInfo { damage = 100f, attacker = monster.gameObject, inflictor = monster.gameObject, position = new Vector3(60f, 0f, 0f) };
            victim.TakeDamage(bite);
            // Monster attacks keep full damage even at 60 units.
            Assert.Equal(100f, bite.damage);
            // The client-side factor and the damage colour are expected to keep their unchanged
            // values.
            Assert.Equal(-1f, YouFellOff.lastRecievedFalloffFactor);
            Assert.Equal(Color.white, DamageColor.FindColor(DamageColorIndex.Default));
        }

        [Fact]
        public void J16_ChestsAreEmptyAsOftenAsTheStagesChanceSays()
        {
            StartRun(Eclipse(14)).difficultyCoefficient = 16f;
            new GameObject("Stage").AddComponent<Stage>().Start();
            // The chance is computed when the stage starts: a difficulty of 16 gives 0.2.
            Assert.Equal(0.2f, EmptyChests.instance.calculatedEmptyChanceServer, 5);

            ChestBehavior chest = new GameObject("Chest").AddComponent<ChestBehavior>();
            chest.rng = new Xoroshiro128Plus(11);
            // A second generator with the same seed replays the chest's rolls. This only matches
            // if each ItemDrop draws exactly one float from chest.rng, empty when below 0.2.
            var rolls = new Xoroshiro128Plus(11);
            int sounds = EntitySoundManager.emittedSounds.Count, empty = 0;
            for (int i = 0; i < 100; i++)
            {
                if (rolls.nextNormalizedFloat < 0.2f) empty++;
                chest.ItemDrop();
            }

            // Requiring between 1 and 99 empties makes sure both the empty and the drop branches
            // ran.
            Assert.InRange(empty, 1, 99);
            Assert.Equal(100 - empty, chest.itemsDropped);
            Assert.NotEqual(NetworkSoundEventIndex.Invalid, EmptyChests.nseEmptyChest.index);
            // The sounds emitted since the snapshot count hold exactly one empty-chest sound on
            // this chest per empty roll.
            Assert.Equal(Enumerable.Repeat(EmptyChests.nseEmptyChest.index, empty), EntitySoundManager.emittedSounds.Skip(sounds).Where(s => s.Value == chest.gameObject).Select(s => s.Key));
        }

        [Fact]
        public void J16_EmptyChanceStopsAtItsCap()
        {
            StartRun(Eclipse(14)).difficultyCoefficient = 1e6f;
            new GameObject("Stage").AddComponent<Stage>().Start();
            // An extreme difficulty still stops the chance at 0.4529.
            Assert.Equal(0.4529f, EmptyChests.instance.calculatedEmptyChanceServer);
        }

        [Fact]
        public void J17_MonsterElitesAttackFaster()
        {
            StartRun(Eclipse(15));
            CharacterBody Recalculated(TeamIndex team, bool elite)
            {
                CharacterBody body = Body("Body", team, Vector3.zero);
                body.isElite = elite;
                body.RecalculateStats();
                return body;
            }

            // Only monster elites gain attack speed, reaching 1.6. Non-elite monsters and elite
            // players stay at 1.
            Assert.Equal(1.6f, Recalculated(TeamIndex.Monster, true).attackSpeed, 5);
            Assert.Equal(1f, Recalculated(TeamIndex.Monster, false).attackSpeed);
            Assert.Equal(1f, Recalculated(TeamIndex.Player, true).attackSpeed);
        }
    }
}
