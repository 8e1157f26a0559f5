// Stand-in for the hook assembly's On.* events (not the real one): `On.<Type>.<Method> += h` hooks the stand-in game method, which runs its hooks when called.
using System;
using RoR2;
using UnityEngine;

namespace On
{
    /// <summary>
    /// Exists only in this stub: the real hook assembly detours the game's method as soon as a hook
    /// is added, with no helper for the method to call.
    /// </summary>
    internal static class HookChain
    {
        /// <summary>Wraps the method's own body in each hook in turn: the hook added last runs first and reaches the earlier ones through orig.</summary>
        internal static TOrig Wrap<THook, TOrig>(THook hooks, TOrig body, Func<THook, TOrig, TOrig> wrap) where THook : Delegate
        {
            if (hooks != null)
                foreach (THook hook in hooks.GetInvocationList()) body = wrap(hook, body);
            return body;
        }
    }
}

namespace On.RoR2
{
    public static class EclipseRun
    {
        public delegate void orig_HandlePostRunDestination(global::RoR2.EclipseRun self);
        public delegate void hook_HandlePostRunDestination(orig_HandlePostRunDestination orig, global::RoR2.EclipseRun self);
        public static event hook_HandlePostRunDestination HandlePostRunDestination;
        /// <summary>
        /// The Chain_ methods are additions of this stub, not members of the real hook assembly.
        /// Each call builds the chain from the hooks added so far, so a chain built earlier misses
        /// a hook added after it, while a real detour applies from the next call of the method.
        /// </summary>
        internal static orig_HandlePostRunDestination Chain_HandlePostRunDestination(orig_HandlePostRunDestination body) => HookChain.Wrap(HandlePostRunDestination, body, (h, o) => self => h(o, self));
    }

    public static class RuleDef
    {
        public delegate global::RoR2.RuleDef orig_FromDifficulty();
        public delegate global::RoR2.RuleDef hook_FromDifficulty(orig_FromDifficulty orig);
        public static event hook_FromDifficulty FromDifficulty;
        internal static orig_FromDifficulty Chain_FromDifficulty(orig_FromDifficulty body) => HookChain.Wrap(FromDifficulty, body, (h, o) => () => h(o));
    }

    public static class UserProfile
    {
        public delegate void orig_OnLogin(global::RoR2.UserProfile self);
        public delegate void hook_OnLogin(orig_OnLogin orig, global::RoR2.UserProfile self);
        public static event hook_OnLogin OnLogin;
        internal static orig_OnLogin Chain_OnLogin(orig_OnLogin body) => HookChain.Wrap(OnLogin, body, (h, o) => self => h(o, self));

        public delegate void orig_RevokeUnlockable(global::RoR2.UserProfile self, global::RoR2.UnlockableDef unlockableDef);
        public delegate void hook_RevokeUnlockable(orig_RevokeUnlockable orig, global::RoR2.UserProfile self, global::RoR2.UnlockableDef unlockableDef);
        public static event hook_RevokeUnlockable RevokeUnlockable;
        internal static orig_RevokeUnlockable Chain_RevokeUnlockable(orig_RevokeUnlockable body) => HookChain.Wrap(RevokeUnlockable, body, (h, o) => (self, def) => h(o, self, def));
    }

    public static class RoR2Content
    {
        public delegate global::RoR2.UnlockableDef[] orig_CreateEclipseUnlockablesForSurvivor(SurvivorDef survivorDef, int minEclipseLevel, int maxEclipseLevel);
        public delegate global::RoR2.UnlockableDef[] hook_CreateEclipseUnlockablesForSurvivor(orig_CreateEclipseUnlockablesForSurvivor orig, SurvivorDef survivorDef, int minEclipseLevel, int maxEclipseLevel);
        public static event hook_CreateEclipseUnlockablesForSurvivor CreateEclipseUnlockablesForSurvivor;
        internal static orig_CreateEclipseUnlockablesForSurvivor Chain_CreateEclipseUnlockablesForSurvivor(orig_CreateEclipseUnlockablesForSurvivor body) =>
            HookChain.Wrap(CreateEclipseUnlockablesForSurvivor, body, (h, o) => (survivor, min, max) => h(o, survivor, min, max));
    }

