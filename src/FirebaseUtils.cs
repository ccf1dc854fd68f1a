/*
 * Wraps Firebase Auth and Storage for the app. Init signs out, signs in anonymously and binds the
 * static storage instance and root reference that every FirebaseUtils object shares. GetFile
 * downloads a storage object by name into a "blixx" subfolder of a local directory and returns a
 * task for callers to wait on. UploadStream and UploadFile write text or a local file under the
 * root reference. Init must run before the static upload methods and Reference, because they read
 * storage_ref directly; GetFile calls Init itself when storage is still null. Failures are only
 * logged and are never thrown to callers.
 */
using System;
using System.Text;
using UnityEngine;
using System.Threading;
using System.Threading.Tasks;

using Firebase.Storage;
using Firebase.Auth;
using Firebase;

using System.IO;


public class FirebaseUtils : MonoBehaviour
  {
    protected string MyStorageBucket = "gs://YOUR-FIREBASE-BUCKET/";

    // options
    public GUISkin fb_GUISkin;
    private const int kMaxLogSize = 16382;
    private Vector2 controlsScrollViewVector = Vector2.zero;
    private string logText = string.Empty;
    private Vector2 scrollViewVector = Vector2.zero;
    private Vector2 fileContentsScrollViewVector = Vector2.zero;
    private Vector2 metadataScrollViewVector = Vector2.zero;
    private Vector2 storageLocationScrollViewVector = Vector2.zero;
    protected bool UIEnabled;
    private GUIStyle disabledButtonStyle = null;
    private float textAreaLineHeight;

    protected string fileMetadataChangeString = string.Empty;
    protected string localFilename = "downloaded_file.txt";
    protected string storageLocation;
    protected string fileContents = string.Empty;
    protected string previousFileContents = string.Empty;
    protected string editableFileContents = string.Empty;

    protected bool operationInProgress;
    protected System.Threading.Tasks.Task previousTask = null;

    private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;
    protected LogLevel logLevel = LogLevel.Info;
    protected CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    // Auth

    private static FirebaseAuth auth;
    /// <summary>
    /// Static, so an Init call from any instance serves every later instance and the static upload
    /// methods.
    /// </summary>
    private static FirebaseStorage storage;
    /// <summary>
    /// Root reference used by UploadStream, UploadFile and Reference. It stays null until Init has
    /// run.
    /// </summary>
    private static StorageReference storage_ref;

    /**
     * Signs into Firebase Auth using an Anonymous Login ID
     */
    public void Init()
      {
        auth = FirebaseAuth.DefaultInstance;
        try
          {
            // SignOut runs first so the anonymous sign-in below starts from a signed-out state. An
            // exception here is only logged, and Init carries on.
            auth.SignOut();
          }
        catch (Exception ex)
          {
            UnityEngine.Debug.Log("Is this an actual error?? xD");
          }
        // Init does not wait for this continuation, which only logs. Storage is bound below while
        // sign-in may still be pending.
        auth.SignInAnonymouslyAsync().ContinueWith(task =>
        {
          if (task.IsCanceled)
            {
              UnityEngine.Debug.LogError("SignInAnonymouslyAsync was canceled.");
              return;
            }
          if (task.IsFaulted)
            {
              UnityEngine.Debug.LogError("SignInAnonymouslyAsync encountered an error: " + task.Exception);
              return;
            }

          FirebaseUser newUser = task.Result;
          UnityEngine.Debug.LogFormat("User signed in successfully: {0} ({1})",
              newUser.DisplayName, newUser.UserId);
        });

        storage = FirebaseStorage.DefaultInstance;
        storage_ref = storage.GetReferenceFromUrl("gs://sound-storage.example");


      }

    /**
     * Download a Firebase file to the local user's storage
     * @name String The filename to Download
     * @path String the original firebase path 
     * @localPath String the local path on the user's storage.
     */
    public Task GetFile(string name, string path, string localPath)
      {
        string extra = "blixx";

        localPath = System.IO.Path.Combine(localPath, extra);


        if (!Directory.Exists(localPath))
          {
            // Create the directory it does not exist.
            Directory.CreateDirectory(localPath);
          }

        string strFull = System.IO.Path.Combine(localPath, name);

        UnityEngine.Debug.Log("Attempting to delete any existing files");

        // The old copy is deleted only when some network is reachable, so an offline device keeps
        // its cached file for readers. A failed delete is logged, and the download still goes
        // ahead.
        if (File.Exists(strFull) && Application.internetReachability != NetworkReachability.NotReachable)
          {
            try
              {
                UnityEngine.Debug.Log("About to delete" + strFull);
                File.Delete(strFull);
                UnityEngine.Debug.Log("FileDeleted");
              }
            catch (Exception e)
              {
                UnityEngine.Debug.Log("Error Deleting File: " + e.Message);
              }


          }


        // Lazy setup for callers that reach GetFile before any Init.
        if (storage == null)
          {
            Init();
          }

        UnityEngine.Debug.Log("Into the GetFile Method");
        // The object is resolved by name from the storage root through GetReference, not as a
        // child of storage_ref.
        StorageReference file_ref = storage.GetReference(name);

        UnityEngine.Debug.Log("name: " + name);
        UnityEngine.Debug.Log("path: " + path);
        UnityEngine.Debug.Log("local path: " + strFull);

        // GetFileAsync finishes asynchronously and this method returns at once, with a task that
        // ends with the download. Callers wait on it before they read the file. The path argument
        // is only logged.
        return file_ref.GetFileAsync(strFull).ContinueWith(task =>
        {
          // The returned continuation completes in every case: success, fault or cancel. A caller
          // waiting on IsCompleted therefore goes on after a failed download too, and finds
          // whatever file is on disk. A cancel is not logged.
          if (!task.IsFaulted && !task.IsCanceled)
            {
              UnityEngine.Debug.Log("File downloaded.");

            }
          else
            {
              if (task.IsFaulted)
                {
                  DisplayStorageException(task.Exception);
                }
            }
        });
      }

    public static void UploadStream(string name, string path, string contents)
      {
        string allPath;
        // An empty path puts the object directly under the root. Otherwise the two parts are
        // joined with the platform separator; for example, "blixx" and "sfx.json" give
        // "blixx/sfx.json" where the separator is '/'.
        if (!path.Equals(String.Empty))
          {
            allPath = System.IO.Path.Combine(path, name);
          }
        else
          {
            allPath = name;
          }

        StorageReference file_ref = storage_ref.Child(allPath);
        // The text is uploaded as UTF-8 bytes with no metadata and no progress listener, and under
        // a fresh token that nothing cancels. The method returns at once, so a caller cannot tell
        // when the upload ends.
        file_ref.PutStreamAsync(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(contents)),
              null,
              null,
              new System.Threading.CancellationTokenSource().Token).ContinueWith((task) =>
                {
                  if (task.IsFaulted || task.IsCanceled)
                    {
                      UnityEngine.Debug.Log(task.Exception.ToString());
                    }
                  else
                    {
                      Firebase.Storage.StorageMetadata meta = task.Result;
                      string download_url = meta.DownloadUrl.ToString();
                      UnityEngine.Debug.Log("Finished uploading...");
                      UnityEngine.Debug.Log("download url = " + download_url);
                    }
                });

      }

    public static Task<bool> UploadFile(string fullpath, string name)
      {
        // The name is relative to the root reference set by Init.
        StorageReference file_ref = storage_ref.Child(name);

        // The file stream stays open until the upload task ends and is disposed in both branches
        // of the continuation, whose result tells whether the upload succeeded.
        Stream stream = new FileStream(fullpath, FileMode.Open);
        // FileMode.Open throws at once if fullpath does not exist, before any upload task is
        // created. Otherwise the task result is true only when the upload completes without fault
        // or cancellation.
        return file_ref.PutStreamAsync(stream).ContinueWith((task) =>
            {
              if (task.IsFaulted || task.IsCanceled)
                {
                  Debug.Log(task.Exception.ToString());
                  stream.Dispose();
                  return false;
                }
              else
                {
                  Firebase.Storage.StorageMetadata meta = task.Result;
                  string download_url = meta.DownloadUrl.ToString();
                  Debug.Log("Finished uploading...");
                  Debug.Log("download url = " + download_url);
                  stream.Dispose();
                  return true;
                }
            });

      }

    /// <summary>
    /// Gives other code the shared root reference. It is null until Init has run.
    /// </summary>
    public static StorageReference Reference
      {
        get
          {
            return storage_ref;
          }
      }
    /// <summary>
    /// For a StorageException, logs the error code, HTTP status and recoverability before the full
    /// text. Any other exception is logged as a whole.
    /// </summary>
    protected static void DisplayStorageException(Exception exception)
      {
        StorageException storageException = exception as StorageException;
        if (storageException != null)
          {
            DebugLog(string.Format("Error Code: {0}", storageException.ErrorCode));
            DebugLog(string.Format("HTTP Result Code: {0}", storageException.HttpResultCode));
            DebugLog(string.Format("Recoverable: {0}", storageException.IsRecoverableException));
            DebugLog(storageException.ToString());
          }
        else
          {
            DebugLog(exception.ToString());
          }
      }
    /// <summary>
    /// Every log line from this class goes through here.
    /// </summary>
    public static void DebugLog(string s)
      {
        UnityEngine.Debug.Log(s);
      }

  }
