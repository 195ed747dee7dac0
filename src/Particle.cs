namespace Glow
{
    /// <summary>
    /// A particle of the ParticleEngine, which initializes it once its fields are set and pools it
    /// once it is removed.
    /// </summary>
    public abstract class Particle
    {
        private ParticleEngine engine;

        public void Initialize(ParticleEngine engine)
        {
            this.engine = engine;
            Initialize();
        }

        protected abstract void Initialize();

        public virtual void Update(float dt)
        {
        }

        public virtual void Draw()
        {
        }

        public virtual void Clear()
        {
            engine = null;
        }

        protected void Remove()
        {
            engine.RemoveParticle(this);
        }
    }
}
