/*
 * Rebuilds the dashboard's rows: it destroys every child of the content, then instantiates the
 * entry prefab once per entry in the dashboard's scenario list and hands each row its entry.
 */
using UnityEngine;

namespace Echo.My.UI
{
    /// <summary>
    /// The dashboard's rows: one per entry of the dashboard's scenario list.
    /// </summary>
    public class MyEchoScenarioTileList : MonoBehaviour
    {
        [SerializeField] private MyEchoDashboardUIManager _dashboard;
        [SerializeField] private GameObject _scenarioListEntryPrefab;
        [SerializeField] private Transform _content;

        public void FillScenarioList()
        {
            // Destroy takes effect at the end of the frame, so the old rows are still children
            // while the new ones are added.
            foreach (Transform child in _content)
            {
                Destroy(child.gameObject);
            }

            foreach (AICharacterScenarioEntry entry in _dashboard.scenarioList)
            {
                Instantiate(_scenarioListEntryPrefab, _content).GetComponent<MyEchoScenarioListEntry>().SetEntryData(entry);
            }
        }
    }
}
