using System;
using UnityEngine;
using UnityEngine.UI;

#if UNITY_ANDROID && !UNITY_EDITOR
    using UnityEngine.Android;
#endif
public sealed class MonoPInvokeCallbackAttribute : Attribute
{
    public MonoPInvokeCallbackAttribute(Type type) { }
}
public class OpenFileMobileNative : MonoBehaviour
{
    public static Uri fileUri = null;
    public static String filePath = string.Empty;
    public const int RESULT_CODE_OK = -1;
    public static string getIntentType(OpenFileMobileNative.IntentType type)
    {
        switch (type)
        {
            case OpenFileMobileNative.IntentType.IMAGE_ALL:
                return "image/*";
            case OpenFileMobileNative.IntentType.IMAGE_JPEG:
                return "image/jpeg";
            case OpenFileMobileNative.IntentType.IMAGE_GIF:
                return "image/gif";
            case OpenFileMobileNative.IntentType.AUDIO_MPEG:
                return "audio/mpeg";
            case OpenFileMobileNative.IntentType.AUDIO_ALL:
                return "audio/*";
            default:
                return "*";
        }
    }

    public static void StartFileManager(OpenFileMobileNative.IntentType type)
    {

        AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject curActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
        using (AndroidJavaClass androidFileManager = new AndroidJavaClass("com.cry.openfileandroid.AndroidFileManager"))
        {
            using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", new object[] { curActivity, androidFileManager }))
            {
                androidFileManager.CallStatic("setListener", new object[] { new OpenFileMobileNative.ActivityResultCallback() });
                androidFileManager.CallStatic("setIntentType", new object[] { OpenFileMobileNative.getIntentType(type) });
                androidFileManager.CallStatic("setReqCode", new object[] { 1 });
                try
                {
                    curActivity.Call("startActivity", new object[] { intent });
                }
                catch (Exception ex)
                {
                    Debug.Log("Something Went Wrong!!!" + ex.Message + ex.StackTrace);
                }
            }
        }
    }
    public enum IntentType
    {
        IMAGE_ALL,
        IMAGE_JPEG,
        IMAGE_GIF,
        AUDIO_MPEG,
        AUDIO_ALL
    }

    private class ActivityResultCallback : AndroidJavaProxy
    {
        public ActivityResultCallback() : base("android.preference.PreferenceManager$OnActivityResultListener")
        {
        }

        bool onActivityResult(int requestCode, int resultCode, AndroidJavaObject intent)
        {
            if (resultCode == RESULT_CODE_OK)
            {
                AndroidJavaObject uri = intent.Call<AndroidJavaObject>("getData");
                string filePath = uri.Call<string>("getPath");
                Debug.Log(filePath);
                if (!filePath.StartsWith("file://"))
                {
                    if (filePath.StartsWith("/document/raw:"))
                    {
                        filePath = filePath.Replace("/document/raw:", string.Empty);
                    }
                    else if (filePath.StartsWith("/document//"))
                    {
                        filePath = filePath.Replace("/document//", "/");
                    }
                }
                else
                {
                    filePath = filePath.Replace("file://", string.Empty);
                }
                Debug.Log(filePath);
                OpenFileMobileNative.filePath = filePath;
                OpenFileMobileNative.fileUri = new Uri(filePath);
            }
            return true;
        }
    }
}
