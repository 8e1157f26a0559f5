/*
 * Raises the health of copies of the BrotherBody prefab on Eclipse runs: Init puts this component
 * on the loaded prefab, and each copy's Awake applies the change once, then destroys the
 * component.
 */
using RoR2;
using UnityEngine;

namespace EclipseExtended
{
    public class BrotherHealthIncrease : MonoBehaviour
    {
        public static void Init()
        {
            LegacyResourcesAPI
            .Load<GameObject>("Prefabs/CharacterBodies/BrotherBody")
            .AddComponent<BrotherHealthIncrease>();
        }

        public void Awake()
        {
            if (Run.instance.selectedDifficulty >= DifficultyIndex.Eclipse1)
            {
                CharacterBody body = GetComponent<CharacterBody>();
                // Only raises: a body already at 1400 or more keeps both its base and per-level
                // health.
                if (body.baseMaxHealth < 1400f)
                {
                    body.baseMaxHealth = 1400f;
                    body.levelMaxHealth = 420;
                }
            }

            Destroy(this);
        }
    }
}
