/*
 * Darkens the moon2 stage and marks its encounter enemies with a lunar obelisk effect when the
 * selected difficulty is at or above EclipseDifficultyIndex. Init builds the dimmed effect
 * template once. Each encounter member with a body gets an Eclipse16Controller, which spawns a
 * copy of the template and keeps it on the body until the body dies or disappears. Entering moon2
 * edits the fog, colour grading and sun light.
 */
using EntityStates.Missions.BrotherEncounter;
using R2API;
using RoR2;
using UnityEngine;

namespace EclipseExtended
{
    public class EclipsedMoon : CustomEclipseTier<EclipsedMoon>
    {
        public static GameObject obeliskFX;

        public override string Description => "You're gonna need a <style=cIsHealth>bigger ukulele...</style>";

        public override void Init()
        {
            base.Init();
            // PrefabAPI clones the obelisk's effect child into a standalone template named
            // EclipseObeliskFX, which is then activated so its copies spawn active.
            obeliskFX = PrefabAPI.InstantiateClone(LegacyLoad<GameObject>("prefabs/networkedobjects/MSObelisk").transform.Find("Stage1FX").gameObject, "EclipseObeliskFX", false);
            obeliskFX.SetActive(true);
            // Nice blue star light!
            obeliskFX.transform.Find("PersistentLight").gameObject.GetComponent<Light>().intensity *= 0.2f;
            // Shrinks the trails to 0.3 scale on each axis, and the next line turns off the
            // lightning child.
            obeliskFX.transform.Find("LongLifeNoiseTrails, Bright").localScale = new Vector3(0.3f, 0.3f, 0.3f);
            obeliskFX.transform.Find("Lightning").gameObject.SetActive(false);
        }

        public override void Install(Run run)
        {
            On.EntityStates.Missions.BrotherEncounter.BrotherEncounterPhaseBaseState.OnMemberAddedServer += BrotherEncounterPhaseBaseState_OnMemberAddedServer;
            On.RoR2.SceneCatalog.OnActiveSceneChanged += SceneCatalog_OnActiveSceneChanged;
        }

        private void BrotherEncounterPhaseBaseState_OnMemberAddedServer(On.EntityStates.Missions.BrotherEncounter.BrotherEncounterPhaseBaseState.orig_OnMemberAddedServer orig, BrotherEncounterPhaseBaseState self, CharacterMaster master)
        {
            orig(self, master);
            // Runs inside the server-side member-added callback; members added without a body get
            // no effect.
            if (master.hasBody && Run.instance.selectedDifficulty >= EclipseDifficultyIndex)
            {
                var body = master.GetBody();
                var healthComponent = body.healthComponent;
                if (healthComponent)
                {
                    var component = healthComponent.gameObject.AddComponent<Eclipse16Controller>();
                    component.healthComponent = healthComponent;

                    // Offsets scale with body radius and push the effect downward. The checks run
                    // in order, so a name matching several patterns takes the last match. For
                    // example, a Brother body with radius 2 gets a y offset of -4, while other
                    // names keep a zero offset.
                    if (body.gameObject.name.Contains("Brother"))
                        component.offset = new Vector3(0f, body.radius * -2f, 0f);
                    if (body.gameObject.name.Contains("LunarExploder"))
                        component.offset = new Vector3(0f, body.radius * -2.5f, 0f);
                    if (body.gameObject.name.Contains("LunarGolem"))
                        component.offset = new Vector3(0f, body.radius * -0.5f, 0f);
                }
            }
        }

        private void SceneCatalog_OnActiveSceneChanged(On.RoR2.SceneCatalog.orig_OnActiveSceneChanged orig, UnityEngine.SceneManagement.Scene oldScene, UnityEngine.SceneManagement.Scene newScene)
        {
            orig(oldScene, newScene);
            if (Run.instance.selectedDifficulty >= EclipseDifficultyIndex && newScene.name == "moon2")
            {
                var root = newScene.GetRootGameObjects();

                GameObject sceneInfo = FindRootObject(root, "SceneInfo");
                GameObject gameplayStuff = FindRootObject(root, "HOLDER: Gameplay Space");
                GameObject aestheticStuff = FindRootObject(root, "HOLDER: Effects, Lights, Etc");

                var temple = gameplayStuff.transform.Find("HOLDER: STATIC MESH/Quadrant 4: Starting Temple/Q4: Starting Temple/TempleBase/FX/PP + Amb").gameObject;

                var postProcess = sceneInfo.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
                // TryGetSettings leaves the setting null when the profile lacks it, so each block
                // is skipped if its effect is absent.
                postProcess.profile.TryGetSettings(out RampFog rampFog);
                if (rampFog)
                {
                    rampFog.fogColorMid.value = new Color(0.2667f, 0.2667f, 0.2667f, 0.42f);
                    rampFog.fogColorEnd.value = Color.black;
                    rampFog.skyboxStrength.value = 0;
                }

                postProcess.profile.TryGetSettings(out UnityEngine.Rendering.PostProcessing.ColorGrading colorGrading);
                if (colorGrading)
                {
                    // Each overrideState is set so the volume applies the new value; saturation is
                    // changed without touching its override flag.
                    colorGrading.tint.overrideState = true;
                    colorGrading.tint.value = 5;
                    colorGrading.mixerBlueOutGreenIn.overrideState = true;
                    colorGrading.mixerBlueOutGreenIn.value = 20;
                    colorGrading.contrast.overrideState = true;
                    colorGrading.contrast.value = 10;
                    colorGrading.saturation.value = 20;
                }

                GameObject sunLight = aestheticStuff.transform.Find("Light Direction/Directional Light (SUN)").gameObject;
                var lightComponent = sunLight.GetComponent<Light>();
                lightComponent.intensity = 1f;
            }
        }

        public override void Uninstall(Run run)
        {
            On.EntityStates.Missions.BrotherEncounter.BrotherEncounterPhaseBaseState.OnMemberAddedServer -= BrotherEncounterPhaseBaseState_OnMemberAddedServer;
            On.RoR2.SceneCatalog.OnActiveSceneChanged -= SceneCatalog_OnActiveSceneChanged;
        }

        /// <summary>
        /// Attached to an encounter enemy's health object. healthComponent and offset are set right
        /// after AddComponent, before Start runs.
        /// </summary>
        private class Eclipse16Controller : MonoBehaviour
        {
            public HealthComponent healthComponent;
            public Vector3 offset = new Vector3(0f, 0f, 0f);
            private GameObject FX;

            private void Start()
            {
                if (healthComponent && healthComponent.body)
                {
                    // Spawned at the body's core plus offset, using the core's rotation; if the
                    // body is missing at Start, no effect is created.
                    FX = Instantiate(obeliskFX, healthComponent.body.corePosition + offset, healthComponent.body.coreTransform.rotation);
                }
            }

            private void LateUpdate()
            {
                // The effect follows the body after each frame's movement. Once the body dies or
                // is gone, the effect is destroyed and FX then tests false, so nothing more
                // happens while the controller itself stays.
                if (FX && healthComponent && healthComponent.alive && healthComponent.body)
                    FX.transform.position = healthComponent.body.corePosition + offset;
                else if (FX)
                    Destroy(FX);
            }
        }
    }
}
