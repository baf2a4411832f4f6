namespace JaldeMex.CCTV.NetDevice.Mivitro
{
/// <summary>
/// Base for Mivitro guardposts. It registers the live and PTZ services for the given number of
/// inputs; subclasses supply the per-input live target, name and description.
/// </summary>
internal abstract class MivitroDevBase : RCNetDeviceBase
{
    private MivitroLiveService m_liveSvc;
    private MivitroPtzService m_ptzSvc;

    internal abstract string GetLiveTarget(int index);
    internal abstract string GetDeviceName(int index);
    internal abstract string GetDeviceDesc(int index);

    /// <summary>
    /// Initializes a new instance of the <c>MivitroDevBase</c> class.
    /// </summary>
    /// <param name="device">The device to bind to this instance</param>
    /// <param name="videoInputs">Number of camera inputs</param>
    protected MivitroDevBase(RCDevice device, int videoInputs)
        : base(device)
    {
        m_liveSvc = new MivitroLiveService(videoInputs);
        m_ptzSvc = new MivitroPtzService(videoInputs);

        RegisterService(m_liveSvc);
        RegisterService(m_ptzSvc);
    }
}
}
