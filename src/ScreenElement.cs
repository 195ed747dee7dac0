namespace Glow
{
    /// <summary>
    /// The base of screens and of what a screen holds.
    /// </summary>
    public abstract class ScreenElement
    {
        protected Screen ParentScreen { get; private set; }

        /// <summary>
        /// Attaches a new or pooled element to its screen.
        /// </summary>
        public void InitializeElement(Screen screen)
        {
            ParentScreen = screen;
        }

        public virtual void Initialize()
        {
        }

        public virtual void LoadContent()
        {
        }

        public virtual void Update(float dt)
        {
        }

        public virtual void Draw()
        {
        }

        public virtual void OnActivated()
        {
        }

        public virtual void OnDeactivated()
        {
        }

        public virtual void OnRemoved()
        {
        }
    }
}
