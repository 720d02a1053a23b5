namespace Echo
{
    /// <summary>
    /// What the player sees as a whole, such as the screen fade.
    /// </summary>
    public class ScreenSystem : EchoSystem
    {
        public ScreenFade Fade { get; private set; }

        private void Awake()
        {
            Fade = gameObject.AddComponent<ScreenFade>();
        }
    }
}
