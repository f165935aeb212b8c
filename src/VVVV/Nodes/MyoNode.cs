/*
 * Exposes Myo armbands as a node of the VVVV host. Once Enable is on, Evaluate creates a Hub,
 * whose pairing callback subscribes to each band's connect and disconnect events. A connected band
 * is appended to the myos list, and its sensor events write into the output spreads. A band's
 * position in that list is its slot in every output: one slice wide for single values, three for
 * Euler angles, gyroscope and accelerometer, and four for the quaternion, so band 2 owns slices 6
 * to 8 of Gyroscope Data. Bang inputs act by the same index, so bang slice i drives myos[i].
 */
#region usings
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;

using VVVV.PluginInterfaces.V1;
using VVVV.PluginInterfaces.V2;
using VVVV.Core.Logging;

using Thalmic.Myo;
#endregion usings


namespace VVVV.Nodes
{
    #region PluginInfo
	// Registers the node with the host under the name Myo in the Devices category.
	[PluginInfo(Name="Myo",
		Category="Devices", 
		Help="Myo in VVVV - Get Myo Connect here: https://www.thalmic.com/start/",
		Tags = "thalmic, myo, interface",
		Bugs = "too many",
		Credits = "fensaria")]
    #endregion PluginInfo
    public class MyoNode : IPluginEvaluate, IPartImportsSatisfiedNotification, IDisposable
    {
        #region fields & pins

        //inputs
        [Input("Enable", IsSingle = true)]
        public ISpread<bool> FEnable;
        /// <summary>
        /// Like the other bang pins below, this is read per slice in Evaluate; slice i targets the
        /// band at index i of myos, and slices past the band count are ignored.
        /// </summary>
        [Input("Lock Myo", IsBang = true)]
        public IDiffSpread<bool> FLock;
        [Input("Unlock Myo", IsBang = true)]
        public IDiffSpread<bool> FUnLock;
        [Input("Vibrate Myo", IsBang = true)]
        public IDiffSpread<bool> FVibrate;
        [Input("Request Signal Strength", IsBang = true)]
        public IDiffSpread<bool> FRequestRssi;
        /// <summary>
        /// Read once when a hub is created and again whenever it changes while a hub is active.
        /// </summary>
        [Input("Locking Policy", DefaultEnumEntry = "Standard", IsSingle = true)]
        public IDiffSpread<LockingPolicy> FLockingPolicy;
        /// <summary>
        /// When set, clears the latch that stops connection attempts after a failed one, so the
        /// next frame tries again.
        /// </summary>
        [Input("Reset", IsBang = true, IsSingle = true)]
        public ISpread<bool> FReset;
        //outputs
        [Output("Quaternion in XYZW", Dimension = 4)]
        public ISpread<double> FQuaternion;
        /// <summary>
        /// Three slices per band, each an angle scaled from radians into the 0 to 1 range.
        /// </summary>
        [Output("Pitch Yaw Roll")]
        public ISpread<double> FEuler;
        [Output("Gyroscope Data")]
        public ISpread<double> FGyroscope;
        [Output("Accelerometer Data")]
        public ISpread<double> FAccelerometer;
        [Output("Pose")]
        public ISpread<string> FPose;
        [Output("Arm Recognized")]
        public ISpread<bool> FArmRecognized;
        [Output("Arm")]
        public ISpread<string> FArm;
        /// <summary>
        /// Filled once at setup with the names of the Pose values; it does not depend on the bands.
        /// </summary>
        [Output("Available Poses")]
        public ISpread<string> FAvailablePoses;
        [Output("X Direction on Arm")]
        public ISpread<string> FXDirection;
        [Output("Signal Strength")]
        public ISpread<double> FRssi;
        [Output("Locked")]
        public ISpread<bool> FLocked;
        [Output("Connected")]
        public ISpread<bool> FConnected;

