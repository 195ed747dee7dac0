/*
 * Owns the live particles, updating and drawing them each frame and recycling removed ones through
 * an ObjectPool. Additions and removals are queued and applied inside Update, so particles may
 * create or remove others during their own Update without changing the list being iterated.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Glow
{
    public class ParticleEngine
    {
        List<Particle> particles = new List<Particle>(100);
        List<Particle> particlesToRemove = new List<Particle>(20);
        List<Particle> particlesToAdd = new List<Particle>(20);

        ObjectPool objectPool = new ObjectPool();

        public ParticleEngine()
        {

        }

        public void Update(float dt)
        {
            // Queued particles are initialized and join at the start of the next Update, so
            // callers can set their properties after CreateParticle returns.
            for (int i = 0; i < particlesToAdd.Count; ++i)
            {
                Particle particle = particlesToAdd[i];
                particle.Initialize(this);
                particles.Add(particle);
            }

            particlesToAdd.Clear();

            for (int i = 0; i < particles.Count; ++i)
            {
                particles[i].Update(dt);
            }

            // Removed particles are cleared and pooled only after every particle has updated.
            for (int i = 0; i < particlesToRemove.Count; ++i)
            {
                Particle particle = particlesToRemove[i];
                particles.Remove(particle);
                particle.Clear();
                objectPool.PutObject(particle);
            }

            particlesToRemove.Clear();
        }

        public void Draw()
        {
            // Additive blending makes overlapping particles brighten each other.
            GlowCore.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.AnisotropicWrap, null, null);

            for (int i = 0; i < particles.Count; ++i)
            {
                particles[i].Draw();
            }

            GlowCore.SpriteBatch.End();
        }

        public T CreateParticle<T>() where T : Particle, new()
        {
            T particle = objectPool.GetObject<T>();

            if (particle == null)
            {
                particle = new T();
            }

            particlesToAdd.Add(particle);
            return particle;
        }

        public void RemoveParticle(Particle particle)
        {
            particlesToRemove.Add(particle);
        }

        public void CreateBouncingParticles(Vector2 position, float count, float maxSize)
        {
			// Because count is a float, a fractional count rounds up: 2.5 creates particles for i
			// = 0, 1 and 2.
			for (int i = 0; i < count; ++i)
            {
                var particle = CreateParticle<BouncingParticle>();
                particle.Position = position;
                particle.MaxSize = maxSize;
			}
        }
    }
}
