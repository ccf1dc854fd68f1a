/*
 * Decides at startup whether ads can be requested and whether the sound data file must be
 * downloaded before the "Sfx Main" scene opens. Awake caches the stored consent flags, and Start
 * uses them either to request ads at once or to start a geolocation lookup that sets the consent
 * flags by country. Start then looks for the JSON file in local storage. If it is there, Continue
 * runs at once; if not, Firebase dependencies are checked and a coroutine downloads the file
 * before calling Continue. Continue opens the scene only when the network is reachable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.IO;

using Firebase.Storage;
using Firebase;


public class PreLoaderController : MonoBehaviour
{

    public GameObject LoadingTextObject;
    /// <summary>
    /// Filled in Start; Continue writes the offline message here, so Start must have run first.
    /// </summary>
    private Text loadingText;

    private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;

    //JSONPackaging
    private string jsonfilename;
    private string jsonfilepath;

    /// <summary>
    /// Copies of the stored PlayerPrefs flags, filled in Awake and read in Start.
    /// </summary>
    private bool EEAConsentCollected;
    private bool EEAConsentResult;

    IEnumerator InitializeFirebase()
    {
        new FirebaseUtils().Init();

        // Real-time wait, so it still ends when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(3);
        System.Threading.Tasks.Task download = new FirebaseUtils().GetFile(jsonfilename, jsonfilepath, Application.persistentDataPath);

        // IsCompleted is also true for faulted or cancelled tasks, so Continue runs whether or not
        // the download succeeded.
        yield return new WaitUntil(() => download.IsCompleted);


        Continue();

    }

    IEnumerator LocationIsEEA()
    {
        using (UnityWebRequest www = UnityWebRequest.Get("http://ip-api.com/json"))
        {
            yield return www.Send();
            // On failure only the error is logged and no consent flags are written, so no ads are
            // requested on this launch.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {

                // Show results as text
                Debug.Log(www.downloadHandler.text);


                GeoData gd = GeoData.CreateFromJSON(www.downloadHandler.text);

                Debug.Log("User's Country: \"" + gd.countryCode + "\"" + "; Query: \"" + gd.query + "\"");

                IsConsentRequired(gd);
            }
        }
    }

    void IsConsentRequired(GeoData geo)
    {
        // For example, "FR" matches and only the required flags are stored, with no ad request;
        // "US" goes to the else branch.
        if (geo.countryCode == "AT" || geo.countryCode == "BE" || geo.countryCode == "BG" ||
            geo.countryCode == "HR" || geo.countryCode == "CY" || geo.countryCode == "CZ" ||
            geo.countryCode == "DK" || geo.countryCode == "EE" || geo.countryCode == "FI" ||
            geo.countryCode == "FR" || geo.countryCode == "DE" || geo.countryCode == "GR" ||
            geo.countryCode == "HU" || geo.countryCode == "IE" || geo.countryCode == "IT" ||
            geo.countryCode == "LV" || geo.countryCode == "LT" || geo.countryCode == "LU" ||
            geo.countryCode == "MT" || geo.countryCode == "NL" || geo.countryCode == "PL" ||
            geo.countryCode == "PT" || geo.countryCode == "SK" || geo.countryCode == "SI" || geo.countryCode == "RO" ||
            geo.countryCode == "ES" || geo.countryCode == "SE" || geo.countryCode == "GB" || geo.countryCode == "UK" ||
            geo.countryCode == "NO" || geo.countryCode == "IS" || geo.countryCode == "LI")
        {
            Debug.Log("From EEA");

            // EEAConsentCollected is left as it was, so ads are not requested here.
            PlayerPrefs.SetInt("EEAConsentRequired", 1);
            PlayerPrefs.SetInt("IsFromEEA", 1);
        }
        else
        {
            Debug.Log("NOT From EEA");

            PlayerPrefs.SetInt("EEAConsentRequired", 0);
            PlayerPrefs.SetInt("EEAConsentCollected", 1);
            PlayerPrefs.SetInt("EEAConsentResult", 1);

            // Both keys were just set to 1, so both flags read back true and the ad request below
            // always runs.
            EEAConsentCollected = PlayerPrefs.GetInt("EEAConsentCollected") == 1 ? true : false;
            EEAConsentResult = PlayerPrefs.GetInt("EEAConsentResult") == 1 ? true : false;

            // make ads request here, if consent is already collected
            if (EEAConsentCollected)
            {
                AdManager.EEAConsentResult = EEAConsentResult;

                AdManager.RequestBanner();
                AdManager.RequestInterstitial();
                AdManager.adsRequested = true;
            }
        }
    }

    /// <summary>
    /// Awake runs before Start, so the cached flags are ready when Start checks them.
    /// </summary>
    private void Awake()
    {


        // set default playerpref values
        if (!PlayerPrefs.HasKey("EEAConsentCollected"))
        {
            PlayerPrefs.SetInt("EEAConsentCollected", 0);
            EEAConsentCollected = false;
        }
        else
        {
            EEAConsentCollected = PlayerPrefs.GetInt("EEAConsentCollected") == 1 ? true : false;
        }

        if (!PlayerPrefs.HasKey("EEAConsentResult"))
        {
            PlayerPrefs.SetInt("EEAConsentResult", 0);
            EEAConsentResult = false;
        }
        else
        {
            EEAConsentResult = PlayerPrefs.GetInt("EEAConsentResult") == 1 ? true : false;
        }

    }

    void Start()
    {
        loadingText = LoadingTextObject.GetComponent<Text>();

        jsonfilename = "sfx.json";
        jsonfilepath = "/";


        // make ads request here, if consent is already collected
        if (EEAConsentCollected)
        {
            AdManager.EEAConsentResult = EEAConsentResult;

            AdManager.RequestBanner();
            AdManager.RequestInterstitial();
            AdManager.adsRequested = true;
        }
        else
        {
            AdManager.adsRequested = false;
            // Runs alongside the file check below; nothing waits for it before Continue loads the
            // next scene.
            StartCoroutine(LocationIsEEA());

        }


        // Each default is written only when its key is missing, so values from earlier launches
        // are kept.
        if (!PlayerPrefs.HasKey("LoadCount"))
        {
            PlayerPrefs.SetInt("LoadCount", 0);
        }

        if (!PlayerPrefs.HasKey("HasClickedRateMe"))
        {
            PlayerPrefs.SetInt("HasClickedRateMe", 0);
        }

        if (!PlayerPrefs.HasKey("SortType"))
        {
            PlayerPrefs.SetInt("SortType", 1);
        }


        // check if the file does not exist
        var folder = "blixx";
        // Resolves to persistentDataPath/blixx/sfx.json.
        var path = Path.Combine(Path.Combine(Application.persistentDataPath, folder), jsonfilename);
        if (File.Exists(path))
        {
            Continue();
        }
        else
        {
            //initialize firebase file downloading utilities
            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
                dependencyStatus = task.Result;
                if (dependencyStatus == DependencyStatus.Available)
                {
                    StartCoroutine(InitializeFirebase());
                }
                else
                {
                    // Continue is not called on this path, so the preloader scene stays open.
                    Debug.LogError(
                        "Could not resolve all Firebase dependencies: " + dependencyStatus);
                }
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }


    }

    void Continue()
    {
        Debug.Log("Entered COntinue");
        // Reached either from Start or after the download finishes.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            SceneManager.LoadScene("Sfx Main");
        }
        else
            loadingText.text = "No internet connection available";
    }

}
