/*
 * Drives the in-level HUD and the level-complete result screen for the main game mode. Update
 * refreshes the ink gauge, earned-star icons, hint count, countdown timer and an idle shake on the
 * hint button until the level is completed. OnCompleted then runs ResultCoroutine, which saves
 * stars and playtime, may offer a rewarded upgrade from two to three stars, captures a thumbnail
 * behind a fade, and animates the result panel with an optional free-prize or rate-us button. The
 * showRateUs flag it sets gates NextLevel, ChooseLevels, Home and Retry, so the first press on any
 * of them opens the rating prompt instead.
 */
using System.Collections;
using UnityEngine;
using Water.Items;
using DG.Tweening;
using Albeza;
using UnityEngine.SceneManagement;
using TMPro;
using RemoteVar = Five.RemoteVars;

namespace Water.Flows.Views
{
	public class MainFlowView : BaseFlowView
	{
		/// <summary>
		/// Static, so user properties are pushed to the tracker at most once per app session,
		/// however many times this view is created for new levels.
		/// </summary>
		static bool isUserPropertiesInitialized = false;

		/// <summary>
		/// Starts at -1 so the first Update always writes the hint count, since a real count is
		/// never negative.
		/// </summary>
		long lastHints = -1;
		/// <summary>
		/// Seconds without a mouse press; drives the hint button shake after 10 seconds.
		/// </summary>
		float playerIdleDuration = 0;
		/// <summary>
		/// Set by ResultCoroutine; while true, the navigation methods open the rating prompt and
		/// return instead of navigating.
		/// </summary>
		bool showRateUs = false;
		bool hasShownTutorialChallenges = false;
		/// <summary>
		/// Seconds accumulated in Update; it stops growing once the level is completed because
		/// Update returns early from then on.
		/// </summary>
		float playtime = 0;

		/// <summary>
		/// Cosmetic category and id chosen by ResultCoroutine for the free prize; GetFreePrize
		/// reads both, so it relies on ResultCoroutine having set them first.
		/// </summary>
		Cosmetics.Type freePrizeType;
		string freePrizeId;

		[Header("UI")]
		public TextMeshProUGUI levelText = null;
		public TextMeshProUGUI hintQuantityText = null;

		[Header("Panel Game")]
		public RectTransform panelGame = null;
		public UnityEngine.UI.Slider ink;
		public TextMeshProUGUI inkText = null;
		public UnityEngine.UI.Image[] inkStars;
		public UnityEngine.UI.Button buttonHint;
		public RectTransform buttonHintInventory;
		public RectTransform buttonHintBuy;
		public TextMeshProUGUI buttonHintPriceText = null;
		public RectTransform panelTimer = null;
		public TextMeshProUGUI panelTimerText = null;

		[Header("Panel Result")]
		public RectTransform panelResult = null;
		public TextMeshProUGUI resultLevelText = null;
		public TextMeshProUGUI starsText = null;
		public CanvasGroup[] stars;
		public GameObject[] starEffects;
		public GameObject[] confetti;
		public CanvasGroup ribbonCompleted;
		public RectTransform buttonNextLevel = null;
		public RectTransform[] animatedTransforms;
		public RectTransform panelCrossPromo = null;
		public RectTransform panelButtons = null;
		public UnityEngine.UI.GridLayoutGroup panelButtonsGrid = null;

		[Header("Panel Prizes")]
		public RectTransform buttonGacha = null;
		public RectTransform buttonGachaBall = null;
		public RectTransform buttonFreeWater = null;
		public UnityEngine.UI.Image buttonFreeWaterImage = null;
		public TextMeshProUGUI buttonFreeWaterPriceText = null;
		public RectTransform buttonFreeGlass = null;
		public UnityEngine.UI.Image buttonFreeGlassImage = null;
		public UnityEngine.UI.Image buttonFreeGlassFace = null;
		public TextMeshProUGUI buttonFreeGlassPriceText = null;
		public RectTransform buttonFreePencil = null;
		public UnityEngine.UI.Image buttonFreePencilImage = null;
		public TextMeshProUGUI buttonFreePencilPriceText = null;
		public RectTransform buttonRateUs = null;

		[Header("Sounds")]
		public AudioClip soundStar;
		public AudioClip soundComplete;

