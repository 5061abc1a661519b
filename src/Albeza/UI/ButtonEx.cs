/*
 * Button subclass that, after the normal click handling, plays the shared click sound and raises
 * AlbezaController's onButtonExClicked with its own transform.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Albeza.UI
{
    public sealed class ButtonEx : Button
    {
        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            Five.Singleton<AlbezaController>.Instance.PlayClickSound();
            Five.Singleton<AlbezaController>.Instance.onButtonExClicked.Invoke(transform);
        }
    }
}
