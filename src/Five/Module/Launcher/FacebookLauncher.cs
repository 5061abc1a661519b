/*
 * Activates the app with Facebook; when the SDK is not ready yet, initializes it and activates
 * from its callback.
 */
using Facebook.Unity;

namespace Five.Module.Launcher
{
    public class FacebookLauncher : ILauncher
    {
        public void Launch()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
                return;
            }
            FB.Init(FB.ActivateApp);
        }
    }
}
