using System;
using Galvoza.Core.Logging;

namespace Galvoza.Core.Data
{
  /// <summary>
  /// A sink for arbitrary data to be sent through to some user handler.
  /// </summary>
  public sealed class DataSink : Galvoza.Core.Media.BaseMedSink {

    //======================
    // Member variables
    //

    /// <summary>
    /// The user handler to invoke as a media packet is received.
    /// </summary>
    DataEventHandler m_handler;

    /// <summary>
    /// Initialises a new instance of the
    /// <see cref="DataSink"/> class.
    /// </summary>
    public DataSink (DataEventHandler handler) : base ("localDataSink")
    {
      if (handler == null) {
        // A handler is required because every packet is passed to it with no null check at send
        // time.
        throw new ArgumentNullException();
      }

      m_handler = handler;
    }

    /// <summary>
    /// Determines whether this sink can handle receives media for the
    /// specified media location and description. Only media having
    /// a major type of MediaMajorType.MMT_DATA are accepted.
    /// </summary>
    /// <returns>
    /// <c>true</c> if this sink can handle a medium; otherwise, <c>false</c>.
    /// </returns>
    /// <param name="desc">
    /// The description of the incoming media.
    /// </param>
    protected override bool ImplCanHandle(Galvoza.Core.Media.MediaDescription desc) {
      return desc.MajorType == Galvoza.Core.Media.MediaMajorType.MMT_DATA;
    }

    /// <summary>
    /// Send a media packet through to the destination handler,
    /// in a thread-safe manner.
    /// </summary>
    /// <param name="mPacket">
    /// The media packet to send on.
    /// </param>
    protected override void ImplSendMedia(Galvoza.Core.Media.MediaPacket mPacket) {
      // Note: we take a copy of the data, just in case
      // the handling methods don't dispose of the buffer
      // when they're finished
      byte[] buffer = mPacket.PayLoadDataCopy;
      DataEventArgs args;

      // The handler runs while holding SyncRoot, so a slow handler blocks other sends on this
      // sink, and a handler that waits on another thread using this sink can deadlock.
      lock (SyncRoot) {
        args = new DataEventArgs(
          buffer,
          AsIMediaSink.Source.SourceName
        );

        // The handler is called synchronously on the sending thread; any exception it throws goes
        // back to the caller of the send.
        m_handler(this, args);
      }
    }

    /// <summary>
    /// Exposes the media sink interface control method. In our sink,
    /// this is exposed as a no-op.
    /// </summary>
    /// <param name="ctrl">
    /// The media sink control code.
    /// </param>
    /// <param name="data">
    /// Data associated with the control code (or <code>null</code>).
    /// </param>
    protected override void ImplControlSink(Galvoza.Core.Media.MediaSnkCtrl ctrl, object data) {
      // no-op
    }
  }
}
