/*
 * Serves as the base of a boolean logic graph built from device-event inputs, schedules and
 * operators. Subclasses work out their own state and report changes through FireLogic, which
 * stores the result and raises LogicChanged asynchronously. A graph is saved as XML by turning it
 * into an RCLogicNode tree, and it is rebuilt from that tree recursively. All instances share one
 * lazily created scheduler.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.Scheduler;

namespace JaldeMex.CCTV
{
    public abstract class RCLogic : BaseAsync
    {
        private static object sm_lock = new object();
        private static RCScheduler sm_scheduler;
        private const string LogicChangedEvent = "LogicChanged";

        protected bool m_state;
        private RCEvent[] m_events;

        public abstract bool State { get; }
        public RCEvent[] Events { get { return m_events; } }

        public event EventHandler<LogicEventArgs> LogicChanged
        {
            add { base.AddHandler(LogicChangedEvent, value); }
            remove { base.RemoveHandler(LogicChangedEvent, value); }
        }

        public RCLogic()
        { }

        /// <summary>
        /// Created on first access under a static lock, so concurrent first callers all receive the
        /// same instance.
        /// </summary>
        public static RCScheduler Scheduler
        {
            get
            {
                lock (sm_lock)
                {
                    if (null == sm_scheduler)
                    {
                        sm_scheduler = new RCScheduler(500);
                    }
                    return sm_scheduler;
                }
            }
        }

        /// <summary>
        /// Any failure, including one in a subclass's PrivSerialise, is rethrown wrapped with the
        /// original as the inner exception.
        /// </summary>
        public string Serialise()
        {
            try
            {
                RCLogicNode root = PrivSerialise();

                XmlSerializer serializer = new XmlSerializer(typeof(RCLogicNode));
                TextWriter writer = new StringWriter();

                serializer.Serialize(writer, root);
                return writer.ToString();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to serialise the RCLogic graph. ", e);
            }
        }

        public static RCLogic Deserialise(string graph)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(RCLogicNode));
                TextReader reader = new StringReader(graph);

                RCLogicNode root = (RCLogicNode)serializer.Deserialize(reader);
                return PrivDeserialise(root);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to deserialise the RClogic graph. ", e);
            }
        }

        /// <summary>
        /// Both timed input types build the same timed element. Any type that is not a leaf is
        /// treated as an operator and its children are rebuilt depth first. An operator node with
        /// null Nodes throws here, and Deserialise wraps that error.
        /// </summary>
        private static RCLogic PrivDeserialise(RCLogicNode root)
        {
            if (root.Type == RCLogicType.FULLYTIMEDINPUT || root.Type == RCLogicType.TIMEDINPUT)
            {
                return new RCLogicTimedElement(root.Device, root.Event, root.LatchTime);
            }
            else if (root.Type == RCLogicType.STATEINPUT)
            {
                return new RCLogicElement(root.Device, root.Event);
            }
            else if (root.Type == RCLogicType.SCHEDULE)
            {
                return new RCLogicScheduleElement(root.Schedule);
            }
            else
            {
                RCLogicOperator logic = new RCLogicOperator(root.Type);
                foreach (RCLogicNode node in root.Nodes)
                {
                    logic.AddLogic(PrivDeserialise(node));
                }
                return logic;
            }
        }

        /// <summary>
        /// The state and events are stored before the event is raised, so handlers reading Events
        /// see the new array; a failure is logged rather than thrown to the subclass.
        /// </summary>
        protected void FireLogic(bool state, RCEvent[] evts)
        {
            try
            {
                m_state = state;
                m_events = evts;

                LogicEventArgs evtArgs = new LogicEventArgs(m_state, m_events);
                CallEventAsync(LogicChangedEvent, evtArgs);
            }
            catch (Exception e)
            {
                LOG.ERROR(false, "Failed to fire a RCLogic logic change! {0}", e.ToString());
            }
        }

        public abstract void SignalEvent(RCEvent evt);

        public abstract RCLogicNode PrivSerialise();

        public abstract void Dispose();
    }
}
