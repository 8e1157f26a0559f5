// Stand-in for the game's world (namespace RoR2 and its sub-namespaces: bodies, damage, teleporter, directors, elites, stages, the bazaar, menus): a plain host playing the game's part; it is not the game.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster }

    public class TeamComponent : MonoBehaviour
    {
        static readonly List<TeamComponent> enabledMembers = new List<TeamComponent>();

        public TeamIndex teamIndex { get; set; }
        public CharacterBody body => GetComponent<CharacterBody>();

        public void OnEnable() => enabledMembers.Add(this);
        public void OnDisable() => enabledMembers.Remove(this);

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => enabledMembers.Where(m => m.teamIndex == teamIndex).ToList().AsReadOnly();
    }

    public enum HullClassification { Human, Golem, BeetleQueen }

    public class CharacterBody : MonoBehaviour
    {
        /// <summary>
        /// Nothing in this stub raises this event, while in the game each body's Start raises it
        /// once the body is set up.
        /// </summary>
        public static event Action<CharacterBody> onBodyStartGlobal;
        public static event Action<CharacterBody> onBodyDestroyGlobal;

        public float baseMaxHealth;
        public float levelMaxHealth;
        public float baseAttackSpeed = 1f;
        public float attackSpeed = 1f;
        public float moveSpeed;
        public float baseVisionDistance = float.PositiveInfinity;
        public float visionDistance = float.PositiveInfinity;
        public float radius;
        public bool isChampion;
        public bool isElite;
        public bool isFlying;
        public HullClassification hullClassification;
        public CharacterMaster master;
        public HurtBoxGroup hurtBoxGroup;
        readonly List<BuffDef> buffs = new List<BuffDef>();

        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public Inventory inventory => GetComponent<Inventory>();
        public Transform coreTransform => transform;
        public Vector3 corePosition => transform.position;

        /// <summary>Sets the stats from the base values and the stat hooks' additions.</summary>
        public void RecalculateStats() => On.RoR2.CharacterBody.Chain_RecalculateStats(self =>
        {
            RecalculateStatsAPI.StatHookEventArgs args = RecalculateStatsAPI.Collect(self);
            self.attackSpeed = self.baseAttackSpeed + args.baseAttackSpeedAdd;
            self.visionDistance = self.baseVisionDistance;
        })(this);

        /// <summary>The stand-in recalculates at once rather than on the next fixed update.</summary>
        public void MarkAllStatsDirty() => RecalculateStats();

        public void OnDestroy() => onBodyDestroyGlobal?.Invoke(this);

        public int GetBuffCount(BuffDef buffDef) => buffs.Count(buff => buff == buffDef);
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;
        public void AddBuff(BuffDef buffDef) => buffs.Add(buffDef);
        /// <summary>The stand-in keeps no timers: a timed buff stays.</summary>
        public void AddTimedBuff(BuffDef buffDef, float duration) => buffs.Add(buffDef);

        public class ItemBehavior : MonoBehaviour
        {
            public CharacterBody body;
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public CharacterBody body;
        public float health = 100f;
        /// <summary>What the Eclipse 8 rule has taken from a player body for good.</summary>
        public float permanentDamage;

        public bool alive => health > 0f;

        public void Awake() => body = GetComponent<CharacterBody>();

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Chain_TakeDamage((self, info) => self.orig_TakeDamage(info))(this, damageInfo);

        /// <summary>The game's body of TakeDamage, which the IL hooks read.</summary>
        void orig_TakeDamage(DamageInfo damageInfo)
        {
            if (body.teamComponent.teamIndex == TeamIndex.Player && Run.instance.selectedDifficulty >= DifficultyIndex.Eclipse8)
            {
                permanentDamage += damageInfo.damage;
            }
            health -= damageInfo.damage;
        }
    }

    [Flags]
    public enum DamageType : uint { Generic = 0, NonLethal = 1 }

    public enum DamageColorIndex { Default, DeathMark }

    public class DamageInfo
    {
        public float damage;
        public DamageType damageType;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public Vector3 force;
        public DamageColorIndex damageColorIndex;
    }

    public static class DamageColor
    {
        /// <summary>
        /// Only DeathMark gets its own color here, black; every other index gives white, while the
        /// game looks each index up in its damage color table.
        /// </summary>
        public static Color FindColor(DamageColorIndex colorIndex) =>
            On.RoR2.DamageColor.Chain_FindColor(index => index == DamageColorIndex.DeathMark ? Color.black : Color.white)(colorIndex);
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public GameObject bodyInstanceObject;
        public TeamIndex teamIndex;
        public CharacterAI.BaseAI[] aiComponents = new CharacterAI.BaseAI[0];
        public Vector3 deathFootPosition;

        public Inventory inventory => GetComponent<Inventory>();
        public bool hasBody => bodyInstanceObject;

        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;

        /// <summary>The stand-in spawns no bodies.</summary>
        public void Respawn(Vector3 footPosition, Quaternion rotation) { }
    }

    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemDef, int> itemCounts = new Dictionary<ItemDef, int>();

        public int GetItemCount(ItemDef itemDef) => itemDef && itemCounts.TryGetValue(itemDef, out int count) ? count : 0;
        public void GiveItem(ItemDef itemDef, int count = 1) => itemCounts[itemDef] = GetItemCount(itemDef) + count;
        public void ResetItem(ItemDef itemDef) => itemCounts.Remove(itemDef);
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
    }

    public class HurtBox : MonoBehaviour
    {
        public static float sniperTargetRadiusSqr = 1f;
        public bool isSniperTarget;
        public HurtBoxGroup hurtBoxGroup;
    }

    /// <summary>The game's seeded generator (xoroshiro128+, seeded through splitmix64).</summary>
    public class Xoroshiro128Plus
    {
        ulong state0;
        ulong state1;

        public Xoroshiro128Plus(ulong seed)
        {
            state0 = SplitMix(ref seed);
            state1 = SplitMix(ref seed);
        }

        static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        static ulong RotateLeft(ulong x, int k) => (x << k) | (x >> (64 - k));

        public ulong nextUlong
        {
            get
            {
                ulong s0 = state0, s1 = state1, result = s0 + s1;
                s1 ^= s0;
                state0 = RotateLeft(s0, 24) ^ s1 ^ (s1 << 16);
                state1 = RotateLeft(s1, 37);
                return result;
            }
        }

        /// <summary>A float in [0, 1).</summary>
        public float nextNormalizedFloat => (nextUlong >> 40) / (float)(1UL << 24);
    }

    public class CombatSquad : MonoBehaviour
    {
        public bool propagateMembershipToSummons;
        public bool grantBonusHealthInMultiplayer;
        public bool defeatedServer;
        public readonly List<CharacterMaster> membersList = new List<CharacterMaster>();

        public event Action<CharacterMaster> onMemberDefeatedServer;
        public event Action onDefeatedServer;

        /// <summary>On the server, a squad that had members is defeated once none of them is left.</summary>
        public void FixedUpdate()
        {
            if (!NetworkServer.active || defeatedServer || membersList.Count == 0) return;
            bool membersRemain = false;
            foreach (CharacterMaster member in membersList) membersRemain |= member;
            if (!membersRemain) TriggerDefeat();
        }

        public void TriggerDefeat() => On.RoR2.CombatSquad.Chain_TriggerDefeat(self =>
        {
            self.defeatedServer = true;
            self.onDefeatedServer?.Invoke();
        })(this);
    }

    public class BossGroup : MonoBehaviour
    {
        public CombatSquad combatSquad;
        public bool scaleRewardsByPlayerCount;
        public bool shouldDisplayHealthBarOnHud;

        /// <summary>The group ends with its squad's defeat.</summary>
        public void Awake()
        {
            combatSquad = GetComponent<CombatSquad>();
            if (combatSquad) combatSquad.onDefeatedServer += () => enabled = false;
        }

        /// <summary>The stand-in has no rewards to drop.</summary>
        public void OnMemberDefeatedServer(CharacterMaster memberMaster) { }
    }

    public class CombatDirector : MonoBehaviour
    {
        public static EliteTierDef[] eliteTiers = new EliteTierDef[0];
        public static float baseEliteCostMultiplier = 1f;

        public CombatSquad combatSquad;
        public float monsterCredit;
        public GameObject currentSpawnTarget;
        public bool nextSpawnAsBoss;

        public void SetNextSpawnAsBoss() => nextSpawnAsBoss = true;

        public class EliteTierDef
        {
            public EliteDef[] eliteTypes = new EliteDef[0];
            public float costMultiplier;
        }
    }

    public class TeleporterInteraction : MonoBehaviour
    {
        public static TeleporterInteraction instance { get; private set; }

        public BossGroup bossGroup;
        public HoldoutZoneController holdoutZoneController;
        public CombatDirector bossDirector;
        public int shrineBonusStacks;
        public bool monstersCleared;
        public bool isIdle = true;

        public void OnEnable() => instance = SingletonHelper.Assign(instance, this);
        public void OnDisable() => instance = SingletonHelper.Unassign(instance, this);

        public void Start() => On.RoR2.TeleporterInteraction.Chain_Start(self => { })(this);

        /// <summary>Monsters are cleared when no monster is left.</summary>
        public void UpdateMonstersClear() =>
            On.RoR2.TeleporterInteraction.Chain_UpdateMonstersClear(self => self.monstersCleared = TeamComponent.GetTeamMembers(TeamIndex.Monster).Count == 0)(this);
    }

    public class HoldoutZoneController : MonoBehaviour
    {
        public float charge;
        public float currentRadius;

        public void OnEnable() => On.RoR2.HoldoutZoneController.Chain_OnEnable(self => InstanceTracker.Add(self))(this);
        public void OnDisable() => On.RoR2.HoldoutZoneController.Chain_OnDisable(self => InstanceTracker.Remove(self))(this);

        public bool IsBodyInChargingRadius(CharacterBody body) => (body.corePosition - transform.position).sqrMagnitude <= currentRadius * currentRadius;
    }

    public static class InstanceTracker
    {
        static class Instances<T>
        {
            public static readonly List<T> list = new List<T>();
        }

        public static void Add<T>(T instance) => Instances<T>.list.Add(instance);
        public static void Remove<T>(T instance) => Instances<T>.list.Remove(instance);
        public static List<T> GetInstancesList<T>() => Instances<T>.list;
        public static bool Any<T>() => Instances<T>.list.Count > 0;
    }

    public static class SingletonHelper
    {
        public static T Assign<T>(T existingInstance, T instance) where T : UnityEngine.Object => instance;
        public static T Unassign<T>(T existingInstance, T instance) where T : UnityEngine.Object => existingInstance == instance ? null : existingInstance;
    }

    public class ToggleAction
    {
        readonly Action activationAction;
        readonly Action deactivationAction;
        bool active;

        public ToggleAction(Action activationAction, Action deactivationAction)
        {
            this.activationAction = activationAction;
            this.deactivationAction = deactivationAction;
        }

        public void SetActive(bool newActive)
        {
            if (active == newActive) return;
            active = newActive;
            (active ? activationAction : deactivationAction)?.Invoke();
        }
    }

    public enum EliteIndex { None = -1 }

    public class EliteDef : ScriptableObject
    {
        public Color color;
        public float damageBoostCoefficient = 1f;
        public float healthBoostCoefficient = 1f;
        public EquipmentDef eliteEquipmentDef;
        public string modifierToken;
        public int shaderEliteRampIndex;
        public EliteIndex eliteIndex = EliteIndex.None;

        /// <summary>The stand-in has no expansions to turn an elite off.</summary>
        public bool IsAvailable() => On.RoR2.EliteDef.Chain_IsAvailable(self => true)(this);
    }

    public static class EliteCatalog
    {
        public static EliteDef[] eliteDefs = new EliteDef[0];

        public static void RegisterElite(EliteIndex eliteIndex, EliteDef eliteDef)
        {
            eliteDefs[(int)eliteIndex] = eliteDef;
            eliteDef.eliteIndex = eliteIndex;
        }
    }

    public class SpawnCard : ScriptableObject
    {
        public GameObject prefab;
        public int directorCreditCost;
        public HullClassification hullSize;
        public Navigation.MapNodeGroup.GraphType nodeGraphType;
    }

    public class CharacterSpawnCard : SpawnCard
    {
        public bool forbiddenAsBoss;
    }

    public class DirectorCard
    {
        public SpawnCard spawnCard;
        public int selectionWeight = 1;
    }

    public class DirectorCardCategorySelection : ScriptableObject
    {
        public List<DirectorCard> cards = new List<DirectorCard>();

        /// <summary>Each card it holds, weighted by its selection weight.</summary>
        public WeightedSelection<DirectorCard> GenerateDirectorCardWeightedSelection() => On.RoR2.DirectorCardCategorySelection.Chain_GenerateDirectorCardWeightedSelection(self =>
        {
            var selection = new WeightedSelection<DirectorCard>();
            foreach (DirectorCard card in self.cards) selection.AddChoice(card, card.selectionWeight);
            return selection;
        })(this);
    }

    public class WeightedSelection<T>
    {
        public struct ChoiceInfo
        {
            public T value;
            public float weight;
        }

        readonly List<ChoiceInfo> choices = new List<ChoiceInfo>();

        public int Count => choices.Count;

        public void AddChoice(T value, float weight) => choices.Add(new ChoiceInfo { value = value, weight = weight });
        public ChoiceInfo GetChoice(int i) => choices[i];
        public void ModifyChoiceWeight(int i, float newWeight) => choices[i] = new ChoiceInfo { value = choices[i].value, weight = newWeight };
    }

    public class Stage : MonoBehaviour
    {
        public static event Action<Stage> onServerStageBegin;

        public void Start()
        {
            if (NetworkServer.active) onServerStageBegin?.Invoke(this);
        }
    }

    public class ChestBehavior : MonoBehaviour
    {
        public Xoroshiro128Plus rng;
        /// <summary>How many items the chest has dropped.</summary>
        public int itemsDropped;

        public void ItemDrop() => On.RoR2.ChestBehavior.Chain_ItemDrop(self => self.itemsDropped++)(this);
    }

    public class BazaarController : MonoBehaviour
    {
        public SeerStationController[] seerStations = new SeerStationController[0];
        public Xoroshiro128Plus rng;

        /// <summary>The bazaar's server start; the stand-in's seers come set up.</summary>
        public void OnStartServer() => On.RoR2.BazaarController.Chain_OnStartServer(self => { })(this);
    }

    public class SeerStationController : MonoBehaviour
    {
        public int targetSceneDefIndex;

        public void SetTargetSceneDefIndex(int newTargetSceneDefIndex) => targetSceneDefIndex = newTargetSceneDefIndex;
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        public bool available = true;

        public bool Networkavailable { get => available; set => available = value; }

        public void SetAvailable(bool newAvailable) => available = newAvailable;
    }

    public struct Wave
    {
        public float amplitude;
    }

    public class FlickerLight : MonoBehaviour
    {
        public Wave[] sinWaves = new Wave[0];
    }

    public class MusicTrackDef : ScriptableObject { }

    public class MusicTrackOverride : MonoBehaviour
    {
        public int priority;
        public MusicTrackDef track;
    }

    public struct LayerIndex
    {
        public int intVal;

        public static LayerIndex postProcess = new LayerIndex { intVal = 20 };
    }

    /// <summary>A medal of the eclipse menu; the stand-in draws nothing, so Refresh has nothing to redraw.</summary>
    public class EclipseDifficultyMedalDisplay : MonoBehaviour
    {
        public int eclipseLevel;
        public Sprite unearnedSprite;
        public Sprite incompleteSprite;
        public Sprite completeSprite;

        public void Refresh() { }
    }

    // What only the tiers that Main does not offer use: enough for them to compile.

    public class SceneDef : ScriptableObject
    {
        public string cachedName;
        public MusicTrackDef mainTrack;
    }

    public static class SceneCatalog
    {
        public static SceneDef mostRecentSceneDef;
    }

    public class SceneCollection { }

    public class MusicController : MonoBehaviour { }

    public class CameraRigController : MonoBehaviour { }

    public class DirectorCore : MonoBehaviour
    {
        public static DirectorCore instance;

        /// <summary>The stand-in has no navigation graph to place anything on.</summary>
        public GameObject TrySpawnObject(DirectorSpawnRequest directorSpawnRequest) => null;
    }

    public class DirectorSpawnRequest
    {
        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng) { }
    }

    public class DirectorPlacementRule
    {
        public enum PlacementMode { Direct, Approximate }

        public PlacementMode placementMode;
        public Vector3 position;
        public float minDistance;
        public float maxDistance;
    }

    public static class Util
    {
        /// <summary>
        /// The object is ignored here and the answer is only whether the server is active, while in
        /// the game the answer depends on the object's own network identity and authority.
        /// </summary>
        public static bool HasEffectiveAuthority(GameObject gameObject) => NetworkServer.active;
        /// <summary>The stand-in models no rotations.</summary>
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => Quaternion.identity;
        /// <summary>The stand-in has no audio.</summary>
        public static uint PlaySound(string soundString, GameObject gameObject) => 0u;
    }

    public static class TeleportHelper
    {
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition) => body.transform.position = targetFootPosition;
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation;
    }

    /// <summary>The stand-in shows no effects.</summary>
    public static class EffectManager
    {
        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) { }
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) { }
    }

    public enum VisibilityLevel { Invisible, Cloaked, Revealed, Visible }

    public class CharacterModel : MonoBehaviour
    {
        public const int maxOverlays = 6;
        public static Material ghostMaterial;
        public static Material ghostParticleReplacementMaterial;
        public static Material[][] sharedMaterialArrays = Enumerable.Range(0, maxOverlays + 2).Select(n => new Material[n]).ToArray();

        public CharacterBody body;
        public Material particleMaterialOverride;
        public VisibilityLevel visibility;
        public int activeOverlayCount;
        public Material[] currentOverlays = new Material[maxOverlays];
    }

    public class ModelLocator : MonoBehaviour
    {
        public bool preserveModel;
        public bool noCorpse;
        public Transform modelTransform;
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public EntityStates.SerializableEntityStateType initialStateType;
        public EntityStates.SerializableEntityStateType mainStateType;
        public EntityStates.EntityState state;
    }

    public class ShopTerminalBehavior : MonoBehaviour
    {
        public Transform dropTransform;
    }

    public class RampFog : PostProcessEffectSettings
    {
        public ColorParameter fogColorMid = new ColorParameter();
        public ColorParameter fogColorEnd = new ColorParameter();
        public FloatParameter skyboxStrength = new FloatParameter();
    }

    public class BulletAttack
    {
        public delegate void ModifyOutgoingDamageCallback(BulletAttack bulletAttack, ref BulletHit hitInfo, DamageInfo damageInfo);

        public GameObject owner;
        public event ModifyOutgoingDamageCallback modifyOutgoingDamageCallback;

        public struct BulletHit
        {
            public HurtBox hitHurtBox;
            public Vector3 point;
            public Vector3 direction;
        }
    }

    public struct InflictDotInfo
    {
        public GameObject victimObject;
        public float duration;
    }
}

