using System.IO;
using UnityEngine;
using UnityEngine.Android;

#if UNITY_IOS
using UnityEngine.Apple.ReplayKit;
#endif

public static class DataHelper {

    private static string UriFileScheme = System.Uri.UriSchemeFile + "://";
    public static string linkAndroid = "http://play.google.com/store/apps/details?id=com.example.app";
    private static string link_iOS = "https://itunes.apple.com/app/com.example.app";

    public static bool checkPackageAppIsPresent(string package)
    {
        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaObject appList = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);
        int num = appList.Call<int>("size");
        for (int i = 0; i < num; i++)
        {
            AndroidJavaObject appInfo = appList.Call<AndroidJavaObject>("get", i);
            string packageNew = appInfo.Get<string>("packageName");
            if (packageNew.CompareTo(package) == 0)
                return true;
        }

        return false;
    }

    public static void ShareAudio(string path) {

        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "*/*");

        AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
        AndroidJavaClass fileClass = new AndroidJavaClass("java.io.File");

        AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File", path);

        AndroidJavaClass fileProvider = new AndroidJavaClass("android.support.v4.content.FileProvider");
        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject context = ca.Call<AndroidJavaObject>("getApplicationContext");

        string packageName = context.Call<string>("getPackageName");
        string fileprovider = packageName + ".fileprovider";
        Debug.Log(fileprovider);

        AndroidJavaObject uriObject = fileProvider.CallStatic<AndroidJavaObject>("getUriForFile", context, fileprovider, fileObject);

        bool isExists = fileObject.Call<bool>("exists");
        Debug.Log("File exists: " + isExists);
        
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "This one is for you!");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
        intentObject.Call<AndroidJavaObject>("addFlags", 1);

        AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");

        currentActivity.Call("startActivity", intentObject);

    }

    public static string PathToPersistentDataPathUriString(string filename)
    {
        if (filename.StartsWith(UriFileScheme))
            return filename;
        return string.Format("{0}{1}/{2}", UriFileScheme, Application.persistentDataPath, filename);
    }

}
