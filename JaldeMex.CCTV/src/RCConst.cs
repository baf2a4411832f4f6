using System;

namespace JaldeMex.CCTV
{
	//
	///<summary>Constants used by all interface classes and the built-in components.
	///These in addition of course to all the constant values used in their
	///parameters, ui events, and tables</summary>
	//
	public static class RCConst
	{
		/// <summary>
		/// Joins every name segment below, so a full name splits back into its segments on this
		/// character.
		/// </summary>
		[ RCLocalizable(false) ] public const char ConstNameDelimiter = '.';
		/// <summary>
		/// Every standard name below starts from this root, so renaming it changes every stored and
		/// transmitted name at once.
		/// </summary>
		[ RCLocalizable(false) ] public const string NameRoot = "PelviVel";

		/// <summary>
		/// Built as "PelviVel.Server"; the client and upgrade names follow the same root-dot-suffix
		/// pattern.
		/// </summary>
		[ RCLocalizable(false) ] public const string ServerLicense = NameRoot + "." + "Server";
		[ RCLocalizable(false) ] public const string ClientLicense = NameRoot + "." + "Client";
		[ RCLocalizable(false) ] public const string UpgradeLicense = NameRoot + "." + "Upgrade";

		//
		///<summary>The token used to substitue the logged in user's user name before querying
		///for devices in the device resolver type query strings</summary>
		//
		public const string MDC_UserName = "Username";

		//
		///<summary>The token used to substitue the logged in user's user ID before querying
		///for devices in the device resolver type query strings</summary>
		//
		public const string MDC_UserID = "UserID";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///mapping between property names and value names</summary>
		//
		public const string Params = "." + "Param";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///event names</summary>
		//
		public const string Events = "." + "Event";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///mapping between event parameter names and value names</summary>
		//
		public const string EventParams = Events + "." + "Param";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///mapping between permission names and their friendly representations</summary>
		//
		public const string Perms = "." + "Permission";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///mapping between device type ids and their friendly name</summary>
		//
		public const string Types = "." + "Type";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///mapping between sub type ids and their friendly name</summary>
		//
		public const string SubTypes = "." + "SubType";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///mapping between activity ids and their friendly name</summary>
		//
		public const string Activities = "." + "Activities";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///capability names and their friendly representations</summary>
		//
		public const string Capabilities = "." + "Capabilities";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///device description ids and their friendly representations</summary>
		//
		public const string Descriptions = "." + "Descriptions";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///device type ids and their image names</summary>
		//
		public const string Images = "." + "Images";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///mapping between state ids and their friendly name</summary>
		//
		public const string States = "." + "States";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///codec ids and their friendly representations</summary>
		//
		public const string Codecs = "." + "Codecs";

		//
		///<summary>This constant is used when constructing the collection name that stores the
		///detector ids and their friendly representations</summary>
		//
		public const string Detectors = "." + "Detectors";

		//
		///<summary>This constant is used when constructing the collection names that store the
		///plural form device type names</summary>
		//
		[ RCLocalizable(false) ] public const string Plural = "." + "Plural";

		//
		///<summary>The subscriber id for demonstration software provided with the SDK</summary>
		//
		[ RCLocalizable(false) ] public const string SampleCustomerID = "YOUR-SAMPLE-CUSTOMER-ID";

		//
		///<summary>The subscriber id for server development systems</summary>
		//
		[ RCLocalizable(false) ] public const string DeveloperCustomerID = "YOUR-DEVELOPER-CUSTOMER-ID";

		//
		///<summary>This constant is used when storing source watermarks in objects in the build in
		///source collection </summary>
		//
		[ RCLocalizable(false) ] public const string SourceWatermark = NameRoot + "Watermark";

		//
		///<summary>Constants used in all the built in components that are part of the standard
		///server</summary>
		//
		public static class CoreEvents
		{
			//
			///<summary>Event root for this component</summary>
			//
			public const string Root = NameRoot + Events;

			//
			///<summary>The event fired when the server has successfully started</summary>
			//
			public const string ServerStarted = Root + "." + "ServerStarted";

			//
			///<summary>The event fired when the server begins its shutdown sequence</summary>
			//
			public const string ServerShutdown = Root + "." + "ServerShutdown";

			//
			///<summary>The event fired when a UI client enters its shutdown sequence</summary>
			//
			public const string ServiceShutdown = Root + "." + "ServiceShutdown";

			//
			///<summary>The event fired when a UI client has came online and is available for use</summary>
			//
			public const string ServiceHosted = Root + "." + "ServiceHosted";

