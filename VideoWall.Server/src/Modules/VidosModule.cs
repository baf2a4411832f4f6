using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using Galvoza.Core.Access;
using Galvoza.SDKs.NMClientSDK;
using Galvoza.Shared.Events;

namespace VideoWall.Server.Modules
{
	class VidosModule : MarshalByRefObject, IDisposable, IMPDVidosSupport, IMPDLayout, IMPDModule
	{
        private readonly string NAME;
        private const string STREAM_FILTER = "VidosFilterOutStream";
        private const string FILTEROUT_NONE = "none";
        private const string FILTEROUT_STREAM1 = "stream1";
        private const string FILTEROUT_STREAM2 = "stream2";

        #region Construction

        public VidosModule(MPDSystem mpd)
        {
            NAME = (this as IMPDModule).Name;
            m_mpd = mpd;
            m_settings = m_mpd;

            m_mpd.RegisterModuleType(typeof(IMPDVidosSupport), this);

            // We can only support matrix layouts
            VidosLayout.CreateMatrixLayout(1, 1);
            VidosLayout.CreateMatrixLayout(2, 2);
            VidosLayout.CreateMatrixLayout(3, 3);
            VidosLayout.CreateMatrixLayout(4, 4);
            VidosLayout.CreateMatrixLayout(5, 5);

            if (m_settings.GetValue(NAME, "stop") == "run")
            {
                (this as IMPDModule).Start();
            }
        }

        #endregion

        #region Destruction

		public override object InitializeLifetimeService()
		{
			return null;
		}
		~VidosModule()
		{
			InternalDispose(false);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			InternalDispose(true);
		}

		protected void InternalDispose(bool disposing)
		{
			lock(this)
			{
				if(disposing && !m_fdisposed)
				{
					m_fdisposed = true;
					CleanUp();
                    m_mpd.UnregisterModuleType(typeof(IMPDVidosSupport));
				}
			}
		}
        
        #region Housekeeping

        void CleanUp()
		{
            try
            {
                if (m_isStarted)
                {
                    m_mpd.SubstituteModuleType(typeof(IMPDLayout), m_layout);

                    m_eventListener.Disconnect();
                    m_eventListener.Dispose();
                    m_eventListener = null;

                    AccCmd cmd = new AccCmd("stop", "/lorvalia/RCP/localhost:1756/server");
                    AccRouter.GetInstance().SendCommand(cmd);

                    m_isStarted = false;
                }
            }
            catch
            {
            }
        }

        #endregion

        #endregion

        #region Variables and Properties

		protected bool m_fdisposed;

		private MPDSystem m_mpd;
        private IMPDSystem m_settings;
        private IMPDLayout m_layout;

        private EventListener m_eventListener;

        private bool m_isStarted;

        private string m_filter = FILTEROUT_NONE;

        #endregion

        #region Helpers

        private void AddParameters(AccCmd cmd)
        {
            cmd.AddParam("devicename", m_settings.GetValue("vidosname", "Rapid Video Wall"));
            cmd.AddParam("devicetype", m_settings.GetValue("vidostype", "VideoWall"));

            string addr, mask, gateway, dns;
            bool dhcp;

            NetUtility.GetIPConfig(out addr, out mask, out gateway, out dns, out dhcp);

            cmd.AddParam("deviceaddress", addr);
            cmd.AddParam("devicemask", mask);
            cmd.AddParam("devicegateway", gateway);
            cmd.AddParam("devicemac", NetUtility.GetMACAddress());

            MPDLayout layout = Modules.Layout.GetLayout();
            cmd.AddParam("vidoslayouts", VidosLayout.GetLayoutKeys());
            cmd.AddParam("vidoslayout", VidosLayout.FindLayout(layout));
        }

        private void UpdateVIDOSClients()
        {
            AccCmd cmd = new AccCmd("set", "/lorvalia/RCP/localhost:1756/server");
            cmd.AddParam("vidoslayout", VidosLayout.FindLayout(m_layout.GetLayout()));
            AccRouter.GetInstance().SendCommand(cmd);
        }

        #endregion

        #region Handlers