        [Import()]
        public ILogger FLogger;
        /// <summary>
        /// Null until the first successful enable; after disable it still refers to the disposed
        /// hub, and a later enable replaces it.
        /// </summary>
        private Hub hub = null;
        /// <summary>
        /// Gates every log message of the node.
        /// </summary>
        private bool debug = true;
        /// <summary>
        /// Set true when creating the hub throws, which stops enable_Myo from retrying every frame
        /// until Reset is banged.
        /// </summary>
        private bool nohubfound = false;
		/// <summary>
		/// True from a successful hub creation until the hub is disposed; Evaluate uses it to
		/// choose between creating and disposing.
		/// </summary>
		private bool enabled = false;
        /// <summary>
        /// Bands in connection order; a band's index here is its slot in every output spread, so
        /// the list must change only together with the outputs.
        /// </summary>
        private List<Myo> myos = new List<Myo>();
        /// <summary>
        /// Supplies the number appended to the application identifier for each new hub, so
        /// successive hubs get different identifiers.
        /// </summary>
        private Random r = new Random();
        public string applicationIdentifier = "com.example.myovvvv";
        #endregion fields & pins

        /// <summary>
        /// Setup
        /// </summary>
        public void OnImportsSatisfied()
        {
			try
			{
				if (debug) FLogger.Log(LogType.Message, "### Myo Plugin is Running");
				
				// GetNames returns the seven Pose names in order of their values, from Rest to
				// Unknown.
				FAvailablePoses.SliceCount = Enum.GetNames(typeof(Pose)).Length;
                for (int i = 0; i < FAvailablePoses.SliceCount; i++)
                {
                    FAvailablePoses[i] = Enum.GetNames(typeof(Pose))[i];
                }
			}
			catch (Exception e)
			{
				// A failure here is only logged, so the node still loads.
				if (debug) FLogger.Log(LogType.Message, "!!! "+ e.ToString());
			}
        }

