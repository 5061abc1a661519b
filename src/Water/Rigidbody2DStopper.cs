using UnityEngine;
using UnityEngine.Events;

namespace Water
{
	[RequireComponent(typeof(Rigidbody2D))]
	public class Rigidbody2DStopper : MonoBehaviour 
	{
		Rigidbody2D rb;

		public bool destroyOnDisabled;
		public bool unSpawnOnDisabled;

		public UnityEvent onDisabled = new UnityEvent();

		void OnEnable()
		{
			rb = GetComponent<Rigidbody2D>();
			rb.simulated = true;
		}

		void OnDestroy()
		{
			onDisabled.RemoveAllListeners();
		}

		// Update is called once per frame
		void Update () 
		{
			if(rb == null) {
				return;
			}

			if(!enabled) {
				return;
			}

			// Objects that fall below y -9 stop simulating and fire onDisabled once, since the
			// component disables itself first.
			if(rb.position.y < -9f) {
				rb.simulated = false;
				
				if(destroyOnDisabled) {
					enabled = false;
					onDisabled.Invoke();
					// Destroy wins over unspawn when both flags are set.
					Destroy(gameObject);
				} else {
					enabled = false;
					onDisabled.Invoke();
					if(unSpawnOnDisabled) {
						Five.SceneSingleton<Five.Spawner>.Instance.UnSpawn(gameObject);
						// Enabled again while pooled, so OnEnable runs when it is spawned again.
						enabled = true;
					}
				}
			}
		}
	}
}
