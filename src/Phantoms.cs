/*
 * Revives monsters once, as phantoms, when they die with no extra-life items. An ExtraLife is
 * granted before the original death handling runs, then the master respawns at once with the
 * hidden Phantom tracker, Ghost and HealthDecay. Bodies that hold the tracker are slowed, leave no
 * corpse and render with swapped ghost materials. Their masters are the only monster masters that
 * can count as out of lives.
 */
using BepInEx;
using BepInEx.Configuration;
using MonoMod.RuntimeDetour;
using R2API;
using RoR2;
using RoR2.UI.MainMenu;
using UnityEngine;
using UnityEngine.Networking;

namespace EclipseExtended
{
	public class Phantoms : CustomEclipseTier<Phantoms>
	{
		public static int duration = 30;

		public static ItemDef Phantom;

		public override string Description => $"Teleporter Boss Spawns: <style=cIsHealth>+{duration * 100}%</style>";

		public override void Init()
        {
			base.Init();

			Phantom = GenericHiddenItem("PHANTOMTRACKER");
		}

		public override void Install(Run run)
        {
			On.RoR2.ModelLocator.OnDeathStart += ModelLocator_OnDeathStart;
			On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
			On.RoR2.CharacterModel.InstanceUpdate += CharacterModel_InstanceUpdate;
            On.RoR2.CharacterModel.UpdateForCamera += CharacterModel_UpdateForCamera;
			On.RoR2.CharacterMaster.OnBodyDeath += CharacterMaster_OnBodyDeath;
            On.RoR2.CharacterMaster.IsDeadAndOutOfLivesServer += CharacterMaster_IsDeadAndOutOfLivesServer;
		}

		public override void Uninstall(Run run)
        {
			On.RoR2.ModelLocator.OnDeathStart -= ModelLocator_OnDeathStart;
			On.RoR2.CharacterBody.RecalculateStats -= CharacterBody_RecalculateStats;
			On.RoR2.CharacterModel.InstanceUpdate -= CharacterModel_InstanceUpdate;
            On.RoR2.CharacterModel.UpdateForCamera -= CharacterModel_UpdateForCamera;
			On.RoR2.CharacterMaster.OnBodyDeath -= CharacterMaster_OnBodyDeath;
            On.RoR2.CharacterMaster.IsDeadAndOutOfLivesServer -= CharacterMaster_IsDeadAndOutOfLivesServer;
		}

		private void ModelLocator_OnDeathStart(On.RoR2.ModelLocator.orig_OnDeathStart orig, ModelLocator self)
        {
			orig.Invoke(self);
			CharacterBody body = self.GetComponent<CharacterBody>();
			if (body && body.inventory && body.inventory.GetItemCount(Phantom) > 0)
			{
				// Phantom bodies leave no corpse or model behind when they die.
				self.preserveModel = false;
				self.noCorpse = true;
			}
		}

		private void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
			orig.Invoke(self);
			if (self.inventory && self.inventory.GetItemCount(Phantom) > 0)
			{
				// For example, a move speed of 10 becomes 6.25.
				self.moveSpeed *= 0.625f;
				self.attackSpeed *= 0.625f;
			}
		}

        private void CharacterModel_InstanceUpdate(On.RoR2.CharacterModel.orig_InstanceUpdate orig, CharacterModel self)
		{
			// The static material is swapped only while the original method runs and is restored
			// afterwards, so other models still see the default.
			Material material = self.body && self.body.inventory && self.body.inventory.GetItemCount(Phantom) > 0 ? CharacterModel.ghostParticleReplacementMaterial : null;
			if (material)
			{
				CharacterModel.ghostParticleReplacementMaterial = LegacyLoad<Material>("Materials/matEliteLunarParticleReplacement");
			}
			orig.Invoke(self);
			if (material)
			{
				CharacterModel.ghostParticleReplacementMaterial = material;
			}
		}

		private void CharacterModel_UpdateForCamera(On.RoR2.CharacterModel.orig_UpdateForCamera orig, CharacterModel self, CameraRigController cameraRigController)
        {
			// The ghost material is swapped and restored in the same way.
			Material material = self.body && self.body.inventory && self.body.inventory.GetItemCount(Phantom) > 0 ? CharacterModel.ghostMaterial : null;
			if (material)
            {
				CharacterModel.ghostMaterial = LegacyLoad<Material>("Materials/matEnergyShield");
			}
			orig.Invoke(self, cameraRigController);
			if (material)
            {
				CharacterModel.ghostMaterial = material;
            }
        }

		private void CharacterMaster_OnBodyDeath(On.RoR2.CharacterMaster.orig_OnBodyDeath orig, CharacterMaster self, CharacterBody body)
        {
			bool willRevive = false;
			// The rotation is read before the original method runs, because the body may be gone
			// afterwards.
			Quaternion rotation = (body.coreTransform ?? body.transform).rotation;
			// Only monsters with no tracker and no extra life of either kind qualify. Resetting
			// before giving leaves exactly one ExtraLife.
			if (self.inventory.GetItemCount(Phantom) <= 0 && self.inventory.GetItemCount(RoR2Content.Items.ExtraLife) <= 0 && self.inventory.GetItemCount(DLC1Content.Items.ExtraLifeVoid) <= 0 && self.teamIndex == TeamIndex.Monster)
            {
				willRevive = true;
				self.inventory.ResetItem(RoR2Content.Items.ExtraLife);
                self.inventory.GiveItem(RoR2Content.Items.ExtraLife);
			}

			orig.Invoke(self, body);

            if (willRevive && NetworkServer.active)
            {
                // The respawn happens immediately, and the delayed extra-life respawn and sound
                // that the next two lines name are cancelled.
                self.Respawn(self.deathFootPosition, rotation);
                self.CancelInvoke("RespawnExtraLife");
                self.CancelInvoke("PlayExtraLifeSFX");
                self.inventory.GiveItem(Phantom);
                self.inventory.GiveItem(RoR2Content.Items.Ghost);
                // A count of duration (30) HealthDecay stacks is given.
                self.inventory.GiveItem(RoR2Content.Items.HealthDecay, duration);
                if (self.bodyInstanceObject)
                {
                    foreach (EntityStateMachine entityStateMachine in self.bodyInstanceObject.GetComponents<EntityStateMachine>())
                    {
						//Sigh... the lengths one must go through to fix state machine shenanigans
                        entityStateMachine.initialStateType = entityStateMachine.mainStateType;
                    }
                    ModelLocator modelLocator = self.bodyInstanceObject.GetComponent<ModelLocator>();
                    if (modelLocator)
                    {
                        Transform modelTransform = modelLocator.modelTransform;
                        if (modelTransform)
                        {
                            // Only solid colliders are disabled; trigger colliders stay on.
                            foreach (Collider collider in modelTransform.GetComponentsInChildren<Collider>())
                            {
                                if (!collider.isTrigger)
                                {
                                    collider.enabled = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        private bool CharacterMaster_IsDeadAndOutOfLivesServer(On.RoR2.CharacterMaster.orig_IsDeadAndOutOfLivesServer orig, CharacterMaster self)
        {
			// Non-monster masters keep the original result. A dead monster counts as out of lives
			// only if it carries the tracker, so a monster that has not yet been revived never
			// does.
			return orig.Invoke(self) && (self.teamIndex != TeamIndex.Monster || self.inventory.GetItemCount(Phantom) > 0);
        }
    }
}
