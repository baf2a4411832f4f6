/*
 * Enumerates parameter kinds; NotSet is zero, so it is the default value.
 */
namespace VideoWall.Web.Quorum
{
    public enum ParamType
    {
        NotSet,
        Fixed,
        TextBox,
        CheckBox,
        IPAddress
    }
}
