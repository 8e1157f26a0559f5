/*
 * Lengthens printer and scrapper work for this tier and keeps a printer locked until its item
 * drops. Install stores the three stock static durations, multiplies them by 1 + timeIncrease and
 * hooks four game methods. Uninstall unhooks them and writes the stored values back, so the two
 * calls must alternate. While a printer is in its delay phase, the FixedUpdate hook spawns the
 * scrapper's effect and sound on it, and the BeginCooking hook removes them.
 */
using EntityStates;
using EntityStates.Duplicator;
using EntityStates.Scrapper;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EclipseExtended
{
    public class PrintingTime : CustomEclipseTier<PrintingTime>
    {
        /// <summary>
        /// With 3.5 the multiplier is 4.5 and the description reads +350%; a 1 second duration
        /// becomes 4.5 seconds.
        /// </summary>
        public static float timeIncrease = 3.5f;
        public override string Description => "Printing and Scrapping Time: <style=cIsHealth>+" + (PrintingTime.timeIncrease * 100f).ToString() + "%</style>";

        public static GameObject scrapperVfX;

        public override void Init()
        {
            base.Init();

            GameObject scrapperBase = LegacyLoad<GameObject>("prefabs/networkedobjects/chest/Scrapper");
            GameObject originalEffect = scrapperBase.transform.Find("Display/mdlScrapper/ScrapperArmature/ROOT/Base/Head/ScrappingEffect").gameObject;
            // A non-networked clone of the scrapper's scrapping effect, set active so its
            // instances spawn visible.
            scrapperVfX = PrefabAPI.InstantiateClone(originalEffect, "SlowPrinterVfx", false);
            scrapperVfX.SetActive(true);
        }


        /// <summary>
        /// Stock durations, indexed 0 for Duplicating.initialDelayDuration, 1 for
        /// Scrapping.duration and 2 for ScrappingToIdle.duration. These are statics, so the scaling
        /// reaches every printer and scrapper at once.
        /// </summary>
        private float[] savedDurations = new float[3];

        public override void Install(Run run)
        {
            On.RoR2.PurchaseInteraction.SetAvailable += PurchaseInteraction_SetAvailable;
            On.EntityStates.Duplicator.Duplicating.DropDroplet += Duplicating_DropDroplet;
            On.EntityStates.Duplicator.Duplicating.FixedUpdate += Duplicating_FixedUpdate;
            On.EntityStates.Duplicator.Duplicating.BeginCooking += Duplicating_BeginCooking;

            savedDurations[0] = Duplicating.initialDelayDuration;
            savedDurations[1] = Scrapping.duration;
            savedDurations[2] = ScrappingToIdle.duration;

            Duplicating.initialDelayDuration = savedDurations[0] * CalculateMultiplier();
            Scrapping.duration = savedDurations[1] * CalculateMultiplier();
            ScrappingToIdle.duration = savedDurations[2] * CalculateMultiplier();
        }

        private void PurchaseInteraction_SetAvailable(On.RoR2.PurchaseInteraction.orig_SetAvailable orig, PurchaseInteraction self, bool newAvailable)
        {
            EntityStateMachine stateMachine = self.GetComponent<EntityStateMachine>();

            // Refuses to make a printer available while its state machine is still in Duplicating,
            // so a new purchase cannot cut into the longer print; making it unavailable always
            // goes through.
            if (newAvailable && stateMachine)
            {
                if (stateMachine.state is Duplicating)
                {
                    return;
                }
            }

            orig(self, newAvailable);
        }

        private void Duplicating_DropDroplet(On.EntityStates.Duplicator.Duplicating.orig_DropDroplet orig, Duplicating self)
        {
            orig(self);

            PurchaseInteraction purchaseInteraction = self.GetComponent<PurchaseInteraction>();
            if (NetworkServer.active && purchaseInteraction)
            {
                // On the server, availability is restored here once the droplet has dropped.
                purchaseInteraction.Networkavailable = true;
            }
        }

        private void Duplicating_FixedUpdate(On.EntityStates.Duplicator.Duplicating.orig_FixedUpdate orig, Duplicating self)
        {
            orig(self);
            // Runs only between the scrapper's wait time and the lengthened delay, and only while
            // no effect exists yet, so the effect is created once per print.
            if (self.fixedAge >= WaitToBeginScrapping.duration && self.fixedAge < Duplicating.initialDelayDuration && !self.bakeEffectInstance)
            {
                Transform dropTransform = self.GetComponent<ShopTerminalBehavior>().dropTransform ? self.GetComponent<ShopTerminalBehavior>().dropTransform : self.transform;
                if (dropTransform)
                {
                    // The drop point is shifted 2 units down and 0.35 back in local space only for
                    // the spawn, then shifted back, so the item's drop position is unchanged.
                    Vector3 offset = new Vector3(0, 2f, 0.35f);
                    dropTransform.localPosition -= offset;
                    self.bakeEffectInstance = UnityEngine.Object.Instantiate<GameObject>(PrintingTime.scrapperVfX, dropTransform.position, Util.QuaternionSafeLookRotation(dropTransform.up));
                    dropTransform.localPosition += offset;
                }
                Util.PlaySound(Scrapping.enterSoundString, self.gameObject);
            }
        }

        private void Duplicating_BeginCooking(On.EntityStates.Duplicator.Duplicating.orig_BeginCooking orig, Duplicating self)
        {
            // Clearing the effect before orig runs ends the scrapping visuals as cooking begins.
            if (self.bakeEffectInstance)
            {
                UnityEngine.Object.Destroy(self.bakeEffectInstance);
                self.bakeEffectInstance = null;
            }
            Util.PlaySound(Scrapping.exitSoundString, self.gameObject);
            orig(self);
        }

        public override void Uninstall(Run run)
        {
            On.RoR2.PurchaseInteraction.SetAvailable -= PurchaseInteraction_SetAvailable;
            On.EntityStates.Duplicator.Duplicating.DropDroplet -= Duplicating_DropDroplet;
            On.EntityStates.Duplicator.Duplicating.FixedUpdate -= Duplicating_FixedUpdate;
            On.EntityStates.Duplicator.Duplicating.BeginCooking -= Duplicating_BeginCooking;

            Duplicating.initialDelayDuration = savedDurations[0];
            Scrapping.duration = savedDurations[1];
            ScrappingToIdle.duration = savedDurations[2];
        }

        private static float CalculateMultiplier()
        {
            return 1f + PrintingTime.timeIncrease;
        }
    }
}
