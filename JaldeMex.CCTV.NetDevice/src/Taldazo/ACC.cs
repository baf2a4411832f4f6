/*
 * Holds fixed account sizes and counts. TYPE_GROUP and TYPE_USER are separate bits, so they can be
 * combined or tested with bitwise operators.
 */
using System;

namespace JaldeMex.CCTV.NetDevice.Taldazo
{
public class ACC
{
    /****************Accounts******************************/
    public const int ID_LEN     =   256;
    public const int PWD_LEN    =   256;
    public const int DESC_LEN   =   256;
    public const int NUM_RANGE  =   7;
    public const int NUM_TIME   =   7;
    public const int PHONE_LEN  =   256;
    public const int EMAIL_LEN  =   256;
    public const int HOUR24	    =   24;

    public const UInt32    TYPE_GROUP	=	0x00000001;
    public const UInt32    TYPE_USER    =	0x00000002;

}
}
