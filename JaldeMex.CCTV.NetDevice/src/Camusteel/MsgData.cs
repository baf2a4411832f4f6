/*
 * Parses and builds the framed, hex-text Camusteel data messages. Deserialise checks the checksum,
 * splits the frame into named fields with a regex, and picks a type name from the task and
 * messageType fields. That lookup uses a static map that MsgFactory fills. Serialise writes the
 * fields back in fieldNames order between the start and end delimiters and recomputes the checksum
 * rather than using a stored one. GetWatchDogAck copies a received watchdog's fields into a reply
 * with a different task.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using JaldeMex.CCTV;
using System.IO.Ports;

namespace JaldeMex.CCTV.NetDevice.Camusteel
{
	using JaldeMex.CCTV.NetDevice.Coulags;

	[CamusteelMsgAttribute("TRANSPARENT")]
	[CamusteelMsgAttribute("WATCHDOG_ACK")]
	[CamusteelMsgAttribute("WATCHDOG")]
	[CamusteelMsgAttribute("ALIVE")]
	[CamusteelMsgAttribute("SYNCHRONIZATION")]
	[CamusteelMsgAttribute("DATA")]
	public class MsgData : MsgBase
	{
		#region Static Members

		/// <summary>
		/// Maps "task,messageType" keys, or shortened keys with one type digit or none, to type
		/// names. Until InitializeTypeMap runs it is empty, and every message then qualifies as
		/// DATA.
		/// </summary>
		private static Dictionary<string, string> sm_typeMap = new Dictionary<string, string>(); 
		/// <summary>
		/// This order is both the wire order used by Serialise and the set of regex groups that
		/// ParseMessage reads.
		/// </summary>
		private static string[] fieldNames = new string[] {
				"system",
				"task",
				"initiator",
				"param1",
				"param2",
				"messageType",
				"data",
				"checksum"};

		/// <summary>
		/// Widths in hex digits: system, task, initiator, messageType and checksum take 2 each, and
		/// param1 and param2 take 4. Data takes 0 to 241, and its named group always succeeds on a
		/// match, possibly with an empty value.
		/// </summary>
		private const string REGEX_MESSAGE = "(\\x02)(?<system>[0-9a-fA-F]{2})(?<task>[0-9a-fA-F]{2})(?<initiator>[0-9a-fA-F]{2})(?<param1>[0-9a-fA-F]{4})(?<param2>[0-9a-fA-F]{4})(?<messageType>[0-9a-fA-F]{2})(?<data>([0-9a-fA-F][0-9a-fA-F]{0,240})?)(?<checksum>[0-9a-fA-F]{2})(\\x03)";
		private const char DELIMITER_SOM = '\x02';
		private const char DELIMITER_EOM = '\x03';
		private const int CHECKSUM_LENGTH = 2;
		private const string TASK_WATCHDOG = "42"; //In HEX
		private const string TASK_WATCHDOG_ACK = "40"; //In HEX

		public static void InitializeTypeMap()
		{
			// Repeated calls, such as one per MsgFactory, add nothing; without this guard, Add
			// would throw on the existing keys.
			if (sm_typeMap.Count == 0)
			{
				sm_typeMap.Add("40,A2", "ALIVE");
				sm_typeMap.Add("42,A4", "WATCHDOG");
				sm_typeMap.Add("40,A4", "WATCHDOG_ACK");
				sm_typeMap.Add("40,50", "SYNCHRONIZATION");
				sm_typeMap.Add("40,52", "SYNCHRONIZATION");
				sm_typeMap.Add("40,51", "SYNCHRONIZATION");
				sm_typeMap.Add("40,58", "SYNCHRONIZATION");
				sm_typeMap.Add("42,12", "SYNCHRONIZATION");
				sm_typeMap.Add("42,15", "SYNCHRONIZATION");
				sm_typeMap.Add("5B,2", "SYNCHRONIZATION");
				sm_typeMap.Add("5B,31", "SYNCHRONIZATION");
				sm_typeMap.Add("5B,30", "SYNCHRONIZATION");
				sm_typeMap.Add("5B,40", "SYNCHRONIZATION");
				sm_typeMap.Add("5B,41", "SYNCHRONIZATION");
				sm_typeMap.Add("4A,", "SYNCHRONIZATION");
				sm_typeMap.Add("6A,AB", "SYNCHRONIZATION");
			} 
		}

		/// <summary>
		/// Tries the full key, then the task with only the first type digit, then the task alone.
		/// Example: task 5B with type 2F misses "5B,2F" but hits "5B,2", giving SYNCHRONIZATION;
		/// task 4A with any type hits "4A,". Keys compare case-sensitively, so lowercase digits
		/// miss.
		/// </summary>
		private static string QualifyMsgType(string task, string type)
		{
			if (sm_typeMap.ContainsKey(task + ',' + type))
			{
				return sm_typeMap[task + ',' + type];
			}
			else if (sm_typeMap.ContainsKey(task + ',' + type[0]))
			{
				return sm_typeMap[task + ',' + type[0]];
			}
			else if (sm_typeMap.ContainsKey(task + ','))
			{
				return sm_typeMap[task + ','];
			}
			else 
			{
				return "DATA";
			}
		}
		
		/// <summary>
		/// The checksum is checked before matching. If the regex then fails to match, the
		/// dictionary comes back empty and Deserialise fails on the missing task key.
		/// </summary>
		private static Dictionary<string, string> ParseMessage(string message)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			
			if(IsChecksumValid(message))
			{
				Regex exp = new Regex(REGEX_MESSAGE, RegexOptions.Compiled);
				Match result = exp.Match(message);
		
				foreach(string name in fieldNames)
				{
					if(result.Groups[name].Success)
						fields.Add(name, result.Groups[name].Value);
				}
			}
			else
			{
				throw new SerialMsgBase.MessageException("Invalid Checksum.");
			}
			
			return fields;
		}

		/// <summary>
		/// Sums the bytes in a uint and keeps the low byte of 0xFF minus the sum, which gives (0xFF
		/// - sum) mod 256 as two uppercase hex digits. Example: body text "AB" gives 0x41 + 0x42 =
		/// 0x83, then 0xFF - 0x83 = 0x7C, returned as "7C".
		/// </summary>
		private static string CalculateCheckSum(byte[] buffer)
        {
			uint sum = 0;

			foreach(byte b in buffer)
			 	sum += b;

			uint checksum = 0xff-sum;
			byte[] check = {(byte)(checksum & 0xff)};

			return BitConverter.ToString(check);
        }
		
		private static bool IsChecksumValid(string message)
		{
			ASCIIEncoding encoder = new ASCIIEncoding();

			// Assumes the last character is the end delimiter, so the checksum is the two
			// characters before it. Input shorter than three characters makes Substring throw.
			int checksumindex = message.Length - 1 - CHECKSUM_LENGTH;

			string messageChecksum = message.Substring(checksumindex, CHECKSUM_LENGTH);

			// Strips every leading start delimiter and every trailing end delimiter, then cuts off
			// the checksum. Only the fields' hex text is summed, as ASCII characters rather than
			// decoded bytes.
			string CleanMessage = message.TrimStart(DELIMITER_SOM).TrimEnd(DELIMITER_EOM);

			byte[] body = encoder.GetBytes(CleanMessage.Substring(0, CleanMessage.Length - CHECKSUM_LENGTH));

			// The comparison is exact, so the received checksum must be in the uppercase form that
			// BitConverter produces.
			if(messageChecksum == CalculateCheckSum(body))
				return true;
			else
                return false;
		}

		/// <summary>
		/// Receives the partial frame, which starts with the start delimiter and has no checksum
		/// yet. Trimming makes it sum the same characters that IsChecksumValid sums.
		/// </summary>
		private static string GenerateChecksum(string message)
		{
			ASCIIEncoding encoder = new ASCIIEncoding();
			byte[] messageBytes = encoder.GetBytes(message.TrimStart(DELIMITER_SOM).TrimEnd(DELIMITER_EOM));

			return CalculateCheckSum(messageBytes);
		}

		#endregion Static Members


		/// <summary>
		/// Maps field name to hex text; Deserialise replaces the whole dictionary.
		/// </summary>
		private Dictionary<string, string> m_fields;
		
		public MsgData(string msgType) : base(msgType)
		{
			m_fields = new Dictionary<string, string>();
		}
		
		/// <summary>
		/// Each entry must be name=value. A value containing '=' splits into more parts and is
		/// dropped with a warning, and a repeated name makes Add throw.
		/// </summary>
		public MsgData(string msgType, string[] fields) : this(msgType)
		{
			foreach(string f in fields)
			{
				string[] parts = f.Split('=');
					
				if(parts.Length == 2)
					m_fields.Add(parts[0], parts[1]);
				else
					LOG.WARN(false, "Discarding malformed field");
			}
		}

		public Alarm Alarm
		{
			// Serialises on every read, so it throws MessageException when required fields are
			// missing.
			get { return new Alarm(Serialise()); }
		}

		public Indication Indication
		{
			get { return new Indication(this.m_msgType); }
		}

		public Action Action
		{
			get { return new Action(this.m_msgType); }
		}

		/// <summary>
		/// Provide Message with TASK=40
		/// </summary>
		/// <returns>Return the TASK=40 watchdog ack</returns>
		public MsgBase GetWatchDogAck()
		{
			// Copies every field and replaces only task. A copied checksum does no harm because
			// Serialise always recomputes it.
			if (this.MsgType == "WATCHDOG")
			{
				MsgData ackMsg = new MsgData("WATCHDOG_ACK");
				foreach (string nm in this.m_fields.Keys)
				{
					if (nm == "task")
                    {
						ackMsg.m_fields.Add(nm, TASK_WATCHDOG_ACK);
					}
                    else
                    {
						ackMsg.m_fields.Add(nm, this.m_fields[nm]);
					}
				}
				return ackMsg;
			}
			else
				throw new SerialMsgBase.MessageException("Message was NOT a Watchdog message");
		}
		
		public override void Deserialise(string serialisedMessage)
		{
			m_fields = ParseMessage(serialisedMessage);
			// The type comes from the fields just parsed, so ParseMessage has to run first.
			m_msgType = QualifyMsgType(this.m_fields["task"], this.m_fields["messageType"]);
		}
		
		public override string Serialise()
		{
			try
			{
				StringBuilder sb = new StringBuilder();
			
				sb.Append(DELIMITER_SOM);

                foreach (string name in fieldNames)
				{
					// The checksum is skipped because it is regenerated below. Data is optional;
					// every other field is required, and a missing one raises
					// KeyNotFoundException.
					if( (name == "data" && !m_fields.ContainsKey("data"))||
						(name == "checksum"))
						continue;
					
					sb.Append(m_fields[name]);
				}
				// The checksum covers only what has been appended so far, minus the start
				// delimiter, and it goes before the end delimiter.
				sb.Append(GenerateChecksum(sb.ToString()));
				sb.Append(DELIMITER_EOM);
				
				return sb.ToString();
			}
			catch(KeyNotFoundException)
			{
				// Missing fields reach callers as MessageException rather than
				// KeyNotFoundException.
				LOG.ERROR(true, "Trying to serialize a malformed message");
				throw new SerialMsgBase.MessageException("Malformed Message");
			}
		}
	}
}
