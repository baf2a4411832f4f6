namespace JaldeMex.CCTV.NetDevice.Mivitro
{
/// <summary>
/// A service endpoint exposing live video from a Mivitro guardpost
/// </summary>
internal sealed class MivitroLiveService : RCLiveServiceBase
{
    /// <summary>
    /// Number of input supported
    /// </summary>
    int m_inputs;

    /// <summary>
    /// Max number of inputs we can handle
    /// </summary>
    public int MaxInputCount = 29;

    /// <summary>
    /// Initializes a new instance of the <c>MivitroLiveService</c> class.
    /// </summary>
    /// <param name="inputs">Number of camera inputs that are registered</param>
    public MivitroLiveService(int inputs)
    {
        // The number of inputs is not checked against MaxInputCount here.
        m_inputs = inputs;
    }

    #region Private

    /// <summary>
    /// Gets the device managed by this service
    /// </summary>
    MivitroDevBase Device
    {
        get
        {
            // The cast gives null if the host is not a MivitroDevBase. In that case, the
            // overrides below would fail when they use Device.
            return base.Device as MivitroDevBase;
        }
    }

    #endregion
    #region RCDeviceSourceBase

    /// <summary>
    /// Gets target information for the source device at the specified index
    /// </summary>
    /// <param name="index">The index of the device</param>
    /// <returns>A string representing the device target</returns>
    protected override string GetDeviceTarget(int index)
    {
        // Target, name and description are all delegated to the device, so the device decides the
        // format for each index.
        return Device.GetLiveTarget(index);
    }

    /// <summary>
    /// Gets the name of the source at the specified index
    /// </summary>
    /// <param name="index">The source index</param>
    /// <returns>A fully qualified device name containing only letters and numbers 0-9</returns>
    protected override string GetDeviceName(int index)
    {
        return Device.GetDeviceName(index);
    }

    /// <summary>
    /// Gets the description of the source at the specified index
    /// </summary>
    /// <param name="index">The source index</param>
    /// <returns>A string representing the device source description</returns>
    protected override string GetDeviceDesc(int index)
    {
        return Device.GetDeviceDesc(index);
    }
    #endregion

    /// <summary>
    /// Gets the count of devices serviced by a particular instance
    /// </summary>
    /// <remarks>
    /// For most cases this will return <c>1</c> (single).
    /// In the case of multiple video input encoders, this will be the input count packaged into the API instance
    /// </remarks>
    public override int Count
    {
        get
        {
            // One source is registered for each input passed to the constructor.
            return m_inputs;
        }
    }
}
}
