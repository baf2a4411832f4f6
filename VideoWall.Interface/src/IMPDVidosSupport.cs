namespace VideoWall
{
  /// <summary>
  /// module that shows the wall views in matrix layouts (VidosModule)
  /// </summary>
  public interface IMPDVidosSupport : IMPDModule
  {
  }
}
