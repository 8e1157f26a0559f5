using System.Linq;
using R2API.Networking;
using RoR2;
using ThreeEyedGames;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;

namespace EclipseExtended.Tests
{
    public class BazaarTests : GameTest
    {
        /// <summary>
        /// Used both by the controller's generator and by the replay generator, so the test can
        /// predict every roll.
        /// </summary>
        const ulong Seed = 3;

        /// <summary>
        /// WaitForCompletion blocks, so the three materials below are loaded while the type
        /// initialises, before any test runs.
        /// </summary>
        static Material Asset(string path) => Addressables.LoadAssetAsync<Material>(path).WaitForCompletion();
        static readonly Material acid = Asset("RoR2/Base/Beetle/matBeetleQueenAcidDecal.mat");
        static readonly Material blood = Asset("RoR2/Base/blackbeach/matBloodDecal.mat");
        /// <summary>
        /// The decal that a broken cauldron's splash is expected to switch to; AssertCauldron
        /// compares materials by reference.
        /// </summary>
        static readonly Material dirt = Asset("RoR2/Base/bazaar/matBazaarDirtDecal.mat");

        /// <summary>The objects of the game's bazaar scene that the Eclipse 8 changes touch.</summary>
        static GameObject[] Bazaar(out BazaarController controller)
        {
            var store = new GameObject("HOLDER: Store");
            Child(store.transform, "LunarShop/LunarRecycler");
            // Child gives the listed components to every object it creates along the path, so
            // LunarTable, made on the first pass, also gets a PurchaseInteraction;
            // GetComponentsInChildren in the Eclipse 8 test includes the table itself.
            for (int i = 0; i < 3; i++) Child(store.transform, "LunarShop/LunarTable/LunarShopTerminal" + i, typeof(PurchaseInteraction));
            Child(store.transform, "HOLDER: Store Platforms/ShopkeeperPosition/SpawnShopkeeperTrigger");
            Transform baseLight = Child(store.transform, "HOLDER: Lights/Base Light", typeof(FlickerLight), typeof(Light));
            // A positive amplitude is set so the Eclipse 8 test can see it flipped to -1.
            baseLight.GetComponent<FlickerLight>().sinWaves = new[] { new Wave { amplitude = 1f } };
            foreach (string cauldron in new[] { "WhiteToGreen", "GreenToRed" })
            {
                // Both paths for a cauldron share their parents; the second Child call finds the
                // existing objects and creates only the missing leaf.
                Child(store.transform, $"CauldronShop/LunarCauldron, {cauldron}/mdlBazaarCauldron/LunarCauldronMesh/Liquid");
                Child(store.transform, $"CauldronShop/LunarCauldron, {cauldron}/mdlBazaarCauldron/LunarCauldronMesh/Glow");
            }
            Child(store.transform, "HOLDER: Decals/CauldronSplash, WhiteToGreen", typeof(Decal)).GetComponent<Decal>().Material = acid;
            Child(store.transform, "HOLDER: Decals/CauldronSplash, GreenToRed", typeof(Decal)).GetComponent<Decal>().Material = blood;

            var lamp = new GameObject("BazaarLight1 (3)");
            Child(lamp.transform, "Flame", typeof(Light));
            Child(lamp.transform, "BlueFire");
            Child(lamp.transform, "Point Light", typeof(Light));

            controller = new GameObject("BazaarController").AddComponent<BazaarController>();
            // A fixed seed makes the station and cauldron rolls repeatable.
            controller.rng = new Xoroshiro128Plus(Seed);
            Transform bazaar = controller.transform;
            controller.seerStations = Enumerable.Range(0, 20).Select(i => Child(bazaar, "SeerStation" + i, typeof(PurchaseInteraction), typeof(SeerStationController)).GetComponent<SeerStationController>()).ToArray();
            // Every station starts on scene index 5, so a closed station shows up as -1 and an
            // open one keeps 5.
            foreach (SeerStationController seer in controller.seerStations) seer.SetTargetSceneDefIndex(5);
            // Callers rely on this order: roots[0] is the store and roots[1] is the lamp.
            return new[] { store, lamp, controller.gameObject };
        }

        static void AssertCauldron(GameObject store, string cauldron, Material splash, bool broken)
        {
            // Find returns null for a missing object and Unity converts that to false, so a broken
            // cauldron must be gone from the store.
            Assert.Equal(!broken, (bool)store.transform.Find($"CauldronShop/LunarCauldron, {cauldron}"));
            Assert.Same(broken ? dirt : splash, store.transform.Find($"HOLDER: Decals/CauldronSplash, {cauldron}").GetComponent<Decal>().Material);
        }

