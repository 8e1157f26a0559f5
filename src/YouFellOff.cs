/*
 * Scales player damage down with range and fades the damage numbers to match. On the server, the
 * TakeDamage hook computes a falloff factor for each hit and multiplies the damage by it. It
 * stores the factor in a static field, which the property setter pushes to clients when it
 * changes. The FindColor hook then fades the damage colour by that last stored factor, where -1
 * means no fade.
 */
using RoR2;
using System;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking;
using R2API.Networking.Interfaces;
using NetworkingAPI = R2API.Networking.NetworkingAPI;

namespace EclipseExtended
{
    public class YouFellOff : CustomEclipseTier<YouFellOff>
    {

        public static Color empty = new Color(0, 0, 0, 0);
        /// <summary>
        /// Factor of the most recent processed hit, shared by all hits; -1 means the last hit was
        /// not scaled.
        /// </summary>
        public static float lastRecievedFalloffFactor = -1f;

        public override string Description => "Ally Damage Over Range: <style=cIsHealth>-50%</style>";

        public static float NetworkLastRecievedFalloffFactor
        {
            get
            {
                return lastRecievedFalloffFactor;
            }
            set
            {
                // Only changes are sent, so a series of equal factors costs one message.
                if (lastRecievedFalloffFactor != value)
                {
                    lastRecievedFalloffFactor = value;
                    new SyncLastRecievedFalloffFactor(value).Send(NetworkDestination.Clients);
                }
            }
        }

        public class SyncLastRecievedFalloffFactor : INetMessage
        {
            float LastRecieved;
            public SyncLastRecievedFalloffFactor()
            {
            }

            public SyncLastRecievedFalloffFactor(float newLastRecieved)
            {
                LastRecieved = newLastRecieved;
            }

            void ISerializableObject.Serialize(NetworkWriter writer)
            {
                writer.Write(LastRecieved);
            }

            void ISerializableObject.Deserialize(NetworkReader reader)
            {
                LastRecieved = reader.ReadSingle();
            }

            void INetMessage.OnReceived()
            {
                // On a host, the setter has already written the field.
                if (NetworkServer.active) return;
                YouFellOff.lastRecievedFalloffFactor = LastRecieved;
            }
        }

        public static float CalcFalloffFactor(float distance)
        {
            // Gives full damage up to 10 units and half damage from 60 units on, linear in
            // between; at 35 units InverseLerp gives 0.5 and the factor is 0.75.
            return 0.5f + Mathf.Clamp01(Mathf.InverseLerp(60, 10, distance))*0.5f;
        }

        public static void HandleDamageOverRangeServer(DamageInfo damageInfo)
        {
            // Uses the same damageType bit test as WeakSpots. Hits with that bit set, without an
            // attacker, or not from a player-team body reset the factor to -1 and keep full
            // damage.
            if (damageInfo.attacker && ((uint)damageInfo.damageType & 67108864u) == 0)
            {
                var attackerCharacterBody = damageInfo.attacker.GetComponent<CharacterBody>();
                if (attackerCharacterBody && attackerCharacterBody.teamComponent && attackerCharacterBody.teamComponent.teamIndex == TeamIndex.Player)
                {
                    // Distance is measured from the inflictor, unless it is missing or carries
                    // ProjectileSingleTargetImpact, in which case the attacker's position is used.
                    var damageOrigin = damageInfo.inflictor && !damageInfo.inflictor.GetComponent<RoR2.Projectile.ProjectileSingleTargetImpact>() ? damageInfo.inflictor : damageInfo.attacker;
                    if (damageOrigin)
                    {
                        float distance = Vector3.Distance(damageOrigin.transform.position, damageInfo.position);
                        var falloff = CalcFalloffFactor(distance);
                        damageInfo.damage *= falloff;
                        NetworkLastRecievedFalloffFactor = falloff;
                        return;
                    }
                }
            }
            NetworkLastRecievedFalloffFactor = -1f;
        }

        public override void Init()
        {
            base.Init();

            NetworkingAPI.RegisterMessageType<SyncLastRecievedFalloffFactor>();
        }

        public override void Install(Run run)
        {
            On.RoR2.DamageColor.FindColor += DamageColor_FindColor;
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
        }

        private Color DamageColor_FindColor(On.RoR2.DamageColor.orig_FindColor orig, DamageColorIndex colorIndex)
        {
            var before = orig(colorIndex);
            if (lastRecievedFalloffFactor == -1f)
                return before;
            // Lerps every channel, alpha included, toward transparent black; a factor of 0.75
            // keeps three quarters of each channel.
            return Color.Lerp(YouFellOff.empty, before, lastRecievedFalloffFactor);
        }

        private void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Only the server scales damage, and it does so before orig, so orig receives the
            // reduced amount.
            if (NetworkServer.active)
            {
                HandleDamageOverRangeServer(damageInfo);
            }
            orig(self, damageInfo);
        }

        public override void Uninstall(Run run)
        {
            On.RoR2.DamageColor.FindColor -= DamageColor_FindColor;
	        On.RoR2.HealthComponent.TakeDamage -= HealthComponent_TakeDamage;
        }
    }
}
