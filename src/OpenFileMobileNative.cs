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
    public static string getIntentType(IntentType type)
    {
        switch (type)
        {
            case IntentType.IMAGE_ALL:
                return "image/*";
            case IntentType.IMAGE_JPEG:
                return "image/jpeg";
            case IntentType.IMAGE_GIF:
                return "image/gif";
            case IntentType.AUDIO_MPEG:
                return "audio/mpeg";
            case IntentType.AUDIO_ALL:
                return "audio/*";
            default:
                return "*";
        }
    }

    public static void StartFileManager(IntentType type)
    {

        AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject curActivity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
        using (AndroidJavaClass androidFileManager = new AndroidJavaClass("com.cry.openfileandroid.AndroidFileManager"))
        {
            using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", curActivity, androidFileManager))
            {
                androidFileManager.CallStatic("setListener", new ActivityResultCallback());
                androidFileManager.CallStatic("setIntentType", getIntentType(type));
                androidFileManager.CallStatic("setReqCode", 1);
                try
                {
                    curActivity.Call("startActivity", intent);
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