        [Fact]
        public void J10_AtEclipse8TheBazaarIsAbandoned()
        {
            StartRun(DifficultyIndex.Eclipse8);
            GameObject[] roots = Bazaar(out BazaarController controller);
            GameObject store = roots[0];

            Scene scene = Activate("bazaar", roots);

            // Exactly one atmosphere clone may be added to the scene roots.
            GameObject atmosphere = Assert.Single(scene.GetRootGameObjects(), root => root.name == "BazaarVoidAtmosphere(Clone)");
            Assert.Equal(9999, atmosphere.GetComponent<MusicTrackOverride>().priority);
            Assert.True(atmosphere.GetComponent<PostProcessVolume>().isGlobal);
            Assert.True(roots[1].transform.Find("Flame").gameObject.activeSelf);
            Assert.False(roots[1].transform.Find("BlueFire").gameObject.activeSelf);
            Assert.False(roots[1].transform.Find("Point Light").gameObject.activeSelf);
            Assert.False(store.transform.Find("LunarShop/LunarRecycler").gameObject.activeSelf);
            Assert.False(store.transform.Find("HOLDER: Store Platforms/ShopkeeperPosition/SpawnShopkeeperTrigger").gameObject.activeSelf);
            Assert.Empty(store.transform.Find("LunarShop/LunarTable").GetComponentsInChildren<PurchaseInteraction>());
            Transform baseLight = store.transform.Find("HOLDER: Lights/Base Light");
            Assert.Equal(-1f, baseLight.GetComponent<FlickerLight>().sinWaves[0].amplitude);
            Assert.Equal(0.6f, baseLight.GetComponent<Light>().intensity, 5);

            // The replay draws in the order the assertions assume: one roll per station, then one
            // for each cauldron. A roll below 0.5 means closed or broken.
            var rolls = new Xoroshiro128Plus(Seed);
            bool[] closed = controller.seerStations.Select(_ => rolls.nextNormalizedFloat < 0.5f).ToArray();
            bool whiteToGreenBroken = rolls.nextNormalizedFloat < 0.5f, greenToRedBroken = rolls.nextNormalizedFloat < 0.5f;
            controller.OnStartServer();

            // Requires both open and closed stations on this seed, so each branch of the
            // per-station check below is exercised.
            Assert.InRange(closed.Count(c => c), 1, 19);
            for (int i = 0; i < closed.Length; i++)
            {
                Assert.Equal(!closed[i], controller.seerStations[i].GetComponent<PurchaseInteraction>().available);
                Assert.Equal(closed[i] ? -1 : 5, controller.seerStations[i].targetSceneDefIndex);
            }
            AssertCauldron(store, "WhiteToGreen", acid, whiteToGreenBroken);
            AssertCauldron(store, "GreenToRed", blood, greenToRedBroken);
            GameObject[] wrecks = scene.GetRootGameObjects().Where(root => root.name == "LunarCauldronMesh(Clone)").ToArray();
            // One wreck is expected per broken cauldron; for example, if only WhiteToGreen breaks,
            // the count is 1.
            Assert.Equal((whiteToGreenBroken ? 1 : 0) + (greenToRedBroken ? 1 : 0), wrecks.Length);
            foreach (GameObject wreck in wrecks)
            {
                Assert.Equal(1.4f, wreck.transform.localScale.x, 5);
                // Each child of a wreck must compare as false, which is how Unity reports a
                // destroyed object.
                Assert.All(Enumerable.Range(0, wreck.transform.childCount).Select(wreck.transform.GetChild), child => Assert.False(child));
            }

            // With the server off, the new store stands for a client. Its cauldrons change only
            // once the waiting messages are delivered, and they must match the server's rolls.
            NetworkServer.active = false;
            GameObject clientStore = Bazaar(out _)[0];
            Activate("bazaar", clientStore);
            NetworkingAPI.DeliverWaitingMessages();
            AssertCauldron(clientStore, "WhiteToGreen", acid, whiteToGreenBroken);
            AssertCauldron(clientStore, "GreenToRed", blood, greenToRedBroken);
        }

        [Fact]
        public void J10_BelowEclipse8OrWithoutAStoreTheBazaarStays()
        {
            // Eclipse 7 is below the tier that abandons the bazaar, so nothing should change.
            StartRun(DifficultyIndex.Eclipse7);
            GameObject[] roots = Bazaar(out BazaarController controller);

            Scene scene = Activate("bazaar", roots);
            controller.OnStartServer();

            // The scene holds exactly the three roots, so no atmosphere or wreck was added.
            Assert.Equal(roots, scene.GetRootGameObjects());
            Assert.True(roots[1].transform.Find("BlueFire").gameObject.activeSelf);
            Assert.True(roots[0].transform.Find("LunarShop/LunarRecycler").gameObject.activeSelf);
            Assert.All(controller.seerStations, seer => Assert.True(seer.GetComponent<PurchaseInteraction>().available));
            AssertCauldron(roots[0], "WhiteToGreen", acid, false);
            AssertCauldron(roots[0], "GreenToRed", blood, false);

            // With the active scene now lacking the store holder, asking for both cauldrons to
            // break must leave the earlier store's cauldrons untouched.
            Activate("bazaar", new GameObject("HOLDER: Elsewhere"));
            Eclipse8Patch.DisableCauldrons(true, true);
            AssertCauldron(roots[0], "WhiteToGreen", acid, false);
        }
    }
}
