/*
 * Application settings: read-only nano app path, selected nano app and version, plus writable
 * extension and full-feature flags.
 */
namespace brabeRex.Core.Interfaces
{
    public interface IApplicationSettingsService
    {
        string NanoAppsPath { get; }

        string SelectedNanoApp { get; }

        bool ExtensionEnabled { get; set; }

        bool FullFeatureEnabled { get; set; }

        string AppVersion { get; }
    }
}
