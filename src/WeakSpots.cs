/*
 * Cuts damage to monster-team bodies to a fifth unless the hit lands on a sniper weak spot.
 * Install hooks HealthComponent.TakeDamage and Uninstall unhooks it, while IsWeakSpotHit does the
 * geometry.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EclipseExtended
{
    public class WeakSpots : CustomEclipseTier<WeakSpots>
    {
        public override string Description => "Enemy Scaling: <style=cIsHealth>+50% and endless</style>";

        /// <summary>
        /// Projects the offset from each sniper-target hurtbox to the hit point onto the plane
        /// across the hit direction, which gives its distance from the line of fire. For example,
        /// an offset of (0.3, 0, 0.8) along direction (0, 0, 1) projects to (0.3, 0, 0) with
        /// squared length 0.09, which counts as a hit if it is within
        /// HurtBox.sniperTargetRadiusSqr. A missing group or no sniper targets yields false.
        /// </summary>
        public static bool IsWeakSpotHit(HurtBoxGroup hurtBoxGroup, Vector3 point, Vector3 direction)
        {
            if (hurtBoxGroup)
            {
                foreach (HurtBox hurtBox in hurtBoxGroup.hurtBoxes)
                {
                    if (hurtBox && hurtBox.isSniperTarget && Vector3.ProjectOnPlane(point - hurtBox.transform.position, direction).sqrMagnitude <= HurtBox.sniperTargetRadiusSqr)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override void Install(Run run)
        {
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
        }

        private void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Applies only when the victim is on the monster team and damageType bit 67108864 is
            // clear; the direction comes from the hit's force. A hit off the weak spot keeps 20%,
            // so 100 damage becomes 20, shown in the DeathMark colour.
            if (self.body && self.body.hurtBoxGroup && self.body.teamComponent && self.body.teamComponent.teamIndex == TeamIndex.Monster && ((uint)damageInfo.damageType & 67108864u) == 0)
            {
                if (!IsWeakSpotHit(self.body.hurtBoxGroup, damageInfo.position, damageInfo.force.normalized))
                {
                    damageInfo.damage *= 0.20f;
                    damageInfo.damageColorIndex = DamageColorIndex.DeathMark;
                }
            }
            orig(self, damageInfo);
        }

        private bool BulletAttack_DefaultHitCallbackImplementation(On.RoR2.BulletAttack.orig_DefaultHitCallbackImplementation orig, BulletAttack bulletAttack, ref BulletAttack.BulletHit hitInfo)
        {
            var attackerCharacterBody = bulletAttack.owner ? bulletAttack.owner.GetComponent<CharacterBody>() : null;
            if (attackerCharacterBody && attackerCharacterBody.teamComponent && attackerCharacterBody.teamComponent.teamIndex == TeamIndex.Player)
            {
                bulletAttack.modifyOutgoingDamageCallback += delegate (BulletAttack _bulletAttack, ref BulletAttack.BulletHit info, DamageInfo damageInfo)
                {
                    if (!IsWeakSpotHit(info.hitHurtBox.hurtBoxGroup, info.point, info.direction))
                    {
                        damageInfo.damage *= 0.20f;
                    }
                };
            }

            return orig(bulletAttack, ref hitInfo);
        }

        public override void Uninstall(Run run)
        {
            On.RoR2.HealthComponent.TakeDamage -= HealthComponent_TakeDamage;
        }
    }
}
