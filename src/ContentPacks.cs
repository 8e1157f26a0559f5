/*
 * Registers the plug-in's content with the game's content manager. Init subscribes to
 * collectContentPackProviders, the handler offers this provider, the load step fills one
 * ContentPack from Main's static content lists, and the generate step copies that pack into the
 * game's output. Main's lists must be filled before LoadStaticContentAsync runs, because ToArray
 * takes them as they stand then and later additions are not seen.
 */
using RoR2;
using RoR2.ContentManagement;

namespace EclipseExtended
{
    public class ContentPacks : IContentPackProvider
    {
        public string identifier => "com.elrizo.EclipseExtended";

        internal ContentPack contentPack = new ContentPack();

        public void Init()
        {
            // Each call adds another subscription, so calling Init twice offers this provider
            // twice.
            ContentManager.collectContentPackProviders += ContentManager_collectContentPackProviders;
        }

        private void ContentManager_collectContentPackProviders(ContentManager.AddContentPackProviderDelegate addContentPackProvider)
        {
            addContentPackProvider(this);
        }

        public System.Collections.IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = identifier;

            contentPack.itemDefs.Add(Main.itemDefContent.ToArray());
            contentPack.buffDefs.Add(Main.buffDefContent.ToArray());
            contentPack.effectDefs.Add(Main.effectDefContent.ToArray());
            contentPack.networkedObjectPrefabs.Add(Main.networkedObjectContent.ToArray());
            contentPack.networkSoundEventDefs.Add(Main.networkSoundEventDefContent.ToArray());

            // Every step reports full progress and ends at once, so no work is spread over frames.
            args.ReportProgress(1f);
            yield break;
        }

        public System.Collections.IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack.Copy(contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public System.Collections.IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}
