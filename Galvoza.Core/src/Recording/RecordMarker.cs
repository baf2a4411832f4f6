/*
 * Defines two four-character string constants for recording markers.
 */
namespace Galvoza.Core.Recording {
  public class RecordMarker {
    public const string NEW_FORMAT_ID_2 = "CS08";
    public const string NEW_FORMAT_TAIL = "END ";
  }
}
