using System;

namespace VideoWall
{
  /// <summary>
  /// Encapsulates information about a device, which can be assigned to a view
  /// </summary>
	[Serializable]
  public struct MPDDevice
  {
    #region Constants

    /// <summary>
    /// The Element Level description of Device.
    /// </summary>
    public const String ElementDescription = "description";

    /// <summary>
    /// The Element level definition of motion.
    /// </summary>
    public const String ElementMotion = "motion";

    /// <summary>
    /// The property to check if motion is enabled.
    /// </summary>
    public const String PropertyEnabled = "enabled";

    /// <summary>
    /// The property to return the duration (string format)
    /// </summary>
    public const String PropertyDuration = "duration";

    #endregion

    #region Class Members

    /// <summary>
    /// Name of the device (e.g.: Conference Room)
    /// </summary>
    public string Name;

    /// <summary>
    /// Description of the device (e.g.: Meeting area conference room)
    /// </summary>
    public string Description;

    /// <summary>
    /// The device id
    /// </summary>
    public string DeviceID;

    /// <summary>
    /// URI of the device (URI could contain embedded parameters, as well)
    /// </summary>
    public string Target;

    /// <summary>
    /// Device parameters that can be sent in addition to the URI
    /// </summary>
    public MPDParam[] Params;

    /// <summary>
    /// Arbitrary parameter that can be set by the user
    /// Can be used by the implementation to store more information property's value.
    /// </summary>
    public string UserParam;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor for MPDDevice
    /// </summary>
    /// <param name="name">Name of the device</param>
    /// <param name="description">Description of the device</param>
    /// <param name="target">URI that is associated with the device</param>
    /// <param name="userParam">The custom, user-defined parameters associated with the device.</param>
    /// <param name="parameters">Device specific parameters - may be null.</param>
    public MPDDevice(string name, string description, string target, string userParam, MPDParam[] parameters) :
      this(name, description, Guid.NewGuid().ToString(), target, userParam, parameters)
    {
    }

    /// <summary>
    /// Constructor for MPDDevice
    /// </summary>
    /// <param name="name">Name of the device</param>
    /// <param name="description">Description of the device</param>
    /// <param name="deviceid">ID of the device</param>
    /// <param name="target">URI that is associated with the device</param>
    /// <param name="userParam">The custom, user-defined parameters associated with the device.</param>
    /// <param name="parameters">Device specific parameters - may be null.</param>
    public MPDDevice(string name, string description, string deviceid, string target, string userParam, MPDParam[] parameters)
    {
      // The assignments follow a different order than the parameters; Target is the fourth
      // argument, not the third.
      Name = name;
      Description = description;
      DeviceID = deviceid;
      Params = parameters;
      Target = target;
      UserParam = userParam;
    }

    #endregion

    #region Properties

    /// <summary>
    /// True, if the device is valid
    /// </summary>
    public bool IsValid
    {
      get
      {
        // Description, UserParam and Params play no part in validity; an empty Name, Target or
        // DeviceID makes a device invalid.
        return (Name != null && Name != String.Empty) &&
          (Target != null && Target != String.Empty) &&
          (DeviceID != null && DeviceID != String.Empty);
      }
    }

    #endregion

    #region Member Functions

    /// <summary>
    /// indicates whether one mpdDevice is same as another
    /// </summary>
    /// <param name="other">other</param>
    /// <returns>true, if same, false otherwise</returns>
    public bool IsSame(MPDDevice other)
    {
      // Compares only Target and Params; Name, Description, DeviceID and UserParam are ignored, so
      // two devices with different IDs can still count as the same.
      if (other.Target != Target)
        return false;

      // A null Params array is distinct from an empty one: null matches only null.
      if (other.Params == null && Params == null)
        return true;

      if (other.Params == null || Params == null)
        return false;

      if (other.Params.Length != Params.Length)
        return false;

      // Matching goes by name and ignores order and Type, and each parameter uses the first name
      // match in Params. Because the lengths are equal and every parameter in other must match,
      // {a=1,b=2} equals {b=2,a=1}.
      for (int i = 0; i < other.Params.Length; ++i)
      {
        MPDParam pi = other.Params[i];
        bool matched = false;
        for (int j = 0; j < Params.Length; ++j)
        {
          MPDParam pj = Params[j];
          if (pj.Name == pi.Name)
          {
            if (pj.Value != pi.Value)
              return false;
            matched = true;
            break;
          }
        }
        if (matched == false)
        {
          return false;
        }
      }
      return true;
    }

    #endregion
  }
}
