using System;
using Galvoza.Core;
using Galvoza.NetMedEx.Utility;
using JaldeMex.CCTV;
namespace JaldeMex.CCTV.NetDevice
{
/// <summary>
/// rapidCCTV Network Device Recorder Services Base Class
/// </summary>
public abstract class RCRecServiceBase : RCNetServiceBase, IRCRecordService
{

    /// <summary>
    /// The recording library
    /// </summary>
    private IRCRecordLibrary m_library;


    /// <summary>
    /// Initializes a new instance of the <c>RCRecServiceBase</c> class.
    /// </summary>
    /// <param name="library">The library associated with this service</param>
    public RCRecServiceBase(IRCRecordLibrary library)
        : base(typeof(IRCRecordService))
    {
        // A null library is rejected here, because OnHostSet and the Library property both read
        // m_library without any null check.
        ParamCheck.NotNull(library);
        m_library = library;
    }

    /// <summary>
    /// Handles the OnHostSet event
    /// </summary>
    /// <param name="device">The new host</param>
    protected override void OnHostSet(RCNetDeviceBase device)
    {
        // The service may only be hosted on the same device object that its recording library
        // reports. Any other host fails at once rather than recording against the wrong device.
        if (device != m_library.Device)
        {
            LOG.ERROR(true, "Device does not match device provided by library");
            throw new InvalidOperationException("Device does not match library device");
        }
    }

    /// <summary>
    /// Gets the amount of storage, in bytes, available for recording
    /// </summary>
    public virtual double AvailableDiskSpace
    {
        get
        {
            // By default the service reports unlimited space, so a recorder that does not override
            // this never appears to be full.
            return double.MaxValue;
        }
    }

    /// <summary>
    /// Gets the system load rating
    /// </summary>
    /// <remarks>
    /// Load rating is a percentage between 0 and 100, where 0 is idle and 100 is full system load
    /// </remarks>
    public abstract double Load
    {
        get;
    }


    /// <summary>
    /// Determines whether this recorder can record from the specified device
    /// </summary>
    /// <param name="device">The device to check</param>
    /// <returns>
    /// <c>true</c> if this recorder can record from the specified
    /// device; otherwise, <c>false</c>
    /// </returns>
    public virtual bool CanRecordDevice(RCDevice device)
    {
        // The base recorder refuses every device. Spot recording and scheduling therefore both
        // throw until a derived class overrides this check.
        return false;
    }

    #region Record Groups

    /// <summary>
    /// Gets or sets list of group's where each item describes a range of recording containers
    /// </summary>
    /// <remarks>
    /// Each item in a RecordGroup should be considered to cover the same time span.
    /// If they do not then it is an indication of an error in the underlying recorder
    /// </remarks>
    public abstract RCRecGroup[] Groups
    {
        get;
    }

    #endregion

    #region Spot Recording
    
    /// <summary>
    /// Starts spot recording from the specified device
    /// </summary>
    /// <param name="device">The device to start recording from</param>
    /// <remarks>Spot (or non scheduled) recording is open-ended, stop spot recording must be called to end recording</remarks>
    public RCDevRec StartSpotRecording(RCDevice device)
    {
        // The capability check runs before the derived start, so SubStartSpotRecording is only
        // reached for devices that CanRecordDevice accepts.
        if (!CanRecordDevice(device))
        {
            LOG.ERROR(true, "Recorder is not able to record from this device");
            throw new InvalidOperationException("Cannot start spot recording from this device");
        }
        return SubStartSpotRecording(device);
    }

    /// <summary>
    /// Stops spot recording using the specified record identifier
    /// </summary>
    /// <param name="recID">Identifier for a recording operation</param>
    public abstract void StopSpotRecording(string recID);

    /// <summary>
    /// Starts spot recording from the specified device
    /// </summary>
    /// <param name="device">The device to start recording from</param>
    /// <remarks>Spot (or non scheduled) recording is open-ended, stop spot recording must be called to end recording</remarks>
    protected abstract RCDevRec SubStartSpotRecording(RCDevice device);

