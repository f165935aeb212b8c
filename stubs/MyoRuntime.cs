// Stand-in for Myo Connect, its native runtime library and the armbands, which can't be had here.
// It is compiled into the plug-in in place of the binding's native calls. It plays the band events
// of the file that the environment variable MYO_EVENTS names, one a line, and answers Lock, Unlock
// and RequestRssi as a band does:
//     paired|connected|disconnected|arm_unsynced|locked|unlocked <band>
//     arm_synced <band> <Arm> <XDirection>
//     orientation <band> <x> <y> <z> <w> <ax> <ay> <az> <gx> <gy> <gz>
//     pose <band> <Pose>
//     rssi <band> <dBm>        the band's signal strength from now on, sent only when asked
//     wait <ms>
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Thalmic.Myo
{
    internal enum MyoEventType
    {
        Paired, Connected, Disconnected, ArmSynced, ArmUnsynced, Locked, Unlocked, Orientation, Pose, Rssi
    }

    /// <summary>
    /// One event of a band, as the runtime hands it to the binding.
    /// </summary>
    internal class MyoEvent
    {
        public MyoEventType Type;
        public IntPtr Band;
        public Arm Arm;
        public XDirection XDirection;
        public Quaternion Orientation;
        public Vector3 Accelerometer;
        public Vector3 Gyroscope;
        public Pose Pose;
        public sbyte Rssi;
    }

    internal class MyoRuntime
    {
        private readonly List<string[]> lines;
        private readonly BlockingCollection<MyoEvent> answers = new BlockingCollection<MyoEvent>();
        private readonly ConcurrentDictionary<IntPtr, sbyte> rssi = new ConcurrentDictionary<IntPtr, sbyte>();

        public MyoRuntime(string applicationIdentifier)
        {
            string path = Environment.GetEnvironmentVariable("MYO_EVENTS");
            if (path == null || !File.Exists(path)) throw new InvalidOperationException("Myo Connect is not running (MYO_EVENTS names no events file)");
            lines = File.ReadAllLines(path).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(w => w.Length > 0 && !w[0].StartsWith("#")).ToList();
        }

        /// <summary>
        /// The event loop: plays the file from its start, then the answers to requests, until shut down.
        /// </summary>
        public void Run(Action<MyoEvent> handler)
        {
            foreach (string[] words in lines)
            {
                if (answers.IsAddingCompleted) return;
                if (words[0] == "wait") deliver(handler, int.Parse(words[1]));
                else if (words[0] == "rssi") rssi[band(words[1])] = sbyte.Parse(words[2]);
                else handler(parse(words));
            }
            deliver(handler, -1);
        }

        public void Shutdown()
        {
            answers.CompleteAdding();
        }

        public void SetLockingPolicy(LockingPolicy lockingPolicy)
        {
            Console.Error.WriteLine("myo runtime: locking policy " + lockingPolicy);
        }

        public void Vibrate(IntPtr band, VibrationType type)
        {
            Console.Error.WriteLine("myo runtime: band " + band + " vibrates " + type);
        }

        public void Lock(IntPtr band)
        {
            answers.Add(new MyoEvent { Type = MyoEventType.Locked, Band = band });
        }

        public void Unlock(IntPtr band, UnlockType type)
        {
            answers.Add(new MyoEvent { Type = MyoEventType.Unlocked, Band = band });
        }

        public void RequestRssi(IntPtr band)
        {
            sbyte dBm;
            rssi.TryGetValue(band, out dBm);
            answers.Add(new MyoEvent { Type = MyoEventType.Rssi, Band = band, Rssi = dBm });
        }

        /// <summary>
        /// Hands on the answers that come within the time (-1: until shut down).
        /// </summary>
        private void deliver(Action<MyoEvent> handler, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            MyoEvent answer;
            while (answers.TryTake(out answer, milliseconds < 0 ? -1 : Math.Max(0, milliseconds - (int)watch.ElapsedMilliseconds)))
            {
                handler(answer);
            }
        }

        private static IntPtr band(string word)
        {
            return new IntPtr(long.Parse(word));
        }

        private static MyoEvent parse(string[] words)
        {
            MyoEvent e = new MyoEvent();
            e.Type = (MyoEventType)Enum.Parse(typeof(MyoEventType), words[0].Replace("_", ""), true);
            e.Band = band(words[1]);
            if (e.Type == MyoEventType.ArmSynced)
            {
                e.Arm = (Arm)Enum.Parse(typeof(Arm), words[2]);
                e.XDirection = (XDirection)Enum.Parse(typeof(XDirection), words[3]);
            }
            if (e.Type == MyoEventType.Pose) e.Pose = (Pose)Enum.Parse(typeof(Pose), words[2]);
            if (e.Type == MyoEventType.Orientation)
            {
                double[] v = words.Skip(2).Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                e.Orientation = new Quaternion(v[0], v[1], v[2], v[3]);
                e.Accelerometer = new Vector3(v[4], v[5], v[6]);
                e.Gyroscope = new Vector3(v[7], v[8], v[9]);
            }
            return e;
        }
    }
}
