/*
 * Reads the app's Android versionCode once through JNI calls into the package manager and caches
 * it in a static field; on other platforms, or when any JNI step throws, the cached value becomes
 * 1.
 */
using UnityEngine;

public class CommonUtil {
    static int versionCode = -1;

    public static int GetVersionCode() {
        // Only positive values count as cached, so the -1 start value forces the lookup on the
        // first call.
        if (versionCode > 0) {
            return versionCode;
        }
        if (Application.platform == RuntimePlatform.Android) {
            try {
                AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject pm = currentActivity.Call<AndroidJavaObject>("getPackageManager");
                string packageName = currentActivity.Call<string>("getPackageName");
                AndroidJavaObject pi = pm.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);
                versionCode = pi.Get<int>("versionCode");
            } catch (System.Exception e) {
                Debug.LogError(e);
                versionCode = 1;
            }
        } else {
            versionCode = 1;
        }
        return versionCode;
    }
}
