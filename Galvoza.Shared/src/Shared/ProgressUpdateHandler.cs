/*
 * Delegate reporting fractional progress with a caller state object and a bool result.
 */
namespace Galvoza.Shared
{
	public delegate bool ProgressUpdateHandler(object state, double fractionComplete);
}
