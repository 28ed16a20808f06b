// Stand-in for the cloud service (Firebase sign-in and database): users and data kept in memory;
// nothing goes out on the network. Tasks come back already finished.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Auth;
using Firebase.Database;

namespace Firebase
{
    public class FirebaseException : Exception
    {
        public int ErrorCode { get; }
        public FirebaseException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
    }

    public class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
        internal string databaseUrl;
    }
}

namespace Firebase.Auth
{
    public enum AuthError { WrongPassword = 1, UserNotFound = 2, EmailAlreadyInUse = 8, WeakPassword = 23, MissingPassword = 38 }

    public class FirebaseUser
    {
        public string UserId { get; internal set; }
        public string DisplayName { get; internal set; }
        internal string password;
    }

    public class Credential
    {
        internal string email, password;
    }

    public static class EmailAuthProvider
    {
        public static Credential GetCredential(string email, string password) => new Credential { email = email, password = password };
    }

    public class FirebaseAuth
    {
        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();
        readonly Dictionary<string, FirebaseUser> users = new Dictionary<string, FirebaseUser>();

        public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password)
        {
            if (string.IsNullOrEmpty(password)) return Fail(AuthError.MissingPassword);
            if (password.Length < 6) return Fail(AuthError.WeakPassword);
            // Emails are used as given, with no format check, unlike Firebase, which refuses a
            // malformed address.
            if (users.ContainsKey(email)) return Fail(AuthError.EmailAlreadyInUse);
            FirebaseUser user = new FirebaseUser { UserId = Guid.NewGuid().ToString("N"), password = password };
            users[email] = user;
            return Task.FromResult(user);
        }

        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            if (!users.TryGetValue(credential.email, out FirebaseUser user)) return Fail(AuthError.UserNotFound);
            if (user.password != credential.password) return Fail(AuthError.WrongPassword);
            return Task.FromResult(user);
        }

        static Task<FirebaseUser> Fail(AuthError error) =>
            Task.FromException<FirebaseUser>(new FirebaseException((int)error, error.ToString()));
    }
}

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();
        internal readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public DatabaseReference RootReference => new DatabaseReference("");
        public DatabaseReference GetReference(string path) => new DatabaseReference(path);
    }

    /// <summary>A place in the database by path: "users/x" is the same as Child("users").Child("x").</summary>
    public class DatabaseReference
    {
        readonly string path;
        internal DatabaseReference(string path) { this.path = path.Trim('/'); }

        public DatabaseReference Child(string pathString) => new DatabaseReference(path + "/" + pathString);

        public Task SetRawJsonValueAsync(string jsonValue)
        {
            // Each path keeps its own JSON text, so writing or reading a parent path does not
            // reach its children. The Firebase database instead stores one tree and returns a
            // path's whole subtree.
            FirebaseDatabase.DefaultInstance.values[path] = jsonValue;
            return Task.CompletedTask;
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            FirebaseDatabase.DefaultInstance.values.TryGetValue(path, out string json);
            return Task.FromResult(new DataSnapshot { json = json });
        }
    }

    public class DataSnapshot
    {
        internal string json;
        public string GetRawJsonValue() => json;
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string databaseUrl) => app.databaseUrl = databaseUrl;
    }
}
