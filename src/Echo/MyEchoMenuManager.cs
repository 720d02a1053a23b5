using Echo.My.UI;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// The menu manager of the My Echo app: the dashboard and the scenario wizard.
    /// </summary>
    public class MyEchoMenuManager : MenuManagerBase
    {
        [SerializeField] private MyEchoDashboardUIManager _dashboard;
        [SerializeField] private MyEchoScenarioWizard _scenarioWizard;

        public MyEchoDashboardUIManager Dashboard => _dashboard;

        public void OpenScenarioWizardInEditingMode(AICharacterScenarioEntry entry)
        {
            _scenarioWizard.OpenForEditing(entry.data);
        }
    }
}
