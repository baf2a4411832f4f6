/*
 * Exposes a license as one read-only string.
 */
namespace Galvoza.Core.Validate {
    public interface ICsLicInfo {

        string LicenseString { get; }
    }
}
