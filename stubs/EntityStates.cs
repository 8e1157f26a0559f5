// Stand-in for the game's entity states (namespace EntityStates): plain types, enough for the tiers that Main does not offer to compile; not the game's.
using System;
using UnityEngine;

namespace EntityStates
{
    public class EntityState
    {
        public float fixedAge;
        /// <summary>
        /// A plain field here; in the game gameObject comes from the state machine running the
        /// state, and FixedUpdate advances fixedAge, which nothing does here.
        /// </summary>
        public GameObject gameObject;

        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public struct SerializableEntityStateType
    {
        public Type stateType;
    }
}

namespace EntityStates.Duplicator
{
    public class Duplicating : EntityState
    {
        public static float initialDelayDuration = 1.5f;
        public GameObject bakeEffectInstance;
    }
}

namespace EntityStates.Scrapper
{
    public class Scrapping : EntityState
    {
        public static float duration = 1f;
        public static string enterSoundString;
        public static string exitSoundString;
    }

    public class ScrappingToIdle : EntityState
    {
        public static float duration = 1f;
    }

    public class WaitToBeginScrapping : EntityState
    {
        public static float duration = 1f;
    }
}

namespace EntityStates.Missions.BrotherEncounter
{
    public class BrotherEncounterPhaseBaseState : EntityState { }
}

namespace EntityStates.Heretic
{
    public class SpawnState : EntityState
    {
        public static Material overlayMaterial;
    }
}
