/*
 * Patches HealthComponent.TakeDamage once at Init. After a team-index comparison and a read of the
 * selected difficulty, the difficulty constant used for the comparison is swapped for this tier's
 * EclipseDifficultyIndex. Install and Uninstall add nothing.
 */
using BepInEx;
using BepInEx.Configuration;
using HG;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EclipseExtended
{
	public class NewPermanentDamage : CustomEclipseTier<NewPermanentDamage>
	{
		public override string Description => $"Allies receive <style=cIsHealth>permanent damage</style>";

		public override string ModifyDescriptionString(string desciption)
        {
			return $"\"You only celebrate in the light... because I allow it.\" \n\n{desciption}";
		}

		public override void Init()
        {
			base.Init();
			IL.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
		}

		private void HealthComponent_TakeDamage(ILContext il)
		{
			ILCursor c = new ILCursor(il);

			bool found = c.TryGotoNext(MoveType.After,
				x => x.MatchLdarg(0),
				x => x.MatchLdfld<HealthComponent>("body"),
				x => x.MatchCallvirt<CharacterBody>("get_teamComponent"),
				x => x.MatchCallvirt<TeamComponent>("get_teamIndex"),
				x => x.MatchLdcI4(1),
				x => x.MatchBneUn(out _),
				x => x.MatchCall<Run>("get_instance"),
				x => x.MatchCallvirt<Run>("get_selectedDifficulty"),
				x => x.MatchLdcI4(out _)
				);

            if (found)
            {
                // The cursor sits after the matched constant, so stepping back once and removing
                // it deletes that load. The new constant is then emitted at the same spot. If the
                // pattern is not found, the method is left unchanged.
                c.Index--;
                c.Remove();
				c.Emit(OpCodes.Ldc_I4, (int)EclipseDifficultyIndex);
            }

            
        }

        public override void Install(Run run)
		{
		}

		public override void Uninstall(Run run)
		{
		}
	}
}
