/*
 * Starts the AppLovin SDK with the key given at construction and records in a static flag that a
 * launch has happened.
 */
namespace Five.Module.Launcher
{
    public class AppLovinLauncher : ILauncher
    {
        public static bool IsLaunched { get; private set; }

        private readonly string sdkKey;

        public AppLovinLauncher(string sdkKey)
        {
            this.sdkKey = sdkKey;
        }

        public void Launch()
        {
            AppLovin.SetSdkKey(sdkKey);
            AppLovin.InitializeSdk();
            // Set after both calls, so it stays false if either of them throws.
            IsLaunched = true;
        }
    }
}
