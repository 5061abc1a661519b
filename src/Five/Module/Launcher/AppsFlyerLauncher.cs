/*
 * Starts the AppsFlyer SDK with the app id and dev key given at construction and records the
 * launch in a static flag.
 */
using AppsFlyerSDK;

namespace Five.Module.Launcher
{
    public class AppsFlyerLauncher : ILauncher
    {
        public static bool IsLaunched { get; private set; }

        private readonly string appId;
        private readonly string devKey;

        public AppsFlyerLauncher(string appId, string devKey)
        {
            this.appId = appId;
            this.devKey = devKey;
        }

        public void Launch()
        {
            // initSDK takes the dev key first and the app id second, the reverse of the
            // constructor's order.
            AppsFlyer.initSDK(devKey, appId);
            AppsFlyer.startSDK();
            IsLaunched = true;
        }
    }
}
