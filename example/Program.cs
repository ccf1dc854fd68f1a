// The host's part, which Unity plays in the app: builds the two scenes that the scripts name, wired
// as the scenes would be (art as blank placeholders), runs frames, and turns typed lines into the
// taps a user makes by calling the handler that the scene wires to that control.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Set by BuildMain when the "Sfx Main" scene is built and null before that, so a command that
    /// uses one of them earlier throws NullReferenceException, which the catch in Main logs as an
    /// error while the loop goes on.
    /// </summary>
    static GameController gameCtrl;
    static GameObject contentView;
    static LegalDialogController settings;
    static RateManager rate;
    static GDPRDialogController gdpr;
    static AddButtonCanvasController addPanel;

    static void Main()
    {
        Engine.AddScene("Preloader", BuildPreloader);
        Engine.AddScene("Sfx Main", BuildMain);
        // Only records the scene name; the Preloader is built and woken inside the first
        // Engine.Frame call.
        SceneManager.LoadScene("Preloader");

        // Console input is read on its own background thread so the frame loop never blocks on
        // ReadLine; CompleteAdding at end of input lets the loop below end, and IsBackground keeps
        // a reader blocked in ReadLine from holding the process open after "quit".
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        // MinValue means no wait is pending at start.
        DateTime waitUntil = DateTime.MinValue;
        // IsCompleted turns true only after input has ended and the queue is empty, so piped
        // commands all run before Main returns.
        while (!lines.IsCompleted)
        {
            Engine.Frame();
            // About one frame per 16 ms plus the frame's own work; timed coroutines and delayed
            // callbacks advance only through these frames.
            Thread.Sleep(16);
            // At most one command is taken per frame; while a wait is pending, typed lines stay
            // queued but frames keep running, so "wait 2" lets about two seconds of frames pass
            // before the next command.
            if (DateTime.Now < waitUntil || !lines.TryTake(out string typed))
                continue;
            Console.WriteLine("> " + typed);
            // Splitting into at most two parts keeps spaces in the argument: "name My Horn" gives
            // the command "name" and the argument "My Horn", and "play  3" gives " 3", which the
            // Trim below turns into "3".
            string[] words = typed.Trim().Split(' ', 2);
            string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
            try
            {
                switch (words[0])
                {
                    // Parsed with the invariant culture, so "wait 1.5" means one and a half
                    // seconds whatever the machine's locale; a non-number throws FormatException,
                    // whose message is printed.
                    case "wait": waitUntil = DateTime.Now.AddSeconds(double.Parse(arg, CultureInfo.InvariantCulture)); break;
                    case "show": foreach (GameObject root in Engine.Roots) Show(root, string.Empty); break;
                    // Play and like flip the button's toggle rather than calling a handler,
                    // because the toggle's value-change listener is the handler that SoundPrefab
                    // wired.
                    case "play": Flip(Sound(arg).blixxButton); break;
                    case "like": Flip(Sound(arg).LikeButton); break;
                    case "share": Sound(arg).ShareAudio(); break;
                    case "add": gameCtrl.ShowAddBtnPanel(); break;
                    case "pick": Pick(arg); break;
                    case "category": Category(arg); break;
                    case "name":
                        // Text has no change event, so the command sets the text and then calls
                        // the handler that a change of the field would call.
                        addPanel.TxtButtonName.GetComponent<Text>().text = arg;
                        addPanel.ButtonName_TextChanged();
                        break;
                    case "upload": addPanel.UploadButton_Pressed(); break;
                    case "settings": gameCtrl.ShowSettingsPanel(); break;
                    case "legal": settings.ShowText(arg); break;
                    case "close":
                        // Closes the add panel when it is active, otherwise the settings panel;
                        // BuildMain leaves the add panel inactive.
                        if (addPanel.gameObject.activeSelf) addPanel.ClosePanel(); else settings.ClosePanel();
                        break;
                    case "consent":
                        if (arg == "ok") gdpr.Ok_ButtonPressed(); else if (arg == "notok") gdpr.NotOk_ButtonPressed(); else Console.WriteLine("consent ok|notok");
                        break;
                    case "rate":
                        if (arg == "now") rate.RateNow_ButtonPressed(); else if (arg == "later") rate.RateLater_ButtonPressed(); else Console.WriteLine("rate now|later");
                        break;
                    case "quit": return;
                    default: Console.WriteLine("unknown command: " + typed); break;
                }
            }
            catch (FormatException e)
            {
                Console.WriteLine(e.Message);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    /// <summary>Prints each active text, toggle, image, lit outline and the content's height.</summary>
    static void Show(GameObject go, string indent)
    {
        // Checking activeSelf at each level skips an inactive object together with its whole
        // subtree, such as the prefab holder, and the add panel while it is hidden.
        if (!go.activeSelf)
            return;
        foreach (Component c in go.GetComponents<Component>())
        {
            if (c is Text text) Console.WriteLine(indent + go.name + ": \"" + text.text + "\"");
            if (c is Toggle toggle) Console.WriteLine(indent + go.name + ": [" + (toggle.isOn ? "on" : "off") + "]");
            // The sprite prints by its name; an image with no sprite prints as "<>".
            if (c is Image image) Console.WriteLine(indent + go.name + ": <" + image.sprite + ">");
            if (c is Outline outline && outline.enabled) Console.WriteLine(indent + go.name + ": (outline lit)");
            if (c is RectTransform rect) Console.WriteLine(indent + go.name + ": height " + rect.sizeDelta.y);
        }
        foreach (Transform child in go.transform)
            Show(child.gameObject, indent + "  ");
    }

    /// <summary>The Nth sound button as shown, counting from 1.</summary>
    static ButtonManager Sound(string n)
    {
        // Numbers the direct children of ContentView that carry a ButtonManager, in child order;
        // the "AddSoundPanel" child has none and is skipped, so "play 1" is the first sound
        // button.
        ButtonManager[] shown = contentView.transform.Cast<Transform>().Select(t => t.GetComponent<ButtonManager>()).Where(b => b != null).ToArray();
        // A non-number throws FormatException from int.Parse, and an index outside 1 to the count
        // throws one with its own message, so both are printed: with three buttons, "play 4"
        // prints "no button 4".
        int index = int.Parse(n);
        if (index < 1 || index > shown.Length)
            throw new FormatException("no button " + n);
        return shown[index - 1];
    }

    /// <summary>A tap on a toggle flips it; its listener is the handler.</summary>
    static void Flip(GameObject control)
    {
        // The toggle's listener runs only when the value changes, so flipping always fires it
        // once; the play toggle starts on, so the first "play" turns it off and the next turns it
        // back on.
        Toggle toggle = control.GetComponent<Toggle>();
        toggle.isOn = !toggle.isOn;
    }

    static void Category(string n)
    {
        // Categories 1 to 5 map to dropdown values 0 to 4, so "category 3" sets 2; choosing the
        // value already selected calls no listener.
        int category = int.Parse(n);
        if (category < 1 || category > 5)
            throw new FormatException("categories are 1 to 5");
        addPanel.DrpCategory.GetComponent<Dropdown>().value = category - 1;
    }

    /// <summary>LoadFile starts the Android picker; the picked file comes back to the listener
    /// that it registered, as the activity's result.</summary>
    static void Pick(string path)
    {
        addPanel.LoadFile();
        // Reads the arguments of the last setListener static call recorded by the Android bridge
        // and takes the first as the listener, so LoadFile must have made that call; if none was
        // recorded, the dictionary throws KeyNotFoundException and the catch in Main logs it.
        var listener = (AndroidJavaProxy)AndroidJavaClass.StaticCalls["com.cry.openfileandroid.AndroidFileManager.setListener"][0];
        // Plays the activity's answer: request code 1, the OK result code and an intent whose data
        // path is the typed path, passed to the listener's onActivityResult by reflection.
        listener.Invoke("onActivityResult", new object[] { 1, OpenFileMobileNative.RESULT_CODE_OK, new PickedFile(path) });
    }

    /// <summary>The picker's result intent: its data is a uri whose path is the picked file.</summary>
    class PickedFile : AndroidJavaObject
    {
        readonly string path;

        /// <summary>
        /// This binds to the one-argument base constructor rather than the params one, so creating
        /// the intent logs nothing.
        /// </summary>
        public PickedFile(string path) : base("android.content.Intent") { this.path = path; }

        /// <summary>
        /// getData answers the intent itself, so getData followed by getPath yields the typed path;
        /// any other call falls to the base, which logs it and answers a default.
        /// </summary>
        public override T Call<T>(string methodName, params object[] args)
        {
            return methodName == "getPath" ? (T)(object)path : methodName == "getData" ? (T)(object)this : base.Call<T>(methodName, args);
        }
    }

    /// <summary>
    /// The new object starts as a scene root and is moved under parent when one is given; text null
    /// adds no Text component, while an empty string adds one with empty text, which Show prints as
    /// "".
    /// </summary>
    static GameObject Obj(string name, GameObject parent, string text = null)
    {
        var go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent.transform);
        if (text != null)
            go.AddComponent<Text>().text = text;
        return go;
    }

    static void BuildPreloader()
    {
        GameObject loader = Obj("PreLoader", null);
        loader.AddComponent<PreLoaderController>().LoadingTextObject = Obj("LoadingText", loader, "Loading...");
    }

    static void BuildMain()
    {
        GameObject ctrlObj = Obj("GameController", null);
        // The tag lets scripts find the controller with GameObject.FindWithTag, which returns only
        // active objects.
        ctrlObj.tag = "GameController";
        gameCtrl = ctrlObj.AddComponent<GameController>();
        GameObject canvas = Obj("Canvas", null);
        contentView = Obj("ContentView", canvas);
        contentView.AddComponent<RectTransform>();
        // Has no ButtonManager, so Sound leaves it out of the numbering.
        Obj("AddSoundPanel", contentView, "+ ADD SOUND");
        gameCtrl.ContentView = contentView;

        GameObject prefabs = Obj("Prefabs", null);
        // The holder is inactive, so the prefabs under it get no Awake, Start or Update and Show
        // skips them.
        prefabs.SetActive(false);
        gameCtrl.AlertPrefab = SoundPrefab("Alert", prefabs);
        gameCtrl.AnimalPrefab = SoundPrefab("Animal", prefabs);
        gameCtrl.MemePrefab = SoundPrefab("Meme", prefabs);
        gameCtrl.MusicPrefab = SoundPrefab("Music", prefabs);
        gameCtrl.SfxPrefab = SoundPrefab("Sfx", prefabs);

        settings = Dialog<LegalDialogController>("SettingsPanel", canvas, ctrlObj);
        gameCtrl.SettingsPanel = settings.gameObject;
        settings.TitleObject = Obj("Title", settings.panelObject, "Settings");
        settings.TextContainerObject = Obj("TextContainer", settings.panelObject);
        settings.LegalTextObject = Obj("LegalText", settings.TextContainerObject, string.Empty);

        rate = Dialog<RateManager>("RatePanel", canvas, ctrlObj);
        gameCtrl.RatePanel = rate.gameObject;
        Obj("Message", rate.panelObject, "Enjoying the sounds? Rate us!");

        gdpr = Dialog<GDPRDialogController>("GDPRPanel", canvas, ctrlObj);
        gameCtrl.GDPRPanel = gdpr.gameObject;
        Obj("Message", gdpr.panelObject, "May we show you personalised ads?");

        addPanel = Dialog<AddButtonCanvasController>("AdBtnPanel", canvas, ctrlObj);
        gameCtrl.AdBtnPanel = addPanel.gameObject;
        // The add panel starts hidden; the close command tells which panel is open by its
        // activeSelf.
        gameCtrl.AdBtnPanel.SetActive(false);
        GameObject window = addPanel.panelObject;
        addPanel.DrpCategory = Obj("CategoryDropdown", window);
        // The dropdown's listener is the category handler, so Category reaches it by changing the
        // value.
        addPanel.DrpCategory.AddComponent<Dropdown>().onValueChanged.AddListener(addPanel.drpCategory_SelectedItemChanged);
        addPanel.ButtonNameField = Obj("ButtonNameField", window);
        addPanel.TxtButtonName = Obj("ButtonNameText", addPanel.ButtonNameField, string.Empty);
        addPanel.AudioNameField = Obj("AudioNameField", window);
        addPanel.AudioNameText = Obj("AudioNameText", addPanel.AudioNameField, "Choose file");
        // Outlines start disabled; Show reports only enabled ones as lit.
        foreach (GameObject field in new[] { addPanel.DrpCategory, addPanel.ButtonNameField, addPanel.AudioNameField })
            field.AddComponent<Outline>().enabled = false;
        addPanel.DemoPanel = Obj("DemoPanel", window);
        addPanel.ButtonSampleImage = Obj("SampleButton", addPanel.DemoPanel);
        // The sample image starts with the very sprite object stored as alertSprite.
        addPanel.ButtonSampleImage.AddComponent<Image>().sprite = addPanel.alertSprite = new Sprite { name = "alert" };
        addPanel.TxtButtonSampleName = Obj("SampleName", addPanel.DemoPanel, string.Empty);
        addPanel.ProcessText = Obj("ProcessText", window, string.Empty);
        addPanel.LoadingSpinner = Obj("LoadingSpinner", window);
        addPanel.ResultImageObject = Obj("ResultImage", window);
        addPanel.ResultImageObject.AddComponent<Image>();
        addPanel.UploadButton = Obj("UploadButton", window, "UPLOAD");
        foreach (GameObject hidden in new[] { addPanel.ProcessText, addPanel.LoadingSpinner, addPanel.ResultImageObject })
            hidden.SetActive(false);
        addPanel.animalSprite = new Sprite { name = "animal" };
        addPanel.memeSprite = new Sprite { name = "meme" };
        addPanel.musicSprite = new Sprite { name = "music" };
        addPanel.sfxSprite = new Sprite { name = "sfx" };
        addPanel.SuccessSprite = new Sprite { name = "success" };
        addPanel.ErrorSprite = new Sprite { name = "error" };
    }

    /// <summary>A panel on the canvas with its controller, an animated background and window,
    /// and the GameController that it reports to.</summary>
    static T Dialog<T>(string name, GameObject canvas, GameObject ctrlObj) where T : MonoBehaviour, new()
    {
        GameObject panel = Obj(name, canvas);
        T ctrl = panel.AddComponent<T>();
        // dynamic sets the three fields by name at run time, so any T used here must declare
        // public fields bgObject, panelObject and GameCtrlObject, or building the scene fails with
        // a binder exception.
        dynamic fields = ctrl;
        // Each Animator sits on its own child so a controller can fetch it with
        // GetComponent<Animator> and fire show and hide triggers on background and window
        // separately.
        fields.bgObject = Obj("Background", panel).AddComponent<Animator>().gameObject;
        fields.panelObject = Obj("Window", panel).AddComponent<Animator>().gameObject;
        fields.GameCtrlObject = ctrlObj;
        return ctrl;
    }

    /// <summary>One sound button: its image by category, name, play toggle (starting on), like
    /// toggle, like count and menu.</summary>
    static GameObject SoundPrefab(string category, GameObject holder)
    {
        GameObject root = Obj(category + "Button", holder);
        ButtonManager button = root.AddComponent<ButtonManager>();
        root.AddComponent<AudioSource>();
        // The sprite is named by the category in lower case, "Alert" giving "alert", matching the
        // names of the add panel's sprites.
        root.AddComponent<Image>().sprite = new Sprite { name = category.ToLower() };
        button.ButtonName = Obj("Name", root, string.Empty);
        button.blixxButton = Obj("Play", root);
        Toggle play = button.blixxButton.AddComponent<Toggle>();
        // Set before the listener is added, so building the prefab does not call playAudio.
        play.isOn = true;
        play.onValueChanged.AddListener(button.playAudio);
        button.LikeButton = Obj("Like", root);
        button.LikeButton.AddComponent<Toggle>().onValueChanged.AddListener(button.LikeButtonPressed);
        button.TxtLikeCount = Obj("LikeCount", root, "0");
        button.TweakButton = Obj("Menu", root);
        return root;
    }
}
