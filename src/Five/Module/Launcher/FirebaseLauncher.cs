namespace Five.Module.Launcher
{
    /// <summary>Creates the Firebase app; messaging then registers for a push token.</summary>
    public class FirebaseLauncher : ILauncher
    {
        public static bool IsInitialized { get; private set; }

        public void Launch()
        {
            Firebase.FirebaseApp.Create();
            IsInitialized = true;
        }
    }
}
