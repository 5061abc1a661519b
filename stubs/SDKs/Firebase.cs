// Stand-in for Firebase (namespaces Firebase and Firebase.Messaging): creating the app issues a
// registration token through FirebaseMessaging.TokenReceived when token registration is enabled.
using System;
using UnityStubs;

namespace Firebase
{
    public sealed class FirebaseApp
    {
        static FirebaseApp app;

        FirebaseApp() { }

        public static FirebaseApp Create()
        {
            if (app != null) return app;
            SdkLog.Print("Firebase", "FirebaseApp.Create");
            app = new FirebaseApp();
            // The token is raised synchronously inside Create, so only handlers added before
            // Create get it; in Firebase the token arrives later, asynchronously.
            Messaging.FirebaseMessaging.OnAppCreated();
            return app;
        }
    }
}

namespace Firebase.Messaging
{
    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
        public TokenReceivedEventArgs(string token) { Token = token; }
    }

    public static class FirebaseMessaging
    {
        static bool registrationOnInit = true;

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;

        public static bool TokenRegistrationOnInitEnabled
        {
            get => registrationOnInit;
            set
            {
                if (registrationOnInit == value) return;
                SdkLog.Print("Firebase", "TokenRegistrationOnInitEnabled = " + value);
                registrationOnInit = value;
            }
        }

        internal static void OnAppCreated()
        {
            if (!registrationOnInit) return;
            string token = Guid.NewGuid().ToString("N");
            SdkLog.Print("Firebase", "TokenReceived " + token);
            TokenReceived?.Invoke(null, new TokenReceivedEventArgs(token));
        }
    }
}
