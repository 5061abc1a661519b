// Stand-in for the Swrve Unity SDK (global SwrveComponent, SwrveSDK, SwrveConfig,
// AndroidPushProvider, ISwrvePushNotificationListener): events print with their payloads; the
// resource manager serves remote values from an optional swrve_resources.json in the data folder,
// shaped {"collection": {"key": value}}, read when the SDK is initialized; otherwise the defaults.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityStubs;

public enum AndroidPushProvider
{
    GOOGLE_FIREBASE
}

public interface ISwrvePushNotificationListener
{
    void OnNotificationReceived(Dictionary<string, object> notificationJson);
    void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson);
}

public class SwrveConfig
{
    public bool PushNotificationEnabled;
    public AndroidPushProvider AndroidPushProvider;
    public string AndroidPushNotificationTitle;
    public ISwrvePushNotificationListener PushNotificationListener;
}

public class SwrveComponent
{
    public static SwrveComponent Instance { get; } = new SwrveComponent();

    public SwrveSDK SDK { get; private set; }

    /// <summary>
    /// The listener and title are not kept, so PushNotificationListener is never called; Swrve
    /// calls it when a push arrives or opens the app.
    /// </summary>
    public void Init(int appId, string apiKey, SwrveConfig config)
    {
        SdkLog.Print("Swrve", $"Init appId={appId} push={config.PushNotificationEnabled} provider={config.AndroidPushProvider}");
        SDK = new SwrveSDK();
    }
}

public class SwrveSDK
{
    public readonly SwrveResourceManager ResourceManager;

    internal SwrveSDK()
    {
        ResourceManager = new SwrveResourceManager(Path.Combine(Application.persistentDataPath, "swrve_resources.json"));
    }

    public void NamedEvent(string name, Dictionary<string, string> payload = null)
        => SdkLog.Print("Swrve", $"NamedEvent {name} {SdkLog.Json(payload)}");

    public void UserUpdate(Dictionary<string, string> attributes)
        => SdkLog.Print("Swrve", $"UserUpdate {SdkLog.Json(attributes)}");

    public void IapGooglePlay(string productId, double productPrice, string currency, string purchaseData, string dataSignature)
        => SdkLog.Print("Swrve", $"IapGooglePlay {productId} {productPrice.ToString(CultureInfo.InvariantCulture)} {currency} data={purchaseData} signature={dataSignature}");

    public void SendQueuedEvents() => SdkLog.Print("Swrve", "SendQueuedEvents");
}

public class SwrveResourceManager
{
    readonly JsonObject resources;

    /// <summary>
    /// The file is read once, when Init builds the SDK, so later edits to it are not seen; Swrve
    /// instead fetches resources from its servers and refreshes them.
    /// </summary>
    internal SwrveResourceManager(string file)
    {
        if (!File.Exists(file)) return;
        try
        {
            resources = JsonNode.Parse(File.ReadAllText(file)) as JsonObject;
            SdkLog.Print("Swrve", "resources loaded from " + file);
        }
        catch (Exception e)
        {
            Debug.LogError("[Swrve] bad resources file: " + e.Message);
        }
    }

    public T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
    {
        if (resources == null || !(resources[resourceId] is JsonObject resource) || !resource.TryGetPropertyValue(attributeName, out var node) || node == null)
            return defaultValue;
        string text = node is JsonValue v && v.TryGetValue(out string s) ? s : node.ToJsonString();
        try
        {
            var value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            SdkLog.Print("Swrve", $"resource {resourceId}.{attributeName} = {text}");
            return value;
        }
        catch (Exception)
        {
            Debug.LogError($"[Swrve] resource {resourceId}.{attributeName} is not a {typeof(T).Name}: {text}");
            return defaultValue;
        }
    }
}
