using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Resources;
using System.Web;

namespace Galvoza.Branding
{
	/// <summary>
	/// Base class for loading and managing UI elements that will change
	/// with branding.
	/// 
	/// Multiple products may be supported by a single brand,
	/// set the Product property to specify which.
	/// </summary>
	public abstract class Brand
	{
        #region Public Product support

        public string Product
        {
            set { m_product = value;}
            get { return m_product; }
        }

        private string m_product = "default";

        #endregion

        #region Product Reflection Structures
        /// <summary>
        /// Reflection structure
        /// </summary>
        [System.Xml.Serialization.XmlRootAttribute("ProductItem")]
        public class ProductItem
        {
            private string m_name;
            private string m_value;

            public ProductItem()
            { 
            }

            [System.Xml.Serialization.XmlAttributeAttribute("name")]
            public string Name
            {
                get { return m_name; }
                set { m_name = value; }
            }
            [System.Xml.Serialization.XmlText()]
            public string Value
            {
                get { return m_value; }
                set { m_value = value; }
            }

         }

        /// <summary>
        /// Reflection structure
        /// </summary>
        [System.Xml.Serialization.XmlRootAttribute("ProductInfo")]
        public class ProductInfo
        {
            private string m_name;
            private ProductItem[] m_items;
            private Dictionary<string, string> m_itemMap;

            public ProductInfo()
            {
            }

            [System.Xml.Serialization.XmlAttributeAttribute("name")]
            public string Name
            {
                get { return m_name; }
                set { m_name = value; }
            }

            /// <summary>
            /// Retrieves an array of the ProductItem's.
            /// Implementer's should return NULL to indicate no
            /// items for this product.
            /// </summary>
            [System.Xml.Serialization.XmlArray()]
            public ProductItem[] Items
            {
                get { return m_items; }
                set {
                    m_items = value;
                    m_itemMap = new Dictionary<string, string>();
                   
                    if (value != null)
                    {
                        foreach (ProductItem item in value)
                        {
                            m_itemMap.Add(item.Name, item.Value);
                        }
                    }
                }
            }

            /// <summary>
            /// Returns a hashmap
            /// </summary>
            [System.Xml.Serialization.XmlIgnore]
            public Dictionary<string, string> ItemMap
            {
                get { return m_itemMap; }

            }

        }
        #endregion

        #region Abstract Model

        /// <summary>
		/// Retrieve an object from the brand
		/// </summary>
		/// <returns>System.Object the Brandable object</returns>
        /// <param name="name">A string representing the brandable object to retrieve</param> 
        protected abstract Object GetBrandObject(String name);

        /// <summary>
		/// Retrieve an string from the brand
		/// </summary>
		/// <returns>System.String the Brandable string</returns>
        /// <param name="name">A string representing the brandable string to retrieve</param> 
        protected abstract String GetBrandString(String name);

        /// <summary>
		/// Retrieve an Stream from the brand
		/// </summary>
		/// <returns>System.IO.Stream the Brandable Stream</returns>
		/// <exception cref="System.IO.IOException">System.IO.FileLoadException</exception>
        /// <param name="name">A string representing the brandable stream to retrieve</param> 
        protected abstract System.IO.Stream GetBrandStream(String name);

       

        #endregion

        #region Public Interface

        /// <summary>
		/// Retrieve an Image from the brand
		/// </summary>
		/// <returns>System.Bitmap the Brandable Image</returns>
        /// <param name="name">A string representing Brandable Image to retrieve</param> 
        public Image GetImage(String name)
		{
			try
			{
				
				return (Image)GetBrandObject(Translate(name));

			}
            catch
			{
				return null;
			}
		}