        void m_eventListener_GenericEvent(object sender, EventListenerArgs args)
        {
            try
            {
                VidosEventString vidosEvent = new VidosEventString(args.Source);

                switch (args.Name)
                {
                    case "layout":
                        {
                            int layout = vidosEvent.Layout;
                            Modules.Layout.SetLayout(new MPDLayout(layout, layout));
                        }
                        break;
                    case "connect":
                        {
                            if (m_filter == FILTEROUT_STREAM1)
                                vidosEvent.ForceStream2();
                            else if (m_filter == FILTEROUT_STREAM2)
                                vidosEvent.ForceStream1();
                            
                            string url = vidosEvent.ConnectTarget;
                            int index = vidosEvent.Tile;

                            List<MPDParam> param = new List<MPDParam>();
                            param.Add(new MPDParam("username", "live", "string"));
                            param.Add(new MPDParam("password", "", "string"));

                            MPDDevice dev = new MPDDevice("VIDOS", "VIDOS Device", Guid.NewGuid().ToString(), url, "", param.ToArray());

                            Modules.Control.Connect(index, dev, true);
                        }
                        break;
                    case "disconnect":
                        {
                            int index = vidosEvent.Tile;
                            Modules.Control.Disconnect(index);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
        }

        #endregion

        #region IMPDLayout implementation
        
        System.Drawing.Rectangle[] IMPDLayout.GetScreens()
		{
            return m_layout.GetScreens();
		}

        MPDLayout[] IMPDLayout.GetLayouts()
        {
            return VidosLayout.GetLayouts();
        }

        void IMPDLayout.SetLayouts(MPDLayout[] layouts)
        {
            // We can't be setting layouts
        }

		void IMPDLayout.SetLayout(MPDLayout layout)
		{
            if (layout == null || layout.Count > Program.MaxViews) return;
            m_layout.SetLayout(layout);
            UpdateVIDOSClients();
		}

		void IMPDLayout.SetLayout(String name)
		{
			MPDLayout layout = GetLayout(name);
            if (layout == null || layout.Count > Program.MaxViews) return;
            (this as IMPDLayout).SetLayout(layout);
        }

		MPDLayout IMPDLayout.GetLayout()
		{
			return m_layout.GetLayout();
		}

        private MPDLayout GetLayout(string name)
        {
            MPDLayout layout = null;

            MPDLayout[] layouts = (this as IMPDLayout).GetLayouts();

            if (layouts != null && layouts.Length > 0)
            {
                foreach (MPDLayout l in layouts)
                {
                    if (l.Name == name)
                    {
                        layout = l;
                        break;
                    }
                }
            }

            return layout;
        }

		MPDLayout IMPDLayout.GetLayout(string name)
		{
			return GetLayout(name);
		}

		MPDDevice IMPDLayout.GetCurrentDevice(int view)
		{
			return m_layout.GetCurrentDevice(view);
		}

		int IMPDLayout.GetVacantView()
		{
			return m_layout.GetVacantView();
		}

		int IMPDLayout.GetTotalViews()
		{
			return m_layout.GetTotalViews();
		}

		int IMPDLayout.GetActiveViews()
		{
			return m_layout.GetActiveViews();
		}

		byte[] IMPDLayout.GetSnapshot(int view)
		{
			return m_layout.GetSnapshot(view);
		}

		int IMPDLayout.FindViewContaining(MPDDevice device)
		{
			return m_layout.FindViewContaining(device);
		}

		#endregion

        #region IMPDModule implementation
        string IMPDModule.Name
        {
            get
            {
                return "VIDOSModule";
            }
        }

        string IMPDModule.Description
        {
            get
            {
                return "Implements support for VIDOS clients, emulating a VIDOS video wall.";
            }
        }

        void IMPDModule.Start()
        {
            m_settings.SetValue(NAME, "run");

            if (!m_isStarted)
            {
                m_filter = m_settings.GetValue(STREAM_FILTER, FILTEROUT_NONE).ToLower();

                m_eventListener = new EventListener();
                m_eventListener.GenericEvent += new EventListenerDelegate(m_eventListener_GenericEvent);
                m_eventListener.Connect("/lorvalia/vidosevents");
            
                try
                {
                    AccCmd cmd = new AccCmd("listen", "/lorvalia/RCP/localhost:1756/server");
                    AddParameters(cmd);
                    AccRouter.GetInstance().SendCommand(cmd);

                    m_isStarted = true;

                    // Swap out our layout provider
                    m_layout = (IMPDLayout)m_mpd.SubstituteModuleType(typeof(IMPDLayout), this);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error setting up lorvalia discoverable function");
                    Console.WriteLine(e.ToString());
                }
            }
        }

        void IMPDModule.Stop()
        {
            m_settings.SetValue(NAME, "stop");

            if (m_isStarted)
            {
                CleanUp();
            }
        }

        bool IMPDModule.Started
        {
            get
            {
                return m_isStarted;
            }
        }
        #endregion
    }
}