    public static class BazaarController
    {
        public delegate void orig_OnStartServer(global::RoR2.BazaarController self);
        public delegate void hook_OnStartServer(orig_OnStartServer orig, global::RoR2.BazaarController self);
        public static event hook_OnStartServer OnStartServer;
        internal static orig_OnStartServer Chain_OnStartServer(orig_OnStartServer body) => HookChain.Wrap(OnStartServer, body, (h, o) => self => h(o, self));

        public delegate void orig_SetUpSeerStations(global::RoR2.BazaarController self);
        public delegate void hook_SetUpSeerStations(orig_SetUpSeerStations orig, global::RoR2.BazaarController self);
        /// <summary>
        /// SetUpSeerStations has no Chain_ method and nothing in this class reads the event, so a
        /// hook added here is stored and never runs; with the real hook assembly, adding it detours
        /// the game's method at once.
        /// </summary>
        public static event hook_SetUpSeerStations SetUpSeerStations;
    }

    public static class TeleporterInteraction
    {
        public delegate void orig_Start(global::RoR2.TeleporterInteraction self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.TeleporterInteraction self);
        public static event hook_Start Start;
        internal static orig_Start Chain_Start(orig_Start body) => HookChain.Wrap(Start, body, (h, o) => self => h(o, self));

        public delegate void orig_UpdateMonstersClear(global::RoR2.TeleporterInteraction self);
        public delegate void hook_UpdateMonstersClear(orig_UpdateMonstersClear orig, global::RoR2.TeleporterInteraction self);
        public static event hook_UpdateMonstersClear UpdateMonstersClear;
        internal static orig_UpdateMonstersClear Chain_UpdateMonstersClear(orig_UpdateMonstersClear body) => HookChain.Wrap(UpdateMonstersClear, body, (h, o) => self => h(o, self));
    }

    public static class CombatSquad
    {
        public delegate void orig_TriggerDefeat(global::RoR2.CombatSquad self);
        public delegate void hook_TriggerDefeat(orig_TriggerDefeat orig, global::RoR2.CombatSquad self);
        public static event hook_TriggerDefeat TriggerDefeat;
        internal static orig_TriggerDefeat Chain_TriggerDefeat(orig_TriggerDefeat body) => HookChain.Wrap(TriggerDefeat, body, (h, o) => self => h(o, self));
    }

    public static class EliteDef
    {
        public delegate bool orig_IsAvailable(global::RoR2.EliteDef self);
        public delegate bool hook_IsAvailable(orig_IsAvailable orig, global::RoR2.EliteDef self);
        public static event hook_IsAvailable IsAvailable;
        internal static orig_IsAvailable Chain_IsAvailable(orig_IsAvailable body) => HookChain.Wrap(IsAvailable, body, (h, o) => self => h(o, self));
    }

    public static class DirectorCardCategorySelection
    {
        public delegate WeightedSelection<DirectorCard> orig_GenerateDirectorCardWeightedSelection(global::RoR2.DirectorCardCategorySelection self);
        public delegate WeightedSelection<DirectorCard> hook_GenerateDirectorCardWeightedSelection(orig_GenerateDirectorCardWeightedSelection orig, global::RoR2.DirectorCardCategorySelection self);
        public static event hook_GenerateDirectorCardWeightedSelection GenerateDirectorCardWeightedSelection;
        internal static orig_GenerateDirectorCardWeightedSelection Chain_GenerateDirectorCardWeightedSelection(orig_GenerateDirectorCardWeightedSelection body) =>
            HookChain.Wrap(GenerateDirectorCardWeightedSelection, body, (h, o) => self => h(o, self));
    }