			//
			///<summary>The event fired when a user loses a lease</summary>
			//
			public const string LeaseLost = Root + "." +  "LeaseLost";

			//
			///<summary>The event fired automatically that corresponds to user created custom events</summary>
			//
			public const string CustomEventRoot = Root + "." + "CustomEvent";

			//
			///<summary>Device events under the names drivers raise them by (RCDevConst.Events)</summary>
			//
			public const string MotionDetection = RCDevConst.Events.MotionDetection;
			public const string VideoLost = RCDevConst.Events.VideoLost;
			public const string VideoRestored = RCDevConst.Events.VideoRestored;

			//
			///<summary>Helper method to build valid strings for use in custom events</summary>
			//
			public static string CustomEventName(string name)
			{
				// Generic is ".Generic." with delimiters at both ends; the overload trims them, so
				// the result still has single dots.
				return CustomEventName(RCConst.CustomCategory.Generic, name);
			}

			//
			///<summary>Helper method to build valid strings for use in custom events</summary>
			//
			public static string CustomEventName(string category, string name)
			{
				// Both parts are checked before trimming, so a part made only of dots passes here
				// but leaves an empty segment.
				RCObject.ParamNotNullOrEmpty(category);
				RCObject.ParamNotNullOrEmpty(name);

				//
				//clean up any extra delimiters and then make sure we have a full url
				//
				return CustomEventRoot + ConstNameDelimiter + category.Trim(ConstNameDelimiter) +
					ConstNameDelimiter + name.Trim(ConstNameDelimiter);
			}
		}

		//
		///<summary>The list of standard application side names for the states</summary>
		//
		public static class AppStates
		{
			///<summary>Root for the application state ids</summary>
			public const string Root = NameRoot + "." + "AppStates";
			/// <summary>
			/// Application state names are built from this root, for example
			/// "PelviVel.AppStates.LiveVideo".
			/// </summary>
			public const string LiveVideo = Root + "." + "LiveVideo";
			public const string Playback = Root + "." + "Playback";
		}

		//
		///<summary>The list of standard codec type ids</summary>
		//
		public static class CodecTypes
		{
			/// <summary>
			/// Expands to "PelviVel.Codecs", the prefix the Codec device param expects its values
			/// to start with.
			/// </summary>
			public const string Root = NameRoot + "." + "Codecs";
			public const string Mpeg4 = Root + "." + "Mpeg4";
		}

		//
		///<summary>The list of standard param names used in built in component events</summary>
		//
		public static class CoreEventParams
		{
			//
			///<summary>Parameter root for this component</summary>
			//
			public const string Root = NameRoot + EventParams;

			//
			///<summary>The parameter for the event message text</summary>
			//
			public const string Message = Root + "." + "Message" + "." + "String";

			//
			///<summary>The parameter for the event that indicates the lease id that was affected</summary>
			//
			public const string LeaseID = Root + "." + "LeaseID" + "." + "String";

			//
			///<summary>Event param to indicate a summary of a event</summary>
			//
			public const string Summary = Root + "." + "Summary" + "." + "String";

			//
			///<summary>Event param to indicate a Image in full form</summary>
			//
			public const string ImageFull = Root + "." + "ImageFull" + "." + "Image";

			//
			///<summary>Event param to indicate a Image in detail form</summary>
			//
			public const string ImageDetail = Root + "." + "ImageDetail" + "." + "Image";

		}

		//
		///<summary>The list of standard param names</summary>
		//
		public static class CoreParams
		{
			//
			///<summary>Param root for this component</summary>
			//
			public const string Root = NameRoot + Params;

			//
			///<summary>Param to restrict max leases</summary>
			//
			public const string MaxLeaseCount = Root + "." + "MaxLeaseCount" + "." + "Integer";

			//
			///<summary>Param to identify what pool the server belongs to</summary>
			//
			public const string ServerPoolID = Root + "." + "ServerPoolID" + "." + "String";

			//
			///<summary>Param to give the param(es) a user configurable name</summary>
			//
			public const string ParamGroupName = Root + "." + "ParamGroupName" + "." + "String";

			//
			///<summary>Root for user created custom params</summary>
			//
			public const string CustomParamRoot = Root + "." + "CustomParam";

		}

