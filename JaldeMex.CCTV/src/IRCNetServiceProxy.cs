/*
 * Untyped call surface: Execute takes a method name string and a params object array, and returns
 * an object the caller must cast.
 */
using System;

namespace JaldeMex.CCTV {
    public interface IRCNetServiceProxy {
        IRCNetDevice Device {
            get;
        }

        object Execute (string method, params object[] args);

        Type ServiceType {
            get;
        }

        RCParam GetServiceParam(string paramName);
    }
}