        /// <summary>
		/// Retrieve an string from the brand
		/// </summary>
		/// <returns>System.String the Brandable string</returns>
        /// <param name="name">A string representing the brandable string to retrieve</param> 
        public string GetString(String name)
        {
            try
            {
                return GetBrandString(Translate(name));
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
		/// Retrieve an Icon from the brand
		/// </summary>
		/// <returns>System.Icon the Brandable Icon</returns>
        /// <param name="name">A string representing Brandable Value to retrieve</param> 
        public Icon GetIcon(String name)
		{
            try
            {
			
			    return (System.Drawing.Icon)GetBrandObject(Translate(name));

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
		/// Retrieve an Image from the brand
		/// </summary>
		/// <returns>System.IO.Stream </returns>
        /// <param name="name">A string representing Brandable Value to retrieve</param> 
        public Stream GetStream(String name)
        {
            try
            {

                return GetBrandStream(Translate(name));

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieve an object from the brand
        /// </summary>
        /// <returns>System.Object the Brandable object</returns>
        /// <param name="name">A string representing the brandable object to retrieve</param>
        public object GetObject(String name)
        {
            try
            {
            
                return GetBrandObject(Translate(name));
                
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes an image to the BrandingHttpHandler output stream.
        /// The context.Request.QueryString must contain "Name" argument.
        /// The context.Request.QueryString can contain a "Type" argument of "Png", "Gif", or "Jpeg". This will determine the returned image return format.
        /// The context.Request.QueryString can contain a "Width" and "Height" argument to force sizing of the image.
        /// 
        /// This method usually would not be accessed directly but by URL request to the BrandingHttpHandler, this method is provided for
        /// the server side developer who may require more complex HTTP handling.
        /// 
        /// Image must be returned by GetBrandObject with the name specified in context.Request.QueryString["Name"]
        /// </summary>
        /// <param name="context">The current Web context</param>
        public void GetWebImage(HttpContext context)
        {
            string contentType = string.Empty;
            ImageFormat format = null;
            string type = context.Request.QueryString["Type"];
            switch (type)
            {
                case "Png":
                    contentType = "image/png";
                    format = ImageFormat.Png;
                    break;
                case "Jpeg":
                    contentType = "image/jpeg";
                    format = ImageFormat.Jpeg;
                    break;
                case "Gif":
                    contentType = "image/gif";
                    format = ImageFormat.Gif;
                    break;
                default:
                    contentType = "image/png";
                    format = ImageFormat.Png;
                    break;
            }

            GetWebImage(contentType, format, context);
        }

        /// <summary>
        /// Writes an image to the BrandingHttpHandler output stream.
        /// The context.Request.QueryString must contain "Name" argument.
        /// The context.Request.QueryString can contain a "Width" and "Height" argument to force sizing of the image.
        /// 
        /// This method usually would not be accessed directly but by URL request to the BrandingHttpHandler, this method is provided for
        /// the server side developer who may require more complex HTTP handling.
        /// 
        /// Image must be returned by GetBrandObject with the name specified in context.Request.QueryString["Name"]
        /// </summary>
        /// <param name="context">The current Web context</param>
        public void GetWebImage(ImageFormat format, HttpContext context)
        {
            string contentType = string.Empty;
            if (format == ImageFormat.Png)
                contentType = "image/png";
            else if (format == ImageFormat.Jpeg)
                contentType = "image/jpeg";
            else if (format == ImageFormat.Gif)
                contentType = "image/gif";
            else
                throw new BrandException(string.Format("ImageFormat {0} not supported!", format.ToString()));

            GetWebImage(contentType, format, context);

        }

        /// <summary>
        /// Writes an image to the BrandingHttpHandler output stream.
        /// The context.Request.QueryString must contain "Name" argument.
        /// The context.Request.QueryString can contain a "Width" and "Height" argument to force sizing of the image.
        /// 
        /// This method usually would not be accessed directly but by URL request to the BrandingHttpHandler, this method is provided for
        /// the server side developer who may require more complex HTTP handling.
        /// 
        /// Image must be returned by GetBrandObject with the name specified in context.Request.QueryString["Name"]
        /// </summary>
        /// <param name="context">The current Web context</param>
        private void GetWebImage(string contentType, ImageFormat format, HttpContext context)
        {
            string name = context.Request.QueryString["Name"];
            string width = context.Request.QueryString["Width"];
            string height = context.Request.QueryString["Height"];

            if (string.IsNullOrEmpty(name))
                throw new BrandException("GetWebImage requires a resource name!");

            context.Response.ContentType = contentType;

            Image img = null;

            if (!string.IsNullOrEmpty(width) && !string.IsNullOrEmpty(height))
            {
                // The size comes from the query string, so each side is capped; scaling up stays allowed.
                const int MaxWebImageSide = 2048;
                int twidth = Math.Min(Convert.ToInt32(width), MaxWebImageSide);
                int theight = Math.Min(Convert.ToInt32(height), MaxWebImageSide);

                Bitmap bmp = new Bitmap(GetImage(name), twidth, theight);
                img = bmp;
            }
            else
                img = GetImage(name);

            MemoryStream stream = new MemoryStream();
            img.Save(stream, format);
            try
            {
                byte[] buffer = stream.ToArray();
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
            }
            catch (Exception e)
            {
                throw new BrandException("Error writing to stream!", e);
            }
        }

        /// <summary>
        /// Writes an icon to the BrandingHttpHandler output stream.
        /// The context.Request.QueryString must contain "Name" argument.
        /// </summary>
        /// <param name="context">The current Web context</param>
        public void GetWebIcon(HttpContext context)
        {
            string name = context.Request.QueryString["Name"];
            if (string.IsNullOrEmpty(name))
                throw new BrandException("GetWebIcon requires a resource name!");

            context.Response.ContentType = "image/icon";

            Icon icon = GetIcon(name);

            MemoryStream stream = new MemoryStream();
            icon.Save(stream);
            try
            {
                byte[] buffer = stream.ToArray();
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
            }
            catch (Exception e)
            {
                throw new BrandException("Error writing to stream!", e);
            }
        }

		#endregion

        #region Private Methods

        private string Translate(string stringToTranslate)
        {

            try
            {
                if (m_productInfoDict == null && !GetProductMap())
                    return stringToTranslate; // No product mappings we return the string.

                if (!m_productInfoDict.ContainsKey(m_product)) /* Is the product in the list of product items? */
                    return stringToTranslate; /*No, return default */

                if (!m_productInfoDict[m_product].ItemMap.ContainsKey(stringToTranslate)) /*does the item translate?*/
                    return stringToTranslate; /* No return default */

                return m_productInfoDict[m_product].ItemMap[stringToTranslate]; /* Return translated value*/

            }
            catch (Exception )
            {
                return stringToTranslate; /* Return default */
            }
        }

        private bool GetProductMap()
        {
            try
            {
                string mappingXml = GetBrandString("Products");   

                if(string.IsNullOrEmpty(mappingXml))
                    return false;

                System.Xml.Serialization.XmlSerializer ser
                    = new System.Xml.Serialization.XmlSerializer(typeof(ProductInfo[]));

                System.IO.StringReader reader = new System.IO.StringReader(mappingXml);

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                XmlReader xmlReader = XmlReader.Create(reader, settings);

                m_productInfoDict = new Dictionary<string, ProductInfo>();

                foreach(ProductInfo pi in (ProductInfo[])ser.Deserialize(xmlReader))
                {
                    m_productInfoDict.Add(pi.Name, pi);
                }

                return true;

            }
            catch (Exception )
            {
                return false;  /* Return NOT FOUND */
            }
        }
        #endregion

        #region Member Variables
        private Dictionary<string, ProductInfo> m_productInfoDict;
        #endregion
    }
}
