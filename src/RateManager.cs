using System.Collections;
using UnityEngine;

/// <summary>
/// Rate dialog. Rating records that the user has rated and opens the store page; either button
/// closes the panel with an animation.
/// </summary>
public class RateManager : MonoBehaviour
  {
    public GameObject bgObject;
    public GameObject panelObject;
    public GameObject GameCtrlObject;
    private GameController GameCtrl;

    private Animator BgAnim;
    private Animator PanelAnim;

    public void RateNow_ButtonPressed()
      {
        PlayerPrefs.SetInt("HasClickedRateMe", 1);
        Application.OpenURL(DataHelper.linkAndroid);
        this.CloseRatePanel();
      }
    public void RateLater_ButtonPressed()
      {
        this.CloseRatePanel();
      }
    /// <summary>
    /// Uses the animators set in ShowRatePanel, so ShowRatePanel must have run first.
    /// </summary>
    public void CloseRatePanel()
      {
        BgAnim.SetTrigger("HideModal");
        PanelAnim.SetTrigger("HidePanel");
        GameCtrl = GameCtrlObject.GetComponent<GameController>();
        StartCoroutine(TimedDisable());
      }
    IEnumerator TimedDisable()
      {
        yield return new WaitForSecondsRealtime(1);
        GameCtrl.OnRatePanelHidden();
      }
    public void ShowRatePanel()
      {
        BgAnim = bgObject.GetComponent<Animator>();
        PanelAnim = panelObject.GetComponent<Animator>();
        BgAnim.SetTrigger("ShowModal");
        PanelAnim.SetTrigger("ShowPanel");
      }
  }
