namespace JaldeMex.CCTV.ZenviTix
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute( "System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0" )]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsableAttribute( global::System.ComponentModel.EditorBrowsableState.Advanced )]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if ( object.ReferenceEquals( resourceMan, null ) )
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager( "JaldeMex.CCTV.ZenviTix.Resources", typeof( Resources ).Assembly );
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute( global::System.ComponentModel.EditorBrowsableState.Advanced )]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static string ERR_Export_NoSegment
		{
			get
			{
				return ResourceManager.GetString( "ERR_Export_NoSegment", resourceCulture );
			}
		}

		internal static string ERR_Export_UnknownType
		{
			get
			{
				return ResourceManager.GetString( "ERR_Export_UnknownType", resourceCulture );
			}
		}

		internal static string ERR_InvalidRecID
		{
			get
			{
				return ResourceManager.GetString( "ERR_InvalidRecID", resourceCulture );
			}
		}

		internal static string ERR_Job_HasNoSource
		{
			get
			{
				return ResourceManager.GetString( "ERR_Job_HasNoSource", resourceCulture );
			}
		}

		internal static string ERR_Param_InvalidName
		{
			get
			{
				return ResourceManager.GetString( "ERR_Param_InvalidName", resourceCulture );
			}
		}

		internal static string ERR_ProgressIDInvalid
		{
			get
			{
				return ResourceManager.GetString( "ERR_ProgressIDInvalid", resourceCulture );
			}
		}

		internal static string ERR_ProgressRangeInvalid
		{
			get
			{
				return ResourceManager.GetString( "ERR_ProgressRangeInvalid", resourceCulture );
			}
		}

		internal static string ERR_ProgressValueOutOfRange
		{
			get
			{
				return ResourceManager.GetString( "ERR_ProgressValueOutOfRange", resourceCulture );
			}
		}

		internal static string ERR_Range_StartEndIncorrect
		{
			get
			{
				return ResourceManager.GetString( "ERR_Range_StartEndIncorrect", resourceCulture );
			}
		}

		internal static string ERR_RegexInvalid
		{
			get
			{
				return ResourceManager.GetString( "ERR_RegexInvalid", resourceCulture );
			}
		}

		internal static string ERR_Schedule_InvalidLoopDuration
		{
			get
			{
				return ResourceManager.GetString( "ERR_Schedule_InvalidLoopDuration", resourceCulture );
			}
		}

		internal static string ERR_Schedule_StartEndIncorrect
		{
			get
			{
				return ResourceManager.GetString( "ERR_Schedule_StartEndIncorrect", resourceCulture );
			}
		}

		internal static string ERR_SchedulePeriod_DurationNotPositive
		{
			get
			{
				return ResourceManager.GetString( "ERR_SchedulePeriod_DurationNotPositive", resourceCulture );
			}
		}

		internal static string ERR_SchedulePeriod_StartTime
		{
			get
			{
				return ResourceManager.GetString( "ERR_SchedulePeriod_StartTime", resourceCulture );
			}
		}

		internal static string ERR_Source_InvalidTarget
		{
			get
			{
				return ResourceManager.GetString( "ERR_Source_InvalidTarget", resourceCulture );
			}
		}

		internal static string ERR_TagQuery_OneOrMoreInvalidRecIDs
		{
			get
			{
				return ResourceManager.GetString( "ERR_TagQuery_OneOrMoreInvalidRecIDs", resourceCulture );
			}
		}
	}
}
