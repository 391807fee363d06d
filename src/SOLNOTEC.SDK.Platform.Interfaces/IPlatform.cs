using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform.Interfaces
{
    /// <summary>
    /// Platform Driver Manager
    /// </summary>
    public interface IPlatform
    {
    }

    /// <summary>
    /// Paired device with its own configuration
    /// </summary>
    public interface IPlatformDevice
    {
        DataDrivenConfigurationController ConfigurationController { get; }
    }

    /// <summary>
    /// Paired device as the platform drives it
    /// </summary>
    public interface IPlatformExtension
    {
        /// <summary>
        /// Each extension reports console text and exceptions through these events.
        /// </summary>
        event sendString onExtensionConsole;
        event sendException onExtensionException;
        bool isLicensed { get; set; }
        bool isTesting { get; set; }
        DeviceUxCategory UxCategory { get; }
        void onLicenseStateChanged(bool state);
        void onDebuggingStateChange(bool state);
        void onPlatformDisconnect();
        /// <summary>
        /// Paired devices set their module's console and exception callbacks in Link before
        /// forwarding it.
        /// </summary>
        void Link();
        void Update();
    }
}
