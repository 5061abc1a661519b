using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Water
{
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class TextMeshProLink : MonoBehaviour, IPointerClickHandler
	{
	    private TextMeshProUGUI text;

	    void Awake()
	    {
	        text = GetComponent<TextMeshProUGUI>();
	    }

	    public void OnPointerClick(PointerEventData eventData)
	    {
	        // Instead of eventData.position, we shall use Input.mousePosition because it can be way off on some devices!
	        int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, null);

	        if (linkIndex != -1)
	        {
	            // The link ID is opened as a URL, so link tags in this text must hold full
	            // addresses.
	            TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];
	            Application.OpenURL(linkInfo.GetLinkID());
	        }
	        Debug.LogError("------ OnPointerClick in TextMeshProLink script:");
	    }
	}

}
