/*
 * Contract for pushing screen views, events (bare or with one key/value pair) and user properties
 * to Firebase analytics.
 */
namespace Obrefen.Support.ConnectApp.Interface
{
    public interface IAnalyticsService
    {
        void PushFirebaseScreen(string screenName);
        void PushFirebaseEvent(string eventName);
        void PushFirebaseEvent(string eventName, string key, string value);
        void PushFirebaseUserProperty(string key, string value);
    }
}
