/*
 * Declares a delegate taking an assembly and an array of allowed strings, returning bool.
 */
using System.Reflection;

namespace Galvoza.Core.Access
{
	delegate bool RegAccessDelegate(
		Assembly asm,
		string[] allowed
		);
}
