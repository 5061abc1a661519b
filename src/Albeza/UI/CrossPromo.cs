/*
 * Android-only AppLovin cross-promotion, made of two lazily created ICrossPromo objects: an MREC
 * thumbnail view laid over the Unity activity and an interstitial dialog. Java calls that touch
 * views or start loads are posted with runOnUiThread, so they run later, in the order posted. Load
 * results come back through AppLovinAdLoadListener, a Java proxy that forwards callbacks to C#
 * delegates. The thumbnail retries after a delay on any failure code other than 204. The
 * interstitial loads once in Init and shows the cached ad.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Five;

namespace Albeza.UI
{
    public static class CrossPromo
    {
        private const string AppLovinSdkKey = "YOUR_APPLOVIN_CROSS_PROMO_SDK_KEY";
        private const string ZoneIdMrec = "YOUR_APPLOVIN_MREC_ZONE_ID";
        private const string ZoneIdInterstitial = "YOUR_APPLOVIN_INTERSTITIAL_ZONE_ID";

        /// <summary>
        /// In the thumbnail, Show's x, y, width and height are fractions of the screen size, and
        /// rotation is passed to Android setRotation. The interstitial ignores all of them.
        /// </summary>
        public interface ICrossPromo
        {
            void Preload(bool showOnLoad);

            void Refresh();
            bool IsLoaded();

            bool IsVisible();
            void Show(float x, float y, float width, float height, float rotation);
            void Hide();
        }

        private static ICrossPromo thumbnail;
        private static ICrossPromo interstitial;

        public static ICrossPromo Thumbnail
        {
            get
            {
                Init();
                return thumbnail;
            }
        }

        public static ICrossPromo Interstitial
        {
            get
            {
                Init();
                return interstitial;
            }
        }

        /// <summary>
        /// Both objects are created together, so checking thumbnail alone is enough.
        /// </summary>
        private static void Init()
        {
            if (thumbnail == null)
            {
                thumbnail = new ThumbnailImpl();
                interstitial = new InterstitialImpl();
            }
        }

        private class ThumbnailImpl : ICrossPromo
        {
            AndroidJavaClass unityPlayer;
            AndroidJavaObject activity;
            AndroidJavaClass appLovinSdkClass;
            AndroidJavaObject sdk;

            AndroidJavaObject crossPromoView;
            AndroidJavaObject viewLayoutParams;

            AppLovinAdLoadListener adLoadListener;

            Rect rect;
            float rotation;

            bool addedToActivity;
            bool isVisible;
            /// <summary>
            /// Starts true, so IsLoaded reports true as soon as the view exists, before any ad
            /// arrives; a failed load sets it false.
            /// </summary>
            bool isLoaded = true;
            bool showOnLoad;

            /// <summary>
            /// unityPlayer and activity are set right away, but sdk and crossPromoView are set only
            /// when the posted runnable runs. Until then crossPromoView is null, so IsLoaded is
            /// false and Show only stores the rect.
            /// </summary>
            void Init()
            {
                if (unityPlayer == null)
                {
                    unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

                    activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        appLovinSdkClass = new AndroidJavaClass("com.applovin.sdk.AppLovinSdk");
                        sdk = appLovinSdkClass.CallStatic<AndroidJavaObject>("getInstance", AppLovinSdkKey, new AndroidJavaObject("com.applovin.sdk.AppLovinSdkSettings"), activity);

                        crossPromoView = new AndroidJavaObject("com.applovin.adview.AppLovinAdView", sdk, new AndroidJavaClass("com.applovin.sdk.AppLovinAdSize").GetStatic<AndroidJavaObject>("MREC"), activity);
                        crossPromoView.Call("setVisibility", 8); //invisible

                        LoadNextAd();
                    }));
                }
            }

            /// <summary>
            /// If Show was called earlier or showOnLoad is set, the saved rect and rotation are
            /// applied again. isLoaded is set on the callback thread before the render runs.
            /// </summary>
            private void adLoadListener_AdReceived(AndroidJavaObject ad)
            {
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    crossPromoView.Call("renderAd", ad);

                    if (showOnLoad || isVisible)
                    {
                        Show(rect.x, rect.y, rect.width, rect.height, rotation);
                    }
                }));
                isLoaded = true;
            }
            /// <summary>
            /// Retries are scheduled as a coroutine on AlbezaController because this class is not a
            /// MonoBehaviour.
            /// </summary>
            private void adLoadListener_FailedToReceiveAd(int errorCode)
            {
                isLoaded = false;

                if (errorCode != 204)
                {
                    AlbezaController.Instance.StartCoroutine(PostRefresh());
                }
            }

            public void Preload(bool showOnLoad)
            {
                Init();
                this.showOnLoad = showOnLoad;
            }

            public void Refresh()
            {
                Init();
                // Posted after any runnable that Init posts, so sdk already exists when LoadNextAd
                // runs.
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    LoadNextAd();
                }));
                Debug.Log("Refresh Ads");
            }

            /// <summary>
            /// Each load gets a new listener proxy, and each proxy is wired to the same two
            /// handlers.
            /// </summary>
            void LoadNextAd()
            {
                adLoadListener = new AppLovinAdLoadListener();
                adLoadListener.AdReceived += adLoadListener_AdReceived;
                adLoadListener.FailedToReceiveAd += adLoadListener_FailedToReceiveAd;

                sdk.Call<AndroidJavaObject>("getAdService").Call("loadNextAdForZoneId", ZoneIdMrec, adLoadListener);
            }

            public bool IsLoaded()
            {
                Init();
                return crossPromoView != null && isLoaded;
            }

            public bool IsVisible()
            {
                Init();
                return isVisible;
            }

            /// <summary>
            /// Example on a 1000x1000 screen with width 0.3 and height 0.4: 300x400 px, hypotenuse
            /// 500, minimum 300, padding 200, halfPadding 100. The layout becomes 500x600, so the
            /// ad fits inside it when rotated.
            /// </summary>
            public void Show(float x, float y, float width, float height, float rotation)
            {
                Init();

                isVisible = true;
                rect = new Rect(x, y, width, height);
                this.rotation = rotation;

                if (crossPromoView != null)
                {
                    int screenWidth = Screen.width;
                    int screenHeight = Screen.height;
                    int widthPixels = Mathf.RoundToInt(width * screenWidth);
                    int heightPixels = Mathf.RoundToInt(height * screenHeight);

                    int minPixels = Mathf.Min(widthPixels, heightPixels);

                    //required for rotation, the layout need to be rotated large enough
                    float hypotenuse = Mathf.Sqrt(widthPixels * widthPixels + heightPixels * heightPixels);

                    int padding = Mathf.RoundToInt(hypotenuse - minPixels);
                    int halfPadding = Mathf.RoundToInt(padding * 0.5f);


                    activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        // The view is attached to the activity only on the first Show; later calls
                        // only resize, rotate and move it.
                        if (!addedToActivity)
                        {//only add once
                            AndroidJavaObject androidParams = new AndroidJavaObject("android.widget.RelativeLayout$LayoutParams", widthPixels + padding, heightPixels + padding);
                            androidParams.Call("addRule", 9/*RelativeLayout.ALIGN_PARENT_LEFT*/, -1/*RelativeLayout.TRUE*/);
                            androidParams.Call("addRule", 10/*RelativeLayout.ALIGN_PARENT_TOP*/, -1/*RelativeLayout.TRUE*/);
                            activity.Call("addContentView", crossPromoView, androidParams);

                            addedToActivity = true;
                        }

                        crossPromoView.Call("setVisibility", 0); //visible

                        //change size of up-coming ad
                        viewLayoutParams = crossPromoView.Call<AndroidJavaObject>("getLayoutParams");
                        viewLayoutParams.Set<int>("width", widthPixels + padding);
                        viewLayoutParams.Set<int>("height", heightPixels + padding);

                        crossPromoView.Call("setRotation", rotation);
                        crossPromoView.Call("setPadding", halfPadding, halfPadding, halfPadding, halfPadding);
                        // Positions are in pixels from the top-left, as Android view coordinates
                        // are, so y is measured from the top. Subtracting halfPadding places the
                        // padded content at the requested point.
                        crossPromoView.Call("setX", x * screenWidth - halfPadding);
                        crossPromoView.Call("setY", y * screenHeight - halfPadding);
                    }));
                }
            }

            /// <summary>
            /// The view stays attached; only its visibility changes. Clearing isVisible stops the
            /// next loaded ad from showing it again.
            /// </summary>
            public void Hide()
            {
                Init();

                isVisible = false;
                if (crossPromoView != null)
                {
                    activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        crossPromoView.Call("setVisibility", 8); //invisible
                    }));
                }
            }

            /// <summary>
            /// Retry path after a failed load, waiting with Wait.For(10) before loading again.
            /// </summary>
            IEnumerator PostRefresh()
            {
                yield return Wait.For(10);
                Refresh();
            }
        }

        private class InterstitialImpl : ICrossPromo
        {
            AndroidJavaClass unityPlayer;
            AndroidJavaObject activity;
            AndroidJavaClass appLovinSdkClass;
            AndroidJavaClass appLovinInterstitialAd;
            AndroidJavaObject sdk;

            AppLovinAdLoadListener adLoadListener;

            AndroidJavaObject interstitialAd;

            bool showOnLoad;

            /// <summary>
            /// This posted load is the only one the interstitial makes.
            /// </summary>
            void Init()
            {
                if (unityPlayer == null)
                {
                    unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

                    activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        appLovinSdkClass = new AndroidJavaClass("com.applovin.sdk.AppLovinSdk");
                        appLovinInterstitialAd = new AndroidJavaClass("com.applovin.adview.AppLovinInterstitialAd");
                        sdk = appLovinSdkClass.CallStatic<AndroidJavaObject>("getInstance", AppLovinSdkKey, new AndroidJavaObject("com.applovin.sdk.AppLovinSdkSettings"), activity);

                        adLoadListener = new AppLovinAdLoadListener();
                        adLoadListener.AdReceived += adLoadListener_AdReceived;
                        adLoadListener.FailedToReceiveAd += adLoadListener_FailedToReceiveAd;

                        sdk.Call<AndroidJavaObject>("getAdService").Call("loadNextAdForZoneId", ZoneIdInterstitial, adLoadListener);
                    }));
                }
            }

            public void Preload(bool showOnLoad)
            {
                this.showOnLoad = showOnLoad;
                Init();
            }

            public void Refresh()
            {
                //for interstitial, auto refresh
            }

            /// <summary>
            /// Always true; Show returns early by itself while no ad has been received.
            /// </summary>
            public bool IsLoaded()
            {
                return true; // Always true
            }

            public bool IsVisible()
            {
                return false; //for interstitial, no visible
            }

            /// <summary>
            /// Ignores all geometry arguments. Each call creates a new dialog for the cached ad,
            /// which is not cleared, so later calls show the same ad again.
            /// </summary>
            public void Show(float x, float y, float width, float height, float rotation)
            {
                Init();

                if (interstitialAd == null)
                {
                    return;
                }

                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    AndroidJavaObject interstitialAdDialog = appLovinInterstitialAd.CallStatic<AndroidJavaObject>("create", sdk, activity);
                    interstitialAdDialog.Call("showAndRender", interstitialAd);
                }));
            }

            public void Hide()
            {
                //for interstitial, no hide
            }

            /// <summary>
            /// Stores the ad on the UI thread; with showOnLoad set, it shows the ad at once with
            /// zero arguments.
            /// </summary>
            private void adLoadListener_AdReceived(AndroidJavaObject ad)
            {
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    interstitialAd = ad;
                    
                    if (showOnLoad)
                    {
                        Show(0, 0, 0, 0, 0);
                    }
                }));
            }
            private void adLoadListener_FailedToReceiveAd(int errorCode)
            {
                //Retry is automatic now
            }
        }

        /// <summary>
        /// AndroidJavaProxy implementing the Java load-listener interface. The lower-case method
        /// names match the Java methods the SDK calls, and the capitalized delegates pass those
        /// calls on to C#.
        /// </summary>
        private class AppLovinAdLoadListener : AndroidJavaProxy
        {
            public Action<AndroidJavaObject> AdReceived;
            public void adReceived(AndroidJavaObject ad)
            {
                if (AdReceived != null)
                {
                    AdReceived(ad);
                }
            }

            public Action<int> FailedToReceiveAd;
            public void failedToReceiveAd(int errorCode)
            {
                if (FailedToReceiveAd != null)
                {
                    FailedToReceiveAd(errorCode);
                }
            }

            static int lastId;
            int id;

            public AppLovinAdLoadListener() : base("com.applovin.sdk.AppLovinAdLoadListener")
            {
                // Ids come from a shared static counter, so each proxy gets its own id, starting
                // at 1.
                id = lastId = lastId + 1;
            }

            /// <summary>
            /// Java-side identity: each proxy reports its own id as its hash, and equals compares
            /// that id with the other object's hashCode.
            /// </summary>
            public int hashCode()
            {
                return id;
            }
            public bool equals(AndroidJavaObject o)
            {
                return hashCode() == o.Call<int>("hashCode");
            }
        }
    }
}
