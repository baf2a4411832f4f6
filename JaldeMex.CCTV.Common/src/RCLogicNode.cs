/*
 * Represents one node of a rule tree that the XML serializer can store. As the constructors set it
 * up, a node carries a logic type and either child nodes, a device and event with an optional
 * latch time, or a schedule. The latch time is serialised through the XmlLatchTime string, not the
 * TimeSpan itself.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace JaldeMex.CCTV
{
	/// <summary>
	/// RCLogicNode class which provides xml serialisation for easy storage of rules.
	/// </summary>
	public class RCLogicNode
	{
		private RCLogicType m_type;
		private List<RCLogicNode> m_nodes;
		private string m_device;
		private string m_event;
		private TimeSpan m_latchTime;
		private RCSchedule m_schedule;

		public RCLogicType Type { get { return m_type; } set { m_type = value; } }

		public RCLogicNode[] Nodes
		{
			get
			{
				// Null when no child list was ever set, otherwise a copy, so editing the returned
				// array leaves the node's children unchanged.
				return (m_nodes == null) ? null : m_nodes.ToArray();
			}
			set
			{
                m_nodes = new List<RCLogicNode>(value);
			}
		}

		public string Device { get { return m_device; } set { m_device = value; } }

		public string Event { get { return m_event; } set { m_event = value; } }
        
        public RCSchedule Schedule { get {return m_schedule; } set {m_schedule = value;} }
        
        [XmlIgnore]
		public TimeSpan LatchTime { get { return m_latchTime; } set { m_latchTime = value; } }

		[XmlElement("LatchTime", DataType = "duration")]
		public string XmlLatchTime
		{
			// A zero latch gives null, so the element is left out. A 5 second latch is written as
			// "00:00:05". On reading, text that TimeSpan.Parse rejects is logged and the previous
			// LatchTime is kept.
			get { return (m_latchTime == TimeSpan.Zero) ? null : m_latchTime.ToString(); }
			set { if (!string.IsNullOrEmpty(value)) { try { LatchTime = TimeSpan.Parse(value); } catch (Exception e) { LOG.WARN(false, "Failed to set LatchTime : {0}", e.ToString()); } } }
		}

		public RCLogicNode()
		{ 
		}
		
		public RCLogicNode(RCLogicType type, RCLogicNode[] nodes)
		{
			this.m_type = type;
			this.m_nodes = new List<RCLogicNode>(nodes);
		}

		public RCLogicNode(RCLogicType type, string device, string evnt)
		{
			this.m_type = type;
			this.m_device = device;
			this.m_event = evnt;
		}

		public RCLogicNode(RCLogicType type, string device, string evnt, TimeSpan latch)
		{
			this.m_type = type;
			this.m_device = device;
			this.m_event = evnt;
			this.m_latchTime = latch;
		}

		public RCLogicNode(RCLogicType type, RCSchedule schedule)
		{
			this.m_type = type;
			this.m_schedule = schedule;
		}
	}	
}