		public override void Initialize()
		{
			panelGame.gameObject.SetActive(true);
			panelResult.gameObject.SetActive(false);
			// Both level labels show the same number, so the result panel needs no further update.
			resultLevelText.text = levelText.text = "Level " + Five.SceneSingleton<GameController>.Instance.CurrentLevel;
			buttonHintPriceText.text = Five.RemoteVars.Get<int>("hint", "price").ToString();

			// Reset playtime for data cleanliness
			if(Five.Singleton<AppController>.Instance.GetLevelStars(Five.SceneSingleton<GameController>.Instance.CurrentLevel) > 0)
				Five.Singleton<AppController>.Instance.ResetLevelPlaytime(Five.SceneSingleton<GameController>.Instance.CurrentGameClass,
				    Five.SceneSingleton<GameController>.Instance.CurrentLevel);

			// The stars tutorial plays only on level 2 and only once; the flag is saved
			// immediately, so leaving mid-tutorial does not replay it.
			if(Five.SceneSingleton<GameController>.Instance.CurrentLevel == 2 && !Five.SecurePrefs.GetBool("tutorial_stars")) {
				StartCoroutine(ShowTutorialStars());
				Five.SecurePrefs.SetBool("tutorial_stars", true);
			}

			// Cached so NextLevel can skip the challenges tutorial without reading prefs again.
			hasShownTutorialChallenges = Five.SecurePrefs.GetBool("tutorial_challenges");
		}

		/// <summary>
		/// Blocks drawing while the tutorial scene is open and restores it after that scene has
		/// been unloaded.
		/// </summary>
		IEnumerator ShowTutorialStars()
		{
			Five.SceneSingleton<DrawController>.Instance.SetDrawMode(DrawController.DrawMode.Disabled);

			SceneManager.LoadScene("TutorialStars", LoadSceneMode.Additive);
			// Waits one frame before polling, since a scene requested with LoadScene is not loaded
			// until the next frame; polling at once would see it unloaded and end the coroutine
			// immediately.
			yield return null;
			while (SceneManager.GetSceneByName("TutorialStars").isLoaded)
				yield return null;

			Five.SceneSingleton<DrawController>.Instance.SetDrawMode(DrawController.DrawMode.Enabled);
		}

		void Update()
		{
			// Called before the completion check so the cross-promo and button layout keep
			// updating on the result screen.
			UpdateRemoveAdsUI();

			if(Five.SceneSingleton<GameController>.Instance.IsCompleted)
				return;
			
			// Any press resets the idle timer and stops a shake already running on the hint
			// button.
			if(Input.GetMouseButton(0)) {
				playerIdleDuration = 0;
				buttonHint.transform.DOKill();
			}

			if(Five.SceneSingleton<LevelController>.Instance.Metadata != null) {
				var requirement = Five.SceneSingleton<LevelController>.Instance.Metadata.data.ink;
				// Clamped at zero so using more ink than required never drives the slider or
				// percentage below empty.
				var remaining   = Mathf.Max(0, requirement - Five.SceneSingleton<DrawController>.Instance.InkUsed);
				ink.maxValue    = requirement;
				ink.value       = remaining;
				inkText.text    = ((int)Mathf.Round(remaining/requirement * 100f)).ToString() + "%";
			}
			// Shows one star icon per star currently earned; icons past the count are hidden.
			var starCount = Five.SceneSingleton<LevelController>.Instance.Flow.GetStarReceived();

			for(var i = 0; i < inkStars.Length; i++) {
				inkStars[i].gameObject.SetActive(i < starCount);
			}

			long hints = Five.Singleton<AppController>.Instance.Hints;
			if(lastHints != hints) {
				hintQuantityText.text = hints.ToString();
				lastHints = hints;
			}
			UpdateButtonHint();

			// The countdown appears only during simulation, before the level finishes, once the
			// remaining time falls to the minimum reset duration or below. CeilToInt shows 2.3
			// seconds as 3.
			if(Five.SceneSingleton<GameController>.Instance.TimeRemaining <= Five.SceneSingleton<GameController>.Instance.SimulationMinResetDuration
			   && Five.SceneSingleton<LevelController>.Instance.IsSimulated && !Five.SceneSingleton<LevelController>.Instance.IsFinished) {
				panelTimer.gameObject.SetActive(true);
				panelTimerText.text = Mathf.CeilToInt(Five.SceneSingleton<GameController>.Instance.TimeRemaining).ToString();
			}
			else {
				panelTimer.gameObject.SetActive(false);
			}

			if(!Five.SceneSingleton<DrawController>.Instance.IsHintShown && !Five.SceneSingleton<GameController>.Instance.IsCompleted) {
				playerIdleDuration += Time.deltaTime;
				
				// The tween check stops shakes from stacking. Subtracting 3 rather than resetting
				// means, with no press, the next shake comes about 3 seconds later, e.g. at 10 s
				// and again near 13 s.
				if(playerIdleDuration > 10 && !DOTween.IsTweening(buttonHint.transform)) {
					var shake = DOTween.Sequence();
					shake.Append(buttonHint.transform.DOPunchRotation(Vector3.forward * -10, 0.1f, 10));
					shake.Append(buttonHint.transform.DOPunchRotation(Vector3.forward * 10, 0.1f, 10));
					shake.Play();
					playerIdleDuration -= 3f;
				}
			}

			playtime += Time.deltaTime;
		}

