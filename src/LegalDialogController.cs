/*
 * Drives the settings and legal dialog. ShowPanel plays the show triggers. ShowText maps a code to
 * a title and a file name, downloads that file through FirebaseUtils and shows its text once the
 * download task ends. ClosePanel plays the hide triggers and, after one real-time second, tells
 * GameController to deactivate the panel. ShowPanel must run before ClosePanel, because ShowPanel
 * fetches the animators.
 */
using System.Collections;
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class LegalDialogController : MonoBehaviour {

    public GameObject bgObject;
    public GameObject panelObject;
    public GameObject GameCtrlObject;

    public GameObject TitleObject;
    public GameObject LegalTextObject;
    public GameObject TextContainerObject;

    private GameController GameCtrl;

    private Text txtTitle;
    private Text txtLegal;

    private Animator BgAnim;
    private Animator PanelAnim;

    private string strTitle;
    private string strLegal;
    /// <summary>
    /// Must match the "blixx" subfolder that FirebaseUtils.GetFile adds to the local directory.
    /// </summary>
    private string path = "blixx/";
    // Use this for initialization
    void Start () {
        txtTitle = TitleObject.GetComponent<Text>();
        txtLegal = LegalTextObject.GetComponent<Text>();


    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void ClosePanel()
      {
        BgAnim.SetTrigger("HideModal");
        PanelAnim.SetTrigger("HidePanel");
        GameCtrl = GameCtrlObject.GetComponent<GameController>();

        StartCoroutine(TimedDisable());
        
      }
    IEnumerator TimedDisable()
    {
        yield return new WaitForSecondsRealtime(1);
        GameCtrl.OnSettingsPanelHidden();
    }
    public void ShowPanel()
    {
        BgAnim = bgObject.GetComponent<Animator>();
        PanelAnim= panelObject.GetComponent<Animator>();
        BgAnim.SetTrigger("ShowModal");
        PanelAnim.SetTrigger("ShowPanel");
    }
    public void ShowText(string type)
      {
        Debug.Log(type);
        // The Text components are fetched again here so that ShowText also works if it is called
        // before Start.
        txtTitle = TitleObject.GetComponent<Text>();
        txtLegal = LegalTextObject.GetComponent<Text>();
        string filename = string.Empty;
        switch (type)
          {
            case "tos":
              strTitle = "Terms of Service";
              txtTitle.text = strTitle;
              filename = "tos.txt";
              StartCoroutine(GetFile(filename));
              break;

            case "pplcy":
              strTitle = "Privacy Policy";
              txtTitle.text = strTitle;
              filename = "privacy_policy.txt";
              StartCoroutine(GetFile(filename));
              break;

            case "dmca":
              strTitle = "DMCA";
              txtTitle.text = strTitle;
              filename = "dmca.txt";
              StartCoroutine(GetFile(filename));
              break;

            // An unknown code leaves the title and the text as they were and starts no download.
            default:
              break;
              
          }
      }
    IEnumerator GetFile(string fileName)
      {
        // The "/" path is only logged by GetFile, and the file lands in persistentDataPath/blixx/.
        System.Threading.Tasks.Task download = new FirebaseUtils().GetFile(fileName, "/", Application.persistentDataPath);
        yield return new WaitUntil(() => download.IsCompleted);
        ContinueLoading(fileName);
      }
    protected void ContinueLoading(string filename)
      {
        // Runs after the download task ends, whether or not it succeeded. StreamReader throws if
        // no file exists at the path.
        using (StreamReader readTxt = new StreamReader(System.IO.Path.Combine(System.IO.Path.Combine(Application.persistentDataPath, this.path), filename)))
          {
            this.strLegal = readTxt.ReadToEnd();
          }
        txtLegal.text = this.strLegal;
      }
}
