/*
 * Hands out service proxies for devices to authenticated clients. Both interface methods
 * authenticate the token, check their arguments and check access to the device before asking the
 * RCNetDevMgr singleton for it. GetDeviceService returns the proxy of the first service whose type
 * matches. ListDeviceServices climbs container links until it reaches a registered network device,
 * then filters that device's multiplexed sources down to those that carry the requested device.
 * RecLocationLoadComparer orders record services by location distance from a device, then by load.
 */
using System;
using System.Collections;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV.NetDevice;
using JaldeMex.CCTV.Server.Store;
using System.Collections.Generic;

namespace JaldeMex.CCTV.Server
{
	internal class RecLocationLoadComparer :
		IComparer<IRCRecordService>
	{
		private string m_deviceLocation;

		public RecLocationLoadComparer( string deviceLocation )
		{
			m_deviceLocation = deviceLocation;
		}
		#region IComparer<IRCRecordService> Members

		/// <summary>
		/// Sorts by the value RCDevice.CompareLocations gives for each service's device location,
		/// and uses Load only to break ties. The same reference returns 0 without any lookups.
		/// </summary>
		int IComparer<IRCRecordService>.Compare( IRCRecordService x, IRCRecordService y )
		{
			if( x == y )
			{
				return 0;
			}

			// Compare relative hop distances.
			long dx = RCDevice.CompareLocations( m_deviceLocation, x.Device.DeviceInfo.Location );
			long dy = RCDevice.CompareLocations( m_deviceLocation, y.Device.DeviceInfo.Location );
			
			// For example, dx=1 and dy=3 give a negative result, so x sorts first whatever the two
			// loads are.
			int rc = dx.CompareTo( dy );
			if( rc != 0 )
			{
				// We're done here
				return rc;
			}

			// Compare loads instead
			return x.Load.CompareTo( y.Load );
		}

		#endregion
	}
	
	/// <summary>
	/// Service for handling requests for proxies of device services.
	/// </summary>
	public class RCDeviceServiceManager : RCClientServiceBase, IRCDeviceServiceManager, IRCClientService
	{
		private static RCServiceInfo sm_info = new RCServiceInfo( "PelviVel.DeviceServices", new Type[]{ typeof( IRCDeviceServiceManager ) } );

		#region internal properties

		/// <summary>
		/// Convenience property
		/// </summary>
		private RCNetDevMgr NetDevMgr
		{
			get{ return RCNetDevMgr.Instance; }
		}

		/// <summary>
		/// Explicit version of this
		/// </summary>
		private IRCDeviceServiceManager IThis
		{
			get{ return this; }
		}

		#endregion

		protected sealed override string GetLicenseProductName()
		{
			return( "RapidCCTV.Server" );
		}

		#region construction / finalisation

		/// <summary>
		/// Constructor
		/// </summary>
		public RCDeviceServiceManager() : base( sm_info )
		{
		}

		/// <summary>
		/// Dispose method.
		/// </summary>
		/// <param name="isDisposing"><c>true</c> for voluntary disposal</param>
		protected override void Dispose( bool isDisposing )
		{
			try
			{

			}
			finally
			{
				base.Dispose( isDisposing );
			}
		}

		#endregion

		#region IRCDeviceServiceManager Members

		[RCPermission("PelviVel.Permission.NoneRequired")]
		IRCNetServiceProxy IRCDeviceServiceManager.GetDeviceService(
			string token, 
			string deviceID, Type serviceType )
		{
			// The object returned by Authenticate is disposed when the block exits, including when
			// it exits through the early return or a throw.
			using( Authenticate( token ) )
			{
				ParamCheck.NotNullOrEmpty( deviceID );
				ParamCheck.NotNull( serviceType );

				CheckCanAccess( deviceID );

				LOG.DEBUG( true, "Getting service of type {0} for device {1}", 
					serviceType.ToString(), deviceID );

				// Get this device
				IRCNetDevice device = RCNetDevMgr.Instance.GetDevice( deviceID );
				if ( device == null )
				{
					throw new ApplicationException( "Unable to find this device" );
				}

				// Run through services until we find one of this type.
				foreach( IRCNetDevService service in device.ListServices() )
				{
					// Same type
					if ( serviceType == service.ServiceType )
					{
						// Type equality is exact, so a service whose type only derives from
						// serviceType does not match. The first match in list order wins.
						return service.Proxy;
					}
				}
			}
			// Reached when the device has no service of the requested type.
			return null;
		}

		[RCPermission("PelviVel.Permission.NoneRequired")]
		IRCNetServiceProxy[] IRCDeviceServiceManager.ListDeviceServices( string token, 
			string deviceID )
		{
			using( Authenticate( token ) )
			{
				ParamCheck.NotNullOrEmpty( deviceID );
				CheckCanAccess( deviceID );

				LOG.DEBUG( true, "Listing services on device {0}", deviceID );


				// Get this device
				IRCNetDevice pivotalDevice = null;
				string current = deviceID;
				bool container = false;
				// If deviceID is not a network device itself, follows ContainerID upward until one
				// is. Any step without an RCDevice or a container throws.
				while( ( pivotalDevice = RCNetDevMgr.Instance.GetDevice( current ) ) == null )
				{
					container = true;
					RCDevice dev = RCNetDevMgr.Instance.GetRCDevice( current );
					if ( dev == null || !dev.HasContainer )
					{
						throw new ApplicationException( "Unable to find device or container device." );
					}

					// Iterate
					current = dev.ContainerID;
				}

				//
				// Iterate over and return...
				//
				List<IRCNetServiceProxy> rc = new List<IRCNetServiceProxy>();
				foreach( IRCNetDevService service in pivotalDevice.ListServices() )
				{
					// Need to filter here for multiplexing
					if ( container && service is IRCDeviceSource )
					{
						IRCDeviceSource source = service as IRCDeviceSource;
						// When reached through a container, a source service is kept only if it
						// reports a non-negative index for the original deviceID.
						if ( source.GetDeviceIndex( deviceID ) < 0 )
						{
							continue;
						}
					}

					// Proxy might be null for those that don't have one.
					if ( service.Proxy != null )
					{
						rc.Add( service.Proxy );
					}
				}
			
				return rc.ToArray();
			}
		}

		#endregion
	}
}