    public static class HoldoutZoneController
    {
        public delegate void orig_OnEnable(global::RoR2.HoldoutZoneController self);
        public delegate void hook_OnEnable(orig_OnEnable orig, global::RoR2.HoldoutZoneController self);
        public static event hook_OnEnable OnEnable;
        internal static orig_OnEnable Chain_OnEnable(orig_OnEnable body) => HookChain.Wrap(OnEnable, body, (h, o) => self => h(o, self));

        public delegate void orig_OnDisable(global::RoR2.HoldoutZoneController self);
        public delegate void hook_OnDisable(orig_OnDisable orig, global::RoR2.HoldoutZoneController self);
        public static event hook_OnDisable OnDisable;
        internal static orig_OnDisable Chain_OnDisable(orig_OnDisable body) => HookChain.Wrap(OnDisable, body, (h, o) => self => h(o, self));
    }

    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        public static event hook_RecalculateStats RecalculateStats;
        internal static orig_RecalculateStats Chain_RecalculateStats(orig_RecalculateStats body) => HookChain.Wrap(RecalculateStats, body, (h, o) => self => h(o, self));

        /// <summary>
        /// Only orig delegates are declared for these overloads, with no hook_ delegate or event,
        /// so they cannot be hooked through this stub as they can with the real hook assembly.
        /// </summary>
        public delegate void orig_AddTimedBuff_BuffDef_float(global::RoR2.CharacterBody self, BuffDef buffDef, float duration);
        public delegate void orig_AddTimedBuff_BuffDef_float_int(global::RoR2.CharacterBody self, BuffDef buffDef, float duration, int maxStacks);
        public delegate void orig_RemoveBuff_BuffIndex(global::RoR2.CharacterBody self, BuffIndex buffType);
    }

    public static class DamageColor
    {
        public delegate Color orig_FindColor(DamageColorIndex colorIndex);
        public delegate Color hook_FindColor(orig_FindColor orig, DamageColorIndex colorIndex);
        public static event hook_FindColor FindColor;
        internal static orig_FindColor Chain_FindColor(orig_FindColor body) => HookChain.Wrap(FindColor, body, (h, o) => index => h(o, index));
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, DamageInfo damageInfo);
        public static event hook_TakeDamage TakeDamage;
        internal static orig_TakeDamage Chain_TakeDamage(orig_TakeDamage body) => HookChain.Wrap(TakeDamage, body, (h, o) => (self, info) => h(o, self, info));
    }

    public static class ChestBehavior
    {
        public delegate void orig_ItemDrop(global::RoR2.ChestBehavior self);
        public delegate void hook_ItemDrop(orig_ItemDrop orig, global::RoR2.ChestBehavior self);
        public static event hook_ItemDrop ItemDrop;
        internal static orig_ItemDrop Chain_ItemDrop(orig_ItemDrop body) => HookChain.Wrap(ItemDrop, body, (h, o) => self => h(o, self));
    }

    // The hooks below are used only by the tiers that Main does not offer: they exist to compile.

    public static class SceneCatalog
    {
        public delegate void orig_OnActiveSceneChanged(UnityEngine.SceneManagement.Scene oldScene, UnityEngine.SceneManagement.Scene newScene);
        public delegate void hook_OnActiveSceneChanged(orig_OnActiveSceneChanged orig, UnityEngine.SceneManagement.Scene oldScene, UnityEngine.SceneManagement.Scene newScene);
        /// <summary>
        /// Here and for every event further down, no Chain_ method reads the event, so added hooks
        /// are kept but never run.
        /// </summary>
        public static event hook_OnActiveSceneChanged OnActiveSceneChanged;
    }

    public static class MusicController
    {
        /// <summary>
        /// As with the AddTimedBuff overloads, only the orig delegate exists; the same holds for
        /// the DotController, UpdateOverlays, UpdateRendererMaterials and BulletAttack delegates
        /// below.
        /// </summary>
        public delegate void orig_PickCurrentTrack(global::RoR2.MusicController self, ref MusicTrackDef newTrack);
    }

    public static class DotController
    {
        public delegate void orig_InflictDot_refInflictDotInfo(ref InflictDotInfo inflictDotInfo);
    }

    public static class CharacterModel
    {
        public delegate void orig_InstanceUpdate(global::RoR2.CharacterModel self);
        public delegate void hook_InstanceUpdate(orig_InstanceUpdate orig, global::RoR2.CharacterModel self);
        public static event hook_InstanceUpdate InstanceUpdate;

        public delegate void orig_UpdateForCamera(global::RoR2.CharacterModel self, CameraRigController cameraRigController);
        public delegate void hook_UpdateForCamera(orig_UpdateForCamera orig, global::RoR2.CharacterModel self, CameraRigController cameraRigController);
        public static event hook_UpdateForCamera UpdateForCamera;

        public delegate void orig_UpdateOverlays(global::RoR2.CharacterModel self);
        public delegate void orig_UpdateRendererMaterials(global::RoR2.CharacterModel self, Renderer renderer, Material defaultMaterial, bool ignoreOverlays);
    }

    public static class ModelLocator
    {
        public delegate void orig_OnDeathStart(global::RoR2.ModelLocator self);
        public delegate void hook_OnDeathStart(orig_OnDeathStart orig, global::RoR2.ModelLocator self);
        public static event hook_OnDeathStart OnDeathStart;
    }

    public static class CharacterMaster
    {
        public delegate void orig_OnBodyDeath(global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
        public delegate void hook_OnBodyDeath(orig_OnBodyDeath orig, global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
        public static event hook_OnBodyDeath OnBodyDeath;

        public delegate bool orig_IsDeadAndOutOfLivesServer(global::RoR2.CharacterMaster self);
        public delegate bool hook_IsDeadAndOutOfLivesServer(orig_IsDeadAndOutOfLivesServer orig, global::RoR2.CharacterMaster self);
        public static event hook_IsDeadAndOutOfLivesServer IsDeadAndOutOfLivesServer;
    }

    public static class PurchaseInteraction
    {
        public delegate void orig_SetAvailable(global::RoR2.PurchaseInteraction self, bool newAvailable);
        public delegate void hook_SetAvailable(orig_SetAvailable orig, global::RoR2.PurchaseInteraction self, bool newAvailable);
        public static event hook_SetAvailable SetAvailable;
    }

    public static class BulletAttack
    {
        public delegate bool orig_DefaultHitCallbackImplementation(global::RoR2.BulletAttack bulletAttack, ref global::RoR2.BulletAttack.BulletHit hitInfo);
    }
}

namespace On.EntityStates.Duplicator
{
    public static class Duplicating
    {
        public delegate void orig_DropDroplet(global::EntityStates.Duplicator.Duplicating self);
        public delegate void hook_DropDroplet(orig_DropDroplet orig, global::EntityStates.Duplicator.Duplicating self);
        public static event hook_DropDroplet DropDroplet;

        public delegate void orig_FixedUpdate(global::EntityStates.Duplicator.Duplicating self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::EntityStates.Duplicator.Duplicating self);
        public static event hook_FixedUpdate FixedUpdate;

        public delegate void orig_BeginCooking(global::EntityStates.Duplicator.Duplicating self);
        public delegate void hook_BeginCooking(orig_BeginCooking orig, global::EntityStates.Duplicator.Duplicating self);
        public static event hook_BeginCooking BeginCooking;
    }
}

namespace On.EntityStates.Missions.BrotherEncounter
{
    public static class BrotherEncounterPhaseBaseState
    {
        public delegate void orig_OnMemberAddedServer(global::EntityStates.Missions.BrotherEncounter.BrotherEncounterPhaseBaseState self, global::RoR2.CharacterMaster master);
        public delegate void hook_OnMemberAddedServer(orig_OnMemberAddedServer orig, global::EntityStates.Missions.BrotherEncounter.BrotherEncounterPhaseBaseState self, global::RoR2.CharacterMaster master);
        public static event hook_OnMemberAddedServer OnMemberAddedServer;
    }
}
