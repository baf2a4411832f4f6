/*
 * Drives a serial keypad that shows PTZ device names on its programmable keys and turns key
 * presses and joystick messages into PtzControl calls. The constructor builds a table from
 * (screen, key) to KeyDevice, opens the port and starts a one-shot 200 ms timer. Each tick, under
 * m_lock, runs one step of the CommState machine. RECONNECT writes the key labels and shows the
 * device screen, then FLUSHING polls until an ALL_STOP reply moves it to CONNECTED. Serial errors,
 * checksum mismatches and exceptions send the state back to RECONNECT.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Timers;

using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Client;

namespace JaldeMex.CCTV.Keyboard
{
    public class FennezoKeyboard : RCKeyboard
    {
        #region Protocol defines
        /// <summary>
        /// Outgoing label and screen frames start with this byte, and the constructor adds the
        /// configured address to it for m_addr, so address 2 gives 0xA2.
        /// </summary>
        private const byte KEY_BASE_ADDR        = 0xA0;
        #endregion

        #region Private classes
        /// <summary>
        /// Dictionary key of m_keys; decoded key messages find their KeyDevice through this type's
        /// GetHashCode and Equals.
        /// </summary>
        private class Key
        {
            private const int MAX_KEYS      = 45;
            private const int MAX_SCREENS   = 7;

            private int m_screen;
            private int m_key;

            public int  KeyNum      {  get  { return m_key;     } }
            public int  Screen      {  get  { return m_screen;  } }
            public byte KeyAsByte   {  get  { return (byte)m_key; } }
            public byte ScreenAsByte {  get { return (byte)m_screen; } }

            public Key(int screen, int key)
            {
                // Only upper bounds are checked. A decoded screen above 7 throws here, and the
                // tick's catch turns that into RECONNECT.
                if (screen > MAX_SCREENS)
                    throw new ArgumentOutOfRangeException("screen");
                if (key > MAX_KEYS)
                    throw new ArgumentOutOfRangeException("key");

                m_screen    = screen;
                m_key       = key;
            }

            /// <summary>
            /// Packs both numbers as screen*45+key; for screen 5, key 3 this gives 228.
            /// </summary>
            public override int GetHashCode()
            {
                return (m_screen * MAX_KEYS + m_key);
            }

            /// <summary>
            /// Equality compares only the packed numbers, so two keys match whenever screen*45+key
            /// agrees.
            /// </summary>
            public override bool Equals(object obj)
            {
                return GetHashCode() == obj.GetHashCode();
            }
        }

        /// <summary>
        /// Dev keys store the device ID to connect to. Nav and Ptz keys store their action string
        /// as Name, which OnKeyPressed matches against Actions.
        /// </summary>
        private class KeyDevice
        {
            public enum KType
            {
                Sys,
                Ptz,
                Dev,
                Nav
            }

            public struct Actions
            {
                public const string NEXT        = "Next";
                public const string PREV        = "Prev";
                public const string EXIT        = "Exit";

                public const string IRISIN      = "IrisIn";
                public const string IRISOUT     = "IrisOut";
                public const string FOCUSIN     = "Focus>";
                public const string FOCUSOUT    = "<Focus";
            }

            private string  m_id;
            private string  m_name;
            private KType   m_type;

            public string   PtzDeviceID { get { return m_id;    } }
            public string   Name    { get { return m_name;      } }
            public KType    KeyType { get { return m_type;      } }

            public KeyDevice(KType type, string name)
            {
                m_id   = Guid.NewGuid().ToString();
                m_name = name;
                m_type = type;
            }

            public KeyDevice(RCDevice dev)
            {
                m_id   = dev.DeviceID;
                m_name = dev.Name;
                m_type = KType.Dev;

                if (m_name.Length > 13)
                    m_name = m_name.Substring(0, 13);
            }
        }
        /// <summary>
        /// DISCONECT and CONNECTING make a tick do nothing, and RECONNECT runs Reconnect. FLUSHING
        /// and CONNECTED both poll; they differ only in that the first ALL_STOP reply moves
        /// FLUSHING to CONNECTED.
        /// </summary>
        private enum CommState
        {
            DISCONECT,
            RECONNECT,
            CONNECTING,
            FLUSHING,
            CONNECTED
        };
        #endregion

        /// <summary>
        /// Taken by each timer tick, so the state steps and serial traffic of two ticks never
        /// interleave.
        /// </summary>
        private SafeLock            m_lock      = new SafeLock();

        private byte                m_addr;
        private SerialPort          m_serial;
        private Timer               m_pollTimer;

        /// <summary>
        /// Device labels occupy screens 5 up to m_maxScreen, and screen 1 holds the control keys.
        /// m_curScreen records the last screen selected, so Next and Prev can step from it.
        /// </summary>
        private byte                m_curScreen = 5;
        private byte                m_maxScreen = 5;
        private byte                m_minScreen = 5;

        private CommState           m_state;
        private Dictionary<Key,KeyDevice>   m_keys;

        private const double        POLL_TIMER_INTERVAL = 200;
        private const int           RECEIVE_TIMEOUT = 100; 		// msecs

        public FennezoKeyboard(RCServerClient client, RCDevice device, 
                                int address,RCDevice[] ptzUnits) : base(client, device, ptzUnits)
        {
            // Convert.ToByte throws for addresses outside 0 to 255; the sum is then cast back to a
            // byte.
            m_addr          = (byte)(KEY_BASE_ADDR + Convert.ToByte(address));
            m_keys          = new Dictionary<Key, KeyDevice>();

            GenerateKeys();

			string portName = GetStringParam("PelviVel.Devices.Param.SerialPort.String");
			if(portName == null)
				portName = "COM1";

			int baud = 9600; // Default.
			RCParam serialBaudParam = GetParam("PelviVel.Devices.Param.SerialBaud.Integer");
			if (serialBaudParam != null) {
				baud = serialBaudParam.AsInt32;
			}

			m_serial = new SerialPort(portName, baud);
            // A read that gets no byte within 100 ms throws TimeoutException, which the tick's
            // catch turns into RECONNECT.
            m_serial.ReadTimeout    = RECEIVE_TIMEOUT;
            m_serial.ErrorReceived  += OnErrorRecieved;           
            m_serial.Open();

            m_pollTimer             = new Timer(POLL_TIMER_INTERVAL);
            m_pollTimer.Elapsed     += OnPollTimer;
            // The timer is one-shot and each tick restarts it in finally, so ticks never overlap
            // and each starts 200 ms after the previous one ended.
            m_pollTimer.AutoReset   = false;
            m_pollTimer.Start();

            m_state                 = CommState.RECONNECT;

        }

        protected override void InternalDispose()
        {
            if (m_serial != null)
            {
                m_serial.Close();
                m_serial.Dispose();
                m_serial = null;
            }
            if (m_pollTimer != null)
            {
                m_pollTimer.Close();
                m_pollTimer.Dispose();
                m_pollTimer = null;
            }

            base.InternalDispose();
        }

        /// <summary>
        /// Any exception from polling, decoding or writing is logged and forces RECONNECT, and the
        /// timer is restarted whatever happened.
        /// </summary>
        private void OnPollTimer(object sender, ElapsedEventArgs e)
        {
            using(m_lock.Enter())
            {
                try
                {
                    switch (m_state)
                    {
                        case CommState.FLUSHING:
                            PollKeyboard();
                            break;
                        case CommState.RECONNECT:
                            Reconnect();
                            break;
                        case CommState.CONNECTED:
                            PollKeyboard();
                            break;
                        case CommState.DISCONECT:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    LOG.ERROR(true, "Exception catch in timer : {0}", ex);
                    m_state = CommState.RECONNECT;
                }
                finally
                {
                    m_pollTimer.Start();
                }
            }
        }

        #region Kbd stuff
        private void AddKey(int srnNum, int keyNum, RCDevice dev)
        {
            Key key = new Key(srnNum, keyNum);
            m_keys.Add(key, new KeyDevice(dev));
        }

        private void AddKey(int srnNum, int keyNum, KeyDevice.KType type, string action)
        {
            Key key = new Key(srnNum, keyNum);
            m_keys.Add(key, new KeyDevice(type, action));
        }

        /// <summary>
        /// Puts six devices per screen from screen 5 on keys 1 to 6, opening the next screen when a
        /// seventh key would be needed, up to screen 7. That makes at most 18 device keys; further
        /// devices are dropped. With 8 devices, six go on screen 5 and two on screen 6 keys 1 and
        /// 2, m_maxScreen becomes 6, and screens 5 and 6 each get Prev on key 7 and Next on key 8.
        /// With six or fewer devices no Prev or Next keys are added.
        /// </summary>
        private void GenerateKeys()
        {
            byte scrnFirst = m_minScreen;
            byte scrnLast  = m_minScreen;

            byte keyNum    = 1; 
            bool needCtrl  = false;

            RCDevice[] ptzDevices = GetPTZDevices();
            foreach (RCDevice dev in ptzDevices)
            {
                if (keyNum == 7)
                {
                    needCtrl = true;

                    keyNum = 1;
                    if (scrnLast == 7) // max seen, no need to create next
                        break;
                    scrnLast++;
                }

                AddKey(scrnLast, keyNum++, dev);
            }

            m_maxScreen = scrnLast;

            if (needCtrl)
            {
                // no more devices but we have more screens
                for (; scrnFirst <= m_maxScreen; scrnFirst++)
                {
                    AddKey(scrnFirst, 7, KeyDevice.KType.Nav, KeyDevice.Actions.PREV);
                    AddKey(scrnFirst, 8, KeyDevice.KType.Nav, KeyDevice.Actions.NEXT);
                }
            }


            // focus in
            AddKey(01, 3,  KeyDevice.KType.Ptz, KeyDevice.Actions.FOCUSIN);
            // focus out
            AddKey(01, 4,  KeyDevice.KType.Ptz, KeyDevice.Actions.FOCUSOUT);

            // Exit
            AddKey(01, 12, KeyDevice.KType.Nav, KeyDevice.Actions.EXIT);
            
         
        }
        #endregion

        #region Keyboard control

        /// <summary>
        /// Sets CONNECTING while it polls once, writes the labels and shows the device screen. It
        /// ends in FLUSHING, so CONNECTED waits for the keypad's ALL_STOP reply. Any failure sets
        /// RECONNECT for the next tick.
        /// </summary>
        private void Reconnect()
        {
            try
            {
                if (m_state == CommState.CONNECTING)
                    return; // should never hit this

                m_state = CommState.CONNECTING;

                PollKeyboard();
                ProgramKeyboard();
                SelectDevices();

                m_state = CommState.FLUSHING; //wait till get right ack
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Exception while reconnecting. Starting again! : {0}", e);
                m_state = CommState.RECONNECT;
            }
        }

        /// <summary>
        /// Switches to each key's own screen before writing its label, in dictionary order, and
        /// skips Sys keys.
        /// </summary>
        private void ProgramKeyboard()
        {
            foreach (KeyValuePair<Key, KeyDevice> keyVal in m_keys)
            {
                if(keyVal.Value.KeyType != KeyDevice.KType.Sys)
                {
                    SelectScreen(keyVal.Key.ScreenAsByte);
                    ProgramKey(keyVal.Key, keyVal.Value.Name);
                }
            }
        }

        private void ProgramKey(Key key, string text)
        {
            // 13 char max for string
            if (text.Length > 13)
                text = text.Substring(0, 13);

            // The frame is the base address, 0x54, 0x01, the key number, the screen, the ASCII
            // label and a 0x00 terminator. Non-ASCII characters are encoded as '?', and
            // SendDataWithCheck appends the checksum byte.
            List<byte> data = new List<byte>(new byte[] { KEY_BASE_ADDR, 0x54, 0x01, key.KeyAsByte, key.ScreenAsByte });
            data.AddRange(System.Text.Encoding.ASCII.GetBytes(text));
            data.Add(0x00);

            SendDataWithCheck(data.ToArray());
        }

        /// <summary>
        /// m_curScreen is updated even when the port is closed and nothing was sent.
        /// </summary>
        private void SelectScreen(byte screen)
        {
            SendDataWithCheck(new byte[] { KEY_BASE_ADDR, 0x4D, 0x01, screen });

            m_curScreen = screen;
        }

        private void SelectDevices()
        {
            SelectScreen(m_minScreen);
        }

        private void SelectControls()
        {
            SelectScreen(1);
        }

        /// <summary>
        /// Steps forward and wraps to m_minScreen: with screens 5 and 6 and current screen 6, 7 is
        /// past 6, so screen 5 is selected.
        /// </summary>
        private void SelectNextScrn()
        {
            byte next = (byte)(m_curScreen + 1);
            if (next > m_maxScreen)
                next = m_minScreen;

            SelectScreen(next);
        }

        /// <summary>
        /// Steps back and wraps to m_maxScreen: with screens 5 and 6 and current screen 5, 4 is
        /// below 5, so screen 6 is selected.
        /// </summary>
        private void SelectPrevScrn()
        {
            byte next = (byte)(m_curScreen - 1);
            if (next < m_minScreen)
                next = m_maxScreen;

            SelectScreen(next);
        }

        private void PollKeyboard()
        {
            // The poll is the address sent twice with no checksum. ReadMessage then reads and
            // dispatches one reply and discards what is left.
            SendData(new byte[] {m_addr, m_addr}); // addr to hi port, addr to lo port
            ReadMessage();
        }
        #endregion

        #region Serial Port Stuff
        private void OnErrorRecieved(object sender, SerialErrorReceivedEventArgs e)
        {
            LOG.ERROR(true, "Keyboard serial error. Entering Reconnect!");
            m_state = CommState.RECONNECT;
        }

        /// <summary>
        /// Advances offset past each read until count bytes have arrived, and any single Read may
        /// time out and throw. If the port closes, the loop stops early and leaves offset short.
        /// </summary>
        private void ReadData(byte[] buf, ref int offset, int count)
        {
            int end = offset + count;
            while (m_serial.IsOpen && offset < end)
                offset += m_serial.Read(buf, offset, end - offset);
        }

        /// <summary>
        /// Drops all buffered input, so leftover or unparsed bytes are not taken as the start of
        /// the next reply.
        /// </summary>
        private void PurgeData()
        {
            if(m_serial.IsOpen)
                m_serial.ReadExisting();
        }

        /// <summary>
        /// Sums the bytes before the last one, wrapping at 256, keeps the low 7 bits and compares
        /// the result with the last byte. A mismatch logs and sets RECONNECT but does not throw.
        /// </summary>
        private void Checksum(byte[] buf, int offset, int count)
        {
            byte runningSum = 0;

            int end = offset + count - 1;
            for (int i = offset; i < end; i++)
                runningSum += buf[i];

            runningSum &= 0x7F;
            if (runningSum != buf[end])
            {
                LOG.ERROR(true, "Keyboard checksum error. Entering Reconnect!");
                m_state = CommState.RECONNECT;
            }
        }

        /// <summary>
        /// First reads a two-byte header of address and code. In the code, bit 0x40 marks a release
        /// and is cleared, so 0x45 becomes code 0x05 released, while 0x7F is kept whole. The code
        /// decides how many more bytes follow, the last being the checksum: two for SW_VER, DIL_SW
        /// and PROG_KEY, one for NO_CHANGE and ALL_STOP, and four for PTZ_CHANGE, which fills the
        /// 6-byte buffer. For other addresses or codes nothing more is read.
        /// </summary>
        private void ReadMessage()
        {
            byte[]  buf = new byte[6];
            int     offset = 0;

            while (offset < 2)
                ReadData(buf, ref offset, 2 - offset);

             if (buf[0] == m_addr)
            {
                byte rawCode    = buf[1];
                bool isReleased = false;
                if (rawCode != 0x7F)
                {
                    isReleased  = ((rawCode & 0x40) == 0x40);
                    rawCode     = (byte)(rawCode & 0xBF);
                }

                // Enum.ToObject accepts any value, so a code with no KeyCode member falls through
                // the switch with no further reads.
                KeyCode cmd = (KeyCode)Enum.ToObject(typeof(KeyCode), rawCode);
                switch (cmd)
                {
                    case KeyCode.SW_VER:
                        // The follow-up reads wait for every requested byte, so the checksum
                        // runs over the whole message.
                        ReadData(buf, ref offset, 2);
                        Checksum(buf, 0, offset);
                        break;
                    case KeyCode.DIL_SW:
                        ReadData(buf, ref offset, 2);
                        Checksum(buf, 0, offset);
                        break;
                    case KeyCode.PROG_KEY:
                        ReadData(buf, ref offset, 2);
                        Checksum(buf, 0, offset);

                        // The screen is in the upper bits and the key in the low three, so 0x2B
                        // gives screen 5, key 3.
                        int screen  = buf[2] >> 3;
                        int key     = buf[2] & 0x07;
                        // Key takes (screen, key).
                        OnKeyPressed(new Key(screen, key), isReleased);
                        break;
                    case KeyCode.NO_CHANGE:
                        ReadData(buf, ref offset, 1);
                        Checksum(buf, 0, offset);
                        break;
                    case KeyCode.ALL_STOP:
                        ReadData(buf, ref offset, 1);
                        Checksum(buf, 0, offset);
                        SendClearAll();
                        break;
                    case KeyCode.PTZ_CHANGE:
                        ReadData(buf, ref offset, 4);
                        Checksum(buf, 0, offset);
                        OnProcessPTZ(buf);
                        break;
                }
            }

            PurgeData();
      }

        /// <summary>
        /// Byte 2 holds the direction bits and byte 3 the pan speed in its low nibble. Byte 4 holds
        /// the tilt speed in its low nibble and the zoom speed in bits 4 to 6. Speeds are
        /// multiplied by 10, with pan left, tilt down and zoom out negative, so pan and tilt run
        /// from -150 to 150 and zoom from -70 to 70. For example, bytes 0x09, 0x05, 0x23 give pan
        /// 50, tilt 30 and zoom 0, because no zoom bit is set.
        /// </summary>
        private void OnProcessPTZ(byte[] message)
        {
           

            bool zoomIn   = ((message[2] & 0x10) == 0x10); // Bit 4
            bool zoomOut  = ((message[2] & 0x20) == 0x20); // Bit 5
            bool tiltUp   = ((message[2] & 0x08) == 0x08); // Bit 3
            bool tiltDown = ((message[2] & 0x04) == 0x04); // Bit 2

            bool panLeft  = ((message[2] & 0x02) == 0x02); // Bit 1
            bool panRight = ((message[2] & 0x01) == 0x01); // Bit 0

            int  panSpeed = message[3] & 0x0F; // lower nibble
            int  tiltSpeed= message[4] & 0x0F; // lower nibble
            int  zoomSpeed= (message[4] & 0x70) >> 4; // nibble without MSB

            double panSpd = 0;
            if (panLeft)
                panSpd = panSpeed * -10;
            else if (panRight)
                panSpd = panSpeed * 10;

            double tiltSpd = 0;
            if (tiltUp)
                tiltSpd = tiltSpeed * 10;
            else if (tiltDown)
                tiltSpd = tiltSpeed * -10;

            double zoomSpd = 0;
            if (zoomIn)
                zoomSpd = zoomSpeed * 10;
            else if (zoomOut)
                zoomSpd = zoomSpeed * -10;

            PtzControl.SyncControlPtz(panSpd, tiltSpd, zoomSpd);            
        }

        /// <summary>
        /// This is the only place where the state moves from FLUSHING to CONNECTED.
        /// </summary>
        private void SendClearAll()
        {
            if (m_state == CommState.FLUSHING)          // Should go to connected on first ALL_STOP received
                m_state = CommState.CONNECTED;          // which SHOULD be an ACK to 7F,7F when re selecting screen 5
                                                        // This will continue to call stop, but who cares!
            PtzControl.SyncControlPtz(0, 0, 0);
        }
 
        /// <summary>
        /// Unmapped keys and key releases do nothing, and Ptz keys are ignored even when pressed. A
        /// device key connects PtzControl to that device and switches to the control screen, and
        /// Nav keys are told apart by their Name.
        /// </summary>
        private void OnKeyPressed(Key key, bool released)
        {
            if (m_keys.ContainsKey(key))
            {
                KeyDevice keyDev = m_keys[key];
                switch(keyDev.KeyType)
                {
                    case KeyDevice.KType.Ptz:
                        // hacky way ignore button release as we detect
                        // the stop on the 0x58 - it's a pain in the ass coz it 
                        // also describes all stop but we can make it work.
                        // the stop from 0x58 ought to come through on the 7F response
                        break;
                    case KeyDevice.KType.Dev:
                        if (!released)
                        {
                            PtzControl.SyncConnect(keyDev.PtzDeviceID);
                            SelectControls();
                        }
                        break;
                    case KeyDevice.KType.Nav:
                        if (!released)
                        {
                            switch(keyDev.Name)
                            {
                                case KeyDevice.Actions.NEXT:
                                    SelectNextScrn();
                                    break;
                                case KeyDevice.Actions.PREV:
                                    SelectPrevScrn();
                                    break;
                                case KeyDevice.Actions.EXIT:
                                {
                                    // Stop any zoom/focus control if selecting new screen.
                                    if (PtzControl.IsConnected)
                                        PtzControl.SyncDisconnect();

                                    SelectDevices();
                                    break;
                                }
                            }
                        }
                        break;
                }
            }
        }

        private void ProcessKey(int screen, int key, bool released)
        {
            bool scrnChange = true;
            switch(screen)
            {
                case 01:
                    switch(key)
                    {
                        case 12:
                            if (!released)
                                SelectScreen(5);
                            break;
                    }
                    scrnChange = false;
                    break;
                case 05:
                    // MAIN SCREEN WITH DEVICES
                    break;
                case 06:
                case 07:
                    // PTZ SCREENS
                    break;
                default:
                    scrnChange = false;
                    break;
            }

            if (scrnChange)
                SelectScreen(01);
        }

        private void SendData(byte[] data)
        {
            if (m_serial.IsOpen)
                m_serial.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Sums all data bytes, wrapping at 256, and sends the low 7 bits as one extra byte. For
        /// screen 5, the bytes A0 4D 01 05 sum to 0xF3, so 0x73 is sent.
        /// </summary>
        private void SendDataWithCheck(byte[] data)
        {
            if (m_serial.IsOpen)
            {
                byte runningSum = 0;
                foreach (byte b in data)
                    runningSum += b;

                byte[] checksum;
                runningSum &= 0x7F;
                checksum = new byte[] {runningSum}; // init on 1 line and add runningsum

                m_serial.Write(data,     0, data.Length);
                m_serial.Write(checksum, 0, checksum.Length);
            }
        }
        #endregion
    }
}
