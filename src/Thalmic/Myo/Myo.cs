/*
 * Represents one armband by the handle the runtime knows it by. The command methods pass that
 * handle to the shared runtime. The runtime's events for the band come back through Raise, which
 * turns each one into the matching .NET event with this band as sender. Commands change no state
 * here: Lock, Unlock and RequestRssi are answered later as Locked, Unlocked and Rssi events.
 */
using System;

namespace Thalmic.Myo
{
    /// <summary>
    /// One Myo armband found by a hub.
    /// </summary>
    public class Myo
    {
        /// <summary>
        /// Shared by every band of the same runtime; each call below names its band only by Handle.
        /// </summary>
        private readonly MyoRuntime runtime;

        internal Myo(MyoRuntime runtime, IntPtr handle)
        {
            this.runtime = runtime;
            Handle = handle;
        }

        /// <summary>
        /// The runtime's handle of the band.
        /// </summary>
        public IntPtr Handle { get; private set; }

        public event EventHandler<MyoEventArgs> Connected;
        public event EventHandler<MyoEventArgs> Disconnected;
        public event EventHandler<ArmSyncedEventArgs> ArmSynced;
        public event EventHandler<MyoEventArgs> ArmUnsynced;
        public event EventHandler<MyoEventArgs> Locked;
        public event EventHandler<MyoEventArgs> Unlocked;
        public event EventHandler<OrientationDataEventArgs> OrientationData;
        public event EventHandler<AccelerometerDataEventArgs> AccelerometerData;
        public event EventHandler<GyroscopeDataEventArgs> GyroscopeData;
        public event EventHandler<PoseEventArgs> PoseChange;
        public event EventHandler<RssiEventArgs> Rssi;

        /// <summary>
        /// Asks the band for its signal strength; it answers with an Rssi event.
        /// </summary>
        public void RequestRssi()
        {
            runtime.RequestRssi(Handle);
        }

        public void Vibrate(VibrationType type)
        {
            runtime.Vibrate(Handle, type);
        }

        public void Lock()
        {
            runtime.Lock(Handle);
        }

        public void Unlock(UnlockType type)
        {
            runtime.Unlock(Handle, type);
        }

        /// <summary>
        /// Raises the event that matches the runtime's; one orientation event carries the
        /// orientation, accelerometer and gyroscope readings together.
        /// </summary>
        internal void Raise(MyoEvent e)
        {
            // Types with no case, such as Paired, are dropped without raising anything.
            switch (e.Type)
            {
                case MyoEventType.Connected: raise(Connected, new MyoEventArgs(this)); break;
                case MyoEventType.Disconnected: raise(Disconnected, new MyoEventArgs(this)); break;
                case MyoEventType.ArmSynced: raise(ArmSynced, new ArmSyncedEventArgs(this, e.Arm, e.XDirection)); break;
                case MyoEventType.ArmUnsynced: raise(ArmUnsynced, new MyoEventArgs(this)); break;
                case MyoEventType.Locked: raise(Locked, new MyoEventArgs(this)); break;
                case MyoEventType.Unlocked: raise(Unlocked, new MyoEventArgs(this)); break;
                // One reading feeds three events, always in the order orientation, accelerometer,
                // gyroscope, so a handler of the last one sees the first two already raised.
                case MyoEventType.Orientation:
                    raise(OrientationData, new OrientationDataEventArgs(this, e.Orientation));
                    raise(AccelerometerData, new AccelerometerDataEventArgs(this, e.Accelerometer));
                    raise(GyroscopeData, new GyroscopeDataEventArgs(this, e.Gyroscope));
                    break;
                case MyoEventType.Pose: raise(PoseChange, new PoseEventArgs(this, e.Pose)); break;
                case MyoEventType.Rssi: raise(Rssi, new RssiEventArgs(this, e.Rssi)); break;
            }
        }

        /// <summary>
        /// The handler is read into a parameter, so the null check and the call use the same
        /// delegate even if a subscriber leaves in between. With no subscriber the event is
        /// skipped.
        /// </summary>
        private void raise<T>(EventHandler<T> handler, T args)
        {
            if (handler != null) handler(this, args);
        }
    }
}
