/*
 * Read-only device, package, version and screen-size facts that a platform implementation supplies
 * to shared code.
 */
namespace MelroLix
{
    public interface IAppInfo
    {
        string DeviceId { get; }

        string PackageName { get; }

        string AppVersionName { get; }
        int AppVersionCode { get; }

        string AppInfoString { get; }
        double DeviceScreenWidth { get; }
        double DeviceScreenHeight { get; }
    }
}
