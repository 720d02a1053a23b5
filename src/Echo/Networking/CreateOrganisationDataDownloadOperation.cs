/*
 * Builds the organisation data download used for scenario creation. LoadSubOperations registers
 * ten sub-operations in the order shown. They cover models, scenarios, scenario creation data,
 * templates, interactable data, groups and create data, and AI chat, voice and assistant setup.
 * Each entry pairs a label, read through GetLocalizedString from a base-class key, with a
 * base-class download method. Scenarios are requested with the default options.
 */
using Echo.Shared;
using Echo.Shared.Api;
using Echo.Scenario;
using UnityEngine;

namespace Echo.Networking
{
    public class CreateOrganisationDataDownloadOperation : OrganisationDataDownloadOperation
    {
        public CreateOrganisationDataDownloadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(MODEL_OPERATION_KEY), DownloadModels);
            AddSubOperation(GetLocalizedString(SCENARIO_OPERATION_KEY), DownloadScenariosForCreate);
            AddSubOperation(GetLocalizedString(SCENARIO_CREATION_DATA_OPERATION_KEY), DownloadScenarioCreationData);
            AddSubOperation(GetLocalizedString(TEMPLATE_OPERATION_KEY), DownloadTemplates);
            AddSubOperation(GetLocalizedString(INTERACTABLE_DATA_OPERATION_KEY), DownloadInteractableData);
            AddSubOperation(GetLocalizedString(INTERACTABLE_GROUP_OPERATION_KEY), DownloadInteractableGroups);
            AddSubOperation(GetLocalizedString(INTERACTABLE_CREATE_DATA_OPERATION_KEY), DownloadInteractableCreateData);
            AddSubOperation(GetLocalizedString(AI_CHAT_INITIALIZE_OPERATION_KEY), InitializeOpenAI);
            AddSubOperation(GetLocalizedString(AI_VOICE_DATA_OPERATION_KEY), DownloadAIVoiceData);
            AddSubOperation(GetLocalizedString(AI_ASSISTANT_DATA_OPERATION_KEY), DownloadAIAssistantData);
        }

        /// <summary>
        /// Wraps DownloadScenarios in a parameterless method, the form AddSubOperation is given
        /// here, and passes ScenarioDownloadOptions.Default, which takes no user.
        /// </summary>
        private void DownloadScenariosForCreate()
        {
            DownloadScenarios(ScenarioDownloadOptions.Default);
        }
    }
}
