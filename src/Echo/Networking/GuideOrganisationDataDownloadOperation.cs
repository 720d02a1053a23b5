/*
 * Builds the guide experience's organisation data download. Models, user-specific scenarios and
 * interactable data are always registered. The four AI steps (voice data, chat and voice
 * initialization, and assistant data) are added only when EchoApp.CanUseAIFeatures returns true,
 * so three or seven steps are registered.
 */
using Echo.Shared;
using Echo.Shared.Api;
using Echo.Scenario;
using UnityEngine;

namespace Echo.Networking
{
    public class GuideOrganisationDataDownloadOperation : OrganisationDataDownloadOperation
    {
        public GuideOrganisationDataDownloadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(MODEL_OPERATION_KEY), DownloadModels);
            AddSubOperation(GetLocalizedString(SCENARIO_OPERATION_KEY), DownloadScenarioForGuide);
            AddSubOperation(GetLocalizedString(INTERACTABLE_DATA_OPERATION_KEY), DownloadInteractableData);

            // Returning early leaves the AI steps unregistered, so any step that must be
            // registered in every case has to go above this check.
            if (!EchoApp.CanUseAIFeatures()) return;

            AddSubOperation(GetLocalizedString(AI_VOICE_DATA_OPERATION_KEY), DownloadAIVoiceData);
            AddSubOperation(GetLocalizedString(AI_CHAT_INITIALIZE_OPERATION_KEY), InitializeOpenAI);
            AddSubOperation(GetLocalizedString(AI_VOICE_INITIALIZE_OPERATION_KEY), InitializeElevenLabs);
            AddSubOperation(GetLocalizedString(AI_ASSISTANT_DATA_OPERATION_KEY), DownloadAIAssistantData);
        }

        /// <summary>
        /// Builds scenario options from the constructing user, as the explore variant does.
        /// </summary>
        private void DownloadScenarioForGuide()
        {
            var scenarioDownloadOptions = ScenarioDownloadOptions.ForUser(_user);
            DownloadScenarios(scenarioDownloadOptions);
        }
    }
}
