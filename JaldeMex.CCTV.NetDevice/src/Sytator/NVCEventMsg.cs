/*
 * Turns a raw event payload of text lines into one event record. The constructor reads lines
 * beginning "ip", "type" and "info" into three string fields, then always calls
 * DeserialiseEventInfo. That method splits Info into '&'-separated key=value pairs, and EventType
 * decides which numeric fields the pairs fill.
 */
using System;
using System.IO;

namespace JaldeMex.CCTV.NetDevice.Sytator
{
	class NVCEventMsg
	{
        public string SourceIP;
        public string EventType;
        public string Info;

        public bool IsMotionDetected;
        public int MotionOnCodecNo;
        public int MotionOnChannelNo;
        public int InputCount;
        public int PrevMask;
        public int CurrentMask;

  
		/// <summary>
		/// Lines are matched only by prefix, and a later matching line overwrites an earlier one;
		/// lines with any other prefix are skipped.
		/// </summary>
		internal NVCEventMsg(byte[] abData)
		{
            MemoryStream ms = new MemoryStream(abData);
            StreamReader sr = new StreamReader(ms);

            try
            {
                while (sr.Peek() >= 0)
                {
                    string result = sr.ReadLine();
                    if (result.StartsWith("ip"))
                    {
                        string[] items = result.Split('=');
                        SourceIP = items[1].Trim();
                    }
                    else if (result.StartsWith("type"))
                    {
                        string[] items = result.Split('=');
                        EventType = items[1].Trim();
                    }
                    else if (result.StartsWith("info"))
                    {                        
                        // Substring(5) drops the first five characters ("info=" in the expected
                        // form), so any further '=' in the value stays intact, unlike ip and type,
                        // which are split.
                        Info = result.Substring(5);
                    }
                }
            }
            finally
            {
                sr.Dispose();
                // Because it sits in finally, info parsing runs after disposal even when reading
                // failed partway.
                DeserialiseEventInfo();
            }
		}

        private void DeserialiseEventInfo()
        {
            if (Info == null) return;
            // For example, Info "ch=2&streamno=1&configmask=3" yields channel 2, codec 1 and
            // motion detected.
            string[] items = Info.Split('&');
            // The type match is case-sensitive; any other type leaves every numeric field at its
            // default of zero or false.
            switch (EventType)
            {
                case "md":
                    for (int i = 0; i < items.Length; i++)
                    {
                        string[] detail = items[i].Split('=');
                        // Keys are trimmed and lowercased before matching, and unknown keys are
                        // ignored.
                        switch (detail[0].Trim().ToLower())
                        {
                            case "configmask":
                                // A nonzero configmask is read as motion detected; zero as
                                // none.
                                IsMotionDetected = int.Parse(detail[1]) != 0;
                                break;
                            case "ch":
                                MotionOnChannelNo = int.Parse(detail[1]);
                                break;
                            case "streamno":
                                MotionOnCodecNo = int.Parse(detail[1]);
                                break;
                        }
                    }
                    break;
                // Both "vsignal" and "di" fill the same count and mask fields.
                case "vsignal":
                case "di":
                    for (int i = 0; i < items.Length; i++)
                    {
                        string[] detail = items[i].Split('=');
                        switch (detail[0].Trim().ToLower())
                        {
                            case "count":
                                InputCount = int.Parse(detail[1]);
                                break;
                            case "prevmask":
                                PrevMask = int.Parse(detail[1]);
                                break;
                            case "currmask":
                                CurrentMask = int.Parse(detail[1]);
                                break;
                        }
                    }
                    break;
            }
        }
	}

}
