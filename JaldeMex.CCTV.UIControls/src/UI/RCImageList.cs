/*
 * Keyed image lists used to build WinForms ImageList objects. RCImageListItem pairs a key with an
 * image. RCImageList either wraps an existing ImageList or keeps two parallel lists, keys and
 * images, whose entries stay aligned by index. When no ImageList is wrapped, reading ImageList
 * builds a new one from those lists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace JaldeMex.CCTV.UI
{
    public class RCImageListItem
    {
        private string m_key;
        private Image m_image;

        public RCImageListItem(string key, Image image)
        {
            m_key = key;
            m_image = image;
        }

        public string Key
        {
            get { return m_key; }
        }

        public Image Image
        {
            get { return m_image; }
        }
    }

    public class RCImageList
    {
        private ImageList m_imageList;
        private IContainer m_container;
        private System.Collections.Generic.List<System.Drawing.Image> m_itemList;
        private System.Collections.Generic.List<string> m_keyList;
        private Color m_transparentColor = Color.Transparent;
        private Size m_size = new System.Drawing.Size(16, 16);

        public RCImageList()
        {
            this.ImageList = null;
            m_itemList = new System.Collections.Generic.List<Image>();
            m_keyList = new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Wraps an existing ImageList and leaves the key and image lists null, so ItemIndex,
        /// SetImage and ImageListItems need one of the other constructors.
        /// </summary>
        public RCImageList(ImageList imageList)
        {
            this.ImageList = imageList;
            m_itemList = null;
            m_keyList = null;
        }

        public RCImageList(System.Collections.Generic.List<RCImageListItem> list)
        {
            this.ImageList = null;
            m_itemList = new System.Collections.Generic.List<Image>();
            m_keyList = new System.Collections.Generic.List<string>();
            this.ImageListItems = list;
        }

        /// <summary>
        /// Returns the key's position in the parallel lists, or -1 if the key is absent; with
        /// duplicate keys the first one wins.
        /// </summary>
        public int ItemIndex(string key)
        {
            if(m_keyList.Contains(key))
            {
                return m_keyList.IndexOf(key);
            }
            return -1;
        }

        /// <summary>
        /// Replaces the image of an existing key in place, keeping its index, or appends the key
        /// and image together so both lists grow in step.
        /// </summary>
        public void SetImage(RCImageListItem item)
        {
            if(m_keyList.Contains(item.Key))
            {
                m_itemList[m_keyList.IndexOf(item.Key)] = item.Image;
            }
            else
            {
                m_itemList.Add(item.Image);
                m_keyList.Add(item.Key);
            }
        }

        public Color TransparentColor
        {
            get
            {
                return m_transparentColor;
            }

            set
            {
                m_transparentColor = value;
            }
        }

        public IContainer Container
        {
            // Read only when the ImageList getter builds a new list, which is then created inside
            // this container.
            set
            {
                m_container = value;
            }
        }

        public Size Size
        {
            get
            {
                return m_size;
            }

            set
            {
                m_size = value;
            }
        }

        public ImageList ImageList
        {
            // With no wrapped list, each read builds and returns a new ImageList, so two reads
            // give different instances. Keys and images are added in list order, so item i keeps
            // index i.
            get
            {
                if (m_imageList != null)
                {
                    return m_imageList;
                }
                ImageList result;
                if (m_container != null)
                {
                    result = new ImageList(m_container);
                }
                else
                {
                    result = new ImageList();
                }

                result.TransparentColor = Color.Transparent;

                for (int i = 0; i < m_itemList.Count; i++)
                {
                    result.Images.Add(m_keyList[i], m_itemList[i]);
                }

                return result;
            }

            set
            {
                m_imageList = value;
            }
        }

        public List<RCImageListItem> ImageListItems
        {
            // Replaces every entry: both lists are cleared, then refilled from value in order,
            // duplicates included.
            set
            {
                m_itemList.Clear();
                m_keyList.Clear();

                for (int i = 0; i < value.Count; i++)
                {
                    m_itemList.Add(value[i].Image);
                    m_keyList.Add(value[i].Key);
                }
            }
        }
    }
}
