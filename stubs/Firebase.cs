// Stand-ins for the Firebase Unity SDK. Firebase App and Auth are plain: dependencies are
// available and an anonymous sign-in gives a user with a new id. Firebase Storage is a small
// working replacement backed by one folder, the bucket, named by the FIREBASE_STORAGE_DIR setting;
// FIREBASE_STORAGE_LATENCY (seconds) makes each download that slow, as on a slow network.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public enum LogLevel { Info }

    public class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            // Always reports Available; the real SDK checks Google Play services on the device and
            // can report them missing or out of date.
            return Task.Run(() => DependencyStatus.Available);
        }
    }
}

namespace Firebase.Auth
{
    public class FirebaseUser
    {
        public string DisplayName { get; } = string.Empty;
        public string UserId { get; } = Guid.NewGuid().ToString("N");
    }

    public class FirebaseAuth
    {
        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();

        public void SignOut() { }

        public Task<FirebaseUser> SignInAnonymouslyAsync() { return Task.Run(() => new FirebaseUser()); }
    }
}

namespace Firebase.Storage
{
    public class StorageException : Exception
    {
        public StorageException(string message, int errorCode, int httpResultCode) : base(message)
        {
            ErrorCode = errorCode;
            HttpResultCode = httpResultCode;
        }

        public int ErrorCode { get; }
        public int HttpResultCode { get; }
        public bool IsRecoverableException { get { return false; } }
    }

    public class StorageMetadata
    {
        public Uri DownloadUrl { get; internal set; }
    }

    public class FirebaseStorage
    {
        public static FirebaseStorage DefaultInstance { get; } = new FirebaseStorage();

        /// <summary>gs://bucket/path names path in the bucket folder.</summary>
        public StorageReference GetReferenceFromUrl(string fullUrl) { return GetReference(new Uri(fullUrl).AbsolutePath); }

        public StorageReference GetReference(string path) { return new StorageReference(this, path.Trim('/')); }
    }

    public class StorageReference
    {
        private readonly string path;

        internal StorageReference(FirebaseStorage storage, string path)
        {
            Storage = storage;
            this.path = path;
        }

        public FirebaseStorage Storage { get; }

        private string FilePath
        {
            get { return Path.GetFullPath(Path.Combine(Environment.GetEnvironmentVariable("FIREBASE_STORAGE_DIR") ?? "bucket", path)); }
        }

        public StorageReference Child(string pathString) { return Storage.GetReference(path + "/" + pathString); }

        private string Existing()
        {
            if (!File.Exists(FilePath))
                throw new StorageException("Object does not exist at location: " + path, -13010, 404);
            return FilePath;
        }

        public Task GetFileAsync(string destinationFilePath)
        {
            double latency = double.Parse(Environment.GetEnvironmentVariable("FIREBASE_STORAGE_LATENCY") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            return Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(latency));
                File.Copy(Existing(), destinationFilePath, true);
            });
        }

        /// <summary>
        /// Gives a file URI of the stored copy, where Firebase Storage gives an https download URL.
        /// </summary>
        public Task<Uri> GetDownloadUrlAsync() { return Task.Run(() => new Uri(Existing())); }

        /// <summary>
        /// Custom metadata, the progress handler and the cancellation token are ignored here; the
        /// real upload reports progress and can be cancelled.
        /// </summary>
        public Task<StorageMetadata> PutStreamAsync(Stream stream, object customMetadata = null, IProgress<object> progressHandler = null, CancellationToken cancelToken = default(CancellationToken))
        {
            return Task.Run(() =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                using (FileStream file = File.Create(FilePath))
                    stream.CopyTo(file);
                return new StorageMetadata { DownloadUrl = new Uri(FilePath) };
            });
        }
    }
}
