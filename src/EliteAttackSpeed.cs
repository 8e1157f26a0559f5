/*
 * Whenever stats are recalculated, adds speedAddition to the base attack speed of each elite on
 * the monster team. The hook is added in Install and removed in Uninstall.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace EclipseExtended
{
    public class EliteAttackSpeed : CustomEclipseTier<EliteAttackSpeed>
    {
        public static float speedAddition = 0.6f;

        public override string Description => "Elite Enemy Attack Speed: <style=cIsHealth>+" + (speedAddition * 100f) + "%</style>";

        public override void Install(Run run)
        {
            RecalculateStatsAPI.GetStatCoefficients += IncreaseEliteAttackSpeed;
        }
        private void IncreaseEliteAttackSpeed(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Non-monster teams and non-elites are left unchanged; with 0.6, the description shows
            // +60%.
            if (sender && sender.teamComponent && sender.teamComponent.teamIndex == TeamIndex.Monster && sender.isElite)
            {
                args.baseAttackSpeedAdd += speedAddition;
            }
        }

        public override void Uninstall(Run run)
        {
            RecalculateStatsAPI.GetStatCoefficients -= IncreaseEliteAttackSpeed;
        }
    }
}
