// Stand-in for the Gamelib engine layer's particle systems, written from the calls in src/. The
// settings come from a small text file of its own (see ParticleSystemInfo).
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Gamelib
{
    /// <summary>
    /// Settings of a particle system, read from lines of "Name value...":
    /// Lifetime (seconds), Size (start and end, world pixels), Color and EndColor (RGBA 0..255),
    /// Speed (world pixels per second for a delta of 1), Spread (radians the delta turns either
    /// way), Drag (share of the speed lost per second), Max (particles alive), EmitRate (emits per
    /// second while started), PerEmit, LightRadius (0 = the particles give no light).
    /// </summary>
    public class ParticleSystemInfo
    {
        internal float Lifetime = 1, StartSize = 4, EndSize = 4, Speed = 60, Spread, Drag, EmitRate = 30, LightRadius;
        internal Color StartColor = Color.White, EndColor = Color.Transparent;
        internal int Max = 200, PerEmit = 1;

        internal static ParticleSystemInfo Parse(string[] pLines)
        {
            ParticleSystemInfo info = new ParticleSystemInfo();
            foreach (string line in pLines)
            {
                string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length < 2 || w[0].StartsWith("#"))
                {
                    continue;
                }
                float[] v = Array.ConvertAll(w, s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f);
                switch (w[0])
                {
                    case "Lifetime": info.Lifetime = v[1]; break;
                    case "Size": info.StartSize = v[1]; info.EndSize = v.Length > 2 ? v[2] : v[1]; break;
                    case "Color": info.StartColor = new Color((int)v[1], (int)v[2], (int)v[3], (int)v[4]); break;
                    case "EndColor": info.EndColor = new Color((int)v[1], (int)v[2], (int)v[3], (int)v[4]); break;
                    case "Speed": info.Speed = v[1]; break;
                    case "Spread": info.Spread = v[1]; break;
                    case "Drag": info.Drag = v[1]; break;
                    case "Max": info.Max = (int)v[1]; break;
                    case "EmitRate": info.EmitRate = v[1]; break;
                    case "PerEmit": info.PerEmit = (int)v[1]; break;
                    case "LightRadius": info.LightRadius = v[1]; break;
                }
            }
            return info;
        }
    }

    public class ParticleSystem : GameObject
    {
        private struct Particle
        {
            public Vector2 Position, Velocity;
            public float Age, Rotation, Spin;
        }

        private ParticleSystemInfo info;
        private List<Particle> particles = new List<Particle>();
        private float emitTime, emitClock;
        private bool emitForever, deleteWhenDone;

        /// <summary>
        /// Where new particles start.
        /// </summary>
        public Transform Transform { get; set; }

        /// <summary>
        /// Velocity of new particles: Position.XY turned up to the Spread either way, scaled by the
        /// info's Speed.
        /// </summary>
        public Transform ParticleDelta { get; set; }

        /// <summary>
        /// Random velocity added to each new particle, up to Position.XY either way, and spin up
        /// to Rotation.Z either way.
        /// </summary>
        public Transform ParticleVariance { get; set; }

        public int ParticlesPerEmit { get; set; }
        public Color ParticleColor { get; set; }
        public Vector3 LightColor { get; set; }

        public bool IsEmitting { get { return emitForever || emitTime > 0; } }

        public ParticleSystem(ParticleSystemInfo pInfo)
        {
            info = pInfo;
            Transform = new Transform();
            ParticleDelta = new Transform();
            ParticleVariance = new Transform();
            ParticlesPerEmit = pInfo.PerEmit;
            ParticleColor = pInfo.StartColor;
        }

        /// <summary>
        /// Emits until stopped by DeleteDelayed.
        /// </summary>
        public void Start()
        {
            emitForever = true;
        }

        public void Start(float pSeconds)
        {
            emitTime = Math.Max(emitTime, pSeconds);
        }

        /// <summary>
        /// Emits up to pCount particles at once, as many as the info's Max leaves room for.
        /// </summary>
        public void TryEmit(int pCount)
        {
            Random r = App.Random;
            for (int i = 0; i < pCount && particles.Count < info.Max; i++)
            {
                Vector2 delta = new Vector2(ParticleDelta.Position.X, ParticleDelta.Position.Y);
                delta = Vector2.Transform(delta, Matrix.CreateRotationZ((float)(r.NextDouble() * 2 - 1) * info.Spread));
                Vector2 variance = new Vector2(ParticleVariance.Position.X * (float)(r.NextDouble() * 2 - 1), ParticleVariance.Position.Y * (float)(r.NextDouble() * 2 - 1));
                particles.Add(new Particle
                {
                    Position = new Vector2(Transform.Position.X, Transform.Position.Y),
                    Velocity = (delta + variance) * info.Speed,
                    Rotation = (float)r.NextDouble() * MathHelper.TwoPi,
                    Spin = ParticleVariance.Rotation.Z * (float)(r.NextDouble() * 2 - 1) * info.Speed
                });
            }
        }

        /// <summary>
        /// Stops emitting and deletes the system once its last particle is gone.
        /// </summary>
        public void DeleteDelayed()
        {
            emitForever = false;
            emitTime = 0;
            deleteWhenDone = true;
        }

        public override void Update(float dt)
        {
            if (IsEmitting)
            {
                emitTime -= dt;
                emitClock += dt * info.EmitRate;
                for (; emitClock >= 1; emitClock--)
                {
                    TryEmit(ParticlesPerEmit);
                }
            }
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.Age += dt;
                p.Position += p.Velocity * dt;
                p.Velocity *= Math.Max(0, 1 - info.Drag * dt);
                p.Rotation += p.Spin * dt;
                if (p.Age >= info.Lifetime)
                {
                    particles.RemoveAt(i);
                }
                else
                {
                    particles[i] = p;
                }
            }
            if (deleteWhenDone && particles.Count == 0)
            {
                Delete();
            }
        }

        protected override void Draw(int pPass)
        {
            if (pPass != (int)RenderLayerEnum.DIFFUSE)
            {
                return;
            }
            foreach (Particle p in particles)
            {
                float t = p.Age / info.Lifetime;
                Color color = Color.Lerp(ParticleColor, info.EndColor, t);
                App.Renderer.DrawTexture(App.Renderer.Pixel, p.Position, null, color, p.Rotation, MathHelper.Lerp(info.StartSize, info.EndSize, t), new Vector2(0.5f));
                if (info.LightRadius > 0 && LightColor != Vector3.Zero)
                {
                    App.Renderer.DrawLight(new Renderer.PointLight(p.Position, info.LightRadius * (1 - t), 4, 4, LightColor));
                }
            }
        }
    }
}
