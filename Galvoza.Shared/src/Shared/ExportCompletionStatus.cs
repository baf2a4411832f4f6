/*
 * Lists export result codes and defines a completion callback taking the export client and status.
 * The later names are aliases sharing earlier values: Success and OK equal ExportComplete (0, the
 * default), and Crashed equals ERROR and ExportError.
 */
using System;

namespace Galvoza.Shared
{
	public enum ExportStatus
    {
        ExportComplete,
        ExportMediaReceiveTimeout,
        ExportInvalidMediaTimes,
        ExportCannotConnect,
        ExportError,
        ExportCancelled,
        ExportBusy,
        Waiting,
        INVALIDARGS,
        NODATA,
        NOENCODER,
        NOSPACE,
        Success = ExportComplete,
        OK = ExportComplete,
        USERTERMINATED = ExportCancelled,
        ERROR = ExportError,
        Busy = ExportBusy,
        Crashed = ExportError
    };

	public delegate void ExportCompletionStatus(Object expClient, ExportStatus status );
}
