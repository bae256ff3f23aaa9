/*
 * Runs as the launcher activity and also receives /redirect links with either scheme in its intent
 * filter. On creation it sets up the plugins, Forms, Firebase analytics and authentication, then
 * loads the Forms app. Exceptions that escape the app domain go to App Center while the activity
 * is alive. Activity results go to the MSAL continuation helper. Video and audio call permissions
 * share one request code, so flags record which call is waiting, and its stored action runs only
 * when every requested permission is granted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Firebase.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Rg.Plugins.Popup;
using Xamarin.Auth;
using Xamarin.Auth.Presenters.XamarinAndroid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Obrefen.Support.ConnectApp.Interface;
using Obrefen.Support.ConnectApp.Services.Authentication;
using Application = Xamarin.Forms.Application;

namespace Obrefen.Support.ConnectApp.Droid
{
    [Activity(Icon = "@mipmap/app_icon", Theme = "@style/Theme.Splash", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    [IntentFilter(new[] { "android.intent.action.VIEW" }, Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" }, DataSchemes = new[] { "xeroxtest", "obrefen" }, DataPath = "/redirect")]
    public class MainActivity : FormsAppCompatActivity
    {
        FirebaseAnalytics firebaseAnalytics;
        IAnalyticsService analyticsService;
        // Instance and Current are both set in OnCreate, so each points at the most recently
        // created activity.
        public static MainActivity Instance { get; private set; }
        public static MainActivity Current { get; private set; }
        // Both the video and the audio requests use this code, so the result handler can only tell
        // them apart by the video and audio flags.
        const int CAMERA_MIC_PERMISSION_REQUEST_CODE = 1;
        const string TAG = "VideoActivity";
        const int PermissionsRequestCode = 1;

        // Each flag marks a pending request for its action and is cleared before the action runs,
        // so an action runs at most once per grant.
        bool video = false;
        Action Execute = null;

        bool audio = false;
        Action ExecuteAudio = null;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The layout resources and MainTheme are applied before base.OnCreate, so the window
            // replaces the splash theme declared on the activity.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            SetTheme(Resource.Style.MainTheme);
            Current = this;
            Popup.Init(this, savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);

            Acr.UserDialogs.UserDialogs.Init(this);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // The B2C authentication service gets this activity as its UI parent.
            B2CAuthenticationService.UiParent = this;
            Instance = this;

            base.OnCreate(savedInstanceState);

            // Forms.Init has to come before the DependencyService lookup and LoadApplication
            // below.
            Forms.Init(this, savedInstanceState);
            firebaseAnalytics = FirebaseAnalytics.GetInstance(this);
            firebaseAnalytics.SetAnalyticsCollectionEnabled(true);
            analyticsService = DependencyService.Get<IAnalyticsService>();

            analyticsService.PushFirebaseScreen("launch_screen");
            AuthenticationConfiguration.Init(this, savedInstanceState);
            //Enable Universal Links for OIDC 
            if (Intent.Data != null)
            {
                // Intent.Data is set when the activity is opened through the /redirect intent
                // filter. The URI is handed to the current authenticator, cast to
                // WebAuthenticator.
                var uri_redirect = new Uri(Intent.Data.ToString());
                ((WebAuthenticator)ForgeRockAuthenticationService.AuthenticationState.Authenticator).OnPageLoading(uri_redirect);
            }


            CustomTabsConfiguration.CustomTabsClosingMessage = null;

            // Only Exception objects are reported; any other thrown object is ignored. The handler
            // is removed again in OnDestroy.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // The Forms app is loaded last, once every service above has been initialized.
            LoadApplication(new App());
        }

        protected override void OnDestroy()
        {
            // Unsubscribing stops the static AppDomain event from keeping a destroyed activity
            // alive. It also stops a recreated activity from reporting the same exception twice.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            base.OnDestroy();
        }
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is System.Exception)
            {
                var exception = (System.Exception)e.ExceptionObject;
                Dictionary<string, string> props = new Dictionary<string, string>();
                // The report carries whether the runtime is terminating and sends an empty
                // attachment array.
                props.Add("IsTerminating ", e.IsTerminating.ToString());
                Crashes.TrackError(exception, props, new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[0]);
            }

        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Every result reaches the MSAL helper, whatever its request code.
            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The plugins see every permission result first, including ones they did not request.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Only the call permission request runs a stored action, once; a cancelled request
            // (empty grantResults) runs none.
            if (requestCode != CAMERA_MIC_PERMISSION_REQUEST_CODE || grantResults.Length == 0)
            {
                return;
            }
            // For example, with video pending and grantResults [Granted, Denied], nothing runs and
            // the video flag stays set.
            if (grantResults.All(p => p == Permission.Granted))
            {
                //granted
                if (video == true)
                {
                    video = false;
                    Execute?.Invoke();
                    // Returning here keeps the audio branch from also running on the same result.
                    return;
                }
            }
            // This is reached when video is not pending or a permission was denied.
            if (grantResults.All(p => p == Permission.Granted))
            {
                //granted
                if (audio == true)
                {
                    audio = false;
                    ExecuteAudio?.Invoke();
                }
            }
        }
        public void RequestCameraAndMicrophonePermissions()
        {
            // The result comes back to OnRequestPermissionsResult under
            // CAMERA_MIC_PERMISSION_REQUEST_CODE.
            string[] permissions = {
            Manifest.Permission.Camera,
            Manifest.Permission.RecordAudio
        };
            ActivityCompat.RequestPermissions(
                    this,
                    permissions,
                    CAMERA_MIC_PERMISSION_REQUEST_CODE);
        }
        public void CheckVideoCallPermissions(Action action)
        {

            Execute = action;
            RequestCameraAndMicrophonePermissions();
            // The result callback arrives after this method returns, so the flags are set in time.
            // Clearing audio means only the latest check's action can run.
            video = true;
            audio = false;

        }

        public void RequestAudioCallPermission()
        {
            string[] permissions = {

            Manifest.Permission.RecordAudio
        };
            ActivityCompat.RequestPermissions(
                    this,
                  permissions,
                    CAMERA_MIC_PERMISSION_REQUEST_CODE);
        }
        public void CheckAudioCallPermission(Action action)
        {

            ExecuteAudio = action;
            RequestAudioCallPermission();
            // This mirrors the video check: clearing video leaves the audio action as the only
            // candidate.
            audio = true;
            video = false;

        }
    }

}
