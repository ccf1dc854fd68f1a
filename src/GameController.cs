/*
 * Builds the soundboard from sfx.json. Start first shows buttons from a cached copy in
 * persistentDataPath/blixx/ if one exists. InitializeFirebase then signs in, downloads a fresh
 * copy and rebuilds the list. GenerateButtons parses the JSON, keeps enabled entries, sorts them
 * by the stored SortType, instantiates one prefab per category into ContentView and resizes
 * ContentView to fit. UpdateFirebaseJson downloads again, applies an add or a like change, uploads
 * the result and rebuilds. The class also opens and closes the rate, settings, consent and
 * add-button panels, tracks consent flags from PlayerPrefs and counts button presses to pace
 * interstitial ads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour
  {

    public GameObject ContentView;


    public GameObject AlertPrefab;
    public GameObject AnimalPrefab;
    public GameObject MemePrefab;
    public GameObject MusicPrefab;
    public GameObject SfxPrefab;

    public GameObject SettingsPanel;
    public GameObject RatePanel;
    public GameObject GDPRPanel;
    public GameObject AdBtnPanel;

    /// <summary>
    /// Each controller field is fetched when its panel is shown. OnAddBtnPanelHidden therefore
    /// needs ShowAddBtnPanel to have run first.
    /// </summary>
    private RateManager RateMgr;
    private LegalDialogController SettingsCtrl;
    private GDPRDialogController GDPRCtrl;
    private AddButtonCanvasController AddBtnCtrl;

    /// <summary>
    /// Set in Start, so the download coroutines and ReloadButtonList must run after Start.
    /// </summary>
    private string jsonfilename;
    private string jsonfilepath;

    /// <summary>
    /// Holds only the enabled entries, sorted, and is replaced on every GenerateButtons call.
    /// </summary>
    private List<BlixxButton> buttons;


    /**
     * EEA Consent required stuff
     */
    private bool EEAConsentCollected;
    private bool EEAConsentResult;
    private bool EEAConsentRequired;
    /**
     * Counts how many times any Soundboard button is pressed
     * Used to determine whether an interstitial ad should be shown.
     */
    private int btnClickCount;

    /**
     * Initializes the Firebase credentials so we can perform uploads and downloads
     */
    IEnumerator InitializeFirebase()
      {
        // Init returns before sign-in ends; the fixed 3-second wait assumes it finishes in time.
        // The download is waited for, and ReloadButtonList then reads whatever file is on disk.
        new FirebaseUtils().Init();
        yield return new WaitForSecondsRealtime(3); // to wait while we init Firebase
        System.Threading.Tasks.Task download = new FirebaseUtils().GetFile(jsonfilename, jsonfilepath, Application.persistentDataPath);
        yield return new WaitUntil(() => download.IsCompleted); // to wait while we download the json file
        ReloadButtonList();
      }

    private void Awake()
      {
        // GetInt returns 0 for a missing key, so on a first launch all three flags read false.
        this.EEAConsentCollected = PlayerPrefs.GetInt("EEAConsentCollected") == 1 ? true : false;
        this.EEAConsentResult = PlayerPrefs.GetInt("EEAConsentResult") == 1 ? true : false;
        this.EEAConsentRequired = PlayerPrefs.GetInt("EEAConsentRequired") == 1 ? true : false;
      }
    IEnumerator WaitAndShowGDPRDialog()
      {
        yield return new WaitForSecondsRealtime(1);
        this.ShowEEAConsentPanel();
      }
    void Start()
      {
        if (this.EEAConsentRequired)
          {
            // When consent is required, the banner is not requested here; the dialog's buttons
            // request ads once the user answers.
            StartCoroutine(WaitAndShowGDPRDialog());
          }
        else
          {
            AdManager.RequestBanner();
          }

        SettingsPanel.SetActive(false);
        RatePanel.SetActive(false);
        GDPRPanel.SetActive(false);

        // LoadCount counts launches. The rate panel appears every third launch until
        // HasClickedRateMe is set: the count reaching 3 shows it, then 0 is stored and the cycle
        // restarts.
        int loadCount = PlayerPrefs.GetInt("LoadCount");
        loadCount++;
        // Once HasClickedRateMe is nonzero, the count keeps growing and is never reset to 0.
        if (loadCount % 3 == 0 && PlayerPrefs.GetInt("HasClickedRateMe") == 0)
          {
            ShowRatePanel();
            loadCount = 0;
          }
        PlayerPrefs.SetInt("LoadCount", loadCount);

        Debug.Log("EEA Consent Collected? " + (this.EEAConsentCollected ? "true" : "false"));

        HideButtonCreator();


        jsonfilename = "sfx.json";
        jsonfilepath = "blixx/";

        // Start shows the cached copy from the last session, if there is one, before any download.
        string json;
        // Resolves to persistentDataPath/blixx/sfx.json, the same file that FirebaseUtils.GetFile
        // writes.
        string cachedPath = System.IO.Path.Combine(System.IO.Path.Combine(Application.persistentDataPath, this.jsonfilepath), this.jsonfilename);
        if (File.Exists(cachedPath))
          {
            using (StreamReader readJson = new StreamReader(cachedPath))
            {
              json = readJson.ReadToEnd();
              Debug.Log(json);
            }
            GenerateButtons(json);
          }

        // The interstitial pacing in ShouldShowInterstitial restarts on each launch.
        this.btnClickCount = 0;
        StartCoroutine(InitializeFirebase());

      }

    void GenerateButtons(string json)
      {
        // Existing children of ContentView are not removed here. ReloadButtonList and
        // UpdateFirebaseJson clear ContentView before calling this, and Start calls it while
        // ContentView is still empty.
        this.buttons = new List<BlixxButton>();
        ButtonCollection collection = ButtonCollection.CreateFromJSON(json);

        Debug.Log("Count SFX: " + collection.sfx_items.Count);

        foreach (BlixxButton btn in collection.sfx_items)
          {
            // Disabled entries are dropped before sorting and do not count toward the content
            // height.
            if (btn.enabled == true)
              {
                buttons.Add(btn);
              }
          }


        // Do some sorting
        // 1. Apply user's main preference - use stored playerpref
        switch (PlayerPrefs.GetInt("SortType"))
          {
            default: // by date
              break;
            case 1:
              buttons = buttons.OrderByDescending(o => o.LikeCount).ToList();
              break;
            case 2:
              buttons = buttons.OrderBy(o => o.category).ToList();
              break;
            case 3:
              buttons = buttons.OrderByDescending(o => o.id).ToList();
              break;
            case 4:
              buttons = buttons.OrderBy(o => o.name).ToList();
              break;
          }



        foreach (BlixxButton btn in buttons)
          {
            // An entry whose category is outside 1 to 5 creates no object, yet it still counts
            // toward numRows below.
            switch (btn.Category)
              {
                case 1:
                  GameObject Alert = (GameObject)Instantiate(AlertPrefab, ContentView.transform);
                  ButtonManager AlertBm = Alert.GetComponents<ButtonManager>()[0];
                  AlertBm.Init(btn);
                  break;
                case 2:
                  GameObject Animal = (GameObject)Instantiate(AnimalPrefab, ContentView.transform);
                  ButtonManager AnimalBm = Animal.GetComponent<ButtonManager>();
                  AnimalBm.Init(btn);
                  break;
                case 3:
                  GameObject Meme = (GameObject)Instantiate(MemePrefab, ContentView.transform);
                  ButtonManager MemeBm = Meme.GetComponent<ButtonManager>();
                  MemeBm.Init(btn);
                  break;
                case 4:
                  GameObject Music = (GameObject)Instantiate(MusicPrefab, ContentView.transform);
                  ButtonManager MusicBm = Music.GetComponent<ButtonManager>();
                  MusicBm.Init(btn);
                  break;
                case 5:
                  GameObject Sfx = (GameObject)Instantiate(SfxPrefab, ContentView.transform);
                  ButtonManager SfxBm = Sfx.GetComponent<ButtonManager>();
                  SfxBm.Init(btn);
                  break;
              }
          }

        // Rounds up to rows of three and allows 440 units per row plus 400. For example, 7 buttons
        // gives 7 / 3 = 2, plus 1 row for the remainder, so 3 rows and a height of 1720.
        int numRows = buttons.Count % 3 != 0 ? (buttons.Count / 3)  + 1 : buttons.Count / 3; 
        float newHeight = ((440 * numRows) + 400);
        ContentView.GetComponent<RectTransform>().sizeDelta = new Vector2(0, newHeight);
      }

    // Update is called once per frame
    void Update()
      {

      }

    /**
     * ========================================
     *  SETTINGS RELATED
     * ========================================
     **/
    public void ShowRatePanel()
      {
        RatePanel.SetActive(true);
        RateMgr = RatePanel.GetComponent<RateManager>();
        RateMgr.ShowRatePanel();
      }
    public void ShowSettingsPanel()
      {
        SettingsPanel.SetActive(true);
        SettingsCtrl = SettingsPanel.GetComponent<LegalDialogController>();
        SettingsCtrl.ShowPanel();
      }
    public void ShowEEAConsentPanel()
      {
        GDPRPanel.SetActive(true);
        GDPRCtrl = GDPRPanel.GetComponent<GDPRDialogController>();
        GDPRCtrl.ShowPanel();
      }
    public void ShowAddBtnPanel()
      {
        AdBtnPanel.SetActive(true);
        AddBtnCtrl = AdBtnPanel.GetComponent<AddButtonCanvasController>();
        AddBtnCtrl.ShowPanel();
      }
    public void OnRatePanelHidden()
      {
        RatePanel.SetActive(false);
      }
    public void OnAddBtnPanelHidden()
      {
        this.AddBtnCtrl.RestoreDefaults();
        AdBtnPanel.SetActive(false);
      }
    public void OnSettingsPanelHidden()
      {
        SettingsPanel.SetActive(false);
      }

    /// <summary>
    /// Re-reads the flags that the consent dialog has just written. The banner is shown only if the
    /// dialog requested ads.
    /// </summary>
    public void OnGDPRPanelHidden()
      {
        this.EEAConsentCollected = PlayerPrefs.GetInt("EEAConsentCollected") == 1 ? true : false;
        this.EEAConsentResult = PlayerPrefs.GetInt("EEAConsentResult") == 1 ? true : false;

        GDPRPanel.SetActive(false);

        if (AdManager.adsRequested)
          {
            AdManager.ShowBanner();
          }
      }

    /// <summary>
    /// Runs as a coroutine. It reads the local file only after the download task ends, and it
    /// rebuilds the list from the edited JSON, not from the server.
    /// </summary>
    public IEnumerator UpdateFirebaseJson(string updateType, BlixxButton obj)
      {
        Debug.Log("INTO UPDATE JSON METHOD");
        System.Threading.Tasks.Task download = new FirebaseUtils().GetFile(jsonfilename, jsonfilepath, Application.persistentDataPath);
        yield return new WaitUntil(() => download.IsCompleted);
        string json;
        using (StreamReader readJson = new StreamReader(System.IO.Path.Combine(System.IO.Path.Combine(Application.persistentDataPath, this.jsonfilepath), this.jsonfilename)))
          {
            json = readJson.ReadToEnd();
          }

        ExportButtonCollection bCol = ExportButtonCollection.CreateFromJSON(json);

        Debug.Log("Collection Created");
        if (updateType == "ADD")
          {
            Debug.Log("Adding the Blixx");
            foreach (BlixxExport item in bCol.sfx_items)
              {
                // The new button's id ends one above the highest id in its category whenever it
                // starts at or below that highest id. For example, starting at 0 with ids 2 then 5
                // gives 3, then 6. Seeing the same ids as 5 then 2 gives 6 at once.
                if (item.category == obj.Category && item.id >= obj.id)
                  {
                    obj.id = item.Id + 1;
                  }
              }

            // The new entry is appended at the end of the exported list.
            bCol.sfx_items.Add(new BlixxExport(obj.Id, obj.Name, obj.file, obj.Category, obj.LikeCount, obj.dateCreated, obj.enabled));
          }
        else if (updateType == "LIKE_ADD")
          {
            // Ids are unique only within a category, so an item must match both.
            foreach (BlixxExport item in bCol.sfx_items)
              {
                if (item.id == obj.id && item.category == obj.Category)
                  {
                    item.LikeCount++;
                  }
              }
          }
        else if (updateType == "LIKE_DOWN")
          {
            // Every matching entry is changed. An updateType other than the three handled here
            // uploads the file unchanged.
            foreach (BlixxExport item in bCol.sfx_items)
              {
                if (item.id == obj.id && item.category == obj.Category)
                  {
                    item.LikeCount--;
                  }
              }
          }

        Debug.Log("updating json");
        json = ExportButtonCollection.ToJSON(bCol);
        Debug.Log("json created");
        Debug.Log(json);

        // This is an empty path, so the upload goes directly under the root reference. It is not
        // awaited before the rebuild below.
        FirebaseUtils.UploadStream("sfx.json", string.Empty, json);

        // The AddSoundPanel child is kept. Destroy takes effect at the end of the frame, so the
        // old buttons and the new ones briefly exist together.
        foreach (Transform t in ContentView.transform)
          {
            if (t.name != "AddSoundPanel")
              {
                Destroy(t.gameObject);
              }
          }

        GenerateButtons(json);
      }
    /// <summary>
    /// StreamReader throws if no file exists at the path, for example when there was no cached copy
    /// and the download failed.
    /// </summary>
    public void ReloadButtonList()
      {

        foreach (Transform child in ContentView.transform)
          {
            if (child.name != "AddSoundPanel")
              {
                Destroy(child.gameObject);
              }
          }

        string json;
        using (StreamReader readJson = new StreamReader(System.IO.Path.Combine(System.IO.Path.Combine(Application.persistentDataPath, this.jsonfilepath), this.jsonfilename)))
        {
          json = readJson.ReadToEnd();
          Debug.Log(json);
        }
        GenerateButtons(json);
      }

    public IEnumerator ReDownloadJson()
      {
        System.Threading.Tasks.Task download = new FirebaseUtils().GetFile(jsonfilename, jsonfilepath, Application.persistentDataPath);
        yield return new WaitUntil(() => download.IsCompleted);

        this.ReloadButtonList();
      }

    public void HideButtonCreator()
      {
      }


    /// <summary>
    /// Each call counts one press and returns true on presses 2, 6, 10 and so on, since (count - 2)
    /// % 4 is 0 at those values.
    /// </summary>
    public bool ShouldShowInterstitial()
      {
        btnClickCount++;
        if ((btnClickCount - 2) % 4 == 0)
          {
            return true;
          }
        return false;
      }
  }
