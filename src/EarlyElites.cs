using HG;
using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EclipseExtended
{
    /// <summary>
    /// Eclipse tier that lets weaker copies of the post-loop elites spawn from stage 2 until the
    /// first loop is cleared.
    /// </summary>
    public class EarlyElites : CustomEclipseTier<EarlyElites>
    {
        public static CombatDirector.EliteTierDef basicEliteTier;
        public static HashSet<EliteDef> fakePostLoopElites = new HashSet<EliteDef>();

        public override string Description => "Powerful elites <style=cIsHealth>appear earlier</style>";

        public static EliteDef[] BasicElites => new EliteDef[]
        {
            RoR2Content.Elites.Lightning,
            RoR2Content.Elites.Ice,
            RoR2Content.Elites.Fire,
            DLC1Content.Elites.Earth
        };

        public static EliteDef[] PostLoopElites => new EliteDef[]
        {
            RoR2Content.Elites.Poison,
            RoR2Content.Elites.Haunted
        };

        [RoR2.SystemInitializer(typeof(CombatDirector))]
        public static void AfterCombatDirectorInit()
        {
            if (instance != null)
                instance.AddEliteTier();
        }

        public void AddEliteTier()
        {
            // First we need to find the post loop elite tier.
            var tier = CombatDirector.eliteTiers.FirstOrDefault(t => PostLoopElites.All(e => t.eliteTypes.Contains(e)));
            // If this is not found, we will try the tier with cost 6
            if (tier == null)
                tier = CombatDirector.eliteTiers.FirstOrDefault(t => t.costMultiplier == (CombatDirector.baseEliteCostMultiplier * 6));
            var postLoopEliteTier = tier;

            if (postLoopEliteTier == null)
            {
                Log(BepInEx.Logging.LogLevel.Warning, $"{this}: Could not locate post loop elite tier!!");
                return;
            }

            // We need to fake it because we can't just modify the elites to allow them to appear in the initial loop.
            // This is due to a vanilla bug that means none-one loop enemies cannot spawn elite versions of themselves, so it will just cause the spawn of a lightning enemy.
            // We resolve this by making new EliteDefs that emulate the post loop ones, but we don't enforce the usual post loop rule.
            var elites = postLoopEliteTier.eliteTypes;
            // The new defs take indices starting right after the current catalog end; the array is
            // grown first so RegisterElite can store them.
            int baseEliteIndex = EliteCatalog.eliteDefs.Length;
            System.Array.Resize(ref EliteCatalog.eliteDefs, baseEliteIndex + elites.Length);

            for (int i = 0; i < elites.Length; i++)
            {
                EliteDef old = elites[i];
                EliteDef newDef = ScriptableObject.CreateInstance<EliteDef>();
                newDef.color = old.color;
                // Scales the damage and health boosts down for early stages; for example, a 6x
                // health boost becomes about 1.83x.
                newDef.damageBoostCoefficient = old.damageBoostCoefficient * 0.4167f;
                newDef.healthBoostCoefficient = old.healthBoostCoefficient * 0.3055f;
                newDef.eliteEquipmentDef = old.eliteEquipmentDef;
                newDef.modifierToken = old.modifierToken;
                newDef.shaderEliteRampIndex = old.shaderEliteRampIndex;
                EliteIndex newDefEliteIndex = (EliteIndex)(baseEliteIndex + i);
                EliteCatalog.RegisterElite(newDefEliteIndex, newDef);
                // The set records the copies so IsAvailable and Uninstall can tell them apart from
                // the real elites.
                fakePostLoopElites.Add(newDef);
            }

            // Now we're actually getting the basic elite tier
            // Have to do this after all the registration just to be extra safe :)
            // The basic elite tier is any which includes all non-post-loop elites, preferably with no others
            tier = CombatDirector.eliteTiers.FirstOrDefault(t => BasicElites.All(e => t.eliteTypes.Contains(e)));
            if (tier == null)
                tier = CombatDirector.eliteTiers.FirstOrDefault(t => t.costMultiplier == CombatDirector.baseEliteCostMultiplier);
            basicEliteTier = tier;

            if (basicEliteTier == null)
            {
                Log(BepInEx.Logging.LogLevel.Warning, $"{this}: Could not locate basic elite tier!!");
                return;
            }
        }

        public override void Install(Run run)
        {
            // Bootstrap fake elites by inserting into the basic elite tier.
            if (basicEliteTier != null)
            {
                foreach (EliteDef d in fakePostLoopElites)
                {
                    EliteDef cd = d;
                    // Appended on each Install and removed in Uninstall, so the basic tier carries
                    // the copies only while this tier is active.
                    ArrayUtils.ArrayAppend(ref basicEliteTier.eliteTypes, ref cd);
                }
            }

            On.RoR2.EliteDef.IsAvailable += EliteDef_IsAvailable;
        }

        private bool EliteDef_IsAvailable(On.RoR2.EliteDef.orig_IsAvailable orig, EliteDef self)
        {
            bool isAvailable = orig(self);
            if (fakePostLoopElites.Contains(self))
                isAvailable &= (Run.instance.stageClearCount > 0 && Run.instance.loopClearCount == 0);
            return isAvailable;
        }

        public override void Uninstall(Run run)
        {
            On.RoR2.EliteDef.IsAvailable -= EliteDef_IsAvailable;

            // Just skip it if we havent actually run yet.
            if (basicEliteTier != null)
            {
                // Remove any fake elites we put in earlier.
                for (int i = basicEliteTier.eliteTypes.Length - 1; i >= 0; i--)
                {
                    if (fakePostLoopElites.Contains(basicEliteTier.eliteTypes[i]))
                        ArrayUtils.ArrayRemoveAtAndResize(ref basicEliteTier.eliteTypes, i, 1);
                }
            }
        }
    }
}
