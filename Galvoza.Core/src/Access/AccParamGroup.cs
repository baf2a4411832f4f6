/*
 * A named AccBase with no extra members, created by AccBase.AddGroup.
 */
namespace Galvoza.Core.Access
{
    public class AccParamGroup : AccBase
    {
        public AccParamGroup(string name) : base(name) { }
    }
}
