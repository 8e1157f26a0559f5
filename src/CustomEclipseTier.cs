/*
 * Base types for the custom eclipse tiers. The generic layer allows one instance per concrete tier
 * and exposes it as instance. The non-generic layer registers a new DifficultyDef during Init and
 * records the tier in Main.customEclipseTierInstances. It also installs or uninstalls the tier's
 * effects when a run at or above its difficulty starts or is destroyed. Each Init reads the
 * previous list entry's scaling, and AddEclipseDifficulty takes the next free index, so tiers must
 * be initialised in order; higher tiers then include the effects of lower ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HG;
using MonoMod;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using RoR2;
using RoR2.ContentManagement;
using R2API.Utils;
using RoR2.WwiseUtils;
using UnityEngine.Rendering.PostProcessing;
using EntityStates;

namespace EclipseExtended
{
    public abstract class CustomEclipseTier<T> : CustomEclipseTier where T : CustomEclipseTier<T> 
    {
        /// <summary>
        /// Set in the constructor and never cleared, so constructing the same T a second time
        /// throws.
        /// </summary>
        public static T instance { get; private set; }

        public CustomEclipseTier()
        {
            if (instance != null) throw new System.InvalidOperationException("Singleton class \"" + typeof(T).Name + "\" was instantiated twice");
            instance = this as T;
        }
    }

    public abstract class CustomEclipseTier
    {
        public DifficultyDef EclipseDifficultyDef;
        public DifficultyIndex EclipseDifficultyIndex;
        public DifficultyIndex PreviousEclipseDifficultyIndex;
        public int Tier;

        public Sprite EclipseIcon;
        public Sprite GoldEclipseIcon;
        public Sprite UnearnedEclipseIcon;

        /// <summary>
        /// Loaded in the static initialiser and used wherever a tier's icon is missing from the
        /// bundle.
        /// </summary>
        public static Sprite wipIcon = LegacyLoad<Sprite>("textures/difficultyicons/texDifficultyEasyIconDisabled");
        public static GameObject nullModel =LegacyLoad<GameObject>("Prefabs/NullModel");

        public abstract string Description { get; }
        /// <summary>
        /// Added on top of the previous tier's scaling value in Init; zero keeps the same scaling.
        /// </summary>
        public virtual float BonusScaling { get; } = 0f;

        public abstract void Install(Run run);
        public abstract void Uninstall(Run run);

        public virtual void Init()
        {
            Run.onRunStartGlobal += Run_onRunStartGlobal;
            Run.onRunDestroyGlobal += Run_onRunDestroyGlobal;
            
            int count = Main.customEclipseTierInstances.Count;
            // The first tier starts from 3, and each later tier adds its BonusScaling to its
            // predecessor's value. For example, bonuses of 0, 0.5 and 0 give 3, 3.5 and 3.5.
            float previousScale = count > 0 ? Main.customEclipseTierInstances[count-1].EclipseDifficultyDef.scalingValue : 3f;
            // count is this tier's position in the list and makes its name and description tokens
            // unique. Main's rule hook registers the text for those tokens later.
            EclipseDifficultyDef = new DifficultyDef(previousScale + BonusScaling, $"GROOVYECLIPSE_{count}_NAME", "DefinitelyARealPathYes",
                $"GROOVYECLIPSE_{count}_DESCRIPTION", ColorCatalog.GetColor(ColorCatalog.ColorIndex.HardDifficulty), "mn", true);
            EclipseDifficultyDef.foundIconSprite = true;
            EclipseDifficultyIndex = AddEclipseDifficulty(EclipseDifficultyDef);

            // Sprites are looked up as e<Tier>.png, with gold and dark variants. A missing asset
            // falls back to wipIcon.
            EclipseIcon = Main.GroovyAssetBundle.LoadAsset<Sprite>($"e{Tier}.png") ?? wipIcon;
            GoldEclipseIcon = Main.GroovyAssetBundle.LoadAsset<Sprite>($"e{Tier}gold.png") ?? wipIcon;
            UnearnedEclipseIcon = Main.GroovyAssetBundle.LoadAsset<Sprite>($"e{Tier}dark.png") ?? wipIcon;

            EclipseDifficultyDef.iconSprite = EclipseIcon;

            Main.GroovyLogger.LogInfo($"Added Eclipse ({Tier})");

            // Added last, so during Init the list still ends with the previous tier.
            Main.customEclipseTierInstances.Add(this);
        }

        private void Run_onRunStartGlobal(Run obj)
        {
            // Difficulty indexes rise with each tier, so a run at a later tier installs every
            // earlier tier too.
            if (obj.selectedDifficulty >= EclipseDifficultyIndex)
            {
                Install(obj);
            }
        }

        private void Run_onRunDestroyGlobal(Run obj)
        {
            if (obj.selectedDifficulty >= EclipseDifficultyIndex)
            {
                Uninstall(obj);
            }
        }

        public static DifficultyIndex AddEclipseDifficulty(DifficultyDef difficulty)
        {
            // Scans DifficultyAPI's table for the highest index above Eclipse8 that has a non-null
            // definition, then takes the next one. With nothing above Eclipse8 the result is
            // Eclipse8 + 1, and each following call adds one more.
            DifficultyIndex newIndex = DifficultyIndex.Eclipse8;

            foreach (KeyValuePair<DifficultyIndex, DifficultyDef> pair in DifficultyAPI.difficultyDefinitions)
            {
                if (pair.Value != null && pair.Key > newIndex)
                {
                    newIndex = pair.Key;
                }
            }

            newIndex = newIndex + 1;

            DifficultyAPI.difficultyDefinitions[newIndex] = difficulty;
            return newIndex;
        }

        public static void Log(object info)
        {
            Main.GroovyLogger.LogInfo(info);
        }

        public static void Log(LogLevel level, object info)
        {
            Main.GroovyLogger.Log(level, info);
        }

        public static TAsset LegacyLoad<TAsset>(string path) where TAsset : UnityEngine.Object
        {
            return LegacyResourcesAPI.Load<TAsset>(path);
        }
        public static TAsset AddressablesLoad<TAsset>(string key) where TAsset : UnityEngine.Object
        {
            // Blocks until the addressable has loaded.
            return Addressables.LoadAssetAsync<TAsset>(key).WaitForCompletion();
        }

        /// <summary>
        /// Builds a hidden, non-removable, tierless item whose tokens derive from token; e.g.
        /// BOSSECLIPSETELEPORT gives GROOVYITEM_BOSSECLIPSETELEPORT_NAME. The item is queued in
        /// Main.itemDefContent.
        /// </summary>
        public static ItemDef GenericHiddenItem(string token)
        {
            ItemDef itemDef = ScriptableObject.CreateInstance<ItemDef>();

            itemDef.canRemove = false;
            itemDef.name = $"GROOVYITEM_{token}";
            itemDef.descriptionToken = $"GROOVYITEM_{token}_DESCRIPTION";
            itemDef.hidden = true;
            itemDef.loreToken = $"GROOVYITEM_{token}_LORE";
            itemDef.nameToken = $"GROOVYITEM_{token}_NAME";
            itemDef.pickupIconSprite = null;
            itemDef.pickupModelPrefab = nullModel;
            itemDef.pickupToken = $"GROOVYITEM_{token}_PICKUP";
            itemDef.tags = Array.Empty<ItemTag>();
            itemDef.deprecatedTier = ItemTier.NoTier;
            itemDef.unlockableDef = null;

            Main.itemDefContent.Add(itemDef);

            return itemDef;
        }

        /// <summary>
        /// Linear search by exact name that returns the first match, or null if none match.
        /// </summary>
        public static GameObject FindRootObject(GameObject[] list, string name)
        {
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].name == name)
                {
                    return list[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Called by Main after the full description text is built; by default the text is returned
        /// unchanged.
        /// </summary>
        public virtual string ModifyDescriptionString(string desciption)
        {
            return desciption;
        }
    }
}
