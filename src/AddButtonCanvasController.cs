using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Networking;

#if UNITY_ANDROID
using UnityEngine.Android;
#endif

public class AddButtonCanvasController : MonoBehaviour {
    public GameObject bgObject;
    public GameObject panelObject;
    public GameObject GameCtrlObject;
    public GameObject AudioNameText;
    public GameObject DrpCategory;
    public GameObject TxtButtonName;
    public GameObject ButtonNameField;
    public GameObject AudioNameField;
    public GameObject DemoPanel;
    public GameObject ButtonSampleImage;
    public GameObject TxtButtonSampleName;
    public GameObject ProcessText;
    public GameObject LoadingSpinner;
    public GameObject ResultImageObject;
    public GameObject UploadButton;
    public Sprite alertSprite;
    public Sprite animalSprite;
    public Sprite memeSprite;
    public Sprite musicSprite;
    public Sprite sfxSprite;
    public Sprite SuccessSprite;
    public Sprite ErrorSprite;   

    private Text txtAudioName;
    private Text txtButtonName;
    private Text txtButtonSampleName;
    private Outline nameErrorOutline;
    private Outline categoryErrorOutline;
    private Outline audioErrorOutline;

    private Text processText;

    private Dropdown drpCategory;

    private Image imgSampleButton;
    private Image resultImage;
    private GameController GameCtrl;
    private string newAudioPath = string.Empty;
    private Animator BgAnim;
    private Animator PanelAnim;

    private Uri newAudioUri;
    private bool launchedActivity;

    protected BlixxButton nwBlixx = new BlixxButton(); 

    void Start() {
        
        //get required objects/components
        txtAudioName = AudioNameText.GetComponent<Text>();
        txtButtonName = TxtButtonName.GetComponent<Text>();
        txtButtonSampleName = TxtButtonSampleName.GetComponent<Text>();
        imgSampleButton = ButtonSampleImage.GetComponent<Image>();
        drpCategory = DrpCategory.GetComponent<Dropdown>();
        GameCtrl = GameCtrlObject.GetComponent<GameController>();        

        drpCategory.value = 0;
        drpCategory_SelectedItemChanged();

        nameErrorOutline = ButtonNameField.GetComponent<Outline>();
        categoryErrorOutline = DrpCategory.GetComponent<Outline>();
        audioErrorOutline = AudioNameField.GetComponent<Outline>();
        
    }

    void Update() {

        if (launchedActivity && OpenFileMobileNative.fileUri != null) {

            //Getting the Filepath from the Custom Activity
            newAudioUri = OpenFileMobileNative.fileUri;
            OpenFileMobileNative.fileUri = null;
            launchedActivity = false;

            string filePath = OpenFileMobileNative.filePath;

            //Extracting Filename from filepath
            string[] tempArray = filePath.Split('/');
            int tempArrayCount = tempArray.Length;
            string filename = tempArray[tempArrayCount - 1];

            Debug.Log(filename);
            
            Debug.Log(txtAudioName);
            txtAudioName.text = filename;
            Debug.Log(txtAudioName.text);

            nwBlixx.file = filename;
            nwBlixx.enabled = true;
            
            Debug.Log(filePath);

            StreamReader reader = new StreamReader(filePath);
            reader.Dispose();

            Debug.Log("Crashed? No");

            newAudioPath = filePath;
        }
    }

    public void LoadFile() {

        Debug.Log("INTO LOAD FILE");

        OpenFileMobileNative.StartFileManager(OpenFileMobileNative.IntentType.AUDIO_MPEG);
        launchedActivity = true;
    }

    public void ClosePanel() {
        BgAnim.SetTrigger("HideModal");
        PanelAnim.SetTrigger("HidePanel");
        StartCoroutine(TimedDisable());
    }

    IEnumerator TimedDisable() {
        yield return new WaitForSecondsRealtime (1);

        GameCtrl.OnAddBtnPanelHidden();
    }

    public void ShowPanel() {
        BgAnim = bgObject.GetComponent<Animator>();
        PanelAnim = panelObject.GetComponent<Animator>();
        BgAnim.SetTrigger("ShowModal");
        PanelAnim.SetTrigger("ShowPanel");
    }

    public void drpCategory_SelectedItemChanged() {
        switch (drpCategory.value) {
            
            case 0: 
                imgSampleButton.sprite = alertSprite; 
                break;
                            
            case 1: 
                imgSampleButton.sprite = animalSprite;
                break;
            
            case 2: 
                imgSampleButton.sprite = memeSprite;
                break;
                
            case 3: 
                imgSampleButton.sprite = musicSprite;
                break;
            
            case 4: 
                imgSampleButton.sprite = sfxSprite; 
                break;



        }

        nwBlixx.category = drpCategory.value + 1;
    }

    public void ButtonName_TextChanged() {
        txtButtonSampleName.text = txtButtonName.text;

        nwBlixx.name = txtButtonName.text.ToUpper();
    }

