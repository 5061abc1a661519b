using System;

namespace Five.Module.Launcher
{
    /// <summary>Starts Swrve; onResourcesUpdated runs once its resources are available.</summary>
    public class SwrveLauncher : ILauncher
    {
        public static bool IsSDKInitialized { get; private set; }

        private readonly int appId;
        private readonly string apiKey;
        private readonly SwrveConfig config;
        private readonly Action onResourcesUpdated;

        public SwrveLauncher(int appId, string apiKey, SwrveConfig config, ISwrvePushNotificationListener pushListener, Action onResourcesUpdated)
        {
            this.appId = appId;
            this.apiKey = apiKey;
            this.config = config;
            this.config.PushNotificationListener = pushListener;
            this.onResourcesUpdated = onResourcesUpdated;
        }

        public void Launch()
        {
            SwrveComponent.Instance.Init(appId, apiKey, config);
            IsSDKInitialized = true;

            // Init serves the resources cached on the device, so they can be read right away.
            if (onResourcesUpdated != null)
            {
                onResourcesUpdated();
            }
        }
    }
}
