/*
 * Adds a second boss wave to the teleporter event. Init builds a networked prefab that carries a
 * CombatSquad, a BossGroup and the nested controller, and it IL-patches CombatSquad.FixedUpdate.
 * When a teleporter starts on the server, a copy of the prefab is spawned, and deaths in its squad
 * are also reported to the teleporter's own boss group. Once the holdout charge reaches half, the
 * controller points the teleporter's boss director at its own squad and adds credit. The
 * teleporter's boss squad cannot trigger defeat, and the teleporter does not count as cleared,
 * until the extra wave's squad is defeated; the static controller instance and its
 * waveDefeatedServer flag carry that state.
 */
using BepInEx;
using BepInEx.Configuration;
using HG;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace EclipseExtended
{
    public class ExtraBossWave : CustomEclipseTier<ExtraBossWave>
    {
		public static GameObject ExtraBossWavePrefab;

        public override string Description => $"Teleporter Boss Waves: <style=cIsHealth>+1</style>";

        public override void Init()
        {
            base.Init();

			// Passing true registers the clone for networking, which NetworkServer.Spawn later
			// depends on together with the NetworkIdentity added next.
			ExtraBossWavePrefab = PrefabAPI.InstantiateClone(new GameObject("ExtraBossWaveController"), "ExtraBossWaveController", true);

			ExtraBossWavePrefab.AddComponent<NetworkIdentity>();

			// The controller does not build anything here; it reads the CombatSquad and BossGroup
			// added below in its Awake.
			ExtraBossWavePrefab.AddComponent<ExtraBossWaveController>();

			CombatSquad combatSquad = ExtraBossWavePrefab.AddComponent<CombatSquad>();
			// Summons made by wave members stay out of the squad, so only the spawned bosses
			// decide when the wave is defeated.
			combatSquad.propagateMembershipToSummons = false;
			combatSquad.grantBonusHealthInMultiplayer = true;

			BossGroup bossGroup = ExtraBossWavePrefab.AddComponent<BossGroup>();
			bossGroup.scaleRewardsByPlayerCount = true;
			bossGroup.shouldDisplayHealthBarOnHud = true;

			// Adding the prefab to the networked content lets clients create their own copy when
			// the server spawns one.
			Main.networkedObjectContent.Add(ExtraBossWavePrefab);


			// The IL patch is applied once for the whole session rather than per run, so the
			// injected delegate checks the selected difficulty itself.
			IL.RoR2.CombatSquad.FixedUpdate += CombatSquad_FixedUpdate;

		}

		/// <summary>
		/// Returns false for the teleporter boss group's CombatSquad while an extra boss wave exists and has not yet been defeated.
		/// This keeps the teleporter boss group from finishing until the extra boss wave is done.
		/// </summary>
		public static bool ShouldCombatSquadTriggerDefeatServer(CombatSquad combatSquad)
        {
            BossGroup teleporterBossGroup = TeleporterInteraction.instance ? TeleporterInteraction.instance.bossGroup : null;
            // The result is false only when the teleporter boss group exists, the squad is that
            // group's squad, a controller exists and its wave is not yet defeated. For example,
            // the teleporter's squad with a pending extra wave gives false, and any other squad
            // gives true.
            return !(teleporterBossGroup && combatSquad == teleporterBossGroup.combatSquad && ExtraBossWaveController.instance) || ExtraBossWaveController.instance.waveDefeatedServer;
        }

		/// <summary>
		/// Finds the first local that is set to 0 and then overwrites it with the original value
		/// ORed with the patch flag. This forces the local to true for the teleporter's squad while
		/// the extra wave is pending. If the pattern is not found, FixedUpdate stays unchanged.
		/// </summary>
		private void CombatSquad_FixedUpdate(ILContext il)
		{
			ILCursor ilcursor = new ILCursor(il);
			int flagLocIndex = -1;
			if (ilcursor.TryGotoNext(MoveType.After, new Func<Mono.Cecil.Cil.Instruction, bool>[]
			{
				x => x.MatchLdcI4(0),
				x => x.MatchStloc(out flagLocIndex)
			})) {
				ilcursor.Emit(OpCodes.Ldarg_0);
				ilcursor.Emit(OpCodes.Ldloc, flagLocIndex);
				ilcursor.EmitDelegate<Func<CombatSquad, bool, bool>>((combatSquad, origFlag) =>
				{
					bool eclipsePatchFlag = Run.instance.selectedDifficulty >= EclipseDifficultyIndex && !ShouldCombatSquadTriggerDefeatServer(combatSquad);
					return origFlag || eclipsePatchFlag;
				});
				ilcursor.Emit(OpCodes.Stloc, flagLocIndex);
			}
		}

        public override void Install(Run run)
        {
			// The three per-run hooks added here are the same three that Uninstall removes.
			On.RoR2.TeleporterInteraction.UpdateMonstersClear += TeleporterInteraction_UpdateMonstersClear;

			On.RoR2.TeleporterInteraction.Start += TeleporterInteraction_Start;

            On.RoR2.CombatSquad.TriggerDefeat += CombatSquad_TriggerDefeat;
		}

		private void TeleporterInteraction_UpdateMonstersClear(On.RoR2.TeleporterInteraction.orig_UpdateMonstersClear orig, TeleporterInteraction self)
        {
            // The original method runs first to compute monstersCleared, and the result is then
            // ANDed with the extra wave being inactive. For example, an original result of true
            // with the wave's BossGroup enabled becomes false.
            orig.Invoke(self);

            if (ExtraBossWaveController.instance)
            {
                bool extraWaveRunning = ExtraBossWaveController.instance.bossGroup && ExtraBossWaveController.instance.bossGroup.enabled;
                self.monstersCleared = self.monstersCleared && !extraWaveRunning;
            }

        }

		private void TeleporterInteraction_Start(On.RoR2.TeleporterInteraction.orig_Start orig, TeleporterInteraction self)
        {
			orig.Invoke(self);

			// Only the server creates the wave object; clients receive it through
			// NetworkServer.Spawn.
			if (!NetworkServer.active)
			{
				return;
			}
			GameObject extraBossWave = UnityEngine.Object.Instantiate(ExtraBossWavePrefab, self.transform.position, self.transform.rotation);
			BossGroup bossGroup = extraBossWave.GetComponent<BossGroup>();

			CombatSquad combatSquad = extraBossWave.GetComponent<CombatSquad>();
			// Kills in the extra wave are passed to the teleporter's boss group as well as to the
			// wave's own group.
			combatSquad.onMemberDefeatedServer += self.bossGroup.OnMemberDefeatedServer;
			

			NetworkServer.Spawn(extraBossWave);

		}

        private void CombatSquad_TriggerDefeat(On.RoR2.CombatSquad.orig_TriggerDefeat orig, CombatSquad self)
        {
			// Skipping the original method leaves the squad undefeated, so the same check runs
			// again on a later call.
			if (!ShouldCombatSquadTriggerDefeatServer(self))
            {
                return;
            }
            orig.Invoke(self);
			
		}

        public override void Uninstall(Run run)
        {
			On.RoR2.TeleporterInteraction.UpdateMonstersClear -= TeleporterInteraction_UpdateMonstersClear;
			On.RoR2.TeleporterInteraction.Start -= TeleporterInteraction_Start;
			On.RoR2.CombatSquad.TriggerDefeat -= CombatSquad_TriggerDefeat;
		}

        public class ExtraBossWaveController : MonoBehaviour
        {
            /// <summary>
            /// A single instance is assigned through SingletonHelper while the controller is
            /// enabled, and that instance is what the hooks above read.
            /// </summary>
            public static ExtraBossWaveController instance;
            public BossGroup bossGroup;
            public CombatSquad combatSquad;

			/// <summary>
			/// Set once this controller has started its boss wave, so that it only does so once.
			/// </summary>

			bool hasSpawnedWaveServer = false;

			/// <summary>
			/// Set if (and only if) this controller has spawned and completed its boss wave.
			/// </summary>
			public bool waveDefeatedServer = false;

            void Awake()
            {
                bossGroup = GetComponent<BossGroup>();

				combatSquad = GetComponent<CombatSquad>();
                // The flag is only ever set to true by this event and is never reset, so a
                // controller finishes at most one wave.
                combatSquad.onDefeatedServer +=()=> waveDefeatedServer = true;
			}

            void OnEnable()
            {
                instance = SingletonHelper.Assign(instance, this);
            }

            void OnDisable()
            {
                instance = SingletonHelper.Unassign(instance, this);
            }

            void FixedUpdate()
            {
                // The check stops any further work once the wave has started.
                if (!NetworkServer.active || hasSpawnedWaveServer) 
				{ 
					return; 
				}

				if (!TeleporterInteraction.instance)
				{
					// This destroys only the component; its OnDisable then clears the static
					// instance.
					Destroy(this);
					return;
				}

				// The wave starts once the holdout charge reaches half of its full value.
				if (TeleporterInteraction.instance.holdoutZoneController && TeleporterInteraction.instance.holdoutZoneController.charge >= 0.5f)
				{

					CombatDirector combatDirector = TeleporterInteraction.instance.bossDirector;
					if (combatDirector)
					{
						// Pointing the director at this squad makes the monsters it spawns members
						// of the extra wave.
						combatDirector.combatSquad = GetComponent<CombatSquad>();
						combatDirector.enabled = true;
						// Example: a compensated coefficient of 4 with no shrine stacks gives 600
						// × 2 × 1 = 1200 credits, and one stack doubles that to 2400; the cast
						// truncates any fraction.
						combatDirector.monsterCredit += (int)(600f * Mathf.Pow(Run.instance.compensatedDifficultyCoefficient, 0.5f) * (1 + TeleporterInteraction.instance.shrineBonusStacks));
						combatDirector.currentSpawnTarget = TeleporterInteraction.instance.gameObject;
						combatDirector.SetNextSpawnAsBoss();
					}

					hasSpawnedWaveServer = true;
				}

			}
        }
    }
}
