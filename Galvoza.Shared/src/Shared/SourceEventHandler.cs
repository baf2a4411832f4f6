/*
 * Delegate for events whose arguments carry the source name.
 */
namespace Galvoza.Shared
{
    public delegate void SourceEventHandler(object sender, SourceEventArgs e);
}
