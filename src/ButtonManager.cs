using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Firebase.Storage;

#if UNITY_ANDROID
using UnityEngine.Android;
#endif

public class ButtonManager : MonoBehaviour {

    public GameObject ButtonName;
    public GameObject LikeButton;
    public GameObject TweakButton;
    public GameObject blixxButton;
    public GameObject TxtLikeCount;

    private GameObject gameCtrlObject;
    private GameController gameCtrl;
    
    private Text txtLikeCount;

    private UnityWebRequest www;

    private BlixxButton _btn;

    private AudioSource source;
    private Toggle btnObject;
    private Toggle tglLikeButton;
    
    public void Init(BlixxButton btn) {
        _btn = btn;

        Text lblName = ButtonName.GetComponent <Text>();
        lblName.text = _btn.Name;

        _btn.userLiked = false;

        if (PlayerPrefs.HasKey ("liked_" + _btn.Id)) {

            _btn.userLiked = PlayerPrefs.GetInt("liked_" + _btn.Id) == 1;

        } else {
            PlayerPrefs.SetInt("liked_" + _btn.Id, 0);
            _btn.userLiked = false;
        }

        tglLikeButton = LikeButton.GetComponent<Toggle>();
        tglLikeButton.isOn = _btn.userLiked;

        txtLikeCount = TxtLikeCount.GetComponent<Text>();
        txtLikeCount.text = SmallNumberFormat(_btn.likeCount);

        if (!_btn.userLiked) {
            txtLikeCount.color = new Color(1, 1, 1);
        }

        source = GetComponent<AudioSource>();
        btnObject = blixxButton.GetComponent<Toggle>();

    }

    private void Start() {
        gameCtrlObject = GameObject.FindWithTag("GameController");
        gameCtrl = gameCtrlObject.GetComponent<GameController>();
    }

    private void Update() {
        if (btnObject != null && !btnObject.isOn) {

            Debug.Log("into the first condition (btnObject is not null and object is not ON)");

            if (source.clip != null && !source.isPlaying) {
                Debug.Log("Should Change the Toggle here");
                btnObject.isOn = !btnObject.isOn;
            }
        }
    }

    public void playAudio() {

        Debug.Log(btnObject.isOn);
        if (!btnObject.isOn) 
        {
            if (!source.isPlaying && source.clip == null)
            {
                StorageReference currentStorage = FirebaseUtils.Reference;
                currentStorage = currentStorage.Storage.GetReference(_btn.file);

                currentStorage.GetDownloadUrlAsync().ContinueWith(task =>
                {
                    if (!task.IsFaulted && !task.IsCanceled)
                    {
                        string extension = Path.GetExtension(_btn.file).TrimStart('.').ToUpper();

                        if (extension == "MP3")
                        {
                            www = UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip(task.Result.ToString(), UnityEngine.AudioType.MPEG);
                        }
                        else if ((extension == "M4A") ||
                            (extension == "AAC"))
                        {
                            www = UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip(task.Result.ToString(), UnityEngine.AudioType.AUDIOQUEUE);
                        }

                        StartCoroutine(PlayAudioClip());
                    }

                }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
               
            }

            else if(!source.isPlaying)
            {
                source.Play(); 
            }

            if (gameCtrl.ShouldShowInterstitial()) {
                AdManager.ShowInterstitial();
            }

        }
        else
        {
            source.Stop();
        }

    }

    IEnumerator PlayAudioClip()
    {
        using (www)
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                source.clip = DownloadHandlerAudioClip.GetContent(www);
                source.Play();
            }
        }
    }


    public void LikeButtonPressed() {
        
        if (tglLikeButton.isOn != _btn.userLiked) {
            
            if (_btn.userLiked == false) {
                PlayerPrefs.SetInt("liked_" + _btn.Id, 1);
                _btn.userLiked = true;
                _btn.LikeCount++;

                Debug.Log("Liked");

                StartCoroutine(gameCtrl.UpdateFirebaseJson("LIKE_ADD", _btn));
            } else {
                PlayerPrefs.SetInt("liked_" + _btn.Id, 0);
                _btn.userLiked = false;
                _btn.LikeCount--;

                StartCoroutine(gameCtrl.UpdateFirebaseJson("LIKE_DOWN", _btn));
            }

        }
    }

    private string SmallNumberFormat(long number) {

        if  (number >= 1000000000) {
            return (number / 1000000000.0).ToString("0.#B");
		}
		if  (number >= 100000000) {
            return (number / 1000000.0).ToString("0.#M");
		}
		if  (number >= 1000000) {
            return (number / 1000000.0).ToString("0.#M");
		}
		if  (number >= 100000) {
            return (number / 1000.0).ToString("0.#K");
		}
		if  (number >= 1000) {
            return (number / 1000.0).ToString("0.#K");
		}

        return number.ToString();

    }

    //MENU OPTIONS

    public void ShowPanel() {
    }

    public void ShareAudio() {
        StartCoroutine(ShareSoundProcess());
    }

    public void SetRingtone() {
    }

    public void SetNotification() {
    }

    public void EditSound() {
    }

    public void ReportSound() {
    }

    IEnumerator ShareSoundProcess() {

        string path = Path.Combine(Path.Combine(Application.persistentDataPath, "blixx"), _btn.file);
        
        FirebaseUtils utils = new FirebaseUtils();
        System.Threading.Tasks.Task download = utils.GetFile(_btn.file, "/", Application.persistentDataPath);

        yield return new WaitUntil(() => download.IsCompleted);

        DataHelper.ShareAudio(path);
    }


} 
