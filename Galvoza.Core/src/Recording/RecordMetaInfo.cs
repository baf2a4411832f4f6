namespace Galvoza.Core.Recording {

	/// <summary>
	/// Recording meta parameter class.
	/// </summary>
	public class MetaParam {
		public const string ExtJobUsrDat = "MetaParam_ExtData_JobUserData";
		public const string ExtSrcUsrDat = "MetaParam_ExtData_SrcUserData";
		public const string ExtJobId = "MetaParam_ExtData_JobID";
		/// <summary>
		/// Job archived status - meta info extension for archived recordings.
		/// </summary>
		public const string ExtArchived = "MetaParam_ExtData_Archived";
		public const string ZenviTixTagMetaTag = "ZenviTixTag";
	}

	/// <summary>
	/// Recording meta parameter category class.
	/// </summary>
	public class RecMetaCategory {
		public const string ZenviTixTagEvent = "RecEvent";
		public const string ZenviTixTagGap = "RecGap";
	}
}
