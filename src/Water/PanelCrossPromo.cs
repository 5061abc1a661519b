/*
 * Keeps a cross-promotion thumbnail placed over this UI rectangle. Each frame it converts the rect
 * to screen pixels, and once the consent and ad-preload checks pass, it preloads the thumbnail and
 * shows it there. The initialized flag and the last shown rect are static, so all instances share
 * one thumbnail, while the per-instance flag forces a re-show when a panel becomes active again.
 * Disabling hides the thumbnail. Owning the remove-ads purchase deactivates the panel.
 */
using UnityEngine;
using Albeza.UI;

namespace Water
{
	[RequireComponent(typeof(RectTransform))]
	public class PanelCrossPromo : MonoBehaviour 
	{
		static bool initialized;
		static Rect lastRect;
		
		RectTransform rectTransform;
		bool localInitialized;

		public RectTransform frame;
		public RectTransform placeholder;

		void Awake () 
		{
			if (rectTransform == null) {
				rectTransform = GetComponent<RectTransform>();
			}

			frame.gameObject.SetActive(false);
			placeholder.gameObject.SetActive(false);
		}

		void OnEnable()
		{
			if (Albeza.AlbezaController.IsReady && Five.Singleton<Albeza.AlbezaController>.Instance.HasRemoveAds) {
				gameObject.SetActive(false);
				return;
			}
			
			if (rectTransform == null) {
				rectTransform = GetComponent<RectTransform>();
			}
		}

		private void OnDisable ()
		{
			if (initialized) {
				CrossPromo.Thumbnail.Hide ();

				if (Albeza.AlbezaController.IsReady && Five.Singleton<Albeza.AlbezaController>.Instance.IsAllowedToPreloadAds) {
					CrossPromo.Thumbnail.Refresh ();
				}
			}
			localInitialized = false;
		}
		
		// Update is called once per frame
		void Update ()
		{
			// Skips all work while the panel is collapsed to zero width by scale.
			if(transform.localScale.x == 0) {
				return;
			}

			if (Albeza.AlbezaController.IsReady) {
				if (Five.Singleton<Albeza.AlbezaController>.Instance.HasRemoveAds) {
					gameObject.SetActive(false);
					return;
				}

				Rect screenRect = RectToScreenSpace();

				// Initialize
				if (!initialized) {
					bool init = true;
					if(Five.Singleton<Albeza.AlbezaController>.Instance.IsGDPRApplicable == true && !Five.Singleton<Albeza.AlbezaController>.Instance.IsGDPRConsentConfirmed) {
						init = false;
					}

					if (!Five.Singleton<Albeza.AlbezaController>.Instance.IsAllowedToPreloadAds) {
						init = false;
					}

					if(init) {
						CrossPromo.Thumbnail.Preload (false);
						initialized = true;
						ForceShow (screenRect);
						Debug.Log("Cross Promo initialized");
					}
				}

				if (initialized) {
					// Adjust
					if (screenRect.x != PanelCrossPromo.lastRect.x ||
					    screenRect.y != PanelCrossPromo.lastRect.y ||
					    screenRect.width != PanelCrossPromo.lastRect.width ||
					    screenRect.height != PanelCrossPromo.lastRect.height ||
					    !localInitialized) {
						ForceShow (screenRect);
						Debug.Log("Cross Promo adjusted");
						localInitialized = true;
					}
				}

			}
		}

		void ForceShow (Rect rect)
		{
			// Show takes fractions of the screen. A 200x100 rect at (100, 50) on a 1000x500 screen
			// gives 0.1, 0.1, 0.2, 0.2. The z rotation is passed negated.
			CrossPromo.Thumbnail.Show(rect.x / Screen.width, rect.y / Screen.height, rect.width / Screen.width, rect.height / Screen.height, -transform.rotation.eulerAngles.z);
			lastRect = rect;
		}
		
		public Rect RectToScreenSpace()
		{
			var size = Vector2.Scale (rectTransform.rect.size, transform.lossyScale);
			// Treats the world position as screen pixels and flips y so it counts from the top
			// edge.
			var rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
			
			// Moves from the pivot to the top-left corner. With pivot (0.5, 0.5) and a 200x100
			// size, x drops by 100 and y by 50.
			rect.x -= (rectTransform.pivot.x * size.x);
			rect.y -= ((1.0f - rectTransform.pivot.y) * size.y);

			return rect;
		}
	}
}