namespace RoR2.Audio
{
    public static class EntitySoundManager
    {
        /// <summary>The sounds the server has sent out, in order; the stand-in has no audio to play them.</summary>
        public static readonly List<KeyValuePair<NetworkSoundEventIndex, GameObject>> emittedSounds = new List<KeyValuePair<NetworkSoundEventIndex, GameObject>>();

        public static void EmitSoundServer(NetworkSoundEventIndex networkSoundEventIndex, GameObject gameObject) =>
            emittedSounds.Add(new KeyValuePair<NetworkSoundEventIndex, GameObject>(networkSoundEventIndex, gameObject));
    }
}

namespace RoR2.Projectile
{
    public class ProjectileSingleTargetImpact : MonoBehaviour { }
}

namespace RoR2.PostProcessing
{
    /// <summary>Limits what the camera shows to its target body's vision distance.</summary>
    public class VisionLimitEffect : MonoBehaviour
    {
        public CharacterBody target;
        public float currentAlpha;
        public float alphaVelocity;
        public float currentVisionDistance;
        public float currentVisionDistanceVelocity;

        public void LateUpdate()
        {
            float targetAlpha = 0f;
            float distanceLimit = 4000f;
            if (target && target.visionDistance < distanceLimit)
            {
                targetAlpha = 1f;
                distanceLimit = target.visionDistance;
            }
            currentAlpha = Mathf.SmoothDamp(currentAlpha, targetAlpha, ref alphaVelocity, 0.2f);
            currentVisionDistance = Mathf.SmoothDamp(currentVisionDistance, distanceLimit, ref currentVisionDistanceVelocity, 0.2f);
        }
    }
}

namespace RoR2.Navigation
{
    public class MapNodeGroup
    {
        public enum GraphType { Ground, Air, Rail }
    }
}

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour
    {
        public Target currentEnemy = new Target();

        public class Target
        {
            public GameObject gameObject;
            public CharacterBody characterBody;
        }
    }
}

namespace RoR2.UI
{
    public class LanguageTextMeshController : MonoBehaviour
    {
        public string token;
    }
}

// Namespaces the plug-in imports but takes no type from: one empty type each.
namespace RoR2.Achievements { public class BaseAchievement { } }
namespace RoR2.WwiseUtils { public class SoundPlayer { } }
namespace RoR2.ExpansionManagement { public class ExpansionDef { } }
namespace RoR2.EntitlementManagement { public class EntitlementDef { } }
namespace RoR2.UI.MainMenu { public class MainMenuController { } }
namespace RoR2.Stats { public class StatDef { } }
