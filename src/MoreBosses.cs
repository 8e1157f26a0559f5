/*
 * Raises the teleporter's shrine bonus stack count by bossBonus on the server right after each
 * teleporter starts. The hook is added per run in Install and removed in Uninstall.
 */
using BepInEx;
using BepInEx.Configuration;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EclipseExtended
{
	public class MoreBosses : CustomEclipseTier<MoreBosses>
	{
		public static int bossBonus = 1;

		public override string Description => $"Teleporter Boss Spawns: <style=cIsHealth>+{bossBonus * 100}%</style>";

		public override void Install(Run run)
        {
			On.RoR2.TeleporterInteraction.Start += AddBonusStack;
		}

        private void AddBonusStack(On.RoR2.TeleporterInteraction.orig_Start orig, TeleporterInteraction self)
        {
			orig.Invoke(self);
			if (NetworkServer.active)
			{
				// A value of 1 shows as +100%. The extra boss wave also multiplies its credit by 1
				// plus these stacks.
				self.shrineBonusStacks += bossBonus;
			}
		}

		public override void Uninstall(Run run)
        {
			On.RoR2.TeleporterInteraction.Start -= AddBonusStack;
		}

	}
}
