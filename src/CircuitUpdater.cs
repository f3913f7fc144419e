/*
 * Runs the simulation on its own thread, calling Update(false) over and over until it is stopped.
 * Run starts the thread once and afterwards only wakes it, Pause makes the loop block on the wake
 * event, and Stop sets a flag and wakes the loop so that it returns.
 */
using System;
using System.Threading;
using Error = System.Exception;

namespace Circuit
{
    public class CircuitUpdater
    {
        private readonly CirSim _circuit;

        private Thread _thread;

        private volatile bool _shouldRun;

        // If the circuit update yields control we should sleep longer.
        private const int SleepWhenBehindMilliseconds = 50;
        private const int SleepWhenAheadMilliseconds = 10;
        private AutoResetEvent _wakeEvent;
        private AutoResetEvent _sleepEvent;
        private bool _shouldStop;

        public CircuitUpdater(CirSim circuit)
        {
            _circuit = circuit;
            _shouldRun = true;
            _shouldStop = false;
        }

        public void Run()
        {
            _shouldRun = true;
            if (_thread == null) {
                // Created signaled, so a Pause that lands before the loop starts lets the first
                // wait return at once, after which the loop waits again.
                _wakeEvent = new AutoResetEvent (true);
                _sleepEvent = new AutoResetEvent (false);
                _thread = new Thread(RunThread);
                _thread.Start ();

            } else {
                _wakeEvent.Set ();
            }
        }

        public void Pause()
        {
            _shouldRun = false;
        }

        public void Stop ()
        {
            if (_thread != null) {
                _shouldStop = true;
                _wakeEvent.Set ();
            }
        }

        private void RunThread()
        {
            for (;;) {
                if (!_shouldRun) {
                    _wakeEvent.WaitOne ();
                }
                if (_shouldStop) {
                    return;
                }
                if (!_shouldRun) {
                    continue;
                }

                // An exception from Update is logged and the loop keeps going.
                try {
                    _circuit.Update(false);
                }
                catch (Error error) {
                        Log.Error (error);
                }
                // Waits up to 10 ms when SimSpeed is above 0.99 and up to 50 ms otherwise.
                _sleepEvent.WaitOne (_circuit.SimSpeed > 0.99 ? SleepWhenAheadMilliseconds : SleepWhenBehindMilliseconds);
            }
        }

    }
}
