using System;

namespace Echo
{
    /// <summary>
    /// The Explore app's flow: the kind of session and the state it is in.
    /// </summary>
    public class ExploreStateSystem : EchoSystem
    {
        public event Action<ExploreState> StateChanged;

        public ExploreState CurrentState { get; private set; }

        public ExploreSessionType SessionType { get; set; }

        public void ChangeState(ExploreState state)
        {
            CurrentState = state;
            StateChanged?.Invoke(state);
        }
    }
}
