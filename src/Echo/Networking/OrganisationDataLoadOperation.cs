/*
 * Loads the organisation data that a download left in the cache. It has three sub-operations, each
 * of which runs one system's load call through RunOnSystem. Each uses its localized key as a title
 * and the key with "_error" appended as its error key.
 */
using System;
using Echo.Shared.Api;

namespace Echo.Networking
{
    /// <summary>
    /// Loads the organisation's data that an earlier download left in the cache: models, scenarios
    /// and interactables.
    /// </summary>
    public class OrganisationDataLoadOperation : OperationBase
    {
        private const string OPERATION_NAME_KEY = "echo_operation_organisation_data_load";
        private const string ERROR_SUFFIX = "_error";

        protected const string MODEL_OPERATION_KEY = "echo_operation_models_load";
        protected const string SCENARIO_OPERATION_KEY = "echo_operation_scenarios_load";
        protected const string INTERACTABLE_DATA_OPERATION_KEY = "echo_operation_interactables_load";

        public override string OperationName => GetLocalizedString(OPERATION_NAME_KEY);

        public OrganisationDataLoadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            // The sub-operations are added in this order: models, then scenarios, then
            // interactables.
            AddSubOperation(GetLocalizedString(MODEL_OPERATION_KEY), LoadModels);
            AddSubOperation(GetLocalizedString(SCENARIO_OPERATION_KEY), LoadScenarios);
            AddSubOperation(GetLocalizedString(INTERACTABLE_DATA_OPERATION_KEY), LoadInteractableData);
        }

        protected void LoadModels() => RunOnSystem<ModelSystem>(MODEL_OPERATION_KEY + ERROR_SUFFIX, (system, done) => system.LoadModels(_user, done));

        protected void LoadScenarios() => RunOnSystem<ScenarioSystem>(SCENARIO_OPERATION_KEY + ERROR_SUFFIX, (system, done) => system.LoadScenarios(_user, done));

        /// <summary>
        /// The returned task is discarded with "_ =". The step ends only through the callback,
        /// which turns the data result into a plain RequestResult.
        /// </summary>
        protected void LoadInteractableData() => RunOnSystem<InteractableSystem>(INTERACTABLE_DATA_OPERATION_KEY + ERROR_SUFFIX, (system, done) =>
            _ = system.LoadInteractableListFromFileCacheAsync(_user, result => done(result.success ? RequestResult.CreateSuccess() : RequestResult.CreateError(result.error))));
    }
}
