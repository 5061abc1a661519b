/*
 * On a primary button press, casts a zero-length 2D ray at the pointer's world position. If the
 * ray hits this object's collider, it fires onRemoved and destroys the object.
 */
using Five;
using UnityEngine;
using UnityEngine.Events;

namespace Water
{
	public class RemoveOnTouch : MonoBehaviour 
	{
		public UnityEvent onRemoved = new UnityEvent();

		void OnDestroy()
		{
			onRemoved.RemoveAllListeners();
		}

		void Update () 
		{
			if(Input.GetMouseButtonDown(0)) {
				Vector2 position = Camera.main.ScreenToWorldPoint(Input.mousePosition).ToVector2();
				RaycastHit2D hit = Physics2D.Raycast(position, Vector2.zero);
				if (hit.collider != null && hit.collider.gameObject == gameObject) {
					onRemoved.Invoke();
					Destroy(gameObject);
				}
			}
		}
	}
}
