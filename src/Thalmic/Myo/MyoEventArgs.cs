/*
 * Event arguments that carry the band that raised the event as Myo, plus one payload for each kind
 * of event. Every value is set once by its constructor and has a private setter, so handlers get
 * read-only data.
 */
using System;

namespace Thalmic.Myo
{
    /// <summary>
    /// An event of one Myo.
    /// </summary>
    public class MyoEventArgs : EventArgs
    {
        /// <summary>
        /// Myo is the sender band, so a handler shared by several bands can tell them apart.
        /// </summary>
        public MyoEventArgs(Myo myo)
        {
            Myo = myo;
        }

        public Myo Myo { get; private set; }
    }

    /// <summary>
    /// The Myo recognised the arm it is worn on.
    /// </summary>
    public class ArmSyncedEventArgs : MyoEventArgs
    {
        /// <summary>
        /// Arm and XDirection come from the same arm sync and are read together.
        /// </summary>
        public ArmSyncedEventArgs(Myo myo, Arm arm, XDirection xDirection)
            : base(myo)
        {
            Arm = arm;
            XDirection = xDirection;
        }

        public Arm Arm { get; private set; }

        public XDirection XDirection { get; private set; }
    }

    /// <summary>
    /// Orientation, accelerometer and gyroscope arguments are built from one runtime reading, so
    /// the three share a moment.
    /// </summary>
    public class OrientationDataEventArgs : MyoEventArgs
    {
        public OrientationDataEventArgs(Myo myo, Quaternion orientation)
            : base(myo)
        {
            Orientation = orientation;
        }

        public Quaternion Orientation { get; private set; }
    }

    public class AccelerometerDataEventArgs : MyoEventArgs
    {
        public AccelerometerDataEventArgs(Myo myo, Vector3 accelerometer)
            : base(myo)
        {
            Accelerometer = accelerometer;
        }

        public Vector3 Accelerometer { get; private set; }
    }

    public class GyroscopeDataEventArgs : MyoEventArgs
    {
        public GyroscopeDataEventArgs(Myo myo, Vector3 gyroscope)
            : base(myo)
        {
            Gyroscope = gyroscope;
        }

        public Vector3 Gyroscope { get; private set; }
    }

    public class PoseEventArgs : MyoEventArgs
    {
        public PoseEventArgs(Myo myo, Pose pose)
            : base(myo)
        {
            Pose = pose;
        }

        public Pose Pose { get; private set; }
    }

    /// <summary>
    /// The Myo's answer to a signal strength request.
    /// </summary>
    public class RssiEventArgs : MyoEventArgs
    {
        /// <summary>
        /// sbyte bounds the reading to -128 through 127 dBm; a band with no recorded strength
        /// answers 0.
        /// </summary>
        public RssiEventArgs(Myo myo, sbyte rssi)
            : base(myo)
        {
            Rssi = rssi;
        }

        /// <summary>
        /// The signal strength in dBm.
        /// </summary>
        public sbyte Rssi { get; private set; }
    }
}