		//
		///<summary>The list of standard permission names</summary>
		//
		public static class CorePerms
		{
			/// <summary>
			/// Expands to "PelviVel.Permission"; permission checks compare whole strings, so these
			/// values must stay unchanged once granted to users.
			/// </summary>
			public const string Root = NameRoot + Perms;
			public const string Admin = Root + "." + "Administration";
			public const string NoneRequired = Root + "." + "NoneRequired";
			public const string CanGetServiceParams = Root + "." + "CanGetServiceParams";
			public const string CanSetServiceParams = Root + "." + "CanSetServiceParams";
			public const string CanLeaseResources = Root + "." + "CanLeaseResources";
			public const string CanAccessAllResource = Root + "." + "CanAccessAllResource";
		}

		//
		///<summary>Interal use - This is the category that is appended to the URL to classify
		///the custom event into a generic category used if a custom one is not supplied</summary>
		//
		public static class CustomCategory
		{
			/// <summary>
			/// The leading and trailing dots are removed by CustomEventName, so only "Generic"
			/// lands in the built name.
			/// </summary>
			public const string Generic = "." + "Generic" + ".";
		}

		//
		///<summary>The names the device drivers use for the device constants. Each has the
		///value of the RCDevConst (or RCEvent) constant of the same meaning</summary>
		//
		[ RCLocalizable(false) ] public const string Devices_States_Connected = RCDevConst.States.Connected;
		[ RCLocalizable(false) ] public const string Devices_States_Running = RCDevConst.States.Running;
		[ RCLocalizable(false) ] public const string Devices_SubType_Camera = RCDevConst.SubTypes.Camera;

		//
		///<summary>Device comms events (RCDevConst.Events)</summary>
		//
		public static class General
		{
			public const string CommsLost = RCDevConst.Events.CommsLost;
			public const string CommsRestored = RCDevConst.Events.CommsRestored;
		}

		//
		///<summary>Live video events (RCDevConst.Events)</summary>
		//
		public static class LiveEvents
		{
			public const string MotionDetection = RCDevConst.Events.MotionDetection;
			public const string StreamLost = RCDevConst.Events.StreamLost;
			public const string VideoLost = RCDevConst.Events.VideoLost;
			public const string VideoRestored = RCDevConst.Events.VideoRestored;
		}

		//
		///<summary>The device events complex alarms are built from (RCDevConst.Events)</summary>
		//
		public static class MceEvent
		{
			public const string MotionDetection = RCDevConst.Events.MotionDetection;
			public const string TriggerAlarm = RCDevConst.Events.TriggerAlarm;
			public const string VideoLost = RCDevConst.Events.VideoLost;
			public const string VideoRestored = RCDevConst.Events.VideoRestored;
		}

		//
		///<summary>Device state names (RCDevConst.States)</summary>
		//
		public static class DevStates
		{
			public const string Connected = RCDevConst.States.Connected;
			public const string Running = RCDevConst.States.Running;
		}

		//
		///<summary>Device state names (RCDevConst.States)</summary>
		//
		public static class StateName
		{
			public const string StateConnected = RCDevConst.States.Connected;
			public const string StateRunning = RCDevConst.States.Running;
		}

		//
		///<summary>Device sub types (RCDevConst.SubTypes)</summary>
		//
		public static class DeviceSubType
		{
			public const string Alarm = RCDevConst.SubTypes.Alarm;
			public const string Camera = RCDevConst.SubTypes.Camera;
			public const string DVR = RCDevConst.SubTypes.DVR;
			public const string Encoder = RCDevConst.SubTypes.Encoder;
		}

		//
		///<summary>Device descriptions and serial params (RCDevConst.Descriptions, RCDevConst.Params)</summary>
		//
		public static class Devices
		{
			public const string EncoderDescription = RCDevConst.Descriptions.Encoder;
			public const string InputDescription = RCDevConst.Descriptions.Input;
			public const string SerialBaud = RCDevConst.Params.SerialBaud;
			public const string SerialDataBits = RCDevConst.Params.SerialDataBits;
			public const string SerialParity = RCDevConst.Params.SerialParity;
			public const string SerialStopBits = RCDevConst.Params.SerialStopBits;
		}

		//
		///<summary>Device params (RCDevConst.Params)</summary>
		//
		public static class Param
		{
			public const string ComplexAlarmLogic = RCDevConst.Params.ComplexAlarmLogic;
			public const string DuplicateEvent = RCDevConst.Params.DuplicateEvent;
			public const string EventState = RCDevConst.Params.EventState;

			public static class Device
			{
				public const string ConfigUrl = RCDevConst.Params.ConfigUrl;
			}
		}

		//
		///<summary>Event fields for an unknown location or user (RCEvent)</summary>
		//
		public static class GalvoZaKeys
		{
			public const string UnknownLocation = RCEvent.UnknownLocation;
			public const string UnknownUsername = RCEvent.UnknownUsername;
		}
	}
}
