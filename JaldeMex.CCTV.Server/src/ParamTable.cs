namespace JaldeMex.CCTV {
	using System;
	using System.Collections.Generic;
	
	/// <summary>
	/// Implementation of a useful collection for storing RCParam objects
	/// </summary>
	internal sealed class ParamTable : Dictionary<string, RCParam> {
		
		/// <summary>
		/// See base.
		/// </summary>
		public ParamTable() : base() {
			// does nothing
		}
		
		/// <summary>
		/// Initialise the dictionary with the elements in the passed in array.
		/// </summary>
		/// <param name="parameters">null or element</param>
		public ParamTable(RCParam[] parameters) {
			if(parameters != null) {
				foreach(RCParam p in parameters) {
					base.Add(p.FullName, p);
				}
			}
		}
		
		/// <summary>
		/// Simplified Add for String parameters
		/// </summary>
		/// <param name="name">param name</param>
		/// <param name="value">param string value</param>
		public void Add(string name, string value) {
			// The key is the name passed in. It is assumed to equal the RCParam's FullName, which
			// the array constructor uses as the key.
			base.Add(name, new RCParam(name, value));
		}
		
		/// <summary>
		/// Simplified Add for String array parameters
		/// </summary>
		/// <param name="name">param name</param>
		/// <param name="value">param string array value</param>
		public void Add(string name, string[] value) {
			base.Add(name, new RCParam(name, value));
		}
		
		/// <summary>
		/// Simplified Add for Generic List of String parameters
		/// </summary>
		/// <param name="name">param name</param>
		/// <param name="value">param list value</param>
		public void Add(string name, IList<string> value) {
			base.Add(name, new RCParam(name, value));
		}
		
		/// <summary>
		/// Simplified Add for Int64 parameters
		/// </summary>
		/// <param name="name">param name</param>
		/// <param name="value">param long value</param>
		public void Add(string name, long value) {
			base.Add(name, new RCParam(name, value));
		}
		
		/// <summary>
		/// Simplified Add for DateTime parameters
		/// </summary>
		/// <param name="name">param name</param>
		/// <param name="value">param date time value</param>
		public void Add(string name, DateTime value) {
			base.Add(name, new RCParam(name, value));
		}
		
		/// <summary>
		/// Simplified Add for TimeSpan parameters
		/// </summary>
		/// <param name="name">param name</param>
		/// <param name="value">param time span value</param>
		public void Add(string name, TimeSpan value) {
			base.Add(name, new RCParam(name, value));
		}
		
		/// <summary>
		/// Simplified Add for double parameters
		/// </summary>
		/// <param name="name">param name</param>
		/// <param name="value">param double float value</param>
		public void Add(string name, double value) {
			base.Add(name, new RCParam(name, value));
		}
		
		/// <summary>
		/// Simplified Add for boolean parameters
		/// </summary>
		/// <param name="name">param name</param>
		/// <param name="value">param boolean value</param>
		public void Add(string name, bool value) {
			base.Add(name, new RCParam(name, value));
		}
		
		/// <summary>
		/// Simplified Add for byte array parameters
		/// </summary>
		/// <param name="name">param name</param>
		/// <param name="value">param byte array value</param>
		public void Add(string name, byte[] value) {
			base.Add(name, new RCParam(name, value));
		}
		
		/// <summary>
		/// Simplified Add for Generic List of byte parameters
		/// </summary>
		/// <param name="name">param name</param>
		/// <param name="value">param list value</param>
		public void Add(string name, IList<byte> value) {
			base.Add(name, new RCParam(name, value));
		}
		
		/// <summary>
		/// Simplified Add for object parameters
		/// </summary>
		/// <param name="name">param name</param>
		/// <param name="value">param object value</param>
		public void Add(string name, object value) {
			// Overload resolution picks this only when no typed overload fits the static type of
			// the value, so an int argument binds to the long overload, not here.
			base.Add(name, new RCParam(name, value));
		}
		
		/// <summary>
		/// Extract an array of parameters
		/// </summary>
		public RCParam[] ToArray() {
			// The order follows the dictionary's enumeration order, which is not guaranteed to
			// match insertion order.
			RCParam[] ret = new RCParam[this.Count];
			
			this.Values.CopyTo(ret, 0);
			
			return ret;
		}
	}
}