    #endregion

    #region Scheduled Recording

    /// <summary>
    /// Begins an asynchronous call to <c>QuerySchedules</c>
    /// </summary>
    /// <param name="query">
    /// A <see cref="RCDevScheduleQuery"/> object describing the requested <see cref="RCDevScheduleInfo"/> collection
    /// </param>
    /// <param name="deviceIDs">An array of device identifiers</param>
    /// <param name="callback">
    /// An <c>AsyncCallback</c> delegate to be invoked upon completion of the operation
    /// </param>
    /// <param name="asyncState">A user provided object that will be returned to the callback method</param>
    /// <returns>An <c>IAsyncResult</c> object describing the asynchronous operation</returns>
    IAsyncResult IRCRecordService.BeginQuerySchedules(RCDevScheduleQuery query, string[] deviceIDs, AsyncCallback callback, object asyncState)
    {
        // The name passed to BeginInvoke must match the name passed to EndInvoke in
        // EndQuerySchedules, or the two halves of the call will not pair up.
        string methodName = "QuerySchedules";
        return BeginInvoke(
            methodName,
            new Object[] { query, deviceIDs },
            callback, 
            asyncState);
    }

    /// <summary>
    /// Queries the scheduled recordings
    /// </summary>
    /// <param name="query">A <see cref="RCDevScheduleQuery"/> query expression</param>
    /// <param name="deviceIDs">An array of strings specifying the device identifiers</param>
    /// <returns>
    /// An array of <see cref="RCDevScheduleInfo"/> objects containing information about the
    /// scheduled recordings that were found to match the expression and device parameters
    /// </returns>
    public virtual RCDevScheduleInfo[] QuerySchedules(RCDevScheduleQuery query, string[] deviceIDs)
    {
        // The default service does not know about schedules in the system
        return new RCDevScheduleInfo[] { };
    }

    /// <summary>
    /// Completes an asynchronous <c>QuerySchedules</c> operation
    /// </summary>
    /// <param name="asyncResult">An <c>AsyncResult</c> returned from a call to <c>QuerySchedules</c></param>
    /// <returns>
    /// An array of <see cref="RCDevScheduleInfo"/> objects containing information about the
    /// scheduled recordings that were found to match the expression and device parameters
    /// </returns>
    RCDevScheduleInfo[] IRCRecordService.EndQuerySchedules(IAsyncResult asyncResult)
    {
        // If the result is not an RCDevScheduleInfo array, the "as" cast gives null rather than
        // throwing an exception.
        return EndInvoke("QuerySchedules", asyncResult) as RCDevScheduleInfo[];
    }

    /// <summary>
    /// Begins an asynchronous call to <c>ListSchedules</c>
    /// </summary>
    /// <param name="callback">
    /// An <c>AsyncCallback</c> delegate to be invoked upon completion of the operation
    /// </param>
    /// <param name="asyncState">A user provided object that will be returned to the callback method</param>
    /// <returns>An <c>IAsyncResult</c> object describing the asynchronous operation</returns>
    IAsyncResult IRCRecordService.BeginListSchedules(AsyncCallback callback, object asyncState)
    {
        // ListSchedules takes no arguments, so an empty argument array is passed.
        return BeginInvoke("ListSchedules", new Object[] { }, callback, asyncState);
    }

    /// <summary>
    /// Lists the scheduled recordings
    /// </summary>
    /// <returns>
    /// An array of <see cref="RCDevScheduleInfo"/> objects containing information about the
    /// scheduled recordings
    /// </returns>
    public virtual RCDevScheduleInfo[] ListSchedules()
    {
        // An empty array is returned rather than null, so callers can loop over the result without
        // a null check.
        return new RCDevScheduleInfo[] { };
    }

