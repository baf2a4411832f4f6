using System;
using System.Security;
using Galvoza.NetMedEx.Utility.Logging;
using VideoWall.Server.Modules;


namespace VideoWall.Server.Modules
{
	internal class CoviScanManager : IDisposable
	{
		#region Member Variables
		IMPDSystem m_settings;
		
		VideoWall.Server.CoviWebClientService.ClientService m_client;
		VideoWall.Server.CoviWebClientService.WSResult m_result;
		VideoWall.Server.CoviWebClientService.Session m_session;
		
		string m_name;
		string m_ipAddress;
		string m_port;
		string m_userName;
		string m_passHash;

		protected bool m_fdisposed;
		#endregion
		
		#region Public Members
		internal string Name { get { return m_name; } }
		internal string IpAddresss { get { return m_ipAddress; } }
		internal string Port { get { return m_port; } }
		internal string UserName { get { return m_userName; } }
		
		internal CoviScanManager(IMPDSystem settings, string name)
		{
			m_settings = settings;
			m_name = name;
		}

		internal VideoWall.Server.CoviWebClientService.MediaStream[] CameraStreams(Guid cam)
		{
			CheckLogin();
			VideoWall.Server.CoviWebClientService.MediaStream[] streams = null;
			try
			{
				streams = m_client.GetCameraStreams(m_session.Guid, cam, out m_result);
			}
			catch(Exception ex)
			{
				MPDLog.ERROR("CoviModule", "Failed to get stream list : {0}", ex.ToString());
				throw new Exception("Failed to get stream list", ex);
			}

			if(!m_result.Succeeded)
			{
				throw new Exception(m_result.ErrorMessage + "\n" + m_result.InnerException);
			}

			Logout();
			return streams;
		}

		internal VideoWall.Server.CoviWebClientService.Camera[] CameraList()
		{
			CheckLogin();
			
			VideoWall.Server.CoviWebClientService.Camera[] cams = null;

			try
			{
                cams = m_client.CameraList(m_session.Guid, out m_result);
			}
			catch(Exception ex)
			{
				MPDLog.ERROR("CoviModule", "Failed to get camera list : {0}", ex.ToString());
				throw new Exception("Failed to get camera list", ex);
			}

			if(!m_result.Succeeded)
			{
				throw new Exception(m_result.ErrorMessage + "\n" + m_result.InnerException);
			}

			Logout();
			return cams;
		}
		
		internal string GetVideoAccessToken(MPDDevice dev)
		{
			CheckLogin();

			string accessToken = string.Empty;

			try
			{
				accessToken = m_client.GetVideoAccessTokenForCamera(m_session.Guid, new Guid( dev.DeviceID ), VideoWall.Server.CoviWebClientService.VideoAccessType.Live, out m_result);
			}
			catch(Exception ex)
			{
				MPDLog.ERROR("CoviModule", "Failed to get video access token : {0}", ex.ToString());
				throw new Exception("Failed to get video access token", ex);
			}

			if(!m_result.Succeeded)
			{
				throw new Exception(m_result.ErrorMessage + "\n" + m_result.InnerException);
			}
			
			Logout();
			return accessToken;
		}
		#endregion

		#region Private Methods
		private void CleanUp()
		{
			if(m_client != null)
			{
                m_client.Abort();
				m_client.Dispose();
				m_client = null;
			}
		}				
	
		public static string CreateMd5Hash(string input)
		{
			try
			{
			string cPbass = "a?bb811++" +
			input+
			"+de*";

			Byte[] bytes = System.Text.Encoding.ASCII.GetBytes(cPbass);

			System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
			byte[] hash = md5.ComputeHash(bytes);

			return System.Convert.ToBase64String(hash);
			}
			catch(Exception ex)
			{
				MPDLog.ERROR("CoviModule", "Failed to generate MD5 hash for password", ex.ToString());
				return string.Empty;
			}
		}

		private void GetClientService()
		{
			MPDLog.DEBUG("CoviModule", "Needing new ClientService");

			try
			{
				m_ipAddress = m_settings.GetValue( "CoviScanManagerAddress", "10.0.1.13");
				m_port = m_settings.GetValue( "CoviScanMangerPort", "1672");
				m_userName = m_settings.GetValue( "CoviUserName", "Administrator");
				m_passHash = m_settings.GetValue( "CoviPasswordHash", CreateMd5Hash("DEFAULT_PASSWORD"));

				m_client = new VideoWall.Server.CoviWebClientService.ClientService();
				m_client.Url = "http://" + m_ipAddress + ":" + m_port + "/WebService/ClientService.asmx";
			}
			catch(Exception ex)
			{
				MPDLog.ERROR("CoviModule", "Failed to obtain Web Services reference : {0}", ex.ToString());

				return;
			}
		}

		private void CheckLogin()
		{
			MPDLog.DEBUG("CoviModule", "CheckLogin Called");

			try 
			{
				if(m_client == null)
				{
					GetClientService();
				}

				if(m_session == null)
				{
					MPDLog.DEBUG("CoviModule", "Attempting to login");

					m_session = m_client.Login(m_userName, m_passHash , out m_result);
				}
				else
				{
					MPDLog.DEBUG("CoviModule", "Already logged in, just tapping ClientService");
					m_client.TapTap(m_session.Guid, out m_result);
				}

				if(!m_result.Succeeded)
				{
					throw new Exception( m_result.ErrorMessage + "\n" + m_result.InnerException );
				}
			}
			catch( Exception ex )
			{
				MPDLog.ERROR("CoviModule", "Failed to log on to Scan Manager : {0}", ex.ToString());
				throw new Exception("Failed to log on to Scan Manager", ex);
			}
		}

		private void Logout()
		{
			try 
			{
				if(m_client == null)
				{
					GetClientService();
				}

				if(m_session == null)
				{
					return;
				}

				m_client.Logout(m_session.Guid);				
				m_session = null;
			}
			catch( Exception ex )
			{
				MPDLog.ERROR("CoviModule", "Failed to log out from Scan Manager : {0}", ex.ToString());
				throw new Exception("Failed to log out from the Scan Manager", ex);
			}
		}
        #endregion

        #region IDisposable
        ~CoviScanManager()
		{
			this.InternalDispose(false);
		}

		/// <summary>
		/// Dispose all resources.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize( this );
			this.InternalDispose(true);
		}

		/// <summary>
		/// Internal disposal method.
		/// </summary>
		protected void InternalDispose(bool disposing)
		{
			lock(this)
			{
				if(disposing && !m_fdisposed)
				{
					m_fdisposed = true;
					this.CleanUp();
				}
			}
		}
	
		#endregion
	}
}
