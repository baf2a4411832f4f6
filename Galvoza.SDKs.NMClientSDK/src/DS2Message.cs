/*
 * Builds the ASCII command string for a camera's pan, tilt, zoom, preset and relay operations. The
 * static constructor fills a table that maps each DS2Command to a fixed code or a format template.
 * AddPTZOperation looks up the template, checks the argument and formats it for that command, then
 * appends the result to the instance's sequence while holding a lock on the instance.
 * GetCmdSequence and CommandString read back everything appended so far.
 */
using System;
using System.Text;
using System.Collections;

namespace Galvoza.SDKs.NMClientSDK
{
	internal class DS2Message
	{
        static DS2Message()
        {
            // Keys are the boxed enum values, and lookups in AddPTZOperation box ptzCmd the same
            // way. Hashtable.Add throws on a duplicate key, so each command can be registered only
            // once.
            sm_CommandTable = new Hashtable();
            sm_CommandTable.Add(DS2Command.IRIS_OPEN, "0");
            sm_CommandTable.Add(DS2Command.ZOOM_IN, "1");
            sm_CommandTable.Add(DS2Command.TILT_UP_ONE, "2");
            sm_CommandTable.Add(DS2Command.ZOOM_OUT, "3");
            sm_CommandTable.Add(DS2Command.PAN_LEFT_ONE, "4");
            sm_CommandTable.Add(DS2Command.IRIS_CLOSE, "5");
            sm_CommandTable.Add(DS2Command.PAN_RIGHT_ONE, "6");
            sm_CommandTable.Add(DS2Command.FOCUS_NEAR, "7");
            sm_CommandTable.Add(DS2Command.TILT_DOWN_ONE, "8");
            sm_CommandTable.Add(DS2Command.FOCUS_FAR, "9");

            sm_CommandTable.Add(DS2Command.STOP_TILT, "A");
            sm_CommandTable.Add(DS2Command.STOP_PAN, "B");
            sm_CommandTable.Add(DS2Command.STOP_ZOOM, "C");
            sm_CommandTable.Add(DS2Command.STOP_IRIS_AND_FOCUS, "D");
            sm_CommandTable.Add(DS2Command.STOP_ALL_MOTORS, "#");

            sm_CommandTable.Add(DS2Command.PAN_SPEED, "k");
            sm_CommandTable.Add(DS2Command.TILT_SPEED, "K");
            // The format strings fill in zero-padded numbers. For example, camera 3 becomes
            // "*203~~" and preset 5 becomes "*905".
            sm_CommandTable.Add(DS2Command.SELECT_CAMERA, "*2{0:00}~~");
    
            // Takes two arguments from AddPTZOperation, a relay number and a state. For example,
            // relay 2 with state 0 gives "*420".
            sm_CommandTable.Add(DS2Command.AUX_RELAY_CONTROL, "*4{0}{1}");

            sm_CommandTable.Add(DS2Command.STORE_PRESET, "*7{0:00}");
            sm_CommandTable.Add(DS2Command.GOTO_PRESET_POSITION, "*9{0:00}");
            // Pads the argument to three digits, so patrol on (1) gives "*854001".
            sm_CommandTable.Add(DS2Command.PATROL_MODE, "*854{0:000}");
            sm_CommandTable.Add(DS2Command.AUTO_PAN, "*858{0:000}");
            sm_CommandTable.Add(DS2Command.CLEAR_PRESET, "*883{0:000}");
        }

		public DS2Message()
		{
			// nothing to do
		}

        /// <summary>
        /// The instance itself is the lock object, so outside code that locks the message also
        /// blocks AddPTZOperation and both getters.
        /// </summary>
        public object SyncRoot
        {
            get { return this; }
        }

        public byte[] GetCmdSequence
        {
            get 
            {
                byte[] retVal;
                lock (SyncRoot)
                {
                    // The sequence is null before the first append, and this getter returns an
                    // empty array in that case. Every template is ASCII, and the largest speed
                    // shift still stays ASCII: "k" plus 15 gives "z" and "K" plus 15 gives "Z".
                    retVal = Encoding.ASCII.GetBytes(m_strCmdSequence ?? string.Empty);
                }
                return retVal;
            }
        }

