/*
 * Builds the explore experience's organisation data download. LoadSubOperations registers eight
 * sub-operations in order: models, scenarios, interactable data, logbook play-through data, AI
 * voice data, chat and voice initialization, then assistant data. Scenarios are requested with
 * options built from the user this operation was constructed with.
 */
using Echo.Shared;
using Echo.Shared.Api;
using Echo.Scenario;
using UnityEngine;

namespace Echo.Networking
{
    public class ExploreOrganisationDataDownloadOperation : OrganisationDataDownloadOperation
    {
        public ExploreOrganisationDataDownloadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(MODEL_OPERATION_KEY), DownloadModels);
            AddSubOperation(GetLocalizedString(SCENARIO_OPERATION_KEY), DownloadScenariosForExplore);
            AddSubOperation(GetLocalizedString(INTERACTABLE_DATA_OPERATION_KEY), DownloadInteractableData);
            AddSubOperation(GetLocalizedString(LOGBOOK_OPERATION_KEY), DownloadPlayThroughData);
            AddSubOperation(GetLocalizedString(AI_VOICE_DATA_OPERATION_KEY), DownloadAIVoiceData);
            AddSubOperation(GetLocalizedString(AI_CHAT_INITIALIZE_OPERATION_KEY), InitializeOpenAI);
            AddSubOperation(GetLocalizedString(AI_VOICE_INITIALIZE_OPERATION_KEY), InitializeElevenLabs);
            AddSubOperation(GetLocalizedString(AI_ASSISTANT_DATA_OPERATION_KEY), DownloadAIAssistantData);


        }

        /// <summary>
        /// Passes ScenarioDownloadOptions.ForUser(_user), so the scenario request depends on the
        /// constructing user rather than on default options.
        /// </summary>
        private void DownloadScenariosForExplore()
        {
            var scenarioDownloadOptions = ScenarioDownloadOptions.ForUser(_user);
            DownloadScenarios(scenarioDownloadOptions);
        }
    }
}
