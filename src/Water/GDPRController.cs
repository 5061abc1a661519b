/*
 * Runs the consent screen. Each Show method hides all four panels and then reveals one with a
 * short punch-scale. The two toggles start from the stored consent. AcceptAll and Understand store
 * the choices and confirm consent. Back then refreshes the main UI and unloads the "GDPR" scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Albeza;

namespace Water
{
    public class GDPRController : Five.SceneSingleton<GDPRController>
    {
        public RectTransform panelIntro;
        public RectTransform panelSettingsIntro;
        public RectTransform panelSettings;
        public RectTransform panelSad;

        public ToggleSetting toggleAnalytics;
        public ToggleSetting toggleAds;

        void Start()
        {
            // The toggles open showing the consent values AlbezaController already holds.
            toggleAnalytics.SetState(AlbezaController.Instance.AnalyticsConsent, false);
            toggleAds.SetState(AlbezaController.Instance.AdsConsent, false);
        }

        public void Back()
        {
            // The main UI is refreshed before the unload starts, so it shows the consent that was
            // just saved.
            MainController.Instance.UpdateGDPRUI();
            SceneManager.UnloadSceneAsync("GDPR");
        }

        public void HideAll()
        {
            panelIntro.gameObject.SetActive(false);
            panelSettingsIntro.gameObject.SetActive(false);
            panelSettings.gameObject.SetActive(false);
            panelSad.gameObject.SetActive(false);
        }

        public void ShowIntro()
        {
            HideAll();

            panelIntro.gameObject.SetActive(true);
            // Example: the punch adds up to 0.15 to each scale axis over 0.2 s and then returns
            // the scale to its resting value.
            panelIntro.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f).SetEase(Ease.OutBack);

            // Returning to the intro resets both toggles to on, which discards any earlier changes
            // made in settings.
            toggleAnalytics.SetState(true, false);
            toggleAds.SetState(true, false);
        }

        public void ShowSettingsIntro()
        {
            HideAll();

            panelSettingsIntro.gameObject.SetActive(true);
            panelSettingsIntro.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f).SetEase(Ease.OutBack);
        }

        public void ShowSettings()
        {
            HideAll();

            panelSettings.gameObject.SetActive(true);
            panelSettings.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f).SetEase(Ease.OutBack);
        }

        public void ShowSad()
        {
            HideAll();

            panelSad.gameObject.SetActive(true);
            panelSad.transform.DOPunchScale(Vector3.one * 0.15f, 0.2f).SetEase(Ease.OutBack);
        }

        public void AcceptAll()
        {
            AlbezaController.Instance.SetConsentEnabled(true, true);
            AlbezaController.Instance.ConfirmGDPRConsent();
            Back();
        }

        public void AcceptNewSettings()
        {
            // Both toggles on is the same as AcceptAll. If either toggle is off, the sad panel
            // opens and nothing is saved yet.
            if (toggleAnalytics.IsOn && toggleAds.IsOn)
            {
                AcceptAll();
            }
            else
            {
                ShowSad();
            }
        }

        public void Understand()
        {
            // Saves the toggles exactly as they stand, so one consent, both or neither may be
            // stored.
            AlbezaController.Instance.SetConsentEnabled(toggleAnalytics.IsOn, toggleAds.IsOn);
            AlbezaController.Instance.ConfirmGDPRConsent();
            Back();
        }
    }
}