        /// <summary>
        /// Start the Hub
        /// </summary>
        private void enable_Myo()
        {
            // Evaluate calls this every frame while Enable is on and no hub is active, so the
            // nohubfound latch keeps a missing runtime from being retried each frame.
            if (!enabled && !nohubfound)
            {
                if (debug) FLogger.Log(LogType.Message, "    # Trying to connect to Myo");
                try
                {
                    // Hub's constructor starts the event loop and throws when the runtime can't be
                    // reached, which lands in the catch below; hub_MyoPaired receives its pairing
                    // events.
                    hub = new Hub(applicationIdentifier + r.Next().ToString(), hub_MyoPaired);
                    // Applies the current Locking Policy pin at once, since Evaluate applies it
                    // again only when the pin changes.
                    hub.SetLockingPolicy(FLockingPolicy[0]);
                    if (debug) FLogger.Log(LogType.Message, "    - Hub Initialized");
                    if (hub != null) enabled = true;
                }
                catch (Exception e)
                {
                    // From now on enable_Myo does nothing until Reset clears this.
                    nohubfound = true;
                    if (debug) FLogger.Log(LogType.Message, "!!! " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Stop the hub
        /// </summary>
        private void disable_Myo()
        {
            if (enabled)
            {
                try
                {
                    // Hub.Dispose shuts the runtime down and joins its event thread, so no band
                    // events arrive while the list is cleared below.
                    hub.Dispose();
                    // The disposed hub's bands are dropped, so a new hub starts from an empty list.
                    myos.Clear();
                    if (debug) FLogger.Log(LogType.Message, "    - Hub Disposed");
                    // Left unchanged when Dispose throws, so the next frame with Enable off tries
                    // again.
                    enabled = false;
                }
                catch (Exception e)
                {
                    if (debug) FLogger.Log(LogType.Message, "!!! " + e.ToString());
                }
            }
        }

        /// <summary>
        /// function for indipendent subscription to myo arms
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hub_MyoPaired(Object sender, MyoEventArgs e)
        {
            // Hub calls this for each Paired event, passing the one Myo object it keeps for that
            // band handle.
            if (debug) FLogger.Log(LogType.Message, "    - Found Myo: " + e.Myo.Handle.ToString());
            Myo m = e.Myo;
            // Only connect and disconnect are subscribed here; the sensor events are subscribed in
            // myo_Connected once the band is connected.
            m.Connected += myo_Connected;
            m.Disconnected += myo_Disconnected;
        }

        /// <summary>
        /// Remove disconnected Armbands
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myo_Disconnected(Object sender, MyoEventArgs e)
        {
            // The band's current slot, found before the list shifts.
            int i = myos.IndexOf(e.Myo);
            FConnected[i] = false;
            // Every later band moves down one slice on every output, as it does in the list, and
            // the outputs shrink to the bands that remain.
            myos.Remove(e.Myo);
            // Each call shifts that output's later slices down by the band's width, and setOutputs
            // below trims the now duplicated tail. For example, with three bands and band 1
            // leaving, Gyroscope slices 6 to 8 move to 3 to 5, and the spread is cut from 9 to 6.
            removeSlices(FQuaternion, i, 4);
            removeSlices(FEuler, i, 3);
            removeSlices(FGyroscope, i, 3);
            removeSlices(FAccelerometer, i, 3);
            removeSlices(FPose, i, 1);
            removeSlices(FArmRecognized, i, 1);
            removeSlices(FArm, i, 1);
            removeSlices(FXDirection, i, 1);
            removeSlices(FRssi, i, 1);
            removeSlices(FLocked, i, 1);
            removeSlices(FConnected, i, 1);
            setOutputs(myos.Count);
            if (debug) FLogger.Log(LogType.Message, "    - Removed: " + e.Myo.Handle.ToString());
        }

        /// <summary>
        /// function to subscribe to all Events of a single myo armband on a new connection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myo_Connected(Object sender, MyoEventArgs e)
        {
            Myo m = e.Myo;
            if (m != null)
            {
                m.AccelerometerData += m_AccelerometerData;
                m.GyroscopeData += m_GyroscopeData;
                m.ArmSynced += m_ArmSynced;
                m.ArmUnsynced += m_ArmUnsynced;
                m.Locked += m_Locked;
                m.Unlocked += m_Unlocked;
                m.OrientationData += m_OrientationData;
                m.PoseChange += m_PoseChange;
                m.Rssi += m_Rssi;
                // Appending gives the band the next free slot; setOutputs then grows every output
                // so that slot exists before it is written.
                myos.Add(m);
                if (debug) FLogger.Log(LogType.Message, "    - Added: " + e.Myo.Handle.ToString());
                setOutputs(myos.Count);

                // Normally the last index, myos.Count - 1.
                int i = myos.IndexOf(e.Myo);
                FConnected[i] = true;
                // The band starts with unknown arm, direction and pose until it reports them.
                FArm[i] = Arm.Unknown.ToString();
                FXDirection[i] = XDirection.Unknown.ToString();
                FPose[i] = Pose.Unknown.ToString();
            }
        }
        #region observables
        /// <summary>
        /// function for device signal strength data observation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_Rssi(object sender, RssiEventArgs e)
        {
            // Like every handler below, this looks up the band's slot by reference in myos and
            // writes only that band's slices.
            int i = myos.IndexOf(e.Myo);
            FRssi[i] = e.Rssi;
        }

        /// <summary>
        /// function for pose data observation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_PoseChange(object sender, PoseEventArgs e)
        {
            int i = myos.IndexOf(e.Myo);
            FPose[i] = e.Pose.ToString();
        }

        /// <summary>
        /// function for orientation data observation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_OrientationData(object sender, OrientationDataEventArgs e)
        {
            int i = myos.IndexOf(e.Myo);
            // The axes are remapped as (Y, Z, -X) and W is negated; the Euler angles below are
            // computed from the same remapped quaternion, so both outputs agree.
            FQuaternion[4 * i] = e.Orientation.Y;
            FQuaternion[4 * i + 1] = e.Orientation.Z;
            FQuaternion[4 * i + 2] = - e.Orientation.X;
            FQuaternion[4 * i + 3] = -e.Orientation.W;

            Quaternion q = new Quaternion(e.Orientation.Y, e.Orientation.Z, -e.Orientation.X, -e.Orientation.W);
            // Shifts each angle from the -π to π radian range into 0 to 1: 0 gives 0.5, π/2 gives
            // 0.75 and -π gives 0.
            FEuler[3 * i] =     (Quaternion.Pitch(q) + Math.PI) / (Math.PI * 2.0);
            FEuler[3 * i + 1] = (Quaternion.Yaw(q) + Math.PI) / (Math.PI * 2.0);
            FEuler[3 * i + 2] = (Quaternion.Roll(q) + Math.PI) / (Math.PI * 2.0);
        }

        /// <summary>
        /// function for myo unlock observation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_Unlocked(object sender, MyoEventArgs e)
        {
            int i = myos.IndexOf(e.Myo);
            FLocked[i] = false;
        }

        /// <summary>
        /// function for myo lock observation
        /// </summary>
        ///<param name="sender"></param> 
        /// <param name="e"></param>
        private void m_Locked(object sender, MyoEventArgs e)
        {
            int i = myos.IndexOf(e.Myo);
            FLocked[i] = true;
        }

        /// <summary>
        /// function for myo unsync observation
        /// </summary>
        /// <param name="sender"></param>
        ///<param name="e"></param> 
        private void m_ArmUnsynced(object sender, MyoEventArgs e)
        {
            // Losing arm sync resets arm and x direction to Unknown, the values a newly connected
            // band starts with.
            int i = myos.IndexOf(e.Myo);
            FArmRecognized[i] = false;
            FArm[i] = Arm.Unknown.ToString();
            FXDirection[i] = XDirection.Unknown.ToString();
        }

        /// <summary>
        /// function for myo sync event observation
        /// </summary>
        /// <param name="sender"></param>
        ///<param name="e"></param> 
        private void m_ArmSynced(object sender, ArmSyncedEventArgs e)
        {
            int i = myos.IndexOf(e.Myo);
            FArmRecognized[i] = true;
            FArm[i] = e.Arm.ToString();
            FXDirection[i] = e.XDirection.ToString();
        }

        /// <summary>
        /// function for myo gyroscope data observation
        /// </summary>
        /// <param name="sender"></param>
        ///<param name="e"></param> 
        private void m_GyroscopeData(object sender, GyroscopeDataEventArgs e)
        {
            int i = myos.IndexOf(e.Myo);
            // Uses the same axis remap as orientation and accelerometer, (Y, Z, -X), with three
            // slices per band.
            FGyroscope[3 * i] = e.Gyroscope.Y;
            FGyroscope[3 * i + 1] = e.Gyroscope.Z;
            FGyroscope[3 * i + 2] = -e.Gyroscope.X;
        }

        /// <summary>
        /// function for myo accelerometer data observation
        /// </summary>
        /// <param name="sender"></param>
        ///<param name="e"></param> 
        private void m_AccelerometerData(object sender, AccelerometerDataEventArgs e)
        {
            int i = myos.IndexOf(e.Myo);
            FAccelerometer[3 * i] = e.Accelerometer.Y;
            FAccelerometer[3 * i + 1] = e.Accelerometer.Z;
            FAccelerometer[3 * i + 2] = -e.Accelerometer.X;
        }
        #endregion observables

        /// <summary>
        /// function to set outputs after connection
        /// </summary>
        /// <param name="count"></param>
        private void setOutputs(int count)
        {
            // Widths must match the handlers and the removeSlices calls: 3 for vectors and Euler
            // angles, 4 for the quaternion, 1 otherwise.
            FAccelerometer.SliceCount = 3 * count;
            FGyroscope.SliceCount = 3 * count;
            FArmRecognized.SliceCount = count;
            FArm.SliceCount = count;
            FXDirection.SliceCount = count;
            FLocked.SliceCount = count;
            FQuaternion.SliceCount = 4 * count;
            FEuler.SliceCount = 3 * count;
            FPose.SliceCount = count;
            FRssi.SliceCount = count;
            FConnected.SliceCount = count;
        }

        /// <summary>
        /// function to move the slices of the bands after a removed one down by one band
        /// </summary>
        /// <param name="spread"></param>
        /// <param name="index"></param>
        /// <param name="width"></param>
        private void removeSlices<T>(ISpread<T> spread, int index, int width)
        {
            // Copies each slice from one band further up, starting at the removed band's first
            // slice and stopping when the source would pass the end; the caller trims the last
            // band's slices. For example, with width 3, index 1 and 9 slices, this copies slices
            // 6, 7 and 8 into 3, 4 and 5.
            for (int j = width * index; j + width < spread.SliceCount; j++)
            {
                spread[j] = spread[j + width];
            }
        }

        /// <summary>
        /// function to change myo hub locking policy
        /// </summary>
        /// <param name="policy"></param>
        private void setLockingPolicy(LockingPolicy policy)
        {
            // A failure here is only logged.
            try
            {
                hub.SetLockingPolicy(policy);
                if (debug) FLogger.Log(LogType.Message, "    - Lockingpolicy Changed");
            }
            catch (Exception e)
            {
                if (debug) FLogger.Log(LogType.Message, "!!! " + e.ToString());
            }
        }

        //functions for single actions
        private void requestRssi(int myonr)
        {
            try
            {
                // Indices past the connected bands are skipped without notice, as in the three
                // action methods below, so bang slices beyond the band count do nothing.
                if (myos.Count > myonr)
                {
                    if (debug) FLogger.Log(LogType.Message, "    - I have That much myos: "+myos.Count.ToString());
                    myos[myonr].RequestRssi();
                    if (debug) FLogger.Log(LogType.Message, "    - Requested RSSI from Myo Nr: "+ myonr.ToString());
                }
            }
            catch (Exception e)
            {
                if (debug) FLogger.Log(LogType.Message, "!!! " + e.ToString());
            }
        }
        private void vibrateMyo(int myonr)
        {
            try
            {
                if (myos.Count > myonr)
                {
                    // Always a short vibration on the band at that slot.
                    myos[myonr].Vibrate(VibrationType.Short);
                    if (debug) FLogger.Log(LogType.Message, "    - Vibrate Short Myo Nr: " + myonr.ToString());
                }
            }
            catch (Exception e)
            {
                if (debug) FLogger.Log(LogType.Message, "!!! " + e.ToString());
            }
        }
        private void lockMyo(int myonr)
        {
            try
            {
                if (myos.Count > myonr)
                {
                    myos[myonr].Lock();
                    if (debug) FLogger.Log(LogType.Message, "    - Locked Myo Nr: " + myonr.ToString());
                }
            }
            catch (Exception e)
            {
                if (debug) FLogger.Log(LogType.Message, "!!! " + e.ToString());
            }
        }
        private void unlockMyo(int myonr)
        {
            try
            {
                if (myos.Count > myonr)
                {
                    // A timed unlock, not a hold.
                    myos[myonr].Unlock(UnlockType.Timed);
                    if (debug) FLogger.Log(LogType.Message, "    - Timed Unlock on Myo Nr: " + myonr.ToString());
                }
            }
            catch (Exception e)
            {
                if (debug) FLogger.Log(LogType.Message, "!!! " + e.ToString());
            }
        }

        /// <summary>
        /// Plugin call
        /// </summary>
        /// <param name="SpreadMax"></param>
        public void Evaluate(int SpreadMax)
        {

                // Runs every frame. With Enable on, it creates the hub if needed and then handles
                // changed pins; with Enable off, it disposes an active hub.
                if(FEnable[0])
                {
					if (!enabled) {
							enable_Myo();
					}
					
					// Applied only when the pin changes and a hub is active; enable_Myo set the
					// initial value.
					if (FLockingPolicy.IsChanged && enabled) {
							setLockingPolicy(FLockingPolicy[0]);
					}

					// A change on either pin rescans both; a slice set on both first locks and
					// then unlocks that band.
					if (FLock.IsChanged || FUnLock.IsChanged)
					{
							// Each index maps to myos[i]; lockMyo and unlockMyo skip indices
							// beyond the connected bands.
							for (int i = 0; i < SpreadMax; i++)
							{
									if(FLock[i]) lockMyo(i);
									if(FUnLock[i]) unlockMyo(i);
							}
					}

					if (FVibrate.IsChanged)
					{
							for (int i = 0; i < SpreadMax; i++)
							{
									if(FVibrate[i]) vibrateMyo(i);
							}
					}

					if (FRequestRssi.IsChanged) 
					{
							for (int i = 0; i < SpreadMax; i++)
							{
									if(FRequestRssi[i]) requestRssi(i);
							}
					}
					
					  // Reset is read only while Enable is on; the retry happens on the next
					  // frame, since enable_Myo already ran above.
					  if(FReset[0])
					  {
						  nohubfound = false;
					  }

				}
				else
				{
					if (enabled) {
							if (debug) FLogger.Log(LogType.Message, "    # Trying to get rid of the hub");
							disable_Myo();
					}
				}


        }
        #region IDisposable Members
        /// <summary>
        /// Disposes the hub if one was ever created; Hub.Dispose does nothing the second time, so a
        /// hub already disposed by disable_Myo is left as it is.
        /// </summary>
        public void Dispose()
        {
            if (hub != null) hub.Dispose();
        }
        #endregion IDisposable Members
    }
}
