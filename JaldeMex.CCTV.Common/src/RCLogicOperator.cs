using System;
using System.Collections.Generic;

using Galvoza.NetMedEx.Utility;

namespace JaldeMex.CCTV
{
	/// <summary>
	/// Represents a combined logic element.
	/// </summary>
	public class RCLogicOperator : RCLogic
	{
		/// <summary>
		/// Constructs using the specified operator type.
		/// </summary>
		/// <param name="type">The operator type.</param>
		public RCLogicOperator(RCLogicType type)
		{
			m_type = type;
		}

		/// <summary>
		/// Serialises this logic element to a <see cref="RCLogicNode"/>.
		/// </summary>
		/// <returns>An <see cref="RCLogicNode"/> containing the serialisation.</returns>
		public override RCLogicNode PrivSerialise()
		{
			List<RCLogicNode> serList = new List<RCLogicNode>();
			foreach (RCLogic logic in m_elements)
			{
				serList.Add(logic.PrivSerialise());
			}

			//create empty node
			return new RCLogicNode(m_type, serList.ToArray());
		}

		/// <summary>
		/// Gets the current logical state of the logic element.
		/// </summary>
		public override bool State
		{
			get
			{
				switch (m_type)
				{
					case RCLogicType.AND:
					{
						foreach (RCLogic logic in m_elements)
						{
							if (!logic.State) return false;
						}
						return true;
					}
					case RCLogicType.BUFFER: return m_elements.Count > 0 && m_elements[0].State;
					case RCLogicType.NOT: return m_elements.Count > 0 && !m_elements[0].State;
					case RCLogicType.OR:
					{
						foreach (RCLogic logic in m_elements)
						{
							if (logic.State) return true;
						}
						return false;
					}
					default: return false;
				}
			}
		}


		/// <summary>
		/// Adds the given <see cref="RCLogic" /> object.
		/// </summary>
		/// <param name="logic">Logic element to add.</param>
		public void AddLogic(RCLogic logic)
		{
			using (SyncRoot.Enter())
			{
				//check duplicates
				if (!m_elements.Contains(logic))
				{
					m_elements.Add(logic);
					logic.LogicChanged += OnLogicChanged;
				}
			}
		}

		/// <summary>
		/// Removes the given <see cref="RCLogic" /> object.
		/// </summary>
		/// <param name="logic">Logic element to remove.</param>
		public void RemoveLogic(RCLogic logic)
		{
			using (SyncRoot.Enter())
			{
				//check duplicates
				if (m_elements.Contains(logic))
				{
					m_elements.Remove(logic);
					logic.LogicChanged -= OnLogicChanged;
				}
			}
		}

		/// <summary>
		/// Returns a collection of logic elements attached to this combined logic element.
		/// </summary>
		public RCLogic[] Elements { get { using (SyncRoot.Enter()) { return m_elements.ToArray(); } } }


		/// <summary>
		/// Gets this logic operators logic type.
		/// </summary>
		public RCLogicType LogicType { get { using (SyncRoot.Enter()) { return m_type; } } }

		void OnLogicChanged(object sender, LogicEventArgs e)
		{
			switch (m_type)
			{
				case RCLogicType.AND:
				{
					using (SyncRoot.Enter())
					{
						//calc new state
						bool newState = true;
						List<RCEvent> evtList = new List<RCEvent>();
						foreach (RCLogic logic in m_elements)
						{
							if (!logic.State) newState = false;
							if (logic.Events != null) evtList.AddRange(logic.Events);
						}

						if (m_state != newState)
						{
							//fire on first result
							FireLogic(newState, evtList.ToArray());
						}
					}
				}
				break;
				case RCLogicType.BUFFER:
				{
					using (SyncRoot.Enter())
					{
						//calc new state
						bool newState = false;
						List<RCEvent> evtList = new List<RCEvent>();
						if (m_elements.Count > 0)
						{
							RCLogic logic = m_elements[0];
							if (logic.State) newState = true;
							if (logic.Events != null) evtList.AddRange(logic.Events);

							if (m_state != newState)
							{
								//fire on first result
								FireLogic(newState, evtList.ToArray());
							}
						}
					}
				}
				break;
				case RCLogicType.NOT:
				{
					using (SyncRoot.Enter())
					{
						//calc new state
						bool newState = false;
						List<RCEvent> evtList = new List<RCEvent>();
						if (m_elements.Count > 0)
						{
							RCLogic logic = m_elements[0];
							if (!logic.State) newState = true;
							if (logic.Events != null) evtList.AddRange(logic.Events);

							if (m_state != newState)
							{
								//fire on first result
								FireLogic(newState, evtList.ToArray());
							}
						}
					}
				}
				break;
				case RCLogicType.OR:
				{
					using (SyncRoot.Enter())
					{
						//calc new state
						bool newState = false;
						List<RCEvent> evtList = new List<RCEvent>();
						foreach (RCLogic logic in m_elements)
						{
							if (logic.State) newState = true;
							if (logic.Events != null) evtList.AddRange(logic.Events);
						}

						if (m_state != newState)
						{
							//fire on first result
							FireLogic(newState, evtList.ToArray());
						}
					}
				}
				break;
			}
		}


		/// <summary>
		/// Signals an event to all logic elements within this logic element.
		/// </summary>
		/// <param name="evt">Event that has been signalled.</param>
		public override void SignalEvent(RCEvent evt)
		{
			using (SyncRoot.Enter())
			{
				foreach (RCLogic elem in m_elements)
				{
					elem.SignalEvent(evt);
				}
			}
		}


		/// <summary>
		/// Recursively disposes all of the elements that are contained within this logic element.
		/// </summary>
		public override void Dispose()
		{
			foreach (RCLogic elem in m_elements)
			{
				elem.Dispose();
			}
		}

		#region Private Members

		RCLogicType m_type;

		List<RCLogic> m_elements = new List<RCLogic>();

		#endregion
	}
}
