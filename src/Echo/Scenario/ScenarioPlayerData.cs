namespace Echo.Scenario
{
    /// <summary>
    /// The local player in the scenario's room: its actor number, its number in the room (from 1)
    /// and how many players take part. Empty outside a room.
    /// </summary>
    public readonly struct ScenarioPlayerData
    {
        public static readonly ScenarioPlayerData Empty = new ScenarioPlayerData(-1, -1, 0);

        public readonly int controllerActorNumber;
        public readonly int actorNumber;
        public readonly int participantCount;

        public ScenarioPlayerData(int controllerActorNumber, int actorNumber, int participantCount)
        {
            this.controllerActorNumber = controllerActorNumber;
            this.actorNumber = actorNumber;
            this.participantCount = participantCount;
        }
    }
}
