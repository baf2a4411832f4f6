using System;
using System.Collections.Generic;
using JaldeMex.CCTV;
using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV.NetDevice
{
    /// <summary>
    /// Base class for implementations of IRCDeviceEventSource.
    /// </summary>
    public abstract class RCDeviceEventSourceBase : RCDeviceSourceBase, IRCDeviceEventSource
    {
        /// <summary>
        /// Holds one event list per sub-device index, created lazily.
        /// </summary>
        private List<StringList> m_eventsToRaise;

        /// <summary>
        /// Constructor.
        /// </summary>
        protected RCDeviceEventSourceBase(Type serviceType, string deviceType)
            : base(serviceType, deviceType)
        {
        }

        /// <summary>
        /// Makes sure the double array list is initialised and setup.
        /// </summary>
        private void Initialise()
        {
            if (this.m_eventsToRaise == null)
            {
                // Sized from Count at first use, with an empty list for each sub-device, so
                // nothing is raised until events are set.
                this.m_eventsToRaise = new List<StringList>(this.Count);
                for (int i = 0; i < this.Count; i++)
                {
                    this.m_eventsToRaise.Add(new StringList());
                }
            }
        }

        /// <summary>
        /// Gets a list of events (as an array of strings) that this sub-device support.
        /// These are events that the sub-device can raise.  This type of event
        /// service is any object the raises JaldeMex events.  The implement for
        /// this class returns an empty array.  Overriding classes should include
        /// event suffixes that this device (service) can raise. 
        /// </summary>
        /// <param name="index">The sub-device index for the query.</param>
        /// <returns>An array of strings containing all events this sub-device
        /// can report (regardless if it is going to do so).</returns>
        public override string[] GetRaisableEvents(int index)
        {
            ParamCheck.WithinRange(index, this.Count);
            // we return empty because this is the base implementation, we don't know
            // what it can do, or what we are hosting.
            return new string[] { };
        }

        /// <summary>
        /// Gets a list of events (as an array of strings) to rase for this sub-device.
        /// </summary>
        /// <param name="index">The sub-device index for the query.</param>
        /// <returns>An array of string containing all events that we should report
        /// the sub-device is interested in.</returns>
        public override string[] GetEventsToRaise(int index)
        {
            ParamCheck.WithinRange(index, this.Count);
            this.Initialise();

            // This guards against index values past the lists built at initialisation.
            if (index >= this.m_eventsToRaise.Count)
            {
                return new string[] { };
            }
            return this.m_eventsToRaise[index].ToArray();
        }

        /// <summary>
        /// To Set the list of events to report on for the given device
        /// index.
        /// </summary>
        /// <param name="index">The index of the sub-device being reported
        /// about.</param>
        /// <param name="eventsToRaise">The events to report
        /// about.</param>
        public void SetEventsToRaise(int index, string[] eventsToRaise)
        {
            ParamCheck.WithinRange(index, this.Count);
            this.Initialise();

            if (index >= this.m_eventsToRaise.Count)
            {
                // An index past the built lists is appended at the end rather than placed at its
                // own position.
                this.m_eventsToRaise.Add(new StringList(eventsToRaise));
            }
            else
            {
                this.m_eventsToRaise[index] = new StringList(eventsToRaise);
            }
        }

        /// <summary>
        /// To determin if a sub-device index should report on a given event.
        /// </summary>
        /// <param name="index">The sub-device index.</param>
        /// <param name="eventType">The event type to test of interest to the
        /// given sub-device.</param>
        /// <returns>True if the event type should be reported.</returns>
        public bool CanRaiseEvent(int index, string eventType)
        {
            ParamCheck.WithinRange(index, this.Count);
            this.Initialise();

            // return false if the index does not create an entry
            // yet.
            if (index >= this.m_eventsToRaise.Count)
            {
                return false;
            }

            // Matching is by prefix, so a stored entry matches any event type it begins.
            return this.m_eventsToRaise[index].ContainsPrefixFor(eventType);
        }
    }
}
