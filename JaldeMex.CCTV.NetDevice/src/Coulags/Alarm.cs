/*
 * Wraps an alarm message as a device alarm whose ID is the lowercase hex MD5 digest of the
 * message's ASCII bytes, recomputed on every read of ID. The message is also exposed as the single
 * field and as one parameter named Message.String; ToString returns the ID and Source is empty.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace JaldeMex.CCTV.NetDevice.Coulags
{
	public class Alarm : RCDevAlarm
	{
		private string m_alarmMessage;

		private static string GenerateAlarmID(string message)
		{
			MD5 md5 = MD5.Create();
			ASCIIEncoding encoding = new ASCIIEncoding();
			byte[] md5Hash = md5.ComputeHash(encoding.GetBytes(message));

			StringBuilder sb = new StringBuilder();
			// Each of the 16 digest bytes becomes two hex digits, so the ID is always 32
			// characters.
			for (int i = 0; i < md5Hash.Length; i++)
			{
				sb.Append(md5Hash[i].ToString("x2"));
			}
			return sb.ToString();
		}

		public Alarm(string message)
		{
			m_alarmMessage = message;
		}

		public override string ID
		{
			get { return GenerateAlarmID(m_alarmMessage); }
		}

		public override string[] Fields
		{
			get 
			{
				return new string[]
				{
					m_alarmMessage
				};
			}
		}

		public override string ToString()
		{
			return this.ID;
		}

		public override string Source
		{
			get { return "";  }
		}

		public override JaldeMex.CCTV.RCParam[] Parameters
		{
			get 
			{
				JaldeMex.CCTV.RCParam param = new JaldeMex.CCTV.RCParam("Message.String", m_alarmMessage);
				return new JaldeMex.CCTV.RCParam[]{ param };
			}
		}
	}
}
