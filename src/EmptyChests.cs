/*
 * Makes a growing share of chests drop nothing and play an error sound instead. Init registers the
 * sound event once. At each server stage start the empty chance is recomputed from run difficulty,
 * and the chest-drop hook rolls against that chance.
 */
using RoR2;
using UnityEngine;
using RoR2.Audio;

namespace EclipseExtended
{
    public class EmptyChests : CustomEclipseTier<EmptyChests>
    {
        public static float baseEmptyChance = 0.025f;
        public static float maxEmptyChance = 0.4529f;
        public static NetworkSoundEventDef nseEmptyChest;

        public float calculatedEmptyChanceServer = 0.0f;

        public override string Description => "Chests are increasingly <style=cIsHealth>empty</style>";

        public override void Init() {
            base.Init();

            nseEmptyChest = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            nseEmptyChest.eventName = "Play_UI_insufficient_funds";
            Main.networkSoundEventDefContent.Add(nseEmptyChest);
        }

        public override void Install(Run run)
        {
            Stage.onServerStageBegin += Stage_onServerStageBegin;
            On.RoR2.ChestBehavior.ItemDrop += ChestBehavior_ItemDrop;
        }

        private void Stage_onServerStageBegin(Stage obj)
        {
            // The chance is 0.025 × difficultyCoefficient^0.75, capped at maxEmptyChance. For
            // example, a coefficient of 16 gives 0.025 × 8 = 0.2, which is a 20% chance.
            calculatedEmptyChanceServer = Mathf.Min(maxEmptyChance, baseEmptyChance * Mathf.Pow(Run.instance.difficultyCoefficient, 0.75f));
            Log($"{this}: Current empty chest chance is {calculatedEmptyChanceServer * 100.0f}%");
        }

        private void ChestBehavior_ItemDrop(On.RoR2.ChestBehavior.orig_ItemDrop orig, ChestBehavior self)
        {
            // Uses the chest's own rng, and returning before orig skips the drop entirely.
            if (self.rng.nextNormalizedFloat < calculatedEmptyChanceServer)
            {
                EntitySoundManager.EmitSoundServer(nseEmptyChest.index, self.gameObject);
                return; // Make it empty.
            }

            orig(self);
        }

        public override void Uninstall(Run run)
        {
            Stage.onServerStageBegin -= Stage_onServerStageBegin;
            On.RoR2.ChestBehavior.ItemDrop -= ChestBehavior_ItemDrop;
        }
    }
}
