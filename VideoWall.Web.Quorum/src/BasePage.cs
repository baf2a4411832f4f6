/*
 * Base for the site's pages that gives them the current brand, small literal controls for markup,
 * the server's current layout and a platform store shared by the whole application. The store is
 * created lazily by the first request that reads PlatStore, from a file named by the brand's
 * "WallDevices" string, and is kept in application state under "Platforms" for later requests.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.Configuration;

namespace VideoWall.Web.Quorum
{
    public abstract class BasePage : Page
    {
        private string GetConfigFile(string name)
        {
            string configDir = null;
            try
            {
                // Look for setting in config file
                configDir = System.Configuration.ConfigurationManager.AppSettings["ConfigDir"];
    
                if (configDir != null)
                {
                    // Ensure the directory exists
                    if (System.IO.Directory.Exists(configDir) == false)
                    {
                        // Create the directory!!!
                        System.IO.Directory.CreateDirectory(configDir);
                    }
                }

                return System.IO.Path.Combine(configDir, name);
            }
            catch
            {
                // On any kind of error, revert back to defaults....
                return this.Server.MapPath(name);
            }
        }


        private PlatformStore GetPlatforms(HttpApplicationState app)
        {
            // Application state is locked so that two concurrent requests cannot both see a
            // missing entry and each build a store.
            app.Lock();
            try
            {
                if (app["Platforms"] == null)
                {
					string filename = Brand.GetString("WallDevices");
                    app["Platforms"] = new PlatformStore(filename);
                }
            }
            catch (PlatformStoreException expn)
            {
                // A failed load is only logged; the entry stays null, so this call returns null
                // and the next call tries again.
                Log.ERROR("BasePage", "Error with platform store: {0}", expn.ToString());
            }
            catch (Exception e)
            {
                Log.ERROR("BasePage", "Error: Error while getting supported platforms: {0}.", e.ToString());
            }
            finally
            {
                app.UnLock();
            }
            return app["Platforms"] as PlatformStore;
        }

        protected Galvoza.Branding.Brand Brand
        {
            get { return Galvoza.Branding.BrandingManager.GetManager().CurrentBrand; }
        }

        /// <summary>
        /// Generate a <br /> control
        /// </summary>
        protected Literal LineBreak
        {
            // Each read builds a new Literal, so the property can be added at several places in
            // one page.
            get { return new Literal() { Text = "<br />" }; }
        }

        protected Literal Space
        {
            get { return new Literal() { Text = " " }; }
        }

        protected MPDLayout CurrentLayout
        {
            get
            {
                // Queries the server on every read and can throw whatever MPDServer.Layout raises.
                return MPDServer.Layout.GetLayout();
            }
        }

        protected PlatformStore PlatStore
        {
            get
            {
                return this.GetPlatforms(this.Application);
            }
        }
    }
}
