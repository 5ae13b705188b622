// Stand-in for the host framework's events (Zensaro.AnalysisApplication.Infrastructure), published
// and subscribed through the Prism event aggregator.
using Microsoft.Practices.Prism.Events;

namespace Zensaro.AnalysisApplication.Infrastructure
{
    /// <summary>
    /// Carries kept selections between the host and the modules.
    /// </summary>
    public class KeepPairListEvent : CompositePresentationEvent<TransferEventArgs>
    {
    }

    /// <summary>
    /// Asks the host to act, such as to switch page after a submit.
    /// </summary>
    public class ResponseEvent : CompositePresentationEvent<TransferEventArgs>
    {
    }

    /// <summary>
    /// Tells the modules that the user settings have changed.
    /// </summary>
    public class UserSettingChangeEvent : CompositePresentationEvent<TransferEventArgs>
    {
    }

    /// <summary>
    /// Asks the modules to check their configuration, such as the output folder.
    /// </summary>
    public class ConfigurationCheckEvent : CompositePresentationEvent<TransferEventArgs>
    {
    }

    /// <summary>
    /// Tells the modules that the system configuration has changed.
    /// </summary>
    public class SystemConfigurationChangedEvent : CompositePresentationEvent<TransferEventArgs>
    {
    }

    /// <summary>
    /// Tells the modules that the library path has changed.
    /// </summary>
    public class LibraryPathChangedEvent : CompositePresentationEvent<TransferEventArgs>
    {
    }

    /// <summary>
    /// Tells the modules that the reference model files of the library have changed.
    /// </summary>
    public class RefModelFileRefreshedEvent : CompositePresentationEvent<string>
    {
    }
}
