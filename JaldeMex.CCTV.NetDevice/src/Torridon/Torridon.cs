/*
 * Parses an alarm that arrives as one delimited string into typed fields and writes it back out.
 * The string constructor splits the text, accepts only six or eight fields, and fills Device,
 * Endpoint, Condition, Priority and Timestamp, plus Accepted when there are eight fields. It
 * copies the same values into a ParamList, which Parameters returns as an RCParam array.
 * GenerateTimestamp parses dates and times with fixed invariant-culture formats, and Deserialise
 * writes the first six fields back in the same order and formats. Any parse failure in the
 * constructor surfaces as an AlarmException.
 */
using System;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace JaldeMex.CCTV.NetDevice.Torridon
{
    /// <summary>
    /// Attribute that carries one TMsgType value; the constructor sets it and MessageType can
    /// replace it later.
    /// </summary>
    public class TMessageTypeAttribute : Attribute
    {
        private TMsgType m_messageType;
        public TMessageTypeAttribute(TMsgType msgType)
        {
            m_messageType = msgType;
        }
        public TMsgType MessageType
        {
            get { return m_messageType; }
            set { m_messageType = value; }
        }
    }

    /// <summary>
    /// Alarm class that can be constructed from a serialized string.
    /// </summary>
    public class TAlarm
    {
        [global::System.Serializable]
        public class AlarmException
                                : global::System.Exception
        {
            public AlarmException() { }
            public AlarmException(string message) : base(message) { }
            public AlarmException(string message, global::System.Exception innerException) : base(message, innerException) { }
            protected AlarmException(
            global::System.Runtime.Serialization.SerializationInfo info,
            global::System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }

        /// <summary>
        /// The parser and Deserialise both turn this byte into a char with Convert.ToChar, so
        /// changing it changes both reading and writing.
        /// </summary>
        private const byte FieldSeparator = 0x7C;
        /// <summary>
        /// The quoted '/' and ':' make these separators literal, so parsing and the ToString calls
        /// in GetDate and GetTime never swap in a culture's own separator characters.
        /// </summary>
        private const string DateFormat = "dd'/'MM'/'yy";                                 //Format of date: dd/MM/yy
        private const string TimeFormat = "HH':'mm':'ss";                               //Format on time: HH:mm:ss
        /// <summary>
        /// Date and time tokens are joined with one space before parsing, so this combined pattern
        /// must keep exactly one space between the two parts.
        /// </summary>
        private const string TimeDataFormat = DateFormat + " " + TimeFormat; //Format of timedate: dd/MM/yy HH:mm:ss

        private string m_device;
        private string m_endpoint;
        private string m_condition;

        private int m_priority;
        private DateTime m_timestamp;
        private DateTime m_accepted;

        /// <summary>
        /// Stays null after the parameterless constructor; Parameters handles that by returning an
        /// empty array.
        /// </summary>
        private ParamList m_params;

        public string Device
        {
            get { return m_device; }
            set { m_device = value; }
        }

        public string Endpoint
        {
            get { return m_endpoint; }
            set { m_endpoint = value; }
        }

        public string Condition
        {
            get { return m_condition; }
            set { m_condition = value; }
        }

        public int Priority
        {
            get { return m_priority; }
            set { m_priority = value; }
        }

        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        public DateTime Accepted
        {
            get { return m_accepted; }
            set { m_accepted = value; }
        }

        public TAlarm() { }

        /// <summary>
        /// Object is created from a serialized string
        /// </summary>
        public TAlarm(string serialised)
        {
            string[] tokens;
            // A null input throws here, before the try block, so that exception is not wrapped in
            // AlarmException.
            tokens = serialised.Split(Convert.ToChar(FieldSeparator));

            // Six fields are device, endpoint, condition, priority, date and time, and eight add
            // an accept date and time. Any other count is rejected, for example seven after a
            // stray separator inside a text field.
            if (tokens.Length != 6 && tokens.Length != 8)
            {
                throw new AlarmException(string.Format("Malformed Alarm: Invalid number of tokens in alarm: {0}", serialised));
            }
            else
            {
                try
                {
                    Device = tokens[0];
                    Endpoint = tokens[1];
                    Condition = tokens[2];
                    // A non-numeric priority makes Int32.Parse throw, and the catch below wraps
                    // that exception.
                    Priority = Int32.Parse(tokens[3]);
                    Timestamp = GenerateTimestamp(tokens[4], tokens[5]);      //The timestmp
                    // Each key is the field name followed by a type suffix. The Accepted entry is
                    // added only for eight-field input.
                    m_params = new ParamList();
                    m_params.Add("Device.String", this.Device);
                    m_params.Add("Endpoint.String", this.Endpoint);
                    m_params.Add("Condition.String", this.Condition);
                    m_params.Add("Priority.Integer", this.Priority);
                    m_params.Add("Timestamp.DateTime", this.Timestamp);

                    if (tokens.Length == 8) //There is also an accept time
                    {
                        Accepted = GenerateTimestamp(tokens[6], tokens[7]);
                        m_params.Add("Accepted.DateTime", this.Accepted);
                    }
                }
                catch (Exception e)
                {
                    // Failures from GenerateTimestamp are already AlarmExceptions, so they become
                    // the inner exception of this one.
                    throw new AlarmException(string.Format("Exception while generating alarm from serialised string: {0}", serialised), e);
                }
            }
        }

        public bool IsAccepted
        {
            get
            {
                return true;
            }
        }

        ////
        //// Parameters
        ///
        /// <summary>
        /// Express the alarm as a parameter array.
        /// </summary>
        ///
        public RCParam[] Parameters
        {
            get
            {
                RCParam[] paramArray = null;

                if ( m_params != null )
                {
                    paramArray = m_params.ToArray();
                }
                else
                {
                    paramArray = new RCParam[ 0 ];
                }

                return paramArray;
            } // get Parameters
        } // Parameters
      
        ////
        //// Deserialise
        ///
        /// <summary>
        /// Serialise the alarm date to string.
        /// </summary>
        ///
        public string Deserialise()
        {
            // Writes only the first six fields, in the constructor's order, so the output parses
            // back through the six-token path and Accepted is not carried.
            StringBuilder serialised = new StringBuilder();
            serialised.Append(this.Device);
            serialised.Append(Convert.ToChar(FieldSeparator));
            serialised.Append(this.Endpoint);
            serialised.Append(Convert.ToChar(FieldSeparator));
            serialised.Append(this.Condition);
            serialised.Append(Convert.ToChar(FieldSeparator));
            serialised.Append(this.Priority.ToString());
            serialised.Append(Convert.ToChar(FieldSeparator));
            serialised.Append(this.GetDate());
            serialised.Append(Convert.ToChar(FieldSeparator));
            serialised.Append(this.GetTime());
            return serialised.ToString();
        }

        private string GetDate()
        {
            return this.Timestamp.ToString(DateFormat);
        }

        private string GetTime()
        {
            return this.Timestamp.ToString(TimeFormat);
        }

        /// <summary>
        /// Generate a timestamp from seperate date and time parts previously ccontained in this string
        /// </summary>
        /// <param name="date"></param>Date part of string
        /// <param name="time"></param>Time part of string
        /// <returns></returns>A DateTime containing the timestamp contained in the string
        private static DateTime GenerateTimestamp(string date, string time)
        {
            try
            {
                string tsDateTime = date + ' ' + time;      //combine date and time to make full time date string.
                // ParseExact requires a two-digit day, month and year and a two-digit 24-hour
                // time, in exactly the dd/MM/yy HH:mm:ss shape.
                return DateTime.ParseExact(tsDateTime, TimeDataFormat, global::System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                // The parse exception is not attached as an inner exception, so callers see only
                // this message.
                throw new AlarmException("Exception Invalid Date and Time format.");
            }
        }
    }
}
