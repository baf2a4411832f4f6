using System;
using System.Drawing;

using JaldeMex.CCTV.Layout;

namespace VideoWall
{
  #region MPDLayout

  /// <summary>
  /// Represents a viewing layout in UltraMatrix. A MPDLayout is a named encapsulation of an 
	/// RCLayout instance. MPDLayout allows Serialisation and Deserialisation, by means of 
	/// a string pair.
  /// </summary>
	[Serializable]
  public class MPDLayout
  {
		#region Class Members
	
    /// <summary>
    /// Holds only the name, the aspect flag and the layout string; every geometric property
    /// rebuilds an RCLayout from these three fields.
    /// </summary>
    private string m_name;
    private string m_serialisedLayout;
		private bool m_keepAspect;

    /// <summary>
    /// Builds an RCLayout from the name, the aspect flag and the serialised layout.
		/// </summary>
		/// <returns>the RCLayout described by the arguments.</returns>
		private static RCLayout deriveRCLayout(string name, bool keepAspect, string serializedLayout)
		{
			// Gives the same "name;keepAspect@layout" form that Serialised and Serialise()
			// produce, so a layout round-trips through RCLayout.FromString.
			string serializedRCLayout = name + ";" + keepAspect.ToString() + "@" + serializedLayout;
			return RCLayout.FromString(serializedRCLayout);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets/Sets the name of this layout.
		/// </summary>
		public string Name
    {
      get { return m_name; }
      set { m_name = value; }
    }

		/// <summary>
		/// true, if the current layout is rendered keeping aspect ratios.
		/// </summary>
		public bool KeepAspect
		{
			get { return m_keepAspect; }
			set { m_keepAspect = value; }
		}

		/// <summary>
		/// Gets/Sets the serialised layout
		/// </summary>
		public string SerialisedLayout
		{
			get { return m_serialisedLayout; }
			set { m_serialisedLayout = value; }
		}

		/// <summary>
		/// Gets the count of number of regions in the layout.
		/// </summary>
		public int Count
		{
			get
			{
				// Rebuilt on every read, so each geometric property call parses the string again;
				// cache the RCLayout locally when reading several values.
				RCLayout rcLayout = deriveRCLayout(m_name, m_keepAspect, m_serialisedLayout);
				return rcLayout.Count;
			}
		}

		/// <summary>
		/// Gets the number of rows and columns of the matrix.
		/// </summary>
    public Size Size
    {
      get
			{
				RCLayout rcLayout = deriveRCLayout(m_name, m_keepAspect, m_serialisedLayout);
				return rcLayout.Size;
			}
    }

		/// <summary>
		/// Gets the number of columns of the matrix.
		/// </summary>
		public int Width
		{
			get
			{
				RCLayout rcLayout = deriveRCLayout(m_name, m_keepAspect, m_serialisedLayout);
				return rcLayout.Width;
			}
		}

		/// <summary>
		/// Gets the number of rows of the matrix.
		/// </summary>
		public int Height
		{
			get
			{
				RCLayout rcLayout = deriveRCLayout(m_name, m_keepAspect, m_serialisedLayout);
				return rcLayout.Height;
			}
		}

		/// <summary>
		/// true, if the layout has one region for every cell of the matrix.
		/// </summary>
		public bool IsUniform
		{
			get
			{
				RCLayout rcLayout = deriveRCLayout(m_name, m_keepAspect, m_serialisedLayout);
				// A 2x2 matrix with 4 regions is uniform; one that merges cells into 3 regions is
				// not.
				return rcLayout.Count == (rcLayout.Width*rcLayout.Height);
			}
		}

		/// <summary>
		/// Gets an array of rectangles representing the regions of the layout.
		/// </summary>
		public Rectangle[] Regions
		{
			get
			{
				RCLayout rcLayout = deriveRCLayout(m_name, m_keepAspect, m_serialisedLayout);
				// Copied into a new array, so changes made by the caller do not reach the stored
				// layout.
				Rectangle[] regions = new Rectangle[rcLayout.Regions.Count];
				rcLayout.Regions.CopyTo(regions, 0);

				return regions;
			}
		}

		/// <summary>
		/// Gets the serialised layout including name. Setting has no effect.
		/// </summary>
		public string Serialised
		{
			get
			{
				return m_name + ";" + m_keepAspect.ToString() + "@" + m_serialisedLayout;
			}
			// Left empty so serialisers that need a settable property accept the member; state is
			// restored through the string constructor instead.
			set
			{
			}
		}

		#endregion

		#region Constructors

    /// <summary>
    /// Default constructor - for serialisation
    /// </summary>
    public MPDLayout()
    {
			// Defaults to a one-region layout so that Count and Regions can be read on a fresh
			// instance.
			m_name = "none";
			m_serialisedLayout = RCLayouts.OneUp.Serialise();
			m_keepAspect = false;
    }
                  
		/// <summary>
		/// Constructor taking name;keepAspect@layout as argument
		/// </summary>
		/// <param name="layout">Name;KeepAspect@Layout</param>
		public MPDLayout(string layout)
		{
			// Parse.
			int i = layout.IndexOf('@');
			// Splits at the first '@' only, so the layout part may itself contain '@'; with no '@'
			// present, IndexOf returns -1 and Remove throws.
			string desc = layout.Remove(i);
			string[] lparts = desc.Split(';');
			m_name = lparts[0];
			// Needs the "name;bool" form, because lparts[1] is read without checking its length
			// and Boolean.Parse accepts only "True" or "False", in any case.
			m_keepAspect = Boolean.Parse(lparts[1]);
			m_serialisedLayout = layout.Substring(i+1);
		}

		/// <summary>
		/// Constructor for MPDLayout
		/// </summary>
		/// <param name="name">Name of the layout</param>
		/// <param name="customLayout">The layout</param>
		public MPDLayout(string name, string customLayout)
    {
			m_name = name;
			m_keepAspect = false;
      m_serialisedLayout = customLayout;	// Expected to be in serialised form.
		}

		/// <summary>
		/// Constructor for MPDLayout
		/// </summary>
		/// <param name="size">Matrix screens. (4,4) for 4x4, etc</param>
    public MPDLayout(Size size)
    {
			// For example, a 4x4 matrix is named "Matrix:4x4".
			m_name = "Matrix:" + size.Width + "x" + size.Height;
			m_keepAspect = false;
			m_serialisedLayout = RCLayouts.GetUniformLayout(size).Serialise();
		}

		/// <summary>
		/// Constructor for MPDLayout
		/// </summary>
		/// <param name="width">Matrix horizontal screens. (4 for 4x4, etc)</param>
		/// <param name="height">Matrix vertical screens. (4 for 4x4, etc)</param>
		public MPDLayout(int width, int height)
		{
			m_name = "Matrix:" + width + "x" + height;
			m_keepAspect = false;
			m_serialisedLayout = RCLayouts.GetUniformLayout(width,height).Serialise();
		}

		#endregion

    public string Serialise()
    {
			return Serialise("normal");
    }

    public string Serialise(string type)
    {
			// "raw" returns only the layout part; any other type string gives the full
			// "name;keepAspect@layout" form.
			if (type == "raw")
				return m_serialisedLayout;

			return m_name + ";" + m_keepAspect.ToString() + "@" + m_serialisedLayout;
    }
  }

  #endregion
}
