/*
 * Declares only the callback type that receives a CSScheduleArgs.
 */
using System.Runtime.CompilerServices;

namespace Galvoza.Core.Utilities {
    public delegate void CSScheduleCallback(CSScheduleArgs schedule);
}