		/// <summary>
		/// Exactly one of the two hint buttons is visible: the inventory one when hints are owned,
		/// the buy one otherwise.
		/// </summary>
		void UpdateButtonHint()
		{
			buttonHintInventory.gameObject.SetActive(Five.Singleton<AppController>.Instance.Hints > 0);
			buttonHintBuy.gameObject.SetActive(!buttonHintInventory.gameObject.activeSelf);
		}

		public override void OnCompleted()
		{
			StartCoroutine(ResultCoroutine());
		}


		/// <summary>
		/// Runs once per completion. Steps are ordered so stars are saved before any ad or overlay,
		/// the board is cleared only while the fade covers it, and the result panel is built before
		/// it is animated in.
		/// </summary>
		IEnumerator ResultCoroutine()
		{
			Five.Singleton<AlbezaController>.Instance.DisableInput();


			// Pushes user properties only once the tracker is ready, then flushes queued analytics
			// events if that SDK is initialized.
			if(!isUserPropertiesInitialized && Albeza.Tracker.IsReady) {
				Five.Singleton<Albeza.Tracker>.Instance.UpdateUserProperties();
				isUserPropertiesInitialized = true;

				if(Five.Module.Launcher.SwrveLauncher.IsSDKInitialized)
					SwrveComponent.Instance.SDK.SendQueuedEvents();
			}

			var currentLevel = Five.SceneSingleton<GameController>.Instance.CurrentLevel;
			showRateUs = false;
			// Once the user has reached the remote rate level and not yet rated, the prompt shows
			// only when the counter is 0. The counter then increments and wraps at the remote
			// "iter" value; with iter 3 the counter goes 0,1,2,0, so one eligible completion in
			// three shows the prompt.
			if(!Five.SecurePrefs.GetBool("rate") && currentLevel >= Five.RemoteVars.Get<int>("rate", "level")) {
				if(Five.SecurePrefs.GetInt("rate_counter") == 0)
					showRateUs = true;
				if(Five.SecurePrefs.AddInt("rate_counter", 1) >= RemoteVar.Get<int>("rate", "iter"))
					Five.SecurePrefs.SetInt("rate_counter", 0);
			}

			int prevStarCount = Five.Singleton<AppController>.Instance.GetLevelStars(currentLevel);

			int starReceived = Five.SceneSingleton<LevelController>.Instance.Flow.GetStarReceived();
			// Clamped to the saved best so a worse replay never lowers the stored rating; e.g. a
			// previous 3 with 1 star now still saves 3.
			if(starReceived < prevStarCount) // Star count should never go down within a user's flow
				starReceived = prevStarCount;

			// Adds this session's playtime to the level total and saves stars with that total.
			float totalPlaytime = Five.Singleton<AppController>.Instance.IncrementLevelPlaytime("main", currentLevel, playtime);
			ApplyStarsToLevel(starReceived, totalPlaytime);

			// Decided here, so a later ad upgrade from 2 to 3 stars does not show a free prize.
			// The rate-us prompt also takes priority over it.
			var freePrize = starReceived == 3 && !showRateUs;

			var isWatchedCompleteStars = false;
			// Offers the rewarded upgrade only for a 2-star result, when the saved best is not
			// already 3 and the remote flag is 1. The additive scene reports through the callback,
			// and the coroutine polls isDone until it fires.
			if(starReceived == 2 && prevStarCount <= 2 && RemoteVar.Get<int>("ads", "complete_stars") == 1) {
				var isDone = false;
				yield return Five.Wait.For(2);
			
				SceneManager.LoadScene("CompleteStars", LoadSceneMode.Additive);
				while(!SceneManager.GetSceneByName("CompleteStars").isLoaded)
					yield return null;

				Five.Singleton<AlbezaController>.Instance.EnableInput();
				Five.SceneSingleton<CompleteStarsController>.Instance.SetCallback((watched) => {
					if(watched) {
						isWatchedCompleteStars = true;
						// A watched ad raises the result to 3 and saves again, so the upgrade is
						// stored even though the save above already happened.
						starReceived = 3;
						ApplyStarsToLevel(starReceived, totalPlaytime);
					}
					isDone = true;
				});

				while(!isDone)
					yield return null;
			} else {
				// Without the offer, input stays blocked for a 2-second pause and is then
				// re-enabled.
				Five.Singleton<AlbezaController>.Instance.DisableInput();

				yield return Five.Wait.For(2);
				Five.Singleton<AlbezaController>.Instance.EnableInput();
			}

			var isPanelFadeDone = false;
			var isCaptureDone = false;
			// The callback runs once the fade covers the screen. Hints are cleared before the
			// optional thumbnail capture, so the saved preview does not show them. The coroutine
			// waits for both the fade and the capture before hiding the fade.
			PanelFade.Show(() => {
				isPanelFadeDone = true;
				Five.SceneSingleton<DrawController>.Instance.ClearHints();

				if(!string.IsNullOrEmpty(Five.SceneSingleton<LevelController>.Instance.ThumbnailPrefix)) {
					ThumbnailCapturer.Instance.Capture((texture) => {
						Five.Singleton<AppController>.Instance.SaveLevelPreview(currentLevel, texture,
						                                                        Five.SceneSingleton<LevelController>.Instance.ThumbnailPrefix);
						isCaptureDone = true;
					});
				} else {
					isCaptureDone = true;
				}
			});
			while(!isPanelFadeDone || !isCaptureDone)
				yield return null;
			PanelFade.Hide();

			panelGame.gameObject.SetActive(false);
			panelResult.gameObject.SetActive(true);
			// Waters, lines and the level object are cleared while the result panel is shown.
			Pipe.ClearWaters();
			Five.SceneSingleton<DrawController>.Instance.ClearLines();
			Five.SceneSingleton<LevelController>.Instance.gameObject.SetActive(false);

			// The Games
			var buttonFreePrize = buttonGacha;
			if(freePrize) {
				var freePrizeType = Five.Singleton<AppController>.Instance.GetCurrentFreePrizeType();
				if(freePrizeType == AppController.FreePrizeType.Gacha) {
					buttonFreePrize = buttonGacha;
					Five.SecurePrefs.AddLong("tracker_spinwheel_icon", 1);
				} else if(freePrizeType == AppController.FreePrizeType.GachaBall) {
					buttonFreePrize = buttonGachaBall;
					Five.SecurePrefs.AddLong("tracker_gacha_icon", 1);
				} else {
					// Each cosmetic category starts as a candidate. Owned items and items below
					// the remote minimum price are dropped from its list. If any such item is
					// still on a limited-time unlock, the whole category is withdrawn, so a timed
					// prize is not offered while one is still running.
					var availableFreePrizes = new System.Collections.Generic.List<AppController.FreePrizeType>();
					availableFreePrizes.Add(AppController.FreePrizeType.CosmeticWater);
					availableFreePrizes.Add(AppController.FreePrizeType.CosmeticGlass);
					availableFreePrizes.Add(AppController.FreePrizeType.CosmeticPen);

					var freePrizeWaters = new System.Collections.Generic.List<CosmeticWater>(Cosmetics.allWaters);
					for(int i = 0; i < freePrizeWaters.Count; i++) {
						var minPrice = RemoteVar.Get<int>("ads", "free_prize_water_min_price");
						if(Cosmetics.HasItem(Cosmetics.Type.Water, freePrizeWaters[i].id) || freePrizeWaters[i].GetPrice() < minPrice) {
							if(Cosmetics.GetUnlockLimitedDuration(Cosmetics.Type.Water, freePrizeWaters[i].id) > 0) {
								availableFreePrizes.Remove(AppController.FreePrizeType.CosmeticWater);
								break;
							} else {
								// After RemoveAt the next item shifts into index i, so i is
								// decremented to check it too; e.g. removing index 2 of 5 leaves
								// the old index 3 at 2.
								freePrizeWaters.RemoveAt(i);
								i--;
							}
						}
					}
					// A category with no items left cannot supply a prize.
					if(freePrizeWaters.Count == 0)
						availableFreePrizes.Remove(AppController.FreePrizeType.CosmeticWater);

					var freePrizeGlasses = new System.Collections.Generic.List<CosmeticGlass>(Cosmetics.allGlasses);
					for(int i = 0; i < freePrizeGlasses.Count; i++) {
						var minPrice = RemoteVar.Get<int>("ads", "free_prize_glass_min_price");
						if(Cosmetics.HasItem(Cosmetics.Type.Glass, freePrizeGlasses[i].id) || freePrizeGlasses[i].GetPrice() < minPrice) {
							if(Cosmetics.GetUnlockLimitedDuration(Cosmetics.Type.Glass, freePrizeGlasses[i].id) > 0) {
								availableFreePrizes.Remove(AppController.FreePrizeType.CosmeticGlass);
								break;
							} else {
								freePrizeGlasses.RemoveAt(i);
								i--;
							}
						}
					}
					if(freePrizeGlasses.Count == 0)
						availableFreePrizes.Remove(AppController.FreePrizeType.CosmeticGlass);

					var freePrizePencils = new System.Collections.Generic.List<CosmeticPencil>(Cosmetics.allPencils);
					for(int i = 0; i < freePrizePencils.Count; i++) {
						var minPrice = RemoteVar.Get<int>("ads", "free_prize_pencil_min_price");
						if(Cosmetics.HasItem(Cosmetics.Type.Pencil, freePrizePencils[i].id) || freePrizePencils[i].GetPrice() < minPrice) {
							if(Cosmetics.GetUnlockLimitedDuration(Cosmetics.Type.Pencil, freePrizePencils[i].id) > 0) {
								availableFreePrizes.Remove(AppController.FreePrizeType.CosmeticPen);
								break;
							} else {
								freePrizePencils.RemoveAt(i);
								i--;
							}
						}
					}
					if(freePrizePencils.Count == 0)
						availableFreePrizes.Remove(AppController.FreePrizeType.CosmeticPen);

					// With no category left, the spin-wheel button is used instead.
					if(availableFreePrizes.Count == 0) {
						buttonFreePrize = buttonGacha;
						Five.SecurePrefs.AddLong("tracker_spinwheel_icon", 1);
					} else {
						// Keeps the category AppController chose when still possible; otherwise
						// one of the remaining categories is picked at random.
						var finalFreePrize = freePrizeType;
						if(!availableFreePrizes.Contains(finalFreePrize))
							finalFreePrize = availableFreePrizes[Random.Range(0, availableFreePrizes.Count)];

						switch(finalFreePrize) {
						case AppController.FreePrizeType.CosmeticWater: {
								buttonFreePrize = buttonFreeWater;
								var water = freePrizeWaters[Random.Range(0, freePrizeWaters.Count)];
								// The local freePrizeType shadows the field of the same name, so
								// "this." is needed to store the choice for GetFreePrize.
								this.freePrizeType = Cosmetics.Type.Water;
								this.freePrizeId = water.id;
								buttonFreeWaterImage.color = water.color;
								buttonFreeWaterPriceText.text = water.GetPrice().ToString();
								Five.SecurePrefs.AddLong("tracker_water_prize_icon", 1);
								break;
							}
						case AppController.FreePrizeType.CosmeticGlass: {
								buttonFreePrize = buttonFreeGlass;
								var glass = freePrizeGlasses[Random.Range(0, freePrizeGlasses.Count)];
								this.freePrizeType = Cosmetics.Type.Glass;
								this.freePrizeId = glass.id;
								buttonFreeGlassImage.sprite = glass.LoadGlassSprite();
								buttonFreeGlassImage.color = glass.color;
								buttonFreeGlassFace.sprite = glass.LoadFaceHappySprite();
								buttonFreeGlassPriceText.text = glass.GetPrice().ToString();
								Five.SecurePrefs.AddLong("tracker_glass_prize_icon", 1);
								break;
							}
						case AppController.FreePrizeType.CosmeticPen: {
								buttonFreePrize = buttonFreePencil;
								var pencil = freePrizePencils[Random.Range(0, freePrizePencils.Count)];
								this.freePrizeType = Cosmetics.Type.Pencil;
								this.freePrizeId = pencil.id;
								buttonFreePencilImage.sprite = pencil.LoadSprite();
								buttonFreePencilPriceText.text = pencil.GetPrice().ToString();
								Five.SecurePrefs.AddLong("tracker_pencil_prize_icon", 1);
								break;
							}
						default:
							buttonFreePrize = buttonGacha;
							Five.SecurePrefs.AddLong("tracker_spinwheel_icon", 1);
							break;
						}
					}
				}
			}

			// Only the chosen prize button is toggled; the other prize buttons keep whatever state
			// they already had.
			buttonFreePrize.gameObject.SetActive(freePrize);
			buttonRateUs.gameObject.SetActive(showRateUs);

			// Everything starts at zero scale or zero alpha so the staged animation below can
			// reveal it piece by piece.
			buttonFreePrize.transform.localScale = Vector3.zero;
			buttonRateUs.transform.localScale = Vector3.zero;
			buttonNextLevel.transform.localScale = Vector3.zero;
			for(int i = 0; i < animatedTransforms.Length; i++) {
				animatedTransforms[i].transform.localScale = Vector3.zero;
			}

			for(int i = 0; i < this.stars.Length; i++) {
				stars[i].alpha = 0;
			}
			ribbonCompleted.alpha = 0;

			yield return Five.Wait.For(0.3f);

			// Re-read from the flow, so this count is not raised to the saved best by the earlier
			// clamp; only a watched upgrade forces 3. The stars, starEffects and confetti arrays
			// need at least this many entries.
			starReceived = Five.SceneSingleton<LevelController>.Instance.Flow.GetStarReceived();
			if(isWatchedCompleteStars)
				starReceived = 3;
			for(int i = 0; i < starReceived; i++) {
				// Copied so each completion callback keeps its own index instead of the loop
				// variable's final value.
				var index = i;

				stars[i].transform.localScale = Vector2.one * 2;
				stars[i].alpha = 1;
				stars[i].transform.DOScale(1, 0.3f).OnComplete(()=>{
					confetti[index].SetActive(true);
					Five.Singleton<Albeza.AlbezaController>.Instance.TriggerTaptic(2.0f);
				});
				starEffects[i].SetActive(true);

				Five.Singleton<Five.AudioManager>.Instance.Play(soundStar);
				yield return Five.Wait.For(0.2f);
			}

			// The ribbon's authored x scale is the tween target, so it drops from 3 back to its
			// original size.
			var x = ribbonCompleted.transform.localScale.x;
			ribbonCompleted.transform.localScale = Vector2.one * 3;
			ribbonCompleted.transform.DOScale(x, 0.3f).SetEase(Ease.InQuad).OnComplete(()=>{
				// The last confetti entry belongs to the ribbon; entries before it pair with the
				// stars.
				confetti[confetti.Length-1].SetActive(true);
				Five.Singleton<Albeza.AlbezaController>.Instance.TriggerTaptic(2.0f);
			});
			ribbonCompleted.DOFade(1, 0.2f);

			yield return Five.Wait.For(0.1f);
			Five.Singleton<Five.AudioManager>.Instance.Play(soundComplete);
			yield return Five.Wait.For(0.9f);

			// The prize button takes priority over rate-us. The one shown pops in, then loops a
			// wiggle every second with no end.
			if(buttonFreePrize.gameObject.activeSelf) {
				buttonFreePrize.DOScale(1, 0.3f).SetEase(Ease.OutBack).OnComplete(()=>{
					var shake = DOTween.Sequence();
					shake.AppendInterval(1);
					shake.Append(buttonFreePrize.transform.DOPunchRotation(Vector3.forward * -10, 0.1f, 10));
					shake.Append(buttonFreePrize.transform.DOPunchRotation(Vector3.forward * 10, 0.1f, 10));
					shake.SetLoops(-1);
					shake.Play();
				});
				yield return Five.Wait.For(1f);
			} else if(showRateUs) {
				buttonRateUs.DOScale(1, 0.3f).SetEase(Ease.OutBack).OnComplete(()=>{
					var shake = DOTween.Sequence();
					shake.AppendInterval(1);
					shake.Append(buttonRateUs.transform.DOPunchRotation(Vector3.forward * -10, 0.1f, 10));
					shake.Append(buttonRateUs.transform.DOPunchRotation(Vector3.forward * 10, 0.1f, 10));
					shake.SetLoops(-1);
					shake.Play();
				});
				yield return Five.Wait.For(1f);
			}

			buttonNextLevel.DOScale(1, 0.3f).SetEase(Ease.OutBack);
			yield return Five.Wait.For(0.1f);

			// Run here so the cross-promo and button layout are set before the remaining
			// transforms are revealed.
			UpdateRemoveAdsUI();
			for(int i = 0; i < animatedTransforms.Length; i++) {
				// The cross-promo panel is set to full scale with no tween. Other inactive
				// transforms are skipped with no delay.
				if(animatedTransforms[i].gameObject == panelCrossPromo.gameObject) {
					animatedTransforms[i].transform.localScale = Vector3.one;
					yield return Five.Wait.For(0.1f);
				} else if(animatedTransforms[i].gameObject.activeSelf) {
					animatedTransforms[i].DOScale(1, 0.3f).SetEase(Ease.OutBack);
					yield return Five.Wait.For(0.1f);
				}
			}

			Five.Singleton<AppController>.Instance.ShowInterstitialAd();

			Debug.LogError("----- complete game");
		}

