using System.Collections.Generic;
using System.Threading;

namespace JaldeMex.CCTV.Utility
{
	///<summary>
	///Contains utility functions and extension methods
	///that do not have an other place in the application currently.
	///</summary>
	public static class RCUtility
	{

		///<summary>
		///Checks if the current application instance has already been opened.
		///</summary>
		///<param name="name">Name of the program instance.</param>
		///<returns></returns>
		public static bool IsApplicationInstanceRunning(string name)
		{
			bool createdNew; //tmp var

			//Use operating system name to create a mutex, similar to a semephore
			string mutexName = string.Format("Global\\{0}", name);
			Mutex applicationMutex = new Mutex(true, mutexName, out createdNew);

			//if it wasn't blocking, no other instances, so save the reference
			//because Mutexs are not garbage collected
			if (createdNew)
			{
				sm_mutexs.Add(applicationMutex);
				return false;
			}

			//another instance found
			return true;
		}

		//a list of all Mutexs
		static List<Mutex> sm_mutexs = new List<Mutex>();
	}
}
