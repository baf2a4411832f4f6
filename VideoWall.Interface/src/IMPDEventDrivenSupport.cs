namespace VideoWall
{
  /// <summary>
  /// module that switches the wall views on device events (EventDrivenModule)
  /// </summary>
  public interface IMPDEventDrivenSupport : IMPDModule
  {
  }
}
