/*
 * Collects named RCParam entries. Every typed Add overload wraps its name and value in a new
 * RCParam and appends it, and Contains finds an entry by its FullName.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.CCTV
{
	//! Parameter list
	internal sealed class ParamList : List<RCParam>
	{
		public void Add(string name, string value)
		{
			base.Add(new RCParam(name, value));
		}

		public void Add(string name, string[] value)
		{
			base.Add(new RCParam(name, value));
		}

		public void Add(string name, IList<string> value)
		{
			base.Add(new RCParam(name, value));
		}

		public void Add(string name, long value)
		{
			base.Add(new RCParam(name, value));
		}

		public void Add(string name, DateTime value)
		{
			base.Add(new RCParam(name, value));
		}

		public void Add(string name, TimeSpan value)
		{
			base.Add(new RCParam(name, value));
		}

		public void Add(string name, double value)
		{
			base.Add(new RCParam(name, value));
		}

		public void Add(string name, bool value)
		{
			base.Add(new RCParam(name, value));
		}

		public void Add(string name, byte[] value)
		{
			base.Add(new RCParam(name, value));
		}

		public void Add(string name, IList<byte> value)
		{
			base.Add(new RCParam(name, value));
		}

		/// <summary>
		/// Fallback for values with no closer overload. An int argument still binds to the long
		/// overload, because C# picks the better numeric conversion over object.
		/// </summary>
		public void Add(string name, object value)
		{
			base.Add(new RCParam(name, value));
		}


		/// <summary>
		/// Linear scan comparing each entry's FullName with ordinal string equality; true on the
		/// first match, false for an empty list.
		/// </summary>
		public bool Contains(string name)
		{
			foreach (RCParam p in this)
			{
				if (p.FullName == name)
					return true;
			}

			return false;
		}
	}
}
