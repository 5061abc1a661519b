/*
 * Purchase receipt models parsed with Unity's JsonUtility, plus constant keys and IDs for the ad
 * and analytics services. A Google receipt is decoded in layers: the outer object holds Payload as
 * a JSON string, which PayloadData parses, and PayloadData in turn holds json as a string, which
 * becomes JsonData. An Apple receipt stops at the first layer and keeps Payload as raw text.
 */
using Five;

namespace Albeza
{
    /// <summary>
    /// Fields of the innermost purchase record; names must match the JSON keys exactly for
    /// JsonUtility to fill them.
    /// </summary>
    public class JsonData
    {
        public string orderId;
        public string packageName;
        public string productId;
        public long purchaseTime;
        public int purchaseState;
        public string purchaseToken;
    }

    public class PayloadData
    {
        public JsonData JsonData;
        public string signature;
        public string json;

        /// <summary>
        /// JsonData is not filled by the first parse; it is read from the json string field in a
        /// second pass.
        /// </summary>
        public static PayloadData FromJson(string json)
        {
            PayloadData obj = UnityEngine.JsonUtility.FromJson<PayloadData>(json);
            obj.JsonData = UnityEngine.JsonUtility.FromJson<JsonData>(obj.json);
            return obj;
        }
    }

    public class GooglePurchase
    {
        public PayloadData PayloadData;
        #region for Unity iOS Purchase
        public string Store;
        public string TransactionID;
        public string Payload;
        #endregion

        /// <summary>
        /// Parses three levels: the outer receipt, then Payload into PayloadData, then
        /// PayloadData.json into JsonData.
        /// </summary>
        public static GooglePurchase FromJson(string json)
        {
            GooglePurchase obj = UnityEngine.JsonUtility.FromJson<GooglePurchase>(json);
            obj.PayloadData = PayloadData.FromJson(obj.Payload);
            return obj;
        }
    }

    public class ApplePurchase
    {
        #region for Unity iOS Purchase
        public string Store;
        public string TransactionID;
        public string Payload;
        #endregion

        /// <summary>
        /// Unlike GooglePurchase, Payload is not parsed further and is left as the raw string.
        /// </summary>
        public static ApplePurchase FromJson(string json)
        {
            ApplePurchase obj = UnityEngine.JsonUtility.FromJson<ApplePurchase>(json);
            return obj;
        }
    }

    public sealed class AlbezaSettings
    {
        public const string AppsFlyerAppId = "YOUR_APPSFLYER_APP_ID";
        public const string AppsFlyerSDKKey = "YOUR_APPSFLYER_SDK_KEY";

        public const string GooglePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

        public const int SwrveAppId = 0;
        public const string SwrveApiKey = "YOUR_SWRVE_API_KEY";

        public const string AppLovinSDKKey = "YOUR_APPLOVIN_SDK_KEY";

        /// <summary>
        /// The MoPub arrays are empty, so any loop over them does nothing.
        /// </summary>
        public static readonly string[] MoPubInterstitialAdIds = new string[] {
            //No need for Ios and Android, no ads from moPub
        };
        public static readonly string[] MoPubRewardedAdIds = new string[] {          
            //No need for Ios and Android, no ads from moPub
        };
        public static readonly string[] MoPubBannerAdIds = new string[] {
            //No need for Ios and Android, no ads from moPub
        };
    }
}
