/*
 * Loads organisation data for the guide experience in three registered steps: models, then
 * scenarios, then interactable data, mirroring the explore load sequence.
 */
using Echo.Shared;

namespace Echo.Networking
{
    public class GuideOrganisationDataLoadOperation : OrganisationDataLoadOperation
    {
        public GuideOrganisationDataLoadOperation(UserInOrganization user) : base(user) { }

        protected override void LoadSubOperations()
        {
            AddSubOperation(GetLocalizedString(MODEL_OPERATION_KEY), LoadModels);
            AddSubOperation(GetLocalizedString(SCENARIO_OPERATION_KEY), LoadScenarios);
            AddSubOperation(GetLocalizedString(INTERACTABLE_DATA_OPERATION_KEY), LoadInteractableData);
        }
    }
}
