/*
 * Base UI behaviour for a flow's view. Initialize and OnCompleted are empty hooks for subclasses,
 * and the action handlers forward to GameController and AppController while counting taps in
 * SecurePrefs.
 */
using UnityEngine;

using Five;

namespace Water.Flows.Views {
    /// <summary>
    /// This view attached to the views object on prefab flow
    /// </summary>
    public class BaseFlowView : MonoBehaviour {
		public virtual void Initialize() {
		}

        /// <summary>
        /// This called from flow controller when OnCompleted
        /// </summary>
        public virtual void OnCompleted() {
        }

		#region Actions
        public virtual void Home() {
			GameController.Instance.Home();

            SecurePrefs.AddLong("tracker_home_push", 1);
        }

		public virtual void Retry() {
			GameController.Instance.Retry();
		}

		/// <summary>
		/// The push counter goes up on every tap, but the watch counter and the new gacha only
		/// happen inside the rewarded-ad callback.
		/// </summary>
		public virtual void Gacha() {
			SecurePrefs.AddLong("tracker_spinwheel_push", 1);
			
			AppController.Instance.ShowRewardedAd(delegate() {
				AppController.Instance.NewGacha();

				SecurePrefs.AddLong("tracker_spinwheel_watch", 1);
			}, "result");
		}

        public virtual void GachaBall() {
            SecurePrefs.AddLong("tracker_gacha_push", 1);
			
			AppController.Instance.ShowRewardedAd(delegate() {
				AppController.Instance.NewGachaBall();

				SecurePrefs.AddLong("tracker_gacha_watch", 1);
			}, "result_gacha_ball");
        }
		#endregion
    }
}
