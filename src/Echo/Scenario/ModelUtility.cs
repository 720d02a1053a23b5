using System.Collections.Generic;
using System.Linq;

namespace Echo.Scenario
{
    public static class ModelUtility
    {
        /// <summary>
        /// The models the scenarios take place in, each once.
        /// </summary>
        public static IEnumerable<ModelData> FindModelsOfScenarios(IEnumerable<ModelData> models, ScenarioData[] scenarios)
        {
            return models.Where(model => scenarios.Any(scenario => scenario.modelIdentifier == model.modelIdentifier));
        }
    }
}
