/*
 * Reports whether Google Play services are usable by asking GoogleApiAvailability through JNI,
 * passing the current Unity activity. On any platform other than Android it returns false without
 * calling Java.
 */
using UnityEngine;

namespace GALMEZA.Services.GooglePlay
{
    public static class GooglePlayServiceUtils
    {
        public static bool IsServicesAvailable()
        {
            if(Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass currentPluginClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = currentPluginClass.GetStatic<AndroidJavaObject>("currentActivity");

                AndroidJavaClass jGooglePlayAvailability = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
                AndroidJavaObject jPlayServiceInstance = jGooglePlayAvailability.CallStatic<AndroidJavaObject>("getInstance");
                // The integer status is cast to the plugin's result-code enum and logged; only
                // SUCCESS counts as available.
                GP_ConnectionResultCode resultCode = (GP_ConnectionResultCode)jPlayServiceInstance.Call<int>("isGooglePlayServicesAvailable", currentActivity);
                Debug.Log("PLAY_SERVICE_AVAILABLE_STATE::" + resultCode.ToString());

                return resultCode == GP_ConnectionResultCode.SUCCESS;
            }

            return false;
        }
    }
}
