/*
 * Builds MyEcho's organisation data download. Registered in order: models, scenarios with default
 * options, AI voice data, chat and voice initialization, assistant data, and finally files for the
 * assistants. The last step reads the scenarios that ScenarioSystem has loaded and asks
 * MyEchoAISystem to download files for the assistants in them. It therefore works from whatever
 * scenario data is loaded when it runs.
 */
using Echo.Shared;
using Echo.Shared.Api;
using Echo.Scenario;
using UnityEngine;

namespace Echo.Networking
{
    public class MyEchoOrganisationDataDownloadOperation : OrganisationDataDownloadOperation
    {
        /// <summary>
        /// Label and error keys for the assistant file step, which only this class defines.
        /// </summary>
        protected const string AI_ASSISTANT_FILES_OPERATION_KEY = "echo_operation_ai_assistant_files";
        private const string AI_ASSISTANT_FILES_ERROR_KEY = "echo_operation_ai_assistant_files_error";
        public MyEchoOrganisationDataDownloadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(MODEL_OPERATION_KEY), DownloadModels);
            AddSubOperation(GetLocalizedString(SCENARIO_OPERATION_KEY), DownloadScenariosForMyEcho);
            AddSubOperation(GetLocalizedString(AI_VOICE_DATA_OPERATION_KEY), DownloadAIVoiceData);
            AddSubOperation(GetLocalizedString(AI_CHAT_INITIALIZE_OPERATION_KEY), InitializeOpenAI);
            AddSubOperation(GetLocalizedString(AI_VOICE_INITIALIZE_OPERATION_KEY), InitializeElevenLabs);
            AddSubOperation(GetLocalizedString(AI_ASSISTANT_DATA_OPERATION_KEY), DownloadAIAssistantData);
            AddSubOperation(GetLocalizedString(AI_ASSISTANT_FILES_OPERATION_KEY), DownloadFilesForAssistants);
        }

        /// <summary>
        /// Passes ScenarioDownloadOptions.Default, which takes no user, unlike the guide and
        /// explore variants.
        /// </summary>
        private void DownloadScenariosForMyEcho()
        {
            DownloadScenarios(ScenarioDownloadOptions.Default);
        }

        #region Subsequent Operations

        /// <summary>
        /// While update.IsDone is false, the callback reports progress as resultCount/totalCount.
        /// Once done, it ends the step with OnSuccess or OnFailed, depending on update.success.
        /// </summary>
        protected void DownloadFilesForAssistants()
        {
            MyEchoAISystem aiSystem = EchoApp.GetSharedSystem<MyEchoAISystem>();
            ScenarioSystem scenarioSystem = EchoApp.GetSharedSystem<ScenarioSystem>();
            if (aiSystem != null)
            {
                ScenarioData[] loadedScenarios = scenarioSystem.GetLoadedScenarios();
                // A null scenario array fails the step with the assistant file error instead of
                // starting a download.
                if (loadedScenarios != null)
                {
                    aiSystem.DownloadFilesForAssistantsInScenarios(loadedScenarios, update =>
                {
                    if (update.IsDone)
                    {
                        if (update.success)
                            OnSuccess();
                        else
                            OnFailed(GetLocalizedString(AI_ASSISTANT_FILES_ERROR_KEY));
                    }
                    else
                    {
                        SignalSubOperationUpdate($"{update.resultCount}/{update.totalCount}");
                    }
                });

                }
                else
                {
                    OnFailed(GetLocalizedString(AI_ASSISTANT_FILES_ERROR_KEY));
                }
            }
            else
            {
                // Without a MyEchoAISystem the step fails at once with the same error.
                OnFailed(GetLocalizedString(AI_ASSISTANT_FILES_ERROR_KEY));
            }
        }
        #endregion
    }
}
