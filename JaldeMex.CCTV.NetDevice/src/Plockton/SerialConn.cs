/*
 * Wraps a System.IO.Ports serial port as a BaseConn connection, using the connection name as the
 * port name. Line settings default to 9600 baud, 8 data bits, no parity, one stop bit and no
 * handshake, and can be changed through the properties until SubStartReceive builds and opens the
 * port from them. Received characters are re-encoded as UTF-8 and queued to the base class, either
 * from the port's DataReceived event or, under Mono, from a background polling thread. The port is
 * closed when ReceiveComplete fires or on Dispose, and Send writes straight to the open port.
 */
namespace JaldeMex.CCTV.NetDevice.Plockton
{
	using System.Text;
	using System;
	using global::Galvoza.Core.DataConn;
	using System.IO.Ports;

    public class SerialConn : BaseConn
    {

        #region Serial Conn Connection Exception
        /// <summary>
        /// Raised when the port cannot be built, opened or written to; InitializePort and
        /// SubStartReceive keep the underlying exception as InnerException.
        /// </summary>
        [Serializable]
        public class ConnectionException : Exception
        {
            public ConnectionException() { }

            public ConnectionException(string message)
                : base(message)
            { }

            public ConnectionException(string message, Exception inner)
                : base(message, inner)
            { }

            protected ConnectionException(
              System.Runtime.Serialization.SerializationInfo info,
              System.Runtime.Serialization.StreamingContext context)
                : base(info, context) { }
        }
        #endregion
        #region private Members

        private const int DEFAULT_BAUD_RATE = 9600;
        private const Parity DEFAULT_PARITY = Parity.None;
        private const int DEFAULT_DATA_BITS = 8;
        private const StopBits DEFAULT_STOP_BITS = StopBits.One;
        private const Handshake DEFAULT_HANDSHAKE = Handshake.None;

        /// <summary>
        /// Null until SubStartReceive runs InitializePort, and replaced by a new SerialPort on each
        /// start; Send and Dispose check for null before using it.
        /// </summary>
        SerialPort m_port;

        /// <summary>
        /// These settings are read only when InitializePort builds the port, so changing them after
        /// the port is open has no effect until the next start.
        /// </summary>
        private int m_baudRate;
        private Parity m_parity;
        private int m_dataBits;
        private StopBits m_stopBits;
        private Handshake m_handshake;
        #endregion

        #region Public Properties
        public int BaudRate
        {
            get { return m_baudRate; }
            set { m_baudRate = value; }
        }

        public Parity Parity
        {
            get { return m_parity; }
            set { m_parity = value; }
        }

        public int DataBits
        {
            get { return m_dataBits; }
            set { m_dataBits = value; }
        }

        public StopBits StopBits
        {
            get { return m_stopBits; }
            set { m_stopBits = value; }
        }

        public Handshake Handshake
        {
            get { return m_handshake; }
            set { m_handshake = value; }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// The name given here is later passed to SerialPort as its port name.
        /// </summary>
        public SerialConn(string connName)
            : base(connName)
        {
            BaudRate = DEFAULT_BAUD_RATE;
            Parity = DEFAULT_PARITY;
            DataBits = DEFAULT_DATA_BITS;
            StopBits = DEFAULT_STOP_BITS;
            Handshake = DEFAULT_HANDSHAKE;
        }
        #endregion

        #region SerialConn internal functions

        /// <summary>
        /// Builds the port without opening it and wires both handlers; any failure is logged and
        /// rethrown as ConnectionException, with IOException given a could-not-be-found message.
        /// </summary>
        private void InitializePort()
        {
            try
            {
                m_port = new SerialPort(this.ConnectionName, BaudRate, Parity, DataBits, StopBits);
                m_port.Handshake = Handshake;
                m_port.DataReceived += new SerialDataReceivedEventHandler(m_port_DataReceived);
                ReceiveComplete += new EventHandler(SerialConn_ReceiveComplete);
            }
            catch (System.IO.IOException ie)
            {
                LOG.ERROR(true, "{0}: Could not be found or opened.", ConnectionName);

                throw new ConnectionException(
                    string.Format("{0}: Could not be found or opened.", ConnectionName),
                    ie);
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Unexpected exception while initializing Serial Port: {0}: {1}", ConnectionName, e.ToString());
                throw new ConnectionException(
                    string.Format("Unexpected exception while initializing Serial Port: {0}", ConnectionName),
                    e);
            }
        }

        /// <summary>
        /// Closes the port once the base connection reports receiving is complete; a failure to
        /// close is logged and swallowed so the event does not throw.
        /// </summary>
        private void SerialConn_ReceiveComplete(object sender, EventArgs e)
        {
            try
            {
                m_port.Close();
            }
            catch (Exception ex)
            {
                LOG.ERROR(true, "Unexpected exception while closing Serial Port: {0}: {1}", ConnectionName, ex.ToString());
            }
        }

        /// <summary>
        /// Reads whatever characters are buffered and queues them as UTF-8 bytes with the port as
        /// source. The event arguments are not used, which lets PollPort pass null. Errors are
        /// logged rather than thrown, since this runs on the port's event thread or on the polling
        /// thread.
        /// </summary>
        private void m_port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string data;
                byte[] buffer;

                data = m_port.ReadExisting();
                buffer = UTF8Encoding.UTF8.GetBytes(data);
                QueueData(buffer, buffer.Length, m_port);
            }
            catch(Exception ex)
            {
                LOG.ERROR(true, "Exception when receiving data on port: {0}: {1}", ConnectionName, ex.ToString());
            }
        }

