namespace JaldeMex.CCTV.Server {
	using System;
	using System.Reflection;

	using Galvoza.NetMedEx.Utility;


	/// <summary>
	/// Some utilities for the core component of Rapid CCTV.
	/// </summary>
	internal class RCCoreUtils {
		
		/// <summary>
		/// We never want to instantiate this class.
		/// </summary>
		private RCCoreUtils() {
			throw new InvalidOperationException("Cannot instantiate this class");
		}
		
		/// <summary>
		/// Find permissions for a specific method on a specific type.
		/// </summary>
		/// <param name="type">some type</param>
		/// <param name="ifaceName">interface name</param>
		/// <param name="methodName">method</param>
		/// <returns>array of permissions required</returns>
		public static string[] GetPermsForMethod(Type type, string ifaceName, string methodName) {
			ParamCheck.NotNull(type);
			ParamCheck.NotNullOrEmpty(ifaceName);
			ParamCheck.NotNullOrEmpty(methodName);

			Type iface = type.GetInterface(ifaceName);

			if(iface == null) {
				LOG.INFO(false, "This client service does not support service {0}; method {1}",
				         ifaceName, methodName);
				return null;
			}
			
			// The named interface is searched first, then each interface it inherits, in the order
			// GetInterfaces returns them, until the method is found.
			Type[] igraph = iface.GetInterfaces();
			int iIndex = -1;

			MethodInfo mi = null;

			while(mi == null) {
				// Grab the interface mapped to the class here and then
				// go to the actual method we need

				// Result:  We get the correct child interface method in-case this
				// is inherited
				InterfaceMapping imap = type.GetInterfaceMap(iface);

				for(int mCount = 0; mCount < imap.InterfaceMethods.Length; mCount++) {
					if(imap.InterfaceMethods[mCount].Name == methodName) {
						// Two interface methods with the same name, meaning an overload, are
						// treated as ambiguous and give null rather than choosing one.
						if(mi != null) {
							LOG.INFO(false, "This client service {0} has duplicate methods {1}",
							         type.FullName, methodName);
							return null;
						} else {
							mi = imap.TargetMethods[mCount];
						}
					}
				}

				iIndex++;

				// iIndex starts at -1, so the first pass searches the named interface itself and
				// the next index is 0.
				if(mi != null || igraph == null || iIndex >= igraph.Length) {
					break;
				}

				iface = igraph[iIndex];					
			}

			if(mi == null) {
				LOG.INFO(false, "This client service type {0}; does not support method {1}",
				         type.FullName, methodName);
				return null;
			}

			// Attributes are read from the implementing class method, with inherit set to true,
			// not from the interface declaration.
			object[] attributes = mi.GetCustomAttributes(typeof(RCPermissionAttribute), true);
				
			// We need to uniquify. We could have two of the same permission because of inherited
			// methods cross classes.
			System.Collections.Hashtable uniquifier = new System.Collections.Hashtable();
			foreach(RCPermissionAttribute attrib in attributes) {
				uniquifier[attrib.Permission] = null;
			}

			if(uniquifier.Count < 1) {
				// no permission attributes found, so require administration
				return new string[]{"PelviVel.Permission.Administration"};
			}
			
			string[] tags = new string[uniquifier.Count];
				
			uniquifier.Keys.CopyTo(tags, 0);

			return tags;
		}
	}
}
