/*
 * Drives MyoNode through Host with a temporary events file for each test. write points MYO_EVENTS
 * at that file, enable also switches the node on, and pin reads one output pin as text. Band
 * events arrive on the runtime's own thread, so checks wait through until, which polls a pin for
 * up to five seconds. Console output, where Host.Log writes, goes to log, and the runtime's error
 * lines go to runtime.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

using VVVV.Hosting;
using VVVV.Nodes;
using Xunit;

/// <summary>
/// The node run through the host's part with small events files for the Myo runtime stand-in.
/// All tests stay in this one class, so that xunit never runs two at once: they share MYO_EVENTS.
/// </summary>
public class MyoNodeTests : IDisposable
{
    /// <summary>
    /// Two bands with handles 1 and 2; the tests expect band 1 in slice 0 and band 2 in slice 1.
    /// </summary>
    private static readonly string[] bands = { "paired 1", "connected 1", "paired 2", "connected 2" };
    private readonly string events = Path.GetTempFileName();
    private readonly StringWriter log = new StringWriter();
    private readonly StringWriter runtime = new StringWriter();
    private readonly Host<MyoNode> host;

    public MyoNodeTests()
    {
        Console.SetOut(log);
        Console.SetError(runtime);
        host = new Host<MyoNode>();
    }

    public void Dispose()
    {
        host.Dispose();
        File.Delete(events);
        // Cleared so the next test sees no events file until it writes one.
        Environment.SetEnvironmentVariable("MYO_EVENTS", null);
    }

    private void write(params string[] lines)
    {
        File.WriteAllLines(events, lines);
        Environment.SetEnvironmentVariable("MYO_EVENTS", events);
    }

    /// <summary>
    /// Enables the node on two bands followed by the given events, once both are connected.
    /// </summary>
    private void enable(params string[] more)
    {
        write(bands.Concat(more).ToArray());
        host.Evaluate("Enable=1");
        until("Connected", "True, True");
    }

    private string pin(string name)
    {
        return host.Outputs.Single(o => o.StartsWith(name + ": ")).Substring(name.Length + 2);
    }

    private void until(string name, string slices)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (pin(name) != slices && watch.ElapsedMilliseconds < 5000) Thread.Sleep(10);
        // Asserting again after the loop reports the last value seen when the five seconds run
        // out.
        Assert.Equal(slices, pin(name));
    }

    [Fact]
    public void LoadingFillsAvailablePosesInDeclarationOrder()
    {
        Assert.Equal("Rest, Fist, WaveIn, WaveOut, FingersSpread, DoubleTap, Unknown", pin("Available Poses"));
    }

    [Fact]
    public void EnablingGivesEachBandASlice()
    {
        enable();
        Assert.Equal("Unknown, Unknown", pin("Arm"));
        Assert.Equal("Unknown, Unknown", pin("X Direction on Arm"));
        Assert.Equal("Unknown, Unknown", pin("Pose"));
    }

    [Fact]
    public void OrientationIsRemappedIntoTheBandsSlices()
    {
        // Band 1 turned by pitch 0.2, yaw 0.1 and roll 0.3 rad after the remapping.
        enable("orientation 1 -0.034271 0.143572 0.106021 -0.983347 0 0 0 0 0 0",
            "orientation 2 0.7071 0 0 0.7071 1 2 3 4 5 6");
        // Readings are remapped from (x, y, z) to (y, z, -x): band 2's accelerometer 1, 2, 3
        // becomes 2, 3, -1, and band 1's zero x gives -0.
        until("Accelerometer Data", "0, 0, -0, 2, 3, -1");
        Assert.Equal("0, 0, -0, 5, 6, -4", pin("Gyroscope Data"));
        // Quaternions go from (x, y, z, w) to (y, z, -x, -w): band 2's 0.7071, 0, 0, 0.7071
        // becomes 0, 0, -0.7071, -0.7071.
        Assert.Equal("0.143572, 0.106021, 0.034271, 0.983347, 0, 0, -0.7071, -0.7071", pin("Quaternion in XYZW"));
        double[] euler = pin("Pitch Yaw Roll").Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        // Each angle shows as 0.5 plus radians over 2π: pitch 0.2 gives 0.5 + 0.0318 = 0.5318, and
        // band 2's yaw of π/2 gives 0.75.
        Assert.Equal(new[] { 0.5318, 0.5159, 0.5477, 0.5, 0.75, 0.5 }, euler.Select(a => Math.Round(a, 4)));
    }

    [Fact]
    public void PoseChangeReachesItsBand()
    {
        enable("pose 2 WaveIn");
        until("Pose", "Unknown, WaveIn");
    }

    [Fact]
    public void ArmSyncedThenUnsynced()
    {
        enable("arm_synced 1 Left TowardElbow", "wait 300", "arm_unsynced 1");
        until("Arm", "Left, Unknown");
        Assert.Equal("TowardElbow, Unknown", pin("X Direction on Arm"));
        Assert.Equal("True, False", pin("Arm Recognized"));
        until("Arm Recognized", "False, False");
        Assert.Equal("Unknown, Unknown", pin("X Direction on Arm"));
    }

    [Fact]
    public void LockAndUnlockBangs()
    {
        enable();
        host.Evaluate("Lock Myo=0,1");
        until("Locked", "False, True");
        host.Evaluate("Lock Myo=0; Unlock Myo=0,1");
        until("Locked", "False, False");
    }

    [Fact]
    public void RequestSignalStrengthIgnoresBangsPastTheBands()
    {
        enable("rssi 1 -40", "rssi 2 -70");
        // Three bangs for two bands: the third slice must be ignored without an error message, and
        // band 1, never asked, keeps 0.
        host.Evaluate("Request Signal Strength=0,1,1");
        until("Signal Strength", "0, -70");
        Assert.DoesNotContain("!!!", log.ToString());
    }

    [Fact]
    public void LockingPolicyReachesTheRuntime()
    {
        enable();
        host.Evaluate("Locking Policy=None");
        // Enabling sets the Standard policy first; the change then sends None.
        Assert.Equal("myo runtime: locking policy Standard\nmyo runtime: locking policy None\n", runtime.ToString());
    }

    [Fact]
    public void VibrateBangVibratesOnlyItsBand()
    {
        enable();
        host.Evaluate("Vibrate Myo=0,1");
        Assert.EndsWith("myo runtime: band 2 vibrates Short\n", runtime.ToString());
        Assert.DoesNotContain("band 1", runtime.ToString());
    }

    [Fact]
    public void DisconnectedBandGivesUpItsSlice()
    {
        enable("pose 2 WaveIn", "wait 300", "disconnected 1");
        until("Connected", "True");
        Assert.Equal("WaveIn", pin("Pose"));
    }

    [Fact]
    public void FailedEnableWaitsForReset()
    {
        host.Evaluate("Enable=1");
        write(bands);
        host.Evaluate("");
        Thread.Sleep(300);
        Assert.Equal("", pin("Connected"));
        // Only a Reset pulse retries the enable that failed while MYO_EVENTS was unset.
        host.Evaluate("Reset=1");
        host.Evaluate("Reset=0");
        until("Connected", "True, True");
    }

    [Fact]
    public void EnableOffDisposesTheHub()
    {
        enable("wait 300", "pose 1 Fist");
        host.Evaluate("Enable=0");
        // The hub is gone before the Fist line's 300 ms wait ends, so the pose never arrives;
        // re-enabling plays the file from its start.
        Thread.Sleep(500);
        Assert.Equal("Unknown, Unknown", pin("Pose"));
        host.Evaluate("Enable=1");
        until("Pose", "Fist, Unknown");
        Assert.Equal("True, True", pin("Connected"));
    }
}
