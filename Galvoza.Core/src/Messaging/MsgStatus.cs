/*
 * Uint status codes whose values equal the HTTP and RTSP response status numbers, so a numeric
 * status can be cast straight to a member.
 */
namespace Galvoza.Core.Messaging
{
    public enum MsgStatus : uint
    {
        /// <summary>
        /// A cast from a code that is not listed, such as 409, still yields a MsgStatus value, but
        /// one with no name.
        /// </summary>
        SC_CONTINUE = 100,
        SC_OK = 200,
        SC_CREATED = 201,
        /// <summary>
        /// 250 and the 451 to 462 range are RTSP-only codes; for example, SC_UNKNOWN_SESSION, 454,
        /// answers a request that names an unknown session.
        /// </summary>
        SC_LOW_STORAGE = 250,
        SC_MULTI_CHOICE = 300,
        SC_MOVED_PERM = 301,
        SC_MOVED_TEMP = 302,
        SC_SEE_OTHER = 303,
        SC_NOT_MODIFIED = 304,
        SC_USE_PROXY = 305,
        SC_BAD_REQUEST = 400,
        SC_UNAUTHORISED = 401,
        SC_PAYMENT_REQ = 402,
        SC_FORBIDDEN = 403,
        SC_NOT_FOUND = 404,
        SC_NOT_ALLOWED = 405,
        SC_NOT_ACCEPTABLE = 406,
        SC_PROXY_AUTH = 407,
        SC_REQ_TIMEOUT = 408,
        SC_GONE = 410,
        SC_LENGTH_REQ = 411,
        SC_PRECON_FAILED = 412,
        SC_ENT_TOO_LARGE = 413,
        SC_URI_TOO_LARGE = 414,
        SC_UNSUPP_MEDIA = 415,
        SC_UNKNOWN_PARAM = 451,
        SC_UNKNOWN_CONF = 452,
        SC_NO_BANDWIDTH = 453,
        SC_UNKNOWN_SESSION = 454,
        SC_BAD_STATE = 455,
        SC_INVALID_HEADER = 456,
        SC_BAD_RANGE = 457,
        SC_PARAM_READONLY = 458,
        SC_BAD_AGGREGATE = 459,
        SC_NEED_AGGREGATE = 460,
        SC_UNSUPP_TRANSPORT = 461,
        SC_DEST_UNREACHABLE = 462,
        SC_SERV_INTERNAL = 500,
        SC_NOTIMPL = 501,
        SC_BAD_GATEWAY = 502,
        SC_UNAVAILABLE = 503,
        SC_GW_TIMEOUT = 504,
        SC_UNSUPP_VERSION = 505,
        SC_UNSUPP_OPTION = 506
    }
}
