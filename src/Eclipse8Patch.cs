/*
 * Makes the bazaar look and behave abandoned in runs at Eclipse 8 or any higher difficulty index.
 * Init builds an atmosphere prefab and subscribes to language changes, scene changes and the
 * bazaar controller's server start. When the "bazaar" scene becomes active, the local game spawns
 * that prefab. It also starts a coroutine that switches off lights, the recycler, the shopkeeper
 * trigger and the lunar table purchases. On the server, each seer station is closed with even odds
 * and two cauldron flags are drawn. DisableCauldrons applies those flags locally and sends them to
 * clients, whose SyncDisableCauldrons handler replays the same call so clients remove the same
 * cauldrons as the server.
 */
using System.Collections;
using System.Linq;
using ThreeEyedGames;
using RoR2;
using RoR2.ExpansionManagement;
using RoR2.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine;
using UnityEngine.SceneManagement;
using EntityStates;
using On.EntityStates.Duplicator;
using UnityEngine.Networking.NetworkSystem;
using static UnityEngine.AddressableAssets.Addressables;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace EclipseExtended
{
    public static class Eclipse8Patch
    {
        /// <summary>
        /// Loaded synchronously when the class is first touched. The two decal materials below
        /// identify which splash decal belongs to which cauldron, and this dirt material replaces
        /// them.
        /// </summary>
        public static Material matBazaarDirtDecal = LoadAssetAsync<Material>("RoR2/Base/bazaar/matBazaarDirtDecal.mat").WaitForCompletion();
        public static Material matBeetleQueenAcidDecal = LoadAssetAsync<Material>("RoR2/Base/Beetle/matBeetleQueenAcidDecal.mat").WaitForCompletion();
        public static Material matBloodDecal = LoadAssetAsync<Material>("RoR2/Base/blackbeach/matBloodDecal.mat").WaitForCompletion();
        /// <summary>
        /// Overlay currently applied for the Eclipse 8 description. It is kept so the next language
        /// change can remove it before adding a new one, instead of stacking overlays.
        /// </summary>
        public static LanguageAPI.LanguageOverlay currentOverlay = null;

        public static GameObject atmospherePrefab;

        public static void Init()
        {
            // Registered here so cauldron messages can be sent and received once a bazaar starts.
            NetworkingAPI.RegisterMessageType<SyncDisableCauldrons>();


            // Cloned as a non-networked prefab; each game spawns its own copy on entering the
            // bazaar, so nothing about it is synced.
            atmospherePrefab = PrefabAPI.InstantiateClone(new GameObject(), "BazaarVoidAtmosphere", false);

            MusicTrackOverride musicTrackOverride = atmospherePrefab.AddComponent<MusicTrackOverride>();
            musicTrackOverride.priority = 9999;
            musicTrackOverride.track = Addressables.LoadAssetAsync<MusicTrackDef>("RoR2/Base/Common/muSong08.asset").WaitForCompletion();

            PostProcessVolume postProcessVolume = atmospherePrefab.AddComponent<PostProcessVolume>();
            // A global volume at full weight applies the cleared-arena profile to the whole view
            // regardless of camera position.
            postProcessVolume.isGlobal = true;
            postProcessVolume.priority = 2;
            postProcessVolume.sharedProfile = Addressables.LoadAssetAsync<PostProcessProfile>("RoR2/Base/title/ppSceneArenaCleared.asset").WaitForCompletion();
            postProcessVolume.weight = 1f;

            atmospherePrefab.layer = LayerIndex.postProcess.intVal;

            Language.onCurrentLanguageChanged += Language_onCurrentLanguageChanged;
            SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
            On.RoR2.BazaarController.OnStartServer += BazaarController_OnStartServer;
        }

        private static void Language_onCurrentLanguageChanged()
        {
            if (currentOverlay != null)
            {
                currentOverlay.Remove();
            }

            // Appends the Eclipse 8 line to the Eclipse 7 text fetched in the current language, so
            // the description follows the language after each switch.
            currentOverlay = LanguageAPI.AddOverlay(
                "ECLIPSE_8_DESCRIPTION",
                Language.GetString("ECLIPSE_7_DESCRIPTION") + "<style=cSub>\n<mspace=0.5em>(8)</mspace> The Bazaar Between Time is <style=cIsHealth>abandoned</style></style>",
                Language.currentLanguage.name
            );
        }
        private static void SceneManager_activeSceneChanged(Scene oldScene, Scene newScene)
        {
            // Proceeds only inside a run at Eclipse 8 or above, and only for the scene named
            // "bazaar"; every other scene change is ignored.
            if (!(Run.instance && Run.instance.selectedDifficulty >= DifficultyIndex.Eclipse8) || newScene.name != "bazaar")
                return;

            UnityEngine.Object.Instantiate(atmospherePrefab);

            // A static class cannot start coroutines itself, so Main.instance hosts this one.
            Main.instance.StartCoroutine(AlterBazaarVisuals(newScene));
        }

        static IEnumerator AlterBazaarVisuals(Scene bazaarScene)
        {
            // Defers the edits to the end of the frame in which the scene became active, after
            // that frame's updates have run.
            yield return new WaitForEndOfFrame();

            // Only the first root object named "HOLDER: Store" is edited; any later one with that
            // name is skipped.
            bool foundStore = false;
            foreach (var rootObject in bazaarScene.GetRootGameObjects())
            {
                // The light scan covers every root object. Only lights whose parent's name
                // contains "BazaarLight1" cause that parent's "BlueFire" and "Point Light"
                // children to be switched off.
                foreach (var light in rootObject.GetComponentsInChildren<Light>())
                {
                    Transform parentTransform = light.gameObject.transform.parent;
                    if (parentTransform && parentTransform.gameObject.name.Contains("BazaarLight1"))
                    {
                        parentTransform.Find("BlueFire")?.gameObject.SetActive(false);
                        parentTransform.Find("Point Light")?.gameObject.SetActive(false);
                    }
                }

                if (!foundStore && rootObject.name == "HOLDER: Store")
                {
                    foundStore = true;

                    rootObject.transform.Find("LunarShop/LunarRecycler")?.gameObject.SetActive(false);
                    rootObject.transform.Find("HOLDER: Store Platforms/ShopkeeperPosition/SpawnShopkeeperTrigger")?.gameObject.SetActive(false);

                    Transform lunarTable = rootObject.transform.Find("LunarShop/LunarTable");
                    if (lunarTable)
                    {
                        // Every purchasable under the lunar table is deactivated, so no lunar item
                        // can be bought there.
                        foreach (PurchaseInteraction purchaseInteraction in lunarTable.GetComponentsInChildren<PurchaseInteraction>())
                        {
                            purchaseInteraction.gameObject.SetActive(false);
                        }
                    }

                    Transform baseLight = rootObject.transform.Find("HOLDER: Lights/Base Light");
                    if (baseLight)
                    {
                        var flickerLight = baseLight.GetComponent<FlickerLight>();
                        // Expects the base light to carry a FlickerLight with at least one sine
                        // wave; its first wave's amplitude is set to -1.
                        flickerLight.sinWaves[0].amplitude = -1;
                       
                        // Keeps 60% of the brightness; for example, an intensity of 5 becomes 3.
                        baseLight.GetComponent<Light>().intensity *= 0.6f;
                    }
                }
            }
        }

        private static void BazaarController_OnStartServer(On.RoR2.BazaarController.orig_OnStartServer orig, RoR2.BazaarController self)
        {
            orig(self);

            // orig runs first and the changes below are applied afterwards; lower difficulties
            // keep the normal bazaar.
            if (Run.instance.selectedDifficulty < DifficultyIndex.Eclipse8) return;

            // Each seer draws one float from the bazaar's rng and is closed when the draw is below
            // 0.5: its purchase is disabled and its target scene index is set to -1.
            foreach (var seer in self.seerStations)
            {
                if (self.rng.nextNormalizedFloat < 0.5f)
                {
                    seer.GetComponent<PurchaseInteraction>().SetAvailable(false);
                    seer.SetTargetSceneDefIndex(-1);
                }
            }

            // Two more draws, taken in argument order, decide each cauldron independently with
            // even odds, so both, one or neither may be removed.
            DisableCauldrons(self.rng.nextNormalizedFloat < 0.5f, self.rng.nextNormalizedFloat < 0.5f);
        }

        public static void DisableCauldrons(bool disableWhiteToGreen, bool disableGreenToRed)
        {
            // Only the server broadcasts; clients reach this method through
            // SyncDisableCauldrons.OnReceived and do not resend.
            if (NetworkServer.active)
            {
                new SyncDisableCauldrons(disableWhiteToGreen, disableGreenToRed).Send(NetworkDestination.Clients);
            }

            // Looks up the store in whatever scene is active when the call runs. If the store is
            // missing nothing is changed, although the message has already been sent.
            GameObject storeObject = SceneManager.GetActiveScene().GetRootGameObjects().FirstOrDefault<GameObject>(rootObject => rootObject.name == "HOLDER: Store");
            if (!storeObject) return;

            if (disableWhiteToGreen)
                DisableCauldron(storeObject.transform, "LunarCauldron, WhiteToGreen", matBeetleQueenAcidDecal);
            if (disableGreenToRed)
                DisableCauldron(storeObject.transform, "LunarCauldron, GreenToRed", matBloodDecal);
        }

        /// <summary>
        /// Swaps one cauldron for a bare, enlarged copy of its mesh and turns its splash decal into
        /// plain dirt. A missing CauldronShop, cauldron or mesh only skips that step; the decal
        /// step runs either way.
        /// </summary>
        public static void DisableCauldron(Transform storeTransform, string name, Material expectedDecalMaterial)
        {
            Transform cauldronHolder = storeTransform.Find("CauldronShop");
            if (cauldronHolder)
            {
                var cauldron = cauldronHolder.Find(name);
                if (cauldron)
                {
                    // add broken cauldron.
                    var cauldronMesh = cauldron.transform.Find("mdlBazaarCauldron/LunarCauldronMesh");
                    if (cauldronMesh)
                    {
                        // The copy is spawned at the mesh's world position and rotation without a
                        // parent, so it stays when the cauldron is destroyed below.
                        GameObject destroyedCauldronObject = UnityEngine.Object.Instantiate(cauldronMesh.gameObject, cauldronMesh.transform.position, cauldronMesh.transform.rotation);
                        destroyedCauldronObject.transform.localScale *= 1.4f;
                        
                        // Destroy takes effect at the end of the frame, so childCount stays fixed
                        // while this loop removes every child and leaves only the scaled mesh.
                        for (int i = 0; i < destroyedCauldronObject.transform.childCount; i++)
                        {
                            UnityEngine.Object.Destroy(destroyedCauldronObject.transform.GetChild(i).gameObject);
                        }
                    }

                    UnityEngine.Object.Destroy(cauldron.gameObject);
                }
            }

            Transform decals = storeTransform.Find("HOLDER: Decals");
            if (decals)
            {
                // Matches by both material and name, so the acid splash is found for the
                // white-to-green cauldron and the blood splash for the green-to-red one; only the
                // first match is changed.
                Decal decal = decals.GetComponentsInChildren<Decal>().FirstOrDefault<Decal>(d => d.Material == expectedDecalMaterial && d.name.Contains("CauldronSplash"));
                if (decal)
                {
                    decal.Material = matBazaarDirtDecal;
                }
            }
        }

        /// <summary>
        /// Carries the two cauldron flags from the server to clients.
        /// </summary>
        public class SyncDisableCauldrons : INetMessage
        {
            bool DisableWhiteToGreen;
            bool DisableGreenToRed;
            /// <summary>
            /// The empty constructor lets the receiving side create an instance before Deserialize
            /// fills it.
            /// </summary>
            public SyncDisableCauldrons()
            {
            }

            public SyncDisableCauldrons(bool disableWhiteToGreen, bool disableGreenToRed)
            {
                DisableWhiteToGreen = disableWhiteToGreen;
                DisableGreenToRed = disableGreenToRed;
            }

            void ISerializableObject.Serialize(NetworkWriter writer)
            {
                // The write order must match the read order in Deserialize.
                writer.Write(DisableWhiteToGreen);
                writer.Write(DisableGreenToRed);
            }

            void ISerializableObject.Deserialize(NetworkReader reader)
            {
                DisableWhiteToGreen = reader.ReadBoolean();
                DisableGreenToRed = reader.ReadBoolean();
            }

            void INetMessage.OnReceived()
            {
                // On a host, the server has already applied the change in DisableCauldrons, so
                // only pure clients apply it here.
                if (NetworkServer.active) return;
                DisableCauldrons(DisableWhiteToGreen, DisableGreenToRed);
            }
        }
    }
}
