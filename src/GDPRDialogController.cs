/*
 * Handles the consent dialog's two answers. Each button stores the answer in PlayerPrefs, marks
 * consent as collected and no longer required, passes the result to AdManager, requests a banner
 * and an interstitial, and closes the dialog. ShowPanel must run before CloseGDPRPanel, because
 * ShowPanel fetches the animators that closing triggers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GDPRDialogController : MonoBehaviour
  {
    public GameObject bgObject;
    public GameObject panelObject;
    public GameObject GameCtrlObject;
    private GameController GameCtrl;

    private Animator BgAnim;
    private Animator PanelAnim;

    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
    }
    public void Ok_ButtonPressed()
      {
        // GameController reads these keys again in OnGDPRPanelHidden and in Awake on the next
        // launch.
        PlayerPrefs.SetInt("EEAConsentRequired", 0);
        PlayerPrefs.SetInt("EEAConsentCollected", 1);
        PlayerPrefs.SetInt("EEAConsentResult", 1);
        AdManager.EEAConsentResult = true;
        AdManager.RequestBanner();
        AdManager.RequestInterstitial();
        AdManager.adsRequested = true;
        this.CloseGDPRPanel();
      }
    public void NotOk_ButtonPressed()
      {
        PlayerPrefs.SetInt("EEAConsentRequired", 0);
        PlayerPrefs.SetInt("EEAConsentCollected", 1);
        PlayerPrefs.SetInt("EEAConsentResult", 0);
        AdManager.EEAConsentResult = false;
        AdManager.RequestBanner();
        AdManager.RequestInterstitial();
        AdManager.adsRequested = true;
        this.CloseGDPRPanel();
      }
    public void CloseGDPRPanel()
      {
        BgAnim.SetTrigger("HideModal");
        PanelAnim.SetTrigger("HidePanel");
        GameCtrl = GameCtrlObject.GetComponent<GameController>();
        StartCoroutine(TimedDisable());
      }
    IEnumerator TimedDisable()
      {
        // WaitForSecondsRealtime ignores Time.timeScale, so GameController is told the panel is
        // hidden even while the game is paused.
        yield return new WaitForSecondsRealtime(1);
        GameCtrl.OnGDPRPanelHidden();
      }
    public void ShowPanel()
      {
        BgAnim = bgObject.GetComponent<Animator>();
        PanelAnim = panelObject.GetComponent<Animator>();
        BgAnim.SetTrigger("ShowModal");
        PanelAnim.SetTrigger("ShowPanel");
      }
  }
