// Stand-in for the Unity engine's ParticleSystem: holds the module settings the scripts touch and
// whether it plays; no particles are simulated. A system that does not loop stops playing once its
// duration has passed.
namespace UnityEngine
{
    /// <summary>
    /// Emitter of particles.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        private bool playing;
        private float playStartTime;
        private bool loop = true;
        private bool playOnAwake = true;
        private float duration = 5f;
        private MinMaxCurve startLifetime = 5f;
        private MinMaxCurve startSpeed = 5f;
        private bool emissionEnabled = true;
        private MinMaxCurve rateOverTime = 10f;
        private float shapeRadius = 1f;
        private MinMaxCurve velocityX;
        private bool limitVelocityEnabled;
        private MinMaxCurve limitVelocityDrag;
        private float limitVelocityDampen;

        /// <summary>
        /// Main settings.
        /// </summary>
        public MainModule main
        {
            get { return new MainModule(this); }
        }

        /// <summary>
        /// Emission settings.
        /// </summary>
        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        /// <summary>
        /// Emitter shape settings.
        /// </summary>
        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        /// <summary>
        /// Velocity over the particles' lifetime.
        /// </summary>
        public VelocityOverLifetimeModule velocityOverLifetime
        {
            get { return new VelocityOverLifetimeModule(this); }
        }

        /// <summary>
        /// Velocity limit over the particles' lifetime.
        /// </summary>
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime
        {
            get { return new LimitVelocityOverLifetimeModule(this); }
        }

        /// <summary>
        /// Whether the system plays: a looping one until stopped, another until its duration has passed.
        /// </summary>
        public bool isPlaying
        {
            get { return this.playing && (this.loop || Time.time - this.playStartTime < this.duration); }
        }

        /// <summary>
        /// Live particles: none are simulated.
        /// </summary>
        public int particleCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Whether the system still plays or has live particles.
        /// </summary>
        public bool IsAlive()
        {
            return this.isPlaying;
        }

        /// <summary>
        /// Starts playing.
        /// </summary>
        public void Play()
        {
            if (!this.isPlaying)
            {
                this.playStartTime = Time.time;
            }

            this.playing = true;
        }

        /// <summary>
        /// Stops playing.
        /// </summary>
        public void Stop()
        {
            this.playing = false;
        }

        /// <summary>
        /// Removes the live particles: there are none.
        /// </summary>
        public void Clear()
        {
        }

        /// <summary>
        /// Emits particles at once: none are simulated.
        /// </summary>
        public void Emit(int count)
        {
        }

        /// <summary>
        /// A value given as a constant or a range between two constants.
        /// </summary>
        public struct MinMaxCurve
        {
            /// <summary>
            /// Makes a constant value.
            /// </summary>
            public MinMaxCurve(float constant)
            {
                this.constantMin = 0f;
                this.constantMax = constant;
            }

            /// <summary>
            /// Constant value (the same as <see cref="constantMax"/>).
            /// </summary>
            public float constant
            {
                get { return this.constantMax; }
                set { this.constantMax = value; }
            }

            /// <summary>
            /// Low end of the range.
            /// </summary>
            public float constantMin { get; set; }

            /// <summary>
            /// High end of the range.
            /// </summary>
            public float constantMax { get; set; }

            /// <summary>
            /// Makes a constant value.
            /// </summary>
            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        /// <summary>
        /// Main settings of a system.
        /// </summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            /// <summary>
            /// Whether the system loops.
            /// </summary>
            public bool loop
            {
                get { return this.system.loop; }
                set { this.system.loop = value; }
            }

            /// <summary>
            /// Whether the system plays when its object starts.
            /// </summary>
            public bool playOnAwake
            {
                get { return this.system.playOnAwake; }
                set { this.system.playOnAwake = value; }
            }

            /// <summary>
            /// Length of one play in seconds.
            /// </summary>
            public float duration
            {
                get { return this.system.duration; }
                set { this.system.duration = value; }
            }

            /// <summary>
            /// Lifetime of new particles.
            /// </summary>
            public MinMaxCurve startLifetime
            {
                get { return this.system.startLifetime; }
                set { this.system.startLifetime = value; }
            }

            /// <summary>
            /// Speed of new particles.
            /// </summary>
            public MinMaxCurve startSpeed
            {
                get { return this.system.startSpeed; }
                set { this.system.startSpeed = value; }
            }
        }

        /// <summary>
        /// Emission settings of a system.
        /// </summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            /// <summary>
            /// Whether the system emits.
            /// </summary>
            public bool enabled
            {
                get { return this.system.emissionEnabled; }
                set { this.system.emissionEnabled = value; }
            }

            /// <summary>
            /// Particles emitted per second.
            /// </summary>
            public MinMaxCurve rateOverTime
            {
                get { return this.system.rateOverTime; }
                set { this.system.rateOverTime = value; }
            }

            /// <summary>
            /// Scale of <see cref="rateOverTime"/> (its constant).
            /// </summary>
            public float rateOverTimeMultiplier
            {
                get { return this.system.rateOverTime.constant; }
                set { this.system.rateOverTime.constant = value; }
            }
        }

        /// <summary>
        /// Emitter shape settings of a system.
        /// </summary>
        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            /// <summary>
            /// Radius of the emitter shape.
            /// </summary>
            public float radius
            {
                get { return this.system.shapeRadius; }
                set { this.system.shapeRadius = value; }
            }
        }

        /// <summary>
        /// Velocity over the particles' lifetime.
        /// </summary>
        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal VelocityOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            /// <summary>
            /// Velocity along x.
            /// </summary>
            public MinMaxCurve x
            {
                get { return this.system.velocityX; }
                set { this.system.velocityX = value; }
            }
        }

        /// <summary>
        /// Velocity limit over the particles' lifetime.
        /// </summary>
        public struct LimitVelocityOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal LimitVelocityOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            /// <summary>
            /// Whether the limit applies.
            /// </summary>
            public bool enabled
            {
                get { return this.system.limitVelocityEnabled; }
                set { this.system.limitVelocityEnabled = value; }
            }

            /// <summary>
            /// Drag on the particles.
            /// </summary>
            public MinMaxCurve drag
            {
                get { return this.system.limitVelocityDrag; }
                set { this.system.limitVelocityDrag = value; }
            }

            /// <summary>
            /// Share of the speed above the limit that is removed.
            /// </summary>
            public float dampen
            {
                get { return this.system.limitVelocityDampen; }
                set { this.system.limitVelocityDampen = value; }
            }
        }
    }
}
