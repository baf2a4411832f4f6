/*
 * Three server kinds with implicit values ASPNET 0, MEDIA 1 and HTML 2, so an unset value is
 * ASPNET.
 */
namespace JaldeMex.CCTV {
    public enum RCWebServerType {
        ASPNET, MEDIA, HTML
    }
}
