/*
 * Turns the Bazaar Between Time into a darker, emptied version for a run. Install hooks
 * seer-station setup and scene activation, and Uninstall removes both hooks. When the bazaar
 * becomes active, the scene handler spawns the music override built in Init. It also removes or
 * disables shop pieces, dims the lights, and attaches a helper that hides the lunar table's
 * purchasables. After the game sets up the seer stations, each one is randomly hidden.
 */
using R2API;
using RoR2;
using System.Collections;
using UnityEngine;

namespace EclipseExtended
{
    public class DeadBazaar : CustomEclipseTier<DeadBazaar>
    {
        /// <summary>
        /// Built once in Init, so Init must run before a run enters the bazaar; each bazaar load
        /// instantiates a fresh copy.
        /// </summary>
        public static GameObject musicOverridePrefab;

        public override string Description => "The Bazaar Between Time is <style=cIsHealth>abandoned</style>";

        public override void Init()
        {
            base.Init();

            // Create music override
            musicOverridePrefab = PrefabAPI.InstantiateClone(new GameObject(), "BazaarVoidMusic", false);
            var musicOverrideComponent = musicOverridePrefab.AddComponent<MusicTrackOverride>();
            musicOverrideComponent.priority = 9999;
            musicOverrideComponent.track = AddressablesLoad<MusicTrackDef>("RoR2/Base/Common/muSong08.asset");
        }

        public override void Install(Run run)
        {
            On.RoR2.BazaarController.SetUpSeerStations += BazaarController_SetUpSeerStations;
            On.RoR2.SceneCatalog.OnActiveSceneChanged += SceneCatalog_OnActiveSceneChanged;
        }
        private void BazaarController_SetUpSeerStations(On.RoR2.BazaarController.orig_SetUpSeerStations orig, BazaarController self)
        {
            // The original runs first so seerStations is filled and each station has its
            // destination before any are cleared.
            orig(self);

            // Each seer has an even chance of being hidden
            foreach (var station in self.seerStations)
            {
                // Uses the controller's own rng, one roll per station; for example, a roll of 0.31
                // hides the station and 0.74 keeps it.
                if (self.rng.nextNormalizedFloat < 0.5f)
                {
                    station.GetComponent<PurchaseInteraction>().SetAvailable(false);
                    station.SetTargetSceneDefIndex(-1);
                }
            }
        }

        /// <summary>
        /// Swaps the bazaar SceneDef's main track for the arena's while the original picks a track,
        /// then puts it back. The swap happens only when there is no teleporter or it is idle.
        /// Restoring matters because the SceneDef is shared: without it, the bazaar would keep the
        /// arena track afterwards.
        /// </summary>
        private void MusicController_PickCurrentTrack(On.RoR2.MusicController.orig_PickCurrentTrack orig, MusicController self, ref MusicTrackDef newTrack)
        {
            bool hasAlteredTrack = false;
            MusicTrackDef prevSceneTrackDef = null;
            var recentScene = SceneCatalog.mostRecentSceneDef;

            if (recentScene)
            {
                if (recentScene.cachedName == "bazaar" && (!TeleporterInteraction.instance || TeleporterInteraction.instance.isIdle))
                {
                    hasAlteredTrack = true;
                    prevSceneTrackDef = recentScene.mainTrack;
                    recentScene.mainTrack = LegacyLoad<SceneDef>("scenedefs/arena").mainTrack;
                }
            }

            orig(self, ref newTrack);

            if (hasAlteredTrack)
            {
                recentScene.mainTrack = prevSceneTrackDef;
            }
        }

        private void SceneCatalog_OnActiveSceneChanged(On.RoR2.SceneCatalog.orig_OnActiveSceneChanged orig, UnityEngine.SceneManagement.Scene oldScene, UnityEngine.SceneManagement.Scene newScene)
        {
            orig(oldScene, newScene);

            if (newScene.name == "bazaar")
            {
                UnityEngine.Object.Instantiate(musicOverridePrefab);

                var root = newScene.GetRootGameObjects();
                // Making this volume global applies its post-processing to the whole scene instead
                // of only near the arena hole.
                FindRootObject(root, "HOLDER: Arena Entrance").transform.Find("PP, BottomOfArenaHole").gameObject.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().isGlobal = true;

                var store = FindRootObject(root, "HOLDER: Store");
                UnityEngine.Object.Destroy(store.transform.Find("LunarShop/LunarRecycler").gameObject);
                store.transform.Find("HOLDER: Store Platforms/ShopkeeperPosition/SpawnShopkeeperTrigger").gameObject.SetActive(false);

                // Disable the lunar table's purchasable items once they have spawned.
                var lunarTable = store.transform.Find("LunarShop/LunarTable").gameObject;
                lunarTable.AddComponent<KillLunarItemsComponent>();

                var baseLight = store.transform.Find("HOLDER: Lights/Base Light").gameObject;
                baseLight.GetComponent<FlickerLight>().sinWaves[0].amplitude = -1;
                // Dims the main store light to 60% of its scene value; for example, an intensity
                // of 2 becomes 1.2.
                baseLight.GetComponent<Light>().intensity *= 0.6f;

                foreach (var rootObject in root)
                {
                    foreach (var light in rootObject.GetComponentsInChildren<Light>())
                    {
                        var parentTransform = light.gameObject.transform.parent;
                        // Only lights whose parent's name contains BazaarLight1 are affected. That
                        // parent is expected to have both a BlueFire and a Point Light child, and
                        // both are switched off.
                        if (parentTransform && parentTransform.gameObject.name.Contains("BazaarLight1"))
                        {
                            parentTransform.Find("BlueFire").gameObject.SetActive(false);
                            parentTransform.Find("Point Light").gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        public override void Uninstall(Run run)
        {
            On.RoR2.BazaarController.SetUpSeerStations -= BazaarController_SetUpSeerStations;
            On.RoR2.SceneCatalog.OnActiveSceneChanged -= SceneCatalog_OnActiveSceneChanged;
        }

        private class KillLunarItemsComponent : MonoBehaviour
        {
            private void Start()
            {
                StartCoroutine("KillLunarItems", gameObject);
            }

            private IEnumerator KillLunarItems(GameObject lunarTable)
            {
                // Waiting until the end of the frame gives the table's items time to spawn under
                // it before they are searched.
                yield return new WaitForEndOfFrame();

                // Deactivating the whole object of each PurchaseInteraction below the table hides
                // it and stops it from being bought.
                foreach (var interaction in lunarTable.GetComponentsInChildren<PurchaseInteraction>())
                {
                    interaction.gameObject.SetActive(false);
                }
            }
        }
    }
}