        public string CommandString
        {
            get
            {
                string retVal;
                lock (SyncRoot)
                {
                    // Unlike GetCmdSequence, this returns null before anything has been added.
                    retVal = m_strCmdSequence;
                }
                return retVal;
            }
        }

        public void AddPTZOperation(DS2Command ptzCmd)
        {
            // The default argument of 0 is ignored by commands that take no argument. It fails the
            // range checks for SELECT_CAMERA and the preset commands, which then throw
            // ArgumentException.
            AddPTZOperation(ptzCmd, 0);
        }

        public void AddPTZOperation(DS2Command ptzCmd, int nArg)
        {
            // Commands that are not in the table are ignored without any error.
            string strCmd = (string )sm_CommandTable[ptzCmd];
            if (strCmd == null)
            {
                return;
            }

            lock (SyncRoot)
            {
                // Commands that have no case here, such as the direction and stop codes, are
                // appended unchanged, and nArg is ignored for them.
                switch (ptzCmd)
                {
                    case DS2Command.PAN_SPEED:
                    case DS2Command.TILT_SPEED:
                        if (nArg < 0 || nArg > 15)
                        {
                            throw new System.ArgumentException("Invalid speed setting");
                        }
                        // The speed is added to the character code of the base letter. For
                        // example, a pan speed of 3 turns "k" into "n".
                        char[] c = strCmd.ToCharArray();
                        int tmp = c[0];
                        tmp += nArg;
                        c[0] = Convert.ToChar(tmp);
                        strCmd = new string(c);
                        break;

                    case DS2Command.SELECT_CAMERA:
                        if (nArg < 1 || nArg > 16)
                        {
                            throw new System.ArgumentException("Invalid camera selection");
                        }
                        strCmd = string.Format(strCmd, nArg);
                        break;

                    case DS2Command.AUX_RELAY_CONTROL:
                    {
                        // the relays need an url encoded + added to their command
                        // so an aux 1 on appears to be %2B11
                        // aux 2 off is %2B25
                        // etc
                        int nColCmd = (nArg >> 8) & 0xff;
                        int nColData = nArg & 0xff;

                        // nArg packs the relay number into bits 8 to 15 and the state into the low
                        // byte. For example, 0x0105 gives relay 1 with state 5, which formats as
                        // "*415". Any other state value is rejected.
                        if (nColCmd < 1 || nColCmd > 8 || (nColData != 5 && nColData != 0))
                        {
                            throw new System.ArgumentException("Invalid aux command");
                        }
                        strCmd = string.Format(strCmd, nColCmd, nColData);
                        break;
                    }

                    case DS2Command.STORE_PRESET:
                    case DS2Command.GOTO_PRESET_POSITION:
                    case DS2Command.CLEAR_PRESET:
                        // DS2 presets are one-based, 1 to 32.
                        if (nArg < 1 || nArg > 32)
                        {
                            throw new System.ArgumentException("Invalid preset selection");
                        }
                        strCmd = string.Format(strCmd, nArg);
                        break;

                    case DS2Command.PATROL_MODE:
                    case DS2Command.AUTO_PAN:
                        // Only 0 or 1 is accepted, and it is formatted as "000" or "001".
                        if (nArg < 0 || nArg > 1)
                        {
                            throw new System.ArgumentException("Invalid mode setting");
                        }
                        strCmd = string.Format(strCmd, nArg);
                        break;
                }
                // Operations accumulate into one sequence and nothing ever clears it. Use a new
                // message for each command batch.
                m_strCmdSequence += strCmd;
            }
        }

		#region PRIVATE_CLASS_ATTRIBUTES
        private static Hashtable sm_CommandTable;
        private string m_strCmdSequence;
		#endregion
	}
}
