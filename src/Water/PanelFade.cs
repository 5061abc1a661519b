/*
 * Drives a full-screen fade overlay through the static Show and Hide. Show activates the object,
 * blocks input and raises alpha by 3 per second. Hide sets alpha to 1, unblocks input, lowers
 * alpha, then deactivates the object. Each call first stops the opposite coroutine. A repeat call
 * while its own kind is running is ignored, along with its action. The action runs when the fade
 * finishes.
 */
using System;
using System.Collections;
using Five;
using UnityEngine;

namespace Water
{
	public class PanelFade : Singleton<PanelFade>
	{
		private Coroutine showCoroutine;
		private Coroutine hideCoroutine;
		
		[SerializeField]
		private CanvasGroup canvasGroup;
		public CanvasGroup CanvasGroup {
			get {
				return this.canvasGroup;
			}
		}
		
		public bool isFading {
			get {
				return (showCoroutine != null || hideCoroutine != null);
			}
		}
		
		protected override void Awake()
		{
			base.Awake();
			canvasGroup.alpha = 0.0f;
		}
		
		private void ShowFade(Action action)
		{
			if (hideCoroutine != null) {
				StopCoroutine(hideCoroutine);
				hideCoroutine = null;
			}
			
			canvasGroup.blocksRaycasts	= true;
			
			if (!gameObject.activeSelf) {
				canvasGroup.alpha = 0f;
				gameObject.SetActive(true);
			}
			
			if (showCoroutine == null) {
				showCoroutine = StartCoroutine(ShowCoroutine(action));
			}
		}
		
		private void HideFade(Action action = null)
		{
			// An inactive overlay is already faded out, so Hide returns without running its
			// action.
			if (!gameObject.activeSelf) {
				return;
			}
			
			if (showCoroutine != null) {
				StopCoroutine(showCoroutine);
				showCoroutine = null;
			}
			
			canvasGroup.alpha = 1f;
			canvasGroup.blocksRaycasts = false;
			
			if (hideCoroutine == null) {
				hideCoroutine = StartCoroutine(HideCoroutine(action));
			}
		}
		
		IEnumerator ShowCoroutine(Action action = null)
		{
			// At 3 per second, a full fade takes about a third of a second.
			while (canvasGroup.alpha < 1) {
				canvasGroup.alpha += 3f * Time.deltaTime;
				yield return null;
			}
			
			canvasGroup.alpha = 1f;
			showCoroutine = null;
			
			if (action != null) {
				action();
			}
		}
		
		IEnumerator HideCoroutine(Action action = null)
		{
			while (canvasGroup.alpha > 0) {
				canvasGroup.alpha -= 3f * Time.deltaTime;
				yield return null;
			}
			
			canvasGroup.alpha = 0f;
			gameObject.SetActive(false);
			hideCoroutine = null;
			
			if (action != null) {
				action();
			}
		}
		
		public static void Show(Action action = null)
		{
			Singleton<PanelFade>.Instance.ShowFade(action);
		}
		
		public static void Hide(Action action = null)
		{
			Singleton<PanelFade>.Instance.HideFade(action);
		}
	}
}
