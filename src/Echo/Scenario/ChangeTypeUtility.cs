namespace Echo.Scenario
{
    public static class ChangeTypeUtility
    {
        /// <summary>
        /// Local changes are kept by the client that made them and never sent: values a
        /// participant simulates ahead of the guide.
        /// </summary>
        public static bool IsLocalChange(this ChangeType changeType)
        {
            return changeType == ChangeType.USER_SIMULATED_VALUE;
        }
    }
}
