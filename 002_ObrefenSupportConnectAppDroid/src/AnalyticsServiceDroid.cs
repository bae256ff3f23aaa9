/*
 * Sends analytics events and screen views to Firebase Analytics on Android, and is registered as
 * the Xamarin.Forms dependency for IAnalyticsService. Each push method refreshes the shared
 * timestamp field, then builds a bundle with the device details, a client id read from a Google
 * Analytics tracker, the instance's session id and that timestamp before logging. The device
 * details and session id are fixed when the instance is created, so every event from one instance
 * carries the same values.
 */
using System;
using Android.App;
using Android.OS;
using Firebase.Analytics;
using Obrefen.Support.ConnectApp.Interface;
using Xamarin.Forms;
using Obrefen.Support.ConnectApp.Droid;
using Android.Gms.Analytics;
using Application = Android.App.Application;

[assembly: Dependency(typeof(AnalyticsServiceDroid))]

namespace Obrefen.Support.ConnectApp.Droid
{
    public class AnalyticsServiceDroid : IAnalyticsService
    {
        /// <summary>
        /// Built once per instance by joining manufacturer, device and model with " | " and
        /// upper-casing the result, e.g. "abc", "d1" and "m2" give "ABC | D1 | M2".
        /// </summary>
        string deviceDetails = $"{Build.Manufacturer} | {Build.Device} | {Build.Model}".ToUpper();
        string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz");
        /// <summary>
        /// A new GUID is made for each service instance, so events share it only while the same
        /// instance is used.
        /// </summary>
        string sessionId = Guid.NewGuid().ToString();
        public void PushFirebaseEvent(string eventName)
        {
            // The timestamp is recomputed on every call, so the value set by the field initializer
            // is never sent.
            timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz");
            Bundle bundle = new Bundle();
            bundle.PutString("deviceDetails", deviceDetails);
            // A new tracker is created on each call, and its "&cid" field supplies the client id.
            bundle.PutString("clientId", GoogleAnalytics.GetInstance(Application.Context).NewTracker("UA-XXXX-XX").Get("&cid"));
            bundle.PutString("sessionId", sessionId);
            bundle.PutString("timeStamp", timestamp);
            FirebaseAnalytics.GetInstance(Application.Context).LogEvent(eventName, bundle);
        }

        /// <summary>
        /// Screen views are logged as ordinary Firebase events named after the screen, with the
        /// same four parameters as an event.
        /// </summary>
        public void PushFirebaseScreen(string screenName)
        {
            timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz");
            Bundle bundle = new Bundle();
            bundle.PutString("deviceDetails", deviceDetails);
            bundle.PutString("clientId", GoogleAnalytics.GetInstance(Application.Context).NewTracker("UA-XXXX-XX").Get("&cid"));
            bundle.PutString("sessionId", sessionId);
            bundle.PutString("timeStamp", timestamp);
            FirebaseAnalytics.GetInstance(Application.Context).LogEvent(screenName, bundle);
        }

        public void PushFirebaseEvent(string eventName, string key, string value)
        {
            timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz");
            Bundle bundle = new Bundle();
            bundle.PutString("deviceDetails", deviceDetails);
            bundle.PutString("clientId", GoogleAnalytics.GetInstance(Application.Context).NewTracker("UA-XXXX-XX").Get("&cid"));
            bundle.PutString("sessionId", sessionId);
            bundle.PutString("timeStamp", timestamp);
            // The caller's pair is added last, so a key equal to one of the four standard names
            // replaces that value in the bundle.
            bundle.PutString(key, value);
            FirebaseAnalytics.GetInstance(Application.Context).LogEvent(eventName, bundle);
        }

        public void PushFirebaseUserProperty(string key, string value)
        {
            // Sets a user-scoped property directly; no bundle, timestamp or session id is
            // involved.
            FirebaseAnalytics.GetInstance(Application.Context).SetUserProperty(key, value);
        }
    }
}
