/*
 * Numbers the kinds of events exchanged with the connection library, each member with an explicit
 * integer value starting at one.
 */
namespace AcConnectLib
{
    public enum EventType
    {
        OnAppActivated = 1,
        OnAppDismissed = 2,
        OnButtonClick = 3,
        OnAppInitialized = 4,
        OnShutdown = 5,
        OnGetTrackConfiguration = 6,
        OnFalseStart = 7,
        On30Seconds = 8,
        On15Seconds = 9,
        On10Seconds = 10,
        On5Seconds = 11,
        OnPosition = 12
    }
}
