/*
 * Caps the vision of player-team bodies that stand outside every active holdout zone, and slows
 * the vision-limit screen effect so the change fades in. Init patches VisionLimitEffect.LateUpdate
 * once. Install only wires the HoldoutZoneController enable and disable hooks, which switch a
 * ToggleAction between ActivateMonitor and DeactivateMonitor. While the monitor is on, a
 * fixed-update pass moves player bodies into or out of the static blindedAllies set and marks
 * their stats dirty. The RecalculateStats hook then clamps visionDistance for bodies in that set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using HG;
using MonoMod;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using R2API;
using RoR2;
using RoR2.PostProcessing;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace EclipseExtended
{
    public class BlindOutsideTeleporter : CustomEclipseTier<BlindOutsideTeleporter>
    {
        /// <summary>
        /// Built per run in Install and cleared in Uninstall. The zone hooks switch it on when a
        /// zone enables and off when the last zone disables.
        /// </summary>
        public ToggleAction monitorAllies;
        /// <summary>
        /// Player bodies that are currently outside every holdout zone. It is null while the
        /// monitor is off, and the handlers that read it are subscribed only while the monitor is
        /// on.
        /// </summary>
        public static HashSet<CharacterBody> blindedAllies;
        
        public override string Description => $"Allies outside the Teleporter zone are <style=cIsHealth>blinded</style>";

        public override void Init()
        {
            base.Init();

            // The IL patch is applied once at Init and never removed, so the slower vision effect
            // also applies in runs where this tier is not installed.
            IL.RoR2.PostProcessing.VisionLimitEffect.LateUpdate += VisionLimitEffect_LateUpdate;
        }

        /// <summary>
        /// Three searches run in sequence from one cursor, and each starts where the previous match
        /// ended. They must therefore match in the order the constants appear in LateUpdate. A
        /// failed search leaves the cursor where it was and skips only that one edit.
        /// </summary>
        private void VisionLimitEffect_LateUpdate(ILContext il)
        {
            ILCursor c = new ILCursor(il);

            bool success = c.TryGotoNext(MoveType.After,
                x => x.MatchLdcR4(out _),
                x => x.MatchStloc(out _),
                x => x.MatchLdcR4(4000f),
                x => x.MatchStloc(out _));

            if (success)
            {
                // After the match the cursor sits past the final stloc. Stepping back one makes
                // Prev the ldc.r4 4000 instruction, whose constant becomes 400, a tenth of the
                // value that local starts with.
                c.Index--;
                c.Prev.Operand = 400f;
            }

            success = c.TryGotoNext(MoveType.After,
                x => x.MatchLdarg(0),
                x => x.MatchLdarg(0),
                x => x.MatchLdfld<VisionLimitEffect>("currentAlpha"),
                x => x.MatchLdloc(out _),
                x => x.MatchLdarg(0),
                x => x.MatchLdflda<VisionLimitEffect>("alphaVelocity"),
                x => x.MatchLdcR4(0.2f));

            if (success)
            {
                // Prev is the 0.2 smoothing time passed to the alpha SmoothDamp. Doubling it to
                // 0.4 makes the overlay fade in and out about half as fast.
                c.Prev.Operand = 0.4f;
            }

            success = c.TryGotoNext(MoveType.After,
                x => x.MatchLdarg(0),
                x => x.MatchLdarg(0),
                x => x.MatchLdfld<VisionLimitEffect>("currentVisionDistance"),
                x => x.MatchLdloc(out _),
                x => x.MatchLdarg(0),
                x => x.MatchLdflda<VisionLimitEffect>("currentVisionDistanceVelocity"),
                x => x.MatchLdcR4(0.2f)); // SmoothDamp(_.currentVisionDistance, distanceLimit, ref _.currentVisionDistanceVelocity, 0.2f)

            if (success)
            {
                // The same doubling for the vision distance SmoothDamp, so the visible radius
                // shrinks and recovers more slowly.
                c.Prev.Operand = 0.4f;
            }
        }

        public override void Install(Run run)
        {
            monitorAllies = new ToggleAction(ActivateMonitor, DeactivateMonitor);
            On.RoR2.HoldoutZoneController.OnEnable += HoldoutZoneController_OnEnable;
            On.RoR2.HoldoutZoneController.OnDisable += HoldoutZoneController_OnDisable;
        }

        public override void Uninstall(Run run)
        {
            On.RoR2.HoldoutZoneController.OnEnable -= HoldoutZoneController_OnEnable;
            On.RoR2.HoldoutZoneController.OnDisable -= HoldoutZoneController_OnDisable;

            // Switches the monitor off in case a zone is still enabled when the run ends, so its
            // global hooks do not outlive the run.
            monitorAllies.SetActive(false);
            monitorAllies = null;
        }

        private void HoldoutZoneController_OnEnable(On.RoR2.HoldoutZoneController.orig_OnEnable orig, HoldoutZoneController self)
        {
            // Called for every zone that enables, including when another zone is already active.
            monitorAllies.SetActive(true);
            orig(self);
        }

        private void HoldoutZoneController_OnDisable(On.RoR2.HoldoutZoneController.orig_OnDisable orig, HoldoutZoneController self)
        {
            // orig runs first so the tracker check below reflects this zone's disable. The monitor
            // stays on while any other zone is still tracked.
            orig(self);
            if (!InstanceTracker.Any<HoldoutZoneController>())
            {
                monitorAllies.SetActive(false);
            }
        }

        public void ActivateMonitor()
        {
            blindedAllies = new HashSet<CharacterBody>();
            // Membership is recomputed every fixed update rather than only on zone events, so
            // walking into or out of a radius is picked up within one tick.
            RoR2Application.onFixedUpdate += RoR2Application_onFixedUpdate;
            On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
            CharacterBody.onBodyDestroyGlobal += CharacterBody_onBodyDestroyGlobal;
        }

        public void DeactivateMonitor()
        {
            RoR2Application.onFixedUpdate -= RoR2Application_onFixedUpdate;
            On.RoR2.CharacterBody.RecalculateStats -= CharacterBody_RecalculateStats;
            CharacterBody.onBodyDestroyGlobal -= CharacterBody_onBodyDestroyGlobal;
            // With the hook gone, recalculating lifts the vision cap of those still blinded.
            foreach (CharacterBody body in blindedAllies)
                body.MarkAllStatsDirty();
            blindedAllies = null;
        }

        private void RoR2Application_onFixedUpdate()
        {
            UpdateAllies();
        }

        // monitor ally list for those outside the zone
        public static void UpdateAllies()
        {
            ReadOnlyCollection<TeamComponent> teamMembers = TeamComponent.GetTeamMembers(TeamIndex.Player);
            
            for (int i = 0; i < teamMembers.Count; i++)
            {
                TeamComponent teamComponent = teamMembers[i];

                bool inRadius = (teamComponent && teamComponent.body) && IsBodyInAnyHoldoutZone(teamComponent.body);
                // The set changes only when a body's position and its membership agree in the
                // wrong way. A body inside a zone that is still in the set is removed, and a body
                // outside that is not yet in the set is added. Bodies already in the right state
                // are left alone, so MarkAllStatsDirty runs only on a transition.
                if (inRadius == blindedAllies.Contains(teamComponent.body))
                {
                    if (inRadius)
                        blindedAllies.Remove(teamComponent.body);
                    else
                        blindedAllies.Add(teamComponent.body);

                    // Forces RecalculateStats, where the hook below applies or drops the cap.
                    teamComponent.body.MarkAllStatsDirty();
                }
            }
        }

        private void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig(self);

            // Runs after orig so the cap sits on top of every other vision change. Min keeps a
            // range that is already shorter, e.g. 100 becomes 60 while 40 stays 40.
            if (self.teamComponent.teamIndex == TeamIndex.Player && blindedAllies.Contains(self))
            {
                self.visionDistance = Mathf.Min(self.visionDistance, 60f);
            }
        }

        /// <summary>
        /// Returns true at the first tracked holdout zone whose charging radius contains the body,
        /// and false when no zone is tracked.
        /// </summary>
        public static bool IsBodyInAnyHoldoutZone(CharacterBody body)
        {
            var instancesList = InstanceTracker.GetInstancesList<HoldoutZoneController>();
            for (int i = 0, j = instancesList.Count; i < j; i++)
            {
                HoldoutZoneController holdoutZone = instancesList[i];

                if (holdoutZone.IsBodyInChargingRadius(body))
                {
                    return true;
                }
            }

            return false;
        }

        private void CharacterBody_onBodyDestroyGlobal(CharacterBody body)
        {
            // Dropping destroyed bodies keeps the set from holding dead references that
            // DeactivateMonitor would later mark dirty.
            if (blindedAllies.Contains(body))
            {
                blindedAllies.Remove(body);
            }
        }
    }
}
