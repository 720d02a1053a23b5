using Echo.AI;

namespace Echo.Create.UI
{
    /// <summary>
    /// A library entry that places an AI character.
    /// </summary>
    public class AICharacterCreateDataEntry : CreateDataEntry
    {
        public AICharacterCreateData data;

        public override string Identifier => data.characterIdentifier;
    }
}