    public void UploadButton_Pressed() {

        nameErrorOutline.enabled = false;
        audioErrorOutline.enabled = false;

        if (nwBlixx.name != string.Empty && !string.IsNullOrEmpty(nwBlixx.file)) {
            //generate the ID


            DateTime currDate = DateTime.Now;

            string year = String.Format("{0:0000}", currDate.Year);
            string month = String.Format("{0:00}", currDate.Month);
            string day = String.Format("{0:00}", currDate.Day);

            string fileName = "sfx.json";
            string folderPath = "blixx/";
            StreamReader reader = new StreamReader(Path.Combine(Path.Combine(Application.persistentDataPath, folderPath), fileName));
            string jsonString = reader.ReadToEnd();
            reader.Dispose();

            ButtonCollection blixxCollection = ButtonCollection.CreateFromJSON(jsonString);

            long latestSfxIndex = 0;

            foreach (BlixxButton value in blixxCollection.sfx_items) {

                //retrieves the last SFX Number
                if (value.category == nwBlixx.Category) {
                    
                    if (value.id > latestSfxIndex) {
                        latestSfxIndex = value.Id;
                    }                
                
                }

            }

            latestSfxIndex += 1;
            string latestSfxIndexString = latestSfxIndex.ToString("0000000000000000");
            string sfxNumber = latestSfxIndexString.Substring(11,5);

            string newId = year + month + day + "20" + nwBlixx.category.ToString() + sfxNumber;
            Debug.Log(newId);

            nwBlixx.id = long.Parse(newId); 
            nwBlixx.dateCreated = DateTime.Now;

            GameCtrl = GameCtrlObject.GetComponent<GameController>(); 

            showLoading();

            StartCoroutine(uploadBlixx(nwBlixx));
        } else {
            Debug.Log("Incomplete Information");

            if (nwBlixx.name == string.Empty) {
                nameErrorOutline.enabled = true;
            }

            if (string.IsNullOrEmpty(nwBlixx.file) || nwBlixx.file == "Choose File") {
                audioErrorOutline.enabled = true;
            }
        }




    }

    IEnumerator uploadBlixx(BlixxButton blixx) {

        System.Threading.Tasks.Task<bool> upload = FirebaseUtils.UploadFile(newAudioPath, blixx.file);
        yield return new WaitUntil(() => upload.IsCompleted);

        if (!upload.Result) {
            showFailure();
            yield return new WaitForSecondsRealtime(1);
            ClosePanel();
            yield break;
        }

        Debug.Log("GOING INTO Upload JSON Method");
        StartCoroutine(GameCtrl.UpdateFirebaseJson("ADD", blixx));
        Debug.Log("OUT OF UPDATE FIREBASE");
        yield return new WaitForSecondsRealtime(2.5f);               
            
        showSuccess();

        AdManager.ShowInterstitial();

        yield return new WaitForSecondsRealtime(1);
        ClosePanel();
    }

    protected void showLoading() {
        
        DrpCategory.SetActive (false);
        ButtonNameField.SetActive (false);
        AudioNameField.SetActive (false);
        DemoPanel.SetActive (false);
        UploadButton.SetActive(false);

        ProcessText.SetActive (true);
        processText = ProcessText.GetComponent<Text>();
        processText.text = "loading...";
        
        LoadingSpinner.SetActive (true);
        ResultImageObject.SetActive (false);
    }

    protected void showSuccess() {
        
        DrpCategory.SetActive (false);
        ButtonNameField.SetActive (false);
        AudioNameField.SetActive (false);
        DemoPanel.SetActive (false);
        UploadButton.SetActive (false);

        ProcessText.SetActive (true);
        processText.text = "success!";
        
        LoadingSpinner.SetActive (false);
        ResultImageObject.SetActive (true);
        resultImage = ResultImageObject.GetComponent<Image>();
        resultImage.sprite = SuccessSprite;
    }

    protected void showFailure() {
        
        DrpCategory.SetActive (false);
        ButtonNameField.SetActive (false);
        AudioNameField.SetActive (false);
        DemoPanel.SetActive (false);
        UploadButton.SetActive (false);

        ProcessText.SetActive (true);
        processText.text = "failure!";
        
        LoadingSpinner.SetActive (false);
        ResultImageObject.SetActive (true);
        resultImage = ResultImageObject.GetComponent<Image>();
        resultImage.sprite = ErrorSprite;
    }

    public void RestoreDefaults() {

        DrpCategory.SetActive (true);
        ButtonNameField.SetActive (true);
        AudioNameField.SetActive (true);
        DemoPanel.SetActive (true);
        UploadButton.SetActive(true);

        txtAudioName.text = "Choose file";
        txtButtonName.text = string.Empty;
        txtButtonSampleName.text = string.Empty;

        drpCategory.value = 0;

        ProcessText.SetActive(false);
        ResultImageObject.SetActive(false);
    }

        
}
