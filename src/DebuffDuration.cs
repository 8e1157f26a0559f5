/*
 * Lengthens harmful effects on player-team bodies by a factor of 1 + negativeEffectIncrease, so
 * with 1.0 a three-second debuff lasts six. Three hook handlers do the scaling: two for timed
 * buffs flagged as debuffs and one for damage-over-time inflictions. Each handler changes the
 * duration and then calls the original.
 */
using RoR2;
using UnityEngine;

namespace EclipseExtended
{
    public class DebuffDuration : CustomEclipseTier<DebuffDuration>
    {
        public static float negativeEffectIncrease = 1.0f;

        public override string Description => "Ally Negative Effect Duration: <style=cIsHealth>+" + (negativeEffectIncrease * 100.0f) + "%</style>";

        public override void Install(Run run)
        {
        }

        private void CharacterBody_AddTimedBuff_BuffDef_float_int(On.RoR2.CharacterBody.orig_AddTimedBuff_BuffDef_float_int orig, CharacterBody self, BuffDef buffDef, float duration, int maxStacks)
        {
            // This overload scales only when the body already holds at least maxStacks of the
            // buff, and only for player-team debuffs.
            if (self.GetBuffCount(buffDef) >= maxStacks && self.teamComponent && self.teamComponent.teamIndex == TeamIndex.Player && buffDef.isDebuff)
                duration *= 1 + negativeEffectIncrease;

            orig(self, buffDef, duration, maxStacks);
        }

        private void DotController_InflictDot_refInflictDotInfo(On.RoR2.DotController.orig_InflictDot_refInflictDotInfo orig, ref InflictDotInfo inflictDotInfo)
        {
            var victimObject = inflictDotInfo.victimObject;
            var victimBody = victimObject ? victimObject.GetComponent<CharacterBody>() : null;
            // Damage-over-time is scaled for any player-team victim, without checking whether the
            // effect is a debuff.
            if (victimBody && victimBody.teamComponent && victimBody.teamComponent.teamIndex == TeamIndex.Player)
                inflictDotInfo.duration *= (1.0f + negativeEffectIncrease);

            orig(ref inflictDotInfo);
        }

        private void IncreaseTimedBuffDuration(On.RoR2.CharacterBody.orig_AddTimedBuff_BuffDef_float orig, CharacterBody self, BuffDef buffDef, float duration)
        {
            if (self.teamComponent && self.teamComponent.teamIndex == TeamIndex.Player && buffDef.isDebuff)
                duration *= 1 + negativeEffectIncrease;

            orig(self, buffDef, duration);
        }

        public override void Uninstall(Run run)
        {
        }
    }
}
