/*
 * A sealed named value built from a name and either a type or a value, both passed on to
 * NewNamedValue unchanged.
 */
using System;
using Galvoza.Core.Data;

namespace Galvoza.Core.Access
{
    public sealed class AccParam : NewNamedValue
    {

        public AccParam(string name, Type type)
            :
                base(name, type)
        { }

        public AccParam(string name, object value)
            :
                base(name, value)
        { }

    }

}
