using System;

namespace JaldeMex.CCTV.NetDevice.Velmevex
{
/// <summary>
/// A live service with one video source for each input. The source index runs from 0 to inputCount
/// minus 1.
/// </summary>
internal class VelmevexLiveSvc : RCLiveServiceBase
{
    int m_inputCount;


    /// <summary>
    /// Initializes a new instance of the <c>VelmevexLiveSvc</c> class.
    /// </summary>
    /// <param name="inputCount">The number of video inputs to support</param>
    public VelmevexLiveSvc(int inputCount)
    {
        m_inputCount = inputCount;
    }


    #region RCDeviceSourceBase

    /// <summary>
    /// Gets target information for the source device at the specified index
    /// </summary>
    /// <param name="index">The index of the device</param>
    /// <returns>A string representing the device target</returns>
    protected override string GetDeviceTarget(int index)
    {
        // The index is embedded in the target, so a device with three inputs produces paths ending
        // in /0, /1 and /2.
        return String.Format("/velmevex/{0}/video/source/mpeg4/{1}", this.FullNetworkAddress, index);
    }

    #endregion

    #region IRCDeviceEventSource

    /// <summary>
    /// Gets the event identifiers immediately raisable by the device at the specified index
    /// </summary>
    /// <param name="index">The index of the device source</param>
    /// <returns>A list of raisable event identifiers</returns>
    public override string[] GetRaisableEvents(int index)
    {
        // Every input offers the same four events, whatever the index.
        return new string[]
        {
            RCDevConst.Events.MotionDetection,
            RCDevConst.Events.MotionStopped,
            RCDevConst.Events.VideoLost,
            RCDevConst.Events.VideoRestored
        };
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
            // This count sets how many sources the base class registers, so a count of zero
            // registers none.
            return m_inputCount;
        }
    }
}
}
