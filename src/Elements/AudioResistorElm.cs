namespace Circuit.Elements
{
    /// <summary>
    /// A resistor that plays sound: every time step it emits Sample() to its audio player. The
    /// player is made by the circuit's NewAudioPlayer for the simulation's sample rate, made anew
    /// when the time step changes that rate, and stopped on reset and delete. Without a player
    /// factory there is no player, nothing plays and Sample() is not called.
    /// </summary>
    public abstract class AudioResistorElm : ResistorElm
    {
        AudioPlayer _player;

        protected AudioResistorElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st)
            : base(sim, xa, ya, xb, yb, f, st)
        {
        }

        /// <summary>
        /// The value to play at this time step.
        /// </summary>
        protected abstract double Sample();

        public override double MinSimBandwidth => MinAudioSimBandwidth;

        public override bool NeedsAudioSimBandwidth => true;

        public override void startIteration()
        {
            // Sample rate is the reciprocal of the time step, rounded, e.g. a step of 1/44100 s
            // gives 44100.
            int simFreq = (int)((1 / Circuit.SimTimeStep) + 0.5);
            if ((_player == null || _player.SimFrequency != simFreq) && Circuit.NewAudioPlayer != null)
            {
                KillPlayer();
                _player = Circuit.NewAudioPlayer(simFreq);
            }
            if (_player != null)
            {
                _player.EmitSample(Circuit, Sample());
            }
        }

        public override void delete()
        {
            base.delete();
            // Stopping the player here means the next startIteration creates a new one.
            KillPlayer();
        }

        public override void reset()
        {
            base.reset();
            KillPlayer();
        }

        void KillPlayer()
        {
            if (_player != null)
            {
                _player.Stop();
                _player = null;
            }
        }
    }
}
