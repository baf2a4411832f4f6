namespace JaldeMex.CCTV.UI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using JaldeMex.CCTV;
    using JaldeMex.CCTV.UI;
    using JaldeMex.CCTV.Client;
    using JaldeMex.CCTV.UI.Properties;

    // Factory that will help us locate remote control classes for devices
    // and building UI for them
    public class RCConfigCtrlFactory
    {
        private const string TypeLocal = "local://";
        private const string TypeIE = "ie://";
        private const string TypeFF = "ff://";
        private const string TypeHttp = "http://";

        // Config types
        private enum Types
        {
            Local,
            Http,
            IE,
            FF,
            Command
        }


        private static bool m_changeAppearance;
        private static FlatStyle m_flatstyle;
        private static Color m_borderColor;
        private static int m_borderSize;
        private static Color m_mouseDownBackColor;
        private static Color m_mouseOverBackColor;

        // Determine if a device has a config options available
        public static bool IsConfigurable(RCDevice device)
        {
            bool configurable = false;

            if (device != null)
            {
                string strConfig = device.GetStringValue("PelviVel.Devices.Param.ConfigUrl.String", String.Empty);

                if (strConfig != string.Empty)
                {
                    configurable = true;
                }
            }

            return configurable;
        }

        // Populate a passed in form with config UI and display it to the user
        // as a dialog box. Use the supplied style to change the UI appearance
        public static void PopulateFormAndShow(ref Form form, RCDevice device, RCServerClient serverclient, 
                                               bool onTop, FlatStyle flatStyle, Color BorderColor, int BorderSize,
                                               Color MouseDownBackColor, Color MouseOverBackColor)
        {
            m_changeAppearance = true;
            m_flatstyle = flatStyle;
            m_borderColor = BorderColor;
            m_borderSize = BorderSize;
            m_mouseDownBackColor = MouseDownBackColor;
            m_mouseOverBackColor = MouseOverBackColor;

            DoPopulateAndShow(ref form, device, serverclient, onTop);
        }

        // Populate a passed in form with config UI and display it to the user
        // as a dialog box. Use the specified style for the UI appearance
        public static void PopulateFormAndShow(ref Form form, RCDevice device, RCServerClient serverclient)
        {
            m_changeAppearance = false;
            PopulateFormAndShow(ref form, device, serverclient, false);
        }

        // Populate a passed in form with config UI and display it to the user
        // as a dialog box. 
        public static void PopulateFormAndShow(ref Form form, RCDevice device, RCServerClient serverclient, bool onTop)
        {
            m_changeAppearance = false;
            DoPopulateAndShow(ref form, device, serverclient, onTop);
        }


        // Populate a passed in form with config UI and display it to the user
        // as a dialog box
        private static void DoPopulateAndShow(ref Form form, RCDevice device, RCServerClient serverclient, bool onTop)
        {
            if (IsConfigurable(device) == false)
            {
                return;
            }

            string strConfig = device.GetStringValue("PelviVel.Devices.Param.ConfigUrl.String", String.Empty);

            Types Type = GetConfigType(strConfig);

            switch (Type)
            {
                case Types.Command:
                    String[] aArgs = strConfig.Split(new char[] { ' ' }, 2);

                    if (aArgs.Length == 1)
                    {
                        System.Diagnostics.Process.Start(aArgs[0]);
                    }
                    else
                    {
                        System.Diagnostics.Process.Start(aArgs[0], aArgs[1]);
                    }


                    break;

                case Types.IE:
                    string strPath = "http" + strConfig.Substring(2);
                    try
                    {
                        System.Diagnostics.Process.Start("IExplore.exe", strPath);
                    }
                    catch
                    {
                        System.Diagnostics.Process.Start(strPath);
                    }
                    break;

                case Types.FF:
                    string strPath2 = "http" + strConfig.Substring(2);
                    try
                    {
                        System.Diagnostics.Process.Start("firefox.exe", strPath2);
                    }
                    catch
                    {
                        System.Diagnostics.Process.Start(strPath2);
                    }

                    break;


                case Types.Http:
                    // Add browser to form and show it
                    WebBrowser browser;

                    browser = new WebBrowser();
                    browser.AllowWebBrowserDrop = false;
                    browser.Dock = DockStyle.Fill;
                    browser.Location = new Point(0, 0);
                    browser.MinimumSize = new Size(20, 20);
                    browser.Name = "browser";
                    browser.Size = browser.PreferredSize;
                    browser.TabIndex = 0;
                    browser.Url = new Uri(strConfig);

                    form.Controls.Add(browser);
                    form.Text = device.FullName + " " + Resources.ConfigCtrlTitleWeb;
                    form.TopMost = onTop;
                    form.ShowDialog();
                    break;

                case Types.Local:
                    // Add our control to this form
                    // and show it as a modal
                    String strControl = strConfig.Substring(strConfig.ToLower().IndexOf(TypeLocal) + TypeLocal.Length);

                    try
                    {
                        System.Type type = System.Type.GetType(strControl);

                        IRCConfigCtrl ctrl = Activator.CreateInstance(type) as IRCConfigCtrl;
                        ctrl.DeviceID = device.DeviceID;
                        ctrl.SetClient(serverclient);

                        // should we change the control's appearance, only do it 
                        // if the flag was set, otherwise let the control use its
                        // default style
                        if (m_changeAppearance == true)
                        {
                            ctrl.BorderColor = m_borderColor;
                            ctrl.BorderSize = m_borderSize;
                            ctrl.FlatStyle = m_flatstyle;
                            ctrl.MouseDownBackColor = m_mouseDownBackColor;
                            ctrl.MouseOverBackColor = m_mouseOverBackColor;
                        }

                        // cast to get access to control class to set the 
                        // other properties of the control
                        Control cntrl = ctrl as Control;

                        cntrl.BackColor = Color.Transparent;
                        cntrl.Dock = DockStyle.Fill;
                        cntrl.Location = new Point(0, 0);
                        cntrl.Name = "nvr";
                        cntrl.Size = cntrl.PreferredSize;
                        cntrl.TabIndex = 0;
                        cntrl.Visible = true;

                        form.Controls.Add(cntrl);
                        form.Text = device.FullName + " " + Resources.ConfigCtrlTitleLocal;
                    }
                    catch (Exception ex)
                    {
						ex.ToString();
                        MessageBox.Show(Resources.ConfigCtrlErrorText,
                                        Resources.ConfigCtrlErrorTitle,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Hand);
                        break;
                    }

                    form.TopMost = onTop;
                    form.ShowDialog();
                    break;
            }
        }


        // Get the config type from the url
        private static Types GetConfigType(string configURL)
        {
            if (configURL.ToLower().StartsWith(TypeHttp) == true)
            {
                return Types.Http;
            }
            else if (configURL.ToLower().StartsWith(TypeLocal) == true)
            {
                return Types.Local;
            }
            else if (configURL.ToLower().StartsWith(TypeIE) == true)
            {
                return Types.IE;
            }
            else if (configURL.ToLower().StartsWith(TypeFF) == true)
            {
                return Types.FF;
            }
            else
            {
                return Types.Command;
            }
        }
    }
}