		/// <summary>
		/// Acts only while the result panel is visible. With remove-ads, the cross-promo is hidden
		/// and the buttons are centred in a grid of up to 10 per row. Otherwise the cross-promo is
		/// hidden while a fade runs or when more than two scenes are loaded.
		/// </summary>
		public void UpdateRemoveAdsUI()
		{
			if(!panelResult.gameObject.activeSelf)
				return;

			if(Five.Singleton<AlbezaController>.Instance.HasRemoveAds) {
				panelCrossPromo.gameObject.SetActive(false);
				panelButtons.anchoredPosition = new Vector2(0, panelButtons.anchoredPosition.y);
				panelButtonsGrid.constraintCount = 10;
			} else {
				if(panelCrossPromo.gameObject.activeSelf && (Five.Singleton<PanelFade>.Instance.isFading ||
				                                                       UnityEngine.SceneManagement.SceneManager.sceneCount > 2)) {
					panelCrossPromo.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// A hint already shown, or no level metadata, gives a popup. Otherwise an owned hint is
		/// spent first, then coins at the remote price. With too few coins the shop opens and no
		/// hint is given.
		/// </summary>
		public void ShowHint()
		{
			if(Five.SceneSingleton<DrawController>.Instance.IsHintShown) {
				var popup = new MNPopup("Hint", "No more hints available.");
				popup.AddAction("Ok", () => {});
				popup.Show();
			} else {
				if(Five.SceneSingleton<LevelController>.Instance.Metadata != null) {
					if(Five.Singleton<AppController>.Instance.Hints > 0) {
						Five.Singleton<AppController>.Instance.AddHints(-1, "main");
						// A price of 0 logs that the hint came from inventory, not coins.
						LogHintEvent(0);

						Five.SceneSingleton<DrawController>.Instance.Hint();
					} else {
						var price = Five.RemoteVars.Get<int>("hint", "price");
						if(Five.Singleton<AppController>.Instance.Coins >= price) {
							Five.Singleton<AppController>.Instance.AddCoins(-price, "main");
							LogHintEvent(price);

							Five.SceneSingleton<DrawController>.Instance.Hint();
						} else {
							Five.Singleton<AppController>.Instance.OpenShop();
						}
					}
				} else {
					var popup = new MNPopup("Error", "Unknown error occured.");
					popup.AddAction("Ok", () => {});
					popup.Show();
				}
			}
		}

		void LogHintEvent(int price)
		{
			Five.Singleton<Tracker>.Instance.Log("player.useHint", new System.Collections.Generic.Dictionary<string, object>[] { Tracker.PayloadBasic(), AppController.PayloadHint(price) });
		}

		/// <summary>
		/// Saves stars for the current level and selects the next level only if its chapter is
		/// unlocked; on the last level the selection stays on the last level. Called twice when the
		/// ad upgrade is watched.
		/// </summary>
		public void ApplyStarsToLevel(int stars, float totalPlaytime)
		{
			var currentLevel = Five.SceneSingleton<GameController>.Instance.CurrentLevel;
			Five.Singleton<AppController>.Instance.CompleteLevel(currentLevel, stars, totalPlaytime);

			if(currentLevel >= Five.Singleton<AppController>.Instance.LevelCount) {
				Five.Singleton<AppController>.Instance.ChooseLevel(Five.Singleton<AppController>.Instance.LevelCount);
			} else {
				var nextChapter = Five.Singleton<AppController>.Instance.GetLevelChapter(currentLevel + 1);
				if(Five.Singleton<AppController>.Instance.IsChapterUnlocked(nextChapter))
					Five.Singleton<AppController>.Instance.ChooseLevel(currentLevel + 1);
			}
			Five.Singleton<AlbezaController>.Instance.SaveProgress();
			// Total collected over the maximum, three per level; e.g. 45 stars across 100 levels
			// shows "45/300".
			starsText.text = Five.Singleton<AppController>.Instance.CurrentStars + "/" + Five.Singleton<AppController>.Instance.LevelCount * 3;
		}

		IEnumerator ShowTutorialChallenges()
		{
			SceneManager.LoadScene("TutorialChallenges", LoadSceneMode.Additive);
			// Polls each frame until the tutorial's controller exists, since the additive load
			// completes only on a later frame.
			while(Five.SceneSingleton<TutorialChallengesController>.Instance == null)
				yield return null;

			Five.SceneSingleton<TutorialChallengesController>.Instance.onSkip.AddListener(() => {
				// Skipping continues to the next level; the tutorial flag is already set, so
				// NextLevel does not reopen it.
				NextLevel();
			});
		}

		public void NextLevel()
		{
			if(showRateUs) {
				ShowRateUs();
				return;
			}
			
			var currentLevel = Five.SceneSingleton<GameController>.Instance.CurrentLevel;
			// The challenges tutorial opens once, on the level just before the remote challenge
			// level; e.g. a challenge level of 20 triggers it after level 19.
			if(currentLevel == RemoteVar.Get<int>("ui", "challenge_min_level") - 1 && !hasShownTutorialChallenges) {
				StartCoroutine(ShowTutorialChallenges());
				Five.SecurePrefs.SetBool("tutorial_challenges", true);
				hasShownTutorialChallenges = true;
				return;
			}
		
			var nextChapter = Five.Singleton<AppController>.Instance.GetLevelChapter(currentLevel + 1);
			// A locked next chapter shows how many stars are needed, then sends the player to the
			// level list.
			if(!Five.Singleton<AppController>.Instance.IsChapterUnlocked(nextChapter)) {
				var popup = new MNPopup("Locked", "Collect " + Five.Singleton<AppController>.Instance.GetStarsNeededInChapter(nextChapter) + " stars to unlock more levels.");
				popup.AddAction("Ok", () => ChooseLevels());
				popup.Show();
			} else {
				// Interstitials on this path play only from level 10 on.
				if(currentLevel >= 10) {
					Five.Singleton<AppController>.Instance.ShowInterstitialAd();
				}
				if(currentLevel >= Five.Singleton<AppController>.Instance.LevelCount) {
					Five.Singleton<AppController>.Instance.ChooseLevel(Five.Singleton<AppController>.Instance.LevelCount);
					ChooseLevels();
				} else {
					Five.Singleton<AlbezaController>.Instance.DisableInput();
					PanelFade.Show(() => {
						Five.Singleton<AlbezaController>.Instance.EnableInput();

						Pipe.ClearWaters();
						GameController.showHintOnRetry = false;
						SceneManager.UnloadSceneAsync("Game");
						// Uses AppController's current level, which ApplyStarsToLevel has already
						// moved to the next level when its chapter was unlocked.
						GameController.SetGameInfo("main", Five.Singleton<AppController>.Instance.CurrentLevel);
						SceneManager.LoadScene("Game", LoadSceneMode.Additive);
					});
				}
			}
		}

		/// <summary>
		/// After the fade covers the screen, input is re-enabled, the Game scene is unloaded and
		/// the Levels scene is loaded additively.
		/// </summary>
		public void ChooseLevels()
		{
			if(showRateUs) {
				ShowRateUs();
				return;
			}

			Five.Singleton<AlbezaController>.Instance.DisableInput();

			PanelFade.Show(() => {
				Five.Singleton<AlbezaController>.Instance.EnableInput();
				
				Pipe.ClearWaters();
				SceneManager.UnloadSceneAsync("Game");
				SceneManager.LoadScene("Levels", LoadSceneMode.Additive);
			});
		}

		/// <summary>
		/// Clearing the flag means the next press on a navigation button proceeds normally.
		/// </summary>
		public void ShowRateUs()
		{
			Five.Singleton<AppController>.Instance.ShowRateUs(null);
			showRateUs = false;
		}

		public override void Home()
		{
			if(showRateUs) {
				ShowRateUs();
				return;
			}

			base.Home();
		}

		public void Shop()
		{
			Five.Singleton<AppController>.Instance.OpenShop();
		}

		public void Cosmetic()
		{
			Five.Singleton<AppController>.Instance.OpenCosmetic();
			Five.SecurePrefs.AddLong("tracker_collection_push", 1);
		}

		public override void Retry()
		{
			if(showRateUs) {
				ShowRateUs();
				return;
			}

			// Adds this session's playtime to the level total and logs that total with the retry
			// event.
			Five.Singleton<Tracker>.Instance.Log("player.retryLevel", new System.Collections.Generic.Dictionary<string, object>[] {
			                                        Tracker.PayloadBasic(), AppController.PayloadLevel(0,
			                                                                                           Five.Singleton<AppController>.Instance.IncrementLevelPlaytime(Five.SceneSingleton<GameController>.Instance.CurrentGameClass,
			                                                                                                                                                         Five.SceneSingleton<GameController>.Instance.CurrentLevel, playtime)),
			                                        AppController.PayloadRetryLevel() });
			base.Retry();
		}

		/// <summary>
		/// Counts the tap for the chosen category, then plays a rewarded ad; the prize is granted
		/// only inside the ad callback.
		/// </summary>
		public void GetFreePrize()
		{
			switch(freePrizeType) {
			case Cosmetics.Type.Water:
				Five.SecurePrefs.AddLong("tracker_water_prize_push", 1);
				break;
			case Cosmetics.Type.Glass:
				Five.SecurePrefs.AddLong("tracker_glass_prize_push", 1);
				break;
			case Cosmetics.Type.Pencil:
				Five.SecurePrefs.AddLong("tracker_pencil_prize_push", 1);
				break;
			}
			Five.Singleton<AppController>.Instance.ShowRewardedAd(()=>{
				MNPopup popup = null;
				// The remote duration is in seconds and at least 1; the popup shows whole hours by
				// integer division, e.g. 7200 seconds gives 2.
				var duration = Mathf.Max(1, RemoteVar.Get<int>("ads", "free_prize_duration"));
				var durationInHours = duration / 3600;
				switch(freePrizeType) {
				case Cosmetics.Type.Water:
					popup = new MNPopup("Reward", "You received a water color!\nDuration: " + durationInHours + " hours");
					buttonFreeWater.gameObject.SetActive(false);
					Five.SecurePrefs.AddLong("tracker_water_prize_watch", 1);
					break;
				case Cosmetics.Type.Glass:
					popup = new MNPopup("Reward", "You received a glass!\nDuration: " + durationInHours + " hours");
					buttonFreeGlass.gameObject.SetActive(false);
					Five.SecurePrefs.AddLong("tracker_glass_prize_watch", 1);
					break;
				case Cosmetics.Type.Pencil:
					popup = new MNPopup("Reward", "You received a pencil!\nDuration: " + durationInHours + " hours");
					buttonFreePencil.gameObject.SetActive(false);
					Five.SecurePrefs.AddLong("tracker_pencil_prize_watch", 1);
					break;
				}
				// The prize is unlocked for the duration, equipped at once and saved, and its
				// button is hidden so it cannot be claimed again from this screen.
				Cosmetics.UnlockItem(freePrizeType, freePrizeId, duration);
				Cosmetics.UseItem(freePrizeType, freePrizeId);
				Five.Singleton<AlbezaController>.Instance.SaveProgress();
				popup.AddAction("Ok", () => {});
				popup.Show();
			}, "result_free_prize");

			Debug.LogError("------- get free by show video in MainFlowView");
		}
	}
}
