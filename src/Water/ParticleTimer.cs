/*
 * Returns this object to the Spawner pool once duration seconds have passed since it was last
 * enabled.
 */
using Five;
using UnityEngine;

namespace Water {
	public class ParticleTimer : MonoBehaviour 
	{
		float currentDuration;
		public float duration;

		void OnEnable () {
			currentDuration = duration;
		}

		void Update() {
			currentDuration -= Time.deltaTime;
			if(currentDuration <= 0f) {
				SceneSingleton<Spawner>.Instance.UnSpawn(gameObject);
			}
		}
	}
}
