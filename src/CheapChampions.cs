/*
 * Rewrites director card selections so that monsters with champion bodies are replaced by copies
 * costing about a third of the credits. A hook on GenerateDirectorCardWeightedSelection walks the
 * result and builds a cheap CharacterSpawnCard and a matching DirectorCard by copying every
 * instance field through reflection. It then appends the copy with the original weight and pushes
 * the original's weight to nearly zero. Cheap cards are cached per original card, and cards found
 * not to be champions are remembered in a static set so later selections skip them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using HG;
using MonoMod;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Navigation;
using RoR2.EntitlementManagement;
using HG.Reflection;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;
using static RoR2.SceneCollection;
using RoR2.PostProcessing;
using RoR2.UI;
using RoR2.WwiseUtils;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Reflection;
using UnityEngine.AddressableAssets;

namespace EclipseExtended
{
    public class CheapChampions : CustomEclipseTier<CheapChampions>
    {
        /// <summary>
        /// Keyed by runtime type, so subclasses of CharacterSpawnCard or DirectorCard each get
        /// their own field list, filled on first use.
        /// </summary>
        public static Dictionary<Type, FieldInfo[]> cachedFieldInfos = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// Each entry lives only as long as the original spawn card object, so a card that is
        /// collected drops its cheap copy as well.
        /// </summary>
        public static ConditionalWeakTable<CharacterSpawnCard, CharacterSpawnCard> spawnCardToCheapSpawnCard = new ConditionalWeakTable<CharacterSpawnCard, CharacterSpawnCard>();

        /// <summary>
        /// Never cleared, so a card judged non-champion stays skipped for the rest of the session.
        /// </summary>
        public static HashSet<CharacterSpawnCard> neverChampionSpawnCards = new HashSet<CharacterSpawnCard>();

        public override string Description => $"Natural Boss Encounters: <style=cIsHealth>+200%</style>";

        public static CharacterSpawnCard CreateCheapSpawnCard(CharacterSpawnCard spawnCard)
        {
            Log("Creating cheap spawn card for " + spawnCard.name);

            Type type = spawnCard.GetType();

            // Created from the runtime type, so the copy is the same subclass as the source.
            CharacterSpawnCard characterSpawnCard = (CharacterSpawnCard)ScriptableObject.CreateInstance(type);

            if (!cachedFieldInfos.TryGetValue(type, out FieldInfo[] fieldInfos))
            {
                fieldInfos = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                cachedFieldInfos.Add(type, fieldInfos);
            }

            // This is a shallow copy: reference fields such as the prefab end up shared between
            // the original and the copy.
            for (int i = 0; i < fieldInfos.Length; i++)
            {
                FieldInfo fieldInfo = fieldInfos[i];

                // copy all
                fieldInfo.SetValue(characterSpawnCard, fieldInfo.GetValue(spawnCard));
            }

            // name is a UnityEngine.Object property rather than a field, so the loop does not copy
            // it and it is set here.
            characterSpawnCard.name = spawnCard.name + "Cheap";
            // Example: a cost of 600 becomes floor(199.8) = 199, and a cost of 2 becomes 0.
            characterSpawnCard.directorCreditCost = Mathf.FloorToInt(characterSpawnCard.directorCreditCost * 0.333f);
            characterSpawnCard.forbiddenAsBoss = true;

            return characterSpawnCard;
        }

        public static DirectorCard CreateCheapChampionCard(DirectorCard card, SpawnCard cheapSpawnCard)
        {
            Type type = card.GetType();

            // Needs the DirectorCard type to have a parameterless constructor.
            DirectorCard directorCard = (DirectorCard)Activator.CreateInstance(type);

            if (!cachedFieldInfos.TryGetValue(type, out FieldInfo[] fieldInfos))
            {
                fieldInfos = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                cachedFieldInfos.Add(type, fieldInfos);
            }

            for (int i = 0; i < fieldInfos.Length; i++)
            {
                FieldInfo fieldInfo = fieldInfos[i];

                // copy everything.
                fieldInfo.SetValue(directorCard, fieldInfo.GetValue(card));
            }

            // Only the spawn card differs; every other copied field stays as it was in the
            // original.
            directorCard.spawnCard = cheapSpawnCard;

            return directorCard;
        }

        public override void Install(Run run)
        {
            On.RoR2.DirectorCardCategorySelection.GenerateDirectorCardWeightedSelection += DirectorCardCategorySelection_GenerateDirectorCardWeightedSelection;
        }

        private WeightedSelection<DirectorCard> DirectorCardCategorySelection_GenerateDirectorCardWeightedSelection(On.RoR2.DirectorCardCategorySelection.orig_GenerateDirectorCardWeightedSelection orig, DirectorCardCategorySelection self)
        {
            WeightedSelection<DirectorCard> weightedSelection = orig(self);

            // c is read once, so cards appended inside the loop are not visited again.
            for (int i = 0, c = weightedSelection.Count; i < c; i++)
            {
                WeightedSelection<DirectorCard>.ChoiceInfo choiceInfo = weightedSelection.GetChoice(i);
                DirectorCard choiceCard = choiceInfo.value;
                if (choiceCard != null && choiceCard.spawnCard && choiceCard.spawnCard is CharacterSpawnCard characterSpawnCard && !neverChampionSpawnCards.Contains(characterSpawnCard))
                {
                    // On a cache miss the card is inspected once: its prefab's CharacterMaster
                    // must point to a body prefab flagged as champion. If any link in that chain
                    // is missing, cheapSpawnCard stays null.
                    if (!spawnCardToCheapSpawnCard.TryGetValue(characterSpawnCard, out CharacterSpawnCard cheapSpawnCard) &&
                        characterSpawnCard.prefab && characterSpawnCard.prefab.TryGetComponent(out CharacterMaster master))
                    {
                        CharacterBody characterBody = master.bodyPrefab ? master.bodyPrefab.GetComponent<CharacterBody>() : null;
                        if (characterBody && characterBody.isChampion)
                        {
                            cheapSpawnCard = CreateCheapSpawnCard(characterSpawnCard);
                            spawnCardToCheapSpawnCard.Add(characterSpawnCard, cheapSpawnCard);
                        }
                    }

                    if (cheapSpawnCard)
                    {
                        Log("Found cheap spawn card. Adding director director card for " + cheapSpawnCard.name);

                        DirectorCard cheapDirectorCard = CreateCheapChampionCard(choiceCard, cheapSpawnCard);

                        weightedSelection.AddChoice(cheapDirectorCard, choiceInfo.weight);
                        // Example: an original of weight 3 leaves a copy at weight 3 and the
                        // original at 3e-10, so the cheap version is picked almost every time
                        // while the original stays in the list.
                        weightedSelection.ModifyChoiceWeight(i, choiceInfo.weight * 0.0000000001f);
                    }
                    else
                    {
                        // Non-champions and cards without a usable master both land here, and they
                        // are skipped on later calls.
                        neverChampionSpawnCards.Add(characterSpawnCard);
                    }
                }
            }

            return weightedSelection;
        }

        public override void Uninstall(Run run)
        {
            On.RoR2.DirectorCardCategorySelection.GenerateDirectorCardWeightedSelection -= DirectorCardCategorySelection_GenerateDirectorCardWeightedSelection;
        }
    }
}
