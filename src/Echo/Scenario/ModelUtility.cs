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

        /// <summary>
        /// The model that lists the variant among its variants.
        /// </summary>
        public static bool TryFindBaseModelOfVariant(ModelData[] models, ModelData variant, out ModelData baseModel)
        {
            baseModel = models.FirstOrDefault(model => model.HasVariants() && model.modelContent.variants.Any(v => v.modelIdentifier == variant.modelIdentifier));
            return baseModel.modelIdentifier != null;
        }
    }
}
