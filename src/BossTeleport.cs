/*
 * Gives monster-team champion bodies a hidden marker item and defines an item behavior that
 * periodically teleports such a boss close to its AI's current target. Init creates the ItemDef.
 * Install and Uninstall add and remove a body-start hook that grants the item on the server.
 * BossEclipseTeleportBehavior acts only where it has authority over the body: Start caches a
 * helper prefab, the master and its first AI, and FixedUpdate checks every 10 seconds whether the
 * target is far enough away to warrant a jump.
 */
using System.Linq;

using HG;
using MonoMod;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Navigation;
using RoR2.EntitlementManagement;
using HG.Reflection;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;
using static RoR2.SceneCollection;
using RoR2.PostProcessing;
using RoR2.UI;
using RoR2.WwiseUtils;

namespace EclipseExtended
{
    public class BossTeleport : CustomEclipseTier<BossTeleport>
    {
        /// <summary>
        /// A hidden, non-removable item created once in Init and given to each qualifying boss.
        /// </summary>
        public static ItemDef BossEclipseTeleport;
        public override string Description => $"Boss Enemies: <style=cIsHealth>+Teleport to </style>";
        public override void Init()
        {
            base.Init();

            BossEclipseTeleport = GenericHiddenItem("BOSSECLIPSETELEPORT");
        }
        public override void Install(Run run)
        {
            // Fires for each body that starts while the tier is installed.
            CharacterBody.onBodyStartGlobal += CharacterBody_onBodyStartGlobal;
        }

        private void CharacterBody_onBodyStartGlobal(CharacterBody body)
        {
            // Items are granted only on the server; the check below requires an inventory because
            // GiveItem needs one.
            if (!NetworkServer.active) return;
            if (body && body.inventory)
            { if (body.isChampion)
                {
                    if (body.teamComponent)
                    {
                        if (body.teamComponent.teamIndex == TeamIndex.Monster)
                        {
                            // Only monster-team champions get the item, one stack per body start.
                            body.inventory.GiveItem(BossEclipseTeleport);
                        }
                    }
                }
            }
        }

        public override void Uninstall(Run run)
        {
            // Only stops granting the item; inventories that already hold it are untouched.
            CharacterBody.onBodyStartGlobal -= CharacterBody_onBodyStartGlobal;
        }

        public class BossEclipseTeleportBehavior : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// Starts at zero, so the first distance check happens on the first authoritative
            /// FixedUpdate.
            /// </summary>
            private float teleportAttemptTimer = 0f;
            private GameObject helperPrefab;
            private CharacterMaster master;
            private RoR2.CharacterAI.BaseAI baseAi;

            public void Start()
            {
                if (body && Util.HasEffectiveAuthority(body.gameObject))
                {
                    // The helper prefab serves only as a placement probe: the director spawns it
                    // on a node, and its position becomes the teleport destination.
                    helperPrefab = CustomEclipseTier.LegacyLoad<GameObject>("SpawnCards/HelperPrefab");

                    master = body.master;

                    // A master without AI components leaves baseAi unset, so the boss never teleports.
                    if (master && master.aiComponents.Length > 0 && master.aiComponents[0])
                        baseAi = master.aiComponents[0];
                }
            }

            public void FixedUpdate()
            {
                if (baseAi && body && Util.HasEffectiveAuthority(body.gameObject))
                { 
                    teleportAttemptTimer -= Time.fixedDeltaTime;
                    if (teleportAttemptTimer <= 0f)
                    {
                        // Reset before the distance test, so a check that finds the target close
                        // still waits another 10 seconds.
                        teleportAttemptTimer = 10f;
                        RoR2.CharacterAI.BaseAI.Target target = baseAi.currentEnemy;
                        if (target.gameObject && target.characterBody)
                        {
                            Vector3 from = body.corePosition;
                            Vector3 to = target.characterBody.corePosition;
                            // Example: a target 80 units away triggers a jump, while one 40 units
                            // away does not.
                            if (Vector3.Distance(from, to) >= 50f)
                            {
                                // A throwaway spawn card that matches the boss's hull, and uses
                                // the air graph for flying bodies, so the chosen node fits the
                                // body.
                                SpawnCard spawnCard = ScriptableObject.CreateInstance<SpawnCard>();
                                spawnCard.hullSize = body.hullClassification;
                                spawnCard.nodeGraphType = body.isFlying ? MapNodeGroup.GraphType.Air : MapNodeGroup.GraphType.Ground;
                                spawnCard.prefab = helperPrefab;
                                // Approximate placement looks for a node 30 to 50 units from the
                                // target, so a boss that was 80 units away lands roughly 30 to 50
                                // units from it. A null result means no node fit, and no teleport
                                // happens.
                                GameObject helperObject = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(spawnCard,
                                new DirectorPlacementRule
                                {
                                    placementMode = DirectorPlacementRule.PlacementMode.Approximate,
                                    position = to,
                                    minDistance = 30f,
                                    maxDistance = 50f
                                }, RoR2Application.rng));
                                if (helperObject)
                                {
                                    Vector3 teleportPosition = helperObject.transform.position;

                                    Debug.Log("BossEclipseTeleport teleport for " + body.name);

                                    TeleportHelper.TeleportBody(body, teleportPosition);

                                    GameObject teleportEffectPrefab = Run.instance.GetTeleportEffectPrefab(body.gameObject);
                                    if (teleportEffectPrefab)
                                    {
                                        EffectManager.SimpleEffect(teleportEffectPrefab, teleportPosition, Quaternion.identity, true);
                                    }
                                    // The helper object and the spawn card exist only for this
                                    // lookup and are destroyed right after it. The card is
                                    // destroyed even when no helper spawned.
                                    Destroy(helperObject);
                                }
                                Destroy(spawnCard);
                            }
                        }
                    }       
                }
            }
        }
    }
}
