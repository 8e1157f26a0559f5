/*
 * Holds handlers for a tier in which monster-team bodies survive the hit that would kill them.
 * Damage is made non-lethal, and a body left at 1 health or less gets an immunity buff for
 * finalStandDuration seconds plus a "Final Stand!" text effect. When the last immunity stack is
 * removed, a broken buff is added, and the rendering handlers use that buff to draw a dark overlay
 * and faded materials. Init prepares the text effect from the bear-proc effect prefab.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using EntityStates.Heretic;
using MonoMod.Cil;
using R2API;
using R2API.Utils;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EclipseExtended
{
	public class FinalStand : CustomEclipseTier<FinalStand>
	{
		public static float finalStandDuration = 3f;

		public static BuffDef ImmuneBuff;

		public static BuffDef BrokenBuff;

		public static GameObject FinalStandEffect;

		public static Color materialColor = Color.black;

		private static Material brokenOverlayMaterial;

		private static readonly Dictionary<Material, Material> brokenRendererMaterials = new Dictionary<Material, Material>();

		public override string Description => $"Enemy Final Stand Duration: <style=cIsHealth>+{finalStandDuration}s</style>";

		public override void Init()
        {
			base.Init();
			RegisterBuffs();
			Effects();
        }

		private static void RegisterBuffs()
        {
		}

		private static void Effects()
        {
			// The clone is not network-registered, since it is shown through EffectManager.
			FinalStandEffect = PrefabAPI.InstantiateClone(LegacyLoad<GameObject>("Prefabs/Effects/BearProc"), "FinalStandEffect", false);

            GameObject gameObject = FinalStandEffect.transform.Find("TextCamScaler/TextRiser/TextMeshPro").gameObject;
			RoR2.UI.LanguageTextMeshController textController = gameObject.GetComponent<RoR2.UI.LanguageTextMeshController>();
			// Hiding the Fluff child leaves only the risen text.
			FinalStandEffect.transform.Find("Fluff").gameObject.SetActive(false);

			string key = "EFFECT_FINALSTAND_ACTIVATE";
			string value = "Final Stand!";
			textController.token = key;
			FinalStandEffect.transform.localScale = new Vector3(2f, 2f, 2f);

			// Registering the token lets the text controller set above resolve it to the new text.
			LanguageAPI.Add(key, value);
		}

		public override void Install(Run run)
        {
		}

		public override void Uninstall(Run run)
        {
		}

		private void CharacterModel_InstanceUpdate(On.RoR2.CharacterModel.orig_InstanceUpdate orig, CharacterModel self)
		{
			orig.Invoke(self);
			// A material is built only while no override exists, so each model gets one copy and
			// keeps it.
			if (self.particleMaterialOverride == null && self.body && self.body.HasBuff(BrokenBuff))
			{
				Material material = UnityEngine.Object.Instantiate<Material>(SpawnState.overlayMaterial);
				material.SetColor("_TintColor", materialColor);
				material.SetFloat("_ExternalAlpha", 0.3f);
				material.mainTexture = CharacterModel.ghostParticleReplacementMaterial.mainTexture;
				self.particleMaterialOverride = material;
			}
		}

		private void CharacterModel_UpdateOverlays(On.RoR2.CharacterModel.orig_UpdateOverlays orig, CharacterModel self)
		{
			orig.Invoke(self);
			if (self.body)
			{
				// The overlay material is made once and reused by every later update.
				Material material = brokenOverlayMaterial;
				// This material is created on first use and shared by all models afterwards.
				if (!material)
				{
					material = brokenOverlayMaterial = UnityEngine.Object.Instantiate<Material>(SpawnState.overlayMaterial);
					material.SetColor("_TintColor", materialColor);
					material.SetFloat("_ExternalAlpha", 0.9f);
					material.mainTexture = CharacterModel.ghostMaterial.mainTexture;
				}
				// Adds the dark overlay only while the broken buff is present; the overlay list is
				// rebuilt on each overlay update.
				this.UpdateTempOverlay(material, self.body.HasBuff(BrokenBuff), self);
			}
		}

		private void CharacterModel_UpdateRendererMaterials(On.RoR2.CharacterModel.orig_UpdateRendererMaterials orig, CharacterModel self, Renderer renderer, Material defaultMaterial, bool ignoreOverlays)
		{
			// Under these conditions the original method is replaced entirely, so every step it
			// would take has to be done here.
			if (self.visibility == VisibilityLevel.Visible && !ignoreOverlays && self.body && self.body.HasBuff(BrokenBuff))
			{
				// One faded copy per default material, made once and reused.
				if (!brokenRendererMaterials.TryGetValue(defaultMaterial, out Material material))
				{
					material = brokenRendererMaterials[defaultMaterial] = UnityEngine.Object.Instantiate<Material>(defaultMaterial);
					material.SetFloat("_ExternalAlpha", 0.5f);
				}
				// ignoreOverlays is always false inside this branch, so the count equals the
				// active overlays plus one for the faded copy. For example, 2 overlays give a
				// 3-slot array with the copy at index 0 and the overlays at indices 1 and 2.
				int materialCount = ignoreOverlays ? 0 : self.activeOverlayCount;
				if (material)
				{
					materialCount++;
				}
				// The array for this count is shared and is overwritten on every call.
				Material[] materials = CharacterModel.sharedMaterialArrays[materialCount];
				int materialIndex = 0;
				if (material)
				{
					materials[materialIndex++] = material;
				}
				if (!ignoreOverlays)
				{
					for (int i = 0; i < self.activeOverlayCount; i++)
					{
						materials[materialIndex++] = self.currentOverlays[i];
					}
				}
				renderer.sharedMaterials = materials;
				return;
			}
			orig.Invoke(self, renderer, defaultMaterial, ignoreOverlays);
		}

		private void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
		{
			if (!NetworkServer.active)
			{
				return;
			}

			bool shouldConvertDamage = false;
			// Equality with Generic means the NonLethal bit is not yet set, so a hit that is
			// already non-lethal is left alone and is not treated as a final stand.
			if (Run.instance.selectedDifficulty >= EclipseDifficultyIndex && self.body && !self.body.HasBuff(BrokenBuff) && self.body.teamComponent && self.body.teamComponent.teamIndex == TeamIndex.Monster && (damageInfo.damageType & DamageType.NonLethal) == DamageType.Generic)
			{
				shouldConvertDamage = true;
                damageInfo.damageType |= DamageType.NonLethal;
			}

			orig.Invoke(self, damageInfo);
			if (shouldConvertDamage)
			{
				// The bit is cleared again after the original method runs, so the damage info
				// passed on afterwards no longer carries it.
				damageInfo.damageType &= ~DamageType.NonLethal;
				// Non-lethal damage stops at 1 health, so a value at or below 1 means this hit
				// would otherwise have been fatal.
				if (self.alive && self.body && !self.body.HasBuff(ImmuneBuff) && self.health <= 1f)
				{
					// With a duration of 3, this gives timed applications of 1, 2 and 3 seconds,
					// so the buff lasts 3 seconds in all.
					for (int i = 1; i <= finalStandDuration; i++)
					{
						self.body.AddTimedBuff(ImmuneBuff, i);
					}
					EffectData effectData = new EffectData
					{
						origin = damageInfo.position,
						rotation = Util.QuaternionSafeLookRotation((damageInfo.force != Vector3.zero) ? damageInfo.force : UnityEngine.Random.onUnitSphere)
					};
					EffectManager.SpawnEffect(FinalStandEffect, effectData, true);
				}
			}
		}

		private void CharacterBody_RemoveBuff_BuffIndex(On.RoR2.CharacterBody.orig_RemoveBuff_BuffIndex orig, CharacterBody self, BuffIndex buffType)
		{
			orig.Invoke(self, buffType);
			// The broken buff is added only when the last immunity stack is gone, not on each
			// expiry.
			if (NetworkServer.active && buffType == ImmuneBuff.buffIndex && !self.HasBuff(ImmuneBuff))
			{
				self.AddBuff(BrokenBuff);
			}
		}

		private void UpdateTempOverlay(Material overlayMaterial, bool condition, CharacterModel self)
		{
			// The overlay is skipped once the model's overlay slots are full.
			if (self.activeOverlayCount >= CharacterModel.maxOverlays)
			{
				return;
			}
			if (condition)
			{
				self.currentOverlays[self.activeOverlayCount++] = overlayMaterial;
			}
		}
	}
}
