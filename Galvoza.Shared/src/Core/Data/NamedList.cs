/*
 * Extends DataList with a name that may be assigned only once and must pass
 * NewNamedValue.NameIsAllowed.
 */
using System;

namespace Galvoza.Core.Data {
	/// <summary>
	/// A NamedList is a DataList that has a name.
	/// </summary>
	public class NamedList : DataList {
		public NamedList () {}

		public NamedList (string name, Type type) : base (type) {
			Name = name;
		}

		private string m_name;
		public string Name {
			get { return m_name; }
			set {
				// A stored non-null name blocks any later assignment, even of the same value.
				if (NameIsInitialised) {
					throw new InvalidOperationException(
						"Cannot change the name of this list");
				}
				if (!NewNamedValue.NameIsAllowed(value)) {
					throw new ArgumentException("Invalid name");
				}
				m_name = value;
			}
		}

		public bool NameIsInitialised {
			get { return m_name != null; }
		}
	}
}
