using System;

namespace Galvoza.SDKs.LicenseSDK
{
	/// <summary>
	/// This class contains a single parameter (Progress) that describes how well the the LicenseMan object
	/// has completed the various tasks it needs to preform to generate the local fingerprint.
	/// </summary>
	public class ProgressEventArgs : EventArgs
	{
		/// <summary>
		/// What is the current progress of system gathering in percent, range (0 to 100).
		/// </summary>
		public int Progress
		{
			get { return (m_progess); }
			set 
			{ 
				if (value < 0 && value > 100) 
					throw new ArgumentOutOfRangeException("Progress", "The progress can only be set to the range 0% to 100%.");
				m_progess = value; 
			}
		}

		private int m_progess;

		/// <summary>
		/// Constructs and empty and default progress evenet class.
		/// </summary>
		public ProgressEventArgs()
		{
		}

		/// <summary>
		/// Instansiates the progress event class with the instance of Progress.
		/// </summary>
		/// <param name="progress">Updated progress value.</param>
		/// <see cref="Progress"/>
		public ProgressEventArgs (int progress)
		{
			this.Progress = progress;
		}
	}
}