        /// <summary>
        /// Hands what the port holds to the DataReceived handler until the port is closed.
        /// </summary>
        private void PollPort(object port)
        {
            SerialPort serialPort = (SerialPort)port;
            try
            {
                while (serialPort.IsOpen)
                {
                    // Sleeps 20 ms between empty checks so the loop does not spin; the loop ends
                    // once the port is closed, for example by ReceiveComplete or Dispose.
                    if (serialPort.BytesToRead > 0)
                        m_port_DataReceived(serialPort, null);
                    else
                        System.Threading.Thread.Sleep(20);
                }
            }
            catch (Exception)
            {
                // The port was closed or went away: polling ends with it.
            }
        }
        #endregion
        #region BaseConn Overrides

        /// <summary>
        /// Enum.Parse accepts member names such as "One" and also numeric strings matching the
        /// underlying values, so "0", "1" and "2" already succeed there. A string it rejects, such
        /// as "1.5", reaches the explicit checks, so "1.5" yields OnePointFive. Anything else, null
        /// included, ends in ArgumentException.
        /// </summary>
        public static StopBits DetermineStopBits(string stopBitString)
        {
            try
            {
                return (StopBits)Enum.Parse(typeof(StopBits), stopBitString);
            }
            catch (Exception)
            {
                if (stopBitString == "0")
                    return StopBits.None;
                if (stopBitString == "1")
                    return StopBits.One;
                if (stopBitString == "1.5")
                    return StopBits.OnePointFive;
                if (stopBitString == "2")
                    return StopBits.Two;

                throw new ArgumentException("Could not determine StopBits");
            }
        }


        /// <summary>
        /// The port must exist and be open before polling starts and before the base begins
        /// receiving. A ConnectionException from InitializePort passes through as it is; anything
        /// else, such as a failure to open, is logged and wrapped.
        /// </summary>
        protected override void SubStartReceive()
        {
            try
            {
                this.InitializePort();
                m_port.Open();
                // Mono never raises SerialPort.DataReceived, so there the port is polled instead.
                if (Type.GetType("Mono.Runtime") != null)
                    new System.Threading.Thread(PollPort) { IsBackground = true }.Start(m_port);
                base.SubStartReceive();
            }
            catch (ConnectionException ce)
            {
                throw ce;
            }
            catch (Exception e)
            {
                LOG.ERROR(true, "Unexpected exception while opening port: {0}: {1}", ConnectionName, e.ToString());
                throw new ConnectionException(
                    string.Format("Unexpected exception while opening port:{0}", ConnectionName),
                    e);
            }
        }
        /// <summary>
        /// The port is closed only on explicit disposal and only if it is open; the base is
        /// disposed afterwards in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(m_port != null && m_port.IsOpen)
                m_port.Close();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region ITransmitConnection Implementation

        /// <summary>
        /// Reports no transmit buffer because Send hands bytes directly to the port; any value
        /// assigned is discarded.
        /// </summary>
        public override int TxBufferLength
        {
            get
            {
                return 0; // No buffering, we'll stall if they write too fast
            }
            set
            {
                 // Ignore the setting, we'll stall if they write too fast
            }
        }

        /// <summary>
        /// True even before the port is opened; Send itself checks the port and throws if it is not
        /// open.
        /// </summary>
        public override bool CanSend
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Writes count bytes starting at offset synchronously; a null or closed port gives
        /// ConnectionException rather than an exception from SerialPort.
        /// </summary>
        public override void Send(byte[] buffer, int offset, int count)
        {
            if (m_port != null && m_port.IsOpen)
            {
                m_port.Write(buffer, offset, count);
            }
            else
                throw new ConnectionException("Connection Closed.");

        }
        #endregion
        

    }
}
