namespace Galvoza.NetMedEx.Utility
{
    /// <summary>
    /// Describes the ScheduledEventArgs state help provider.
    /// </summary>
    public delegate void ScheduledEventHandler(object sender, ScheduledEventArgs e);
}
