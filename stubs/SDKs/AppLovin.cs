// Stand-in for the AppLovin Unity plugin (global AppLovin): calls print.
using UnityStubs;

public static class AppLovin
{
    public static void SetSdkKey(string sdkKey) => SdkLog.Print("AppLovin", "SetSdkKey " + sdkKey);
    public static void InitializeSdk() => SdkLog.Print("AppLovin", "InitializeSdk");
    public static void SetHasUserConsent(string hasUserConsent) => SdkLog.Print("AppLovin", "SetHasUserConsent " + hasUserConsent);
}
