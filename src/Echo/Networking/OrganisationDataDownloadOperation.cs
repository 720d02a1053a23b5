/*
 * Gives download operations one protected step per kind of organisation data: models, scenarios,
 * scenario creation data, templates, interactables and their groups and creation data,
 * play-throughs and AI data. Each step hands RunOnSystem a system type, an error key and a call on
 * that system that reports through done. A subclass picks which steps it runs, and in what order.
 * All steps download for _user, the user given to the constructor.
 */
using System;
using Echo.Scenario;
using Echo.AI;
using Echo.Shared.Api;

namespace Echo.Networking
{
    /// <summary>
    /// Base of the operations that download an organisation's data into the systems. Each step
    /// fails with its "_error" text when its system is missing or its download fails.
    /// </summary>
    public abstract class OrganisationDataDownloadOperation : OperationBase
    {
        private const string OPERATION_NAME_KEY = "echo_operation_organisation_data";
        private const string ERROR_SUFFIX = "_error";

        /// <summary>
        /// These step keys are protected so a subclass can use them to title its sub-operations.
        /// Adding ERROR_SUFFIX gives the matching error key, for example "echo_operation_models"
        /// becomes "echo_operation_models_error".
        /// </summary>
        protected const string MODEL_OPERATION_KEY = "echo_operation_models";
        protected const string SCENARIO_OPERATION_KEY = "echo_operation_scenarios";
        protected const string SCENARIO_CREATION_DATA_OPERATION_KEY = "echo_operation_scenario_creation_data";
        protected const string TEMPLATE_OPERATION_KEY = "echo_operation_templates";
        protected const string INTERACTABLE_DATA_OPERATION_KEY = "echo_operation_interactables";
        protected const string INTERACTABLE_GROUP_OPERATION_KEY = "echo_operation_interactable_groups";
        protected const string INTERACTABLE_CREATE_DATA_OPERATION_KEY = "echo_operation_interactable_create_data";
        protected const string LOGBOOK_OPERATION_KEY = "echo_operation_logbook";
        protected const string AI_CHAT_INITIALIZE_OPERATION_KEY = "echo_operation_ai_chat_initialize";
        protected const string AI_VOICE_DATA_OPERATION_KEY = "echo_operation_ai_voice_data";
        protected const string AI_VOICE_INITIALIZE_OPERATION_KEY = "echo_operation_ai_voice_initialize";
        protected const string AI_ASSISTANT_DATA_OPERATION_KEY = "echo_operation_ai_assistant_data";

        /// <summary>
        /// The operation's shown name is the localized text of OPERATION_NAME_KEY, not the key
        /// itself.
        /// </summary>
        public override string OperationName => GetLocalizedString(OPERATION_NAME_KEY);

        protected OrganisationDataDownloadOperation(UserInOrganization user) : base(user) { }

        /// <summary>
        /// The system's own callback is passed straight on as done, because it already reports a
        /// RequestResult.
        /// </summary>
        protected void DownloadModels() => RunOnSystem<ModelSystem>(MODEL_OPERATION_KEY + ERROR_SUFFIX, (system, done) => system.DownloadModels(_user, done));

        protected void DownloadScenarios(ScenarioDownloadOptions options) => RunOnSystem<ScenarioSystem>(SCENARIO_OPERATION_KEY + ERROR_SUFFIX, (system, done) => system.DownloadScenarios(_user, options, done));

        protected void DownloadScenarioCreationData() => RunOnSystem<ScenarioSystem>(SCENARIO_CREATION_DATA_OPERATION_KEY + ERROR_SUFFIX, (system, done) => system.DownloadScenarioCreationData(_user, done));

        protected void DownloadTemplates() => RunOnSystem<ScenarioSystem>(TEMPLATE_OPERATION_KEY + ERROR_SUFFIX, (system, done) => system.DownloadTemplates(_user, done));

        /// <summary>
        /// The downloaded list is also stored in the cache, for loading it back offline.
        /// </summary>
        protected void DownloadInteractableData() => RunOnSystem<InteractableSystem>(INTERACTABLE_DATA_OPERATION_KEY + ERROR_SUFFIX, (system, done) =>
            system.DownloadInteractables(_user, result =>
            {
                if (result.success)
                {
                    // This runs before done is called, so the downloaded JSON is loaded and saved
                    // before the step reports success. It is skipped after a failed download.
                    system.LoadAndSaveInteractableDataFromDownloadedJson(_user);
                }
                // Only the success flag and the error text are passed on; the downloaded data is
                // dropped here.
                done(result.success ? RequestResult.CreateSuccess() : RequestResult.CreateError(result.error));
            }));

        /// <summary>
        /// Like the interactable step, this maps the group result onto a plain RequestResult, but
        /// it does not load or store anything.
        /// </summary>
        protected void DownloadInteractableGroups() => RunOnSystem<InteractableSystem>(INTERACTABLE_GROUP_OPERATION_KEY + ERROR_SUFFIX, (system, done) =>
            system.DownloadGroups(_user, result => done(result.success ? RequestResult.CreateSuccess() : RequestResult.CreateError(result.error))));

        protected void DownloadInteractableCreateData() => RunOnSystem<InteractableSystem>(INTERACTABLE_CREATE_DATA_OPERATION_KEY + ERROR_SUFFIX, (system, done) =>
            system.DownloadCreateData(_user, result => done(result.success ? RequestResult.CreateSuccess() : RequestResult.CreateError(result.error))));

        protected void DownloadPlayThroughData() => RunOnSystem<AnalyticsSystem>(LOGBOOK_OPERATION_KEY + ERROR_SUFFIX, (system, done) => system.DownloadPlayThroughs(_user, done));

        /// <summary>
        /// The AI steps all run on the same AISystem. The initialize steps are separate from the
        /// data downloads, so a subclass can run them on their own.
        /// </summary>
        protected void InitializeOpenAI() => RunOnSystem<AISystem>(AI_CHAT_INITIALIZE_OPERATION_KEY + ERROR_SUFFIX, (system, done) => system.InitializeOpenAI(_user, done));

        protected void DownloadAIVoiceData() => RunOnSystem<AISystem>(AI_VOICE_DATA_OPERATION_KEY + ERROR_SUFFIX, (system, done) => system.DownloadVoiceData(_user, done));

        protected void InitializeElevenLabs() => RunOnSystem<AISystem>(AI_VOICE_INITIALIZE_OPERATION_KEY + ERROR_SUFFIX, (system, done) => system.InitializeElevenLabs(_user, done));

        protected void DownloadAIAssistantData() => RunOnSystem<AISystem>(AI_ASSISTANT_DATA_OPERATION_KEY + ERROR_SUFFIX, (system, done) => system.DownloadAssistantData(_user, done));
    }
}
