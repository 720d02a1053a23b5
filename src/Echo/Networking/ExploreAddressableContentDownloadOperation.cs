/*
 * Downloads addressable content for the explore experience. LoadSubOperations registers one
 * sub-operation, which downloads all content through DownloadContent. DownloadWebGLContent narrows
 * the download for individual accounts. It maps the loaded scenarios to their models and keeps the
 * catalog keys that start with one of those model identifiers, then downloads only those keys.
 * Whenever a step finds nothing, it falls back first to 2D models and then to all content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using Echo.Shared;
using UnityEngine;

namespace Echo.Networking
{
    public class ExploreAddressableContentDownloadOperation : AddressableContentLoadOperation
    {
        public ExploreAddressableContentDownloadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(CONTENT_DOWNLOAD_KEY), DownloadPlatformSpecificContent);
        }

        private void DownloadPlatformSpecificContent()
        {
            DownloadContent();
        }

        private void DownloadWebGLContent()
        {
            // Only individual accounts get the narrowed download; every other account downloads
            // all content.
            if (_user.HasIndividualAccount())
            {
                var loadedModels = EchoExplore.models.loadedModels;
                if (BackwardsCompatability.IsNullOrEmpty(loadedModels))
                {
                    Debug.LogWarning("Did not find any loaded models. Cannot determine which content to download for WebGL. Downloading all content as fallback.");
                    DownloadContent();
                    return;
                }
                var loadedScenarios = EchoExplore.scenario.GetLoadedScenarios();
                // Keeps the identifiers of loaded models that the loaded scenarios use; for
                // example, if two scenarios use models A and B out of ten loaded models, only A
                // and B remain.
                var modelIdentifiers = ModelUtility.FindModelsOfScenarios(loadedModels, loadedScenarios).Select(model => model.modelIdentifier).ToArray();
                if (modelIdentifiers.Length == 0)
                {
                    Debug.LogWarning("Did not find any loaded models linked to scenarios. Cannot determine which content to download for WebGL.");
                    // as a fallback try to download only the 2D models 
                    modelIdentifiers = loadedModels.Where(model => model.modelContent.modelType == "2D").Select(model => model.modelIdentifier).ToArray();
                    // An empty result here means no loaded model has modelType "2D", so narrowing
                    // is abandoned and everything is downloaded.
                    if (modelIdentifiers.Length == 0)
                    {
                        Debug.LogWarning("Did not find any 2D models either. Downloading all content as fallback.");
                        DownloadContent();
                        return;
                    }
                    else
                    {
                        Debug.LogWarning("Downloading only 2D models instead.");
                        DownloadContentFromIdentifiers(modelIdentifiers);
                        return;
                    }
                }
                DownloadContentFromIdentifiers(modelIdentifiers);
            }
            else
            {
                DownloadContent();
            }

            // Shared by both narrowed paths. It keeps string catalog keys that begin with any
            // identifier and skips keys that are not strings. Matching is by prefix, so id "abc"
            // matches both "abc_x" and "abcd".
            void DownloadContentFromIdentifiers(string[] identifiers)
            {
                IEnumerable keys = EchoExplore.addressables.GetLoadedCatalogKeys();
                List<string> idConfigs = new List<string>();
                foreach (var key in keys)
                {
                    if (key is string keyString && identifiers.Any(id => keyString.StartsWith(id)))
                    {
                        idConfigs.Add(keyString);
                    }
                }
                // If no catalog key matches any identifier, it downloads all content rather than
                // nothing.
                if (idConfigs.Count == 0)
                {
                    DownloadContent();
                }
                else
                {
                    DownloadContent(idConfigs);
                }
            }
        }
    }
}