    /// <summary>
    /// Completes an asynchronous <c>ListSchedules</c> operation
    /// </summary>
    /// <param name="asyncResult">An <c>AsyncResult</c> returned from a call to <c>ListSchedules</c></param>
    /// <returns>
    /// An array of <see cref="RCDevScheduleInfo"/> objects containing information about the
    /// scheduled recordings
    /// </returns>
    RCDevScheduleInfo[] IRCRecordService.EndListSchedules(IAsyncResult asyncResult)
    {
        return EndInvoke("ListSchedules", asyncResult) as RCDevScheduleInfo[];
    }

    /// <summary>
    /// Deletes a schedule by its scheduleID
    /// </summary>
    /// <param name="scheduleID">The schedule identifier</param>
    public virtual void DeleteSchedule(string scheduleID)
    {
        // The default service does not know about schedules in the system
    }

    /// <summary>
    /// Updates the schedule based on the specified schedule id
    /// </summary>
    /// <param name="scheduleID">The schedule identifier</param>
    /// <param name="request">The updated schedule information</param>
    /// <returns>The updated <c>RCDevScheduleInfo</c> once scheduling is complete</returns>
    public RCDevScheduleInfo UpdateSchedule(string scheduleID, RCDevSchedule request)
    {
        // The schedule ID and the request are both checked for null before request.DeviceID is
        // read.
        ParamCheck.NotNull(scheduleID);
        ParamCheck.NotNull(request);
        // Check device
        RCDevice cctvDev = RCNetServiceBase.GetRCDevice(request.DeviceID);
        // An unknown device ID and a device this recorder cannot handle are rejected in the same
        // way, with the same ArgumentException.
        if (cctvDev == null || !CanRecordDevice(cctvDev))
        {
            LOG.ERROR(true, "Cannot schedule this recording");
            throw new ArgumentException("Cannot schedule this recording");
        }

        return SubUpdateSchedule(scheduleID, request);
    }

    /// <summary>
    /// Schedules a recording to occur based on the input schedule
    /// </summary>
    /// <param name="request">The details of the schedule to be recorded</param>
    /// <returns>The scheduling information once queued</returns>
    public RCDevScheduleInfo ScheduleRecording(RCDevSchedule request)
    {
        ParamCheck.NotNull(request);
        // Check device
        RCDevice cctvDev = RCNetServiceBase.GetRCDevice(request.DeviceID);
        // These are the same checks as in UpdateSchedule, so derived classes only ever receive
        // requests for devices they can record.
        if (cctvDev == null || !CanRecordDevice(cctvDev))
        {
            LOG.ERROR(true, "Cannot schedule this recording");
            throw new ArgumentException("Cannot schedule this recording");
        }

        return SubScheduleRecording(request);
    }

    /// <summary>
    /// Sub method for scheduling a recording to occur based on the input schedule
    /// </summary>
    /// <param name="request">The details of the schedule to be recorded</param>
    /// <returns>The scheduling information once queued</returns>
    /// <remarks>
    /// The base class will check that the deviced id refers to this host and calls this
    /// method if validated
    /// </remarks>
    protected abstract RCDevScheduleInfo SubScheduleRecording(RCDevSchedule request);

    /// <summary>
    /// Sub method for updating the schedule based on the specified schedule id
    /// </summary>
    /// <param name="scheduleID">The schedule identifier</param>
    /// <param name="request">The updated schedule information</param>
    /// <returns>The updated <c>RCDevScheduleInfo</c> once scheduling is complete</returns>
    /// <remarks>
    /// The base class will check that the deviced id refers to this host and calls this
    /// method if validated
    /// </remarks>
    protected abstract RCDevScheduleInfo SubUpdateSchedule(string scheduleID, RCDevSchedule request);

    #endregion

    /// <summary>
    /// Gets the library of recordings managed by this service
    /// </summary>
    IRCRecordLibrary IRCRecordService.Library
    {
        get
        {
            return m_library;
        }
    }
}
}
