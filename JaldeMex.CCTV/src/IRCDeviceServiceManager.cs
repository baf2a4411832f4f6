/*
 * Contract for reaching device services as IRCNetServiceProxy objects, either one picked by
 * deviceID and System.Type, or all of them for a deviceID.
 */
using System;

namespace JaldeMex.CCTV {
    public interface IRCDeviceServiceManager : IRCClientService {
        IRCNetServiceProxy GetDeviceService (string token, 
                                        string deviceID, 
                                        Type service);

        IRCNetServiceProxy [] ListDeviceServices (string token, 
                                        string deviceID);
    }
}
