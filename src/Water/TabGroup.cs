/*
 * Keeps one page of a tab set visible. OpenTab shows the matching page, hides the rest, colours
 * each tab active or inactive, stores the index and raises onTabChanged. Start opens the initial
 * tab and wires each tab button to open its own index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Water
{
	public sealed class TabGroup : MonoBehaviour
	{
	    [Serializable]
	    public struct TabbedPage
	    {
	        public Button tab;
	        public RectTransform page;
	    }
	 
	    [Serializable]
	    public class OnTabChangedEvent : UnityEngine.Events.UnityEvent<int>
	    {
	    }
	 
	    public Color activeColor;
	    public Color inactiveColor;
	 
	    public TabbedPage[] pages;
	    public int activeTab = 0;
	 
	    public OnTabChangedEvent onTabChanged;
	 
	    void Start () 
	    {
	        OpenTab (activeTab);
	 
	        for (int i = 0; i < pages.Length; i++)
	        {
	            // Copies the loop variable so each listener keeps its own index. A shared i would
	            // end at pages.Length.
	            int capturedIndex = i;
	            pages [i].tab.onClick.AddListener (() => OpenTab (capturedIndex));
	        }
	    }
	 
	    public void OpenTab (int index)
	    {
	        for (int p = 0; p < pages.Length; p++)
	        {
	            if (p == index)
	            {
	            	pages[p].tab.image.color = activeColor;
	                pages [p].page.gameObject.SetActive (true);
	            }
	            else
	            {
	            	pages[p].tab.image.color = inactiveColor;
	                pages[p].page.gameObject.SetActive (false);
	            }
	        }
	 
	        activeTab = index;
	        onTabChanged.Invoke (index);
	    }
	}

}
