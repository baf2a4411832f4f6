using System;

namespace JaldeMex.CCTV
{
	//
	///<summary>Class used to describe a recording export</summary>
	//
	[ Serializable ] public class RCDevRecExportInfo : RCObject
	{
		//
		///<summary>Create a new RCDevRecExportInfo object with the given params</summary>
		//
		///<param name="rec">Recording the export is attempting to export frames from</param>
		///<param name="exportStartUtc">Export frames starting from this point in the recordings
		///timeline (should be between start and end values for the recording)</param>
		///<param name="exportEndUtc">End time of the export in recordings timeline (should be
		///between start and end values for the recording)</param>
		///<param name="exporterType">The type of the exporter used to create the export</param>
		///<param name="strRetrURI">The URI the export is to be written to</param>
		///<param name="aParams">RCParams to export to dvd - these format the dvd player displays the data with</param>
		//
		public RCDevRecExportInfo( RCDevRec rec, DateTime exportStartUtc, DateTime exportEndUtc, Type exporterType,
			string strRetrURI, RCParam[] aParams )
		{
			// Only the recording and exporter type are required; the URI and params may be null,
			// and start and end are not checked against each other.
			RCObject.ParamNotNull( rec );
			RCObject.ParamNotNull( exporterType );
			
			// The params array is stored as given, not cloned, so later changes by the caller show
			// through Params.
			m_rec = rec;
			m_startUtc = exportStartUtc;
			m_endUtc = exportEndUtc;
			m_strURI = strRetrURI;
			m_exporterType = exporterType;
			m_aParams = aParams;
		}

		//
		///<summary>Returns the URI the file is to be written to
		///<para /><para /></summary>
		//
		///<value> variutions off the uri that can be used are:
		///<list type="bullet">
		///	<item><description>file://c|dir/file.ext</description></item>
		///	<item><description>ftp://203.0.113.2:2111/..</description></item>
		///	<item><description>cd://cdo0/c|dir/special_directory/</description></item>
		///	<item><description>dvd://dvdb0/c|dir/file.ext</description></item>
		///</list></value>
		//
		public string ExportURI
		{
			get { return m_strURI; }
		}

		//
		///<summary>Returns the type of the exporter used to create the export</summary>
		//
		public Type ExporterType
		{
			get { return m_exporterType; }
			set { m_exporterType = value; }
		}

		//
		///<summary>The recording being exported</summary>
		//
		public RCDevRec Recording
		{
			get { return m_rec; }
		}

		//
		///<summary>Returns the datetime for the start of the export</summary>
		//
		public DateTime StartUtc
		{
			get { return m_startUtc; }
		}

		//
		///<summary>Returns the datetime for the end of the export</summary>
		//
		public DateTime EndUtc
		{
			get { return m_endUtc; }
		}

		//
		///<summary>Returns the parameters to be applied to the export (applicable when dvd is the selected media format)</summary>
		//
		public RCParam[] Params
		{
			get { return m_aParams; }
		}

		//
		///<summary>Local storage for recording</summary>
		//
		private RCDevRec m_rec;
		
		//
		///<summary>Local storage for start time</summary>
		//
		private DateTime m_startUtc;
		
		//
		///<summary>Local storage for end time</summary>
		//
		private DateTime m_endUtc;
		
		//
		///<summary> Local storage for exporter type</summary>
		//
		private Type m_exporterType;

		//
		///<summary>Local storage for retrieval URI</summary>
		//
		private string m_strURI;

		///<summary>Local storage for params to be applied to the export</summary>
		//
		private RCParam[] m_aParams;
	}
}
