/*
 * Loads organisation data for the explore experience in three registered steps: models, then
 * scenarios, then interactable data. Each step uses a localized label and a load method from
 * OrganisationDataLoadOperation.
 */
using UnityEngine;
using Echo.Shared;

namespace Echo.Networking
{
    public class ExploreOrganisationDataLoadOperation : OrganisationDataLoadOperation
    {
        public ExploreOrganisationDataLoadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(MODEL_OPERATION_KEY), LoadModels);
            AddSubOperation(GetLocalizedString(SCENARIO_OPERATION_KEY), LoadScenarios);
            AddSubOperation(GetLocalizedString(INTERACTABLE_DATA_OPERATION_KEY), LoadInteractableData);
        }
    }
}
