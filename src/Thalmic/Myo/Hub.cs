using System;
using System.Collections.Generic;
using System.Threading;

namespace Thalmic.Myo
{
    /// <summary>
    /// The connection to the Myo runtime; hands on the events of the Myos it finds.
    /// </summary>
    public class Hub : IDisposable
    {
        private readonly MyoRuntime runtime;
        private readonly EventHandler<MyoEventArgs> onMyoPaired;
        private readonly Dictionary<IntPtr, Myo> myos = new Dictionary<IntPtr, Myo>();
        private readonly Thread eventThread;
        private bool disposed = false;

        /// <summary>
        /// Connects to the Myo runtime under the application identifier and runs its event loop
        /// on a background thread until disposed; throws when the runtime can't be reached.
        /// </summary>
        public Hub(string applicationIdentifier, EventHandler<MyoEventArgs> onMyoPaired)
        {
            runtime = new MyoRuntime(applicationIdentifier);
            this.onMyoPaired = onMyoPaired;
            eventThread = new Thread(() => runtime.Run(route));
            eventThread.IsBackground = true;
            eventThread.Start();
        }

        /// <summary>
        /// Sets how the Myos lock themselves.
        /// </summary>
        public void SetLockingPolicy(LockingPolicy lockingPolicy)
        {
            runtime.SetLockingPolicy(lockingPolicy);
        }

        /// <summary>
        /// Stops the event loop; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            runtime.Shutdown();
            eventThread.Join();
        }

        /// <summary>
        /// A paired band becomes one Myo per handle; every other event goes to its band's Myo.
        /// </summary>
        private void route(MyoEvent e)
        {
            Myo myo;
            if (!myos.TryGetValue(e.Band, out myo))
            {
                if (e.Type != MyoEventType.Paired) return;
                myo = myos[e.Band] = new Myo(runtime, e.Band);
            }
            if (e.Type == MyoEventType.Paired) onMyoPaired(this, new MyoEventArgs(myo));
            else myo.Raise(e);
        }
    }

    /// <summary>
    /// The arm a Myo is being worn on, if known.
    /// </summary>
    public enum Arm
    {
        /// <summary>
        /// Currently worn on the right arm.
        /// </summary>
        Right = 0,

        /// <summary>
        /// Currently worn on the left arm.
        /// </summary>
        Left = 1,

        /// <summary>
        /// The arm Myo is being worn on is currently unknown.
        /// </summary>
        Unknown = 2
    }

    /// <summary>
    /// Lock state configurations available. 
    /// </summary>
    public enum LockingPolicy
    {
        /// <summary>
        /// No automatic locking; the band stays unlocked unless locked explicitly.
        /// </summary>
        None = 0,

        /// <summary>
        /// The band locks itself again after inactivity and is unlocked by a gesture.
        /// </summary>
        Standard = 1,
    }

    /// <summary>
    /// A pose of the Myo.
    /// </summary>
    public enum Pose
    {
        /// <summary>
        /// Hand is relaxed; no other pose is recognised.
        /// </summary>
        Rest = 0,

        /// <summary>
        /// Hand is balled up in a fist; a gripping pose.
        /// </summary>
        Fist = 1,

        /// <summary>
        /// Wrist is tilted towards the thumb.
        /// </summary>
        WaveIn = 2,

        /// <summary>
        /// Wrist is tilted towards the pinky/last finger.
        /// </summary>
        WaveOut = 3,

        /// <summary>
        /// Muscles are tensed with the hand in an open pose; spreading all the fingers.
        /// </summary>
        FingersSpread = 4,

        /// <summary>
        /// Two quick taps of thumb and middle finger.
        /// </summary>
        DoubleTap = 5,

        /// <summary>
        /// The pose cannot be identified.
        /// </summary>
        Unknown = 0xffff
    }

    /// <summary>
    /// Type of unlock to specify when unlocking a Myo.
    /// </summary>
    public enum UnlockType
    {
        /// <summary>
        /// Unlock lasts a fixed time, then the band relocks.
        /// </summary>
        Timed = 0,

        /// <summary>
        /// Unlock lasts until the band is locked again explicitly.
        /// </summary>
        Hold = 1
    }

    /// <summary>
    /// Type of vibration to specify when triggering a vibration.
    /// </summary>
    public enum VibrationType
    {
        /// <summary>
        /// Vibrate for a short duration.
        /// </summary>
        Short = 0,

        /// <summary>
        /// Vibrate for a medium duration.
        /// </summary>
        Medium = 1,

        /// <summary>
        /// Vibrate for a long duration.
        /// </summary>
        Long = 2
    }

    /// <summary>
    /// The direction of increasing X rotation in the Myo's coordinate system.
    /// </summary>
    public enum XDirection
    {
        /// <summary>
        /// The x axis on the Myo.
        /// </summary>
        TowardWrist = 0,

        /// <summary>
        /// The opposite direction of the x axis on the Myo.
        /// </summary>
        TowardElbow = 1,

        /// <summary>
        /// X direction is unknown.
        /// </summary>
        Unknown = 2
    }
}
