/*
 * Builds the cosmetics shop. Start instantiates one row from a prefab for every water, glass and
 * pencil in the Cosmetics catalog and initializes each row by id. It wires both the row's click
 * event and its timer-expiry event to ResetStates. ResetStates re-runs Init on every row, so the
 * locked, unlocked and equipped panels match whatever was just bought, equipped or expired. It
 * then asks MainController to refresh its objects. Back fades, unloads the Cosmetic scene and
 * refreshes MainController again.
 */
using Five;
using System.Collections.Generic;
using UnityEngine;

namespace Water
{
    public class CosmeticController : SceneSingleton<CosmeticController>
    {
        /// <summary>
        /// Locked means not owned. Unlocked means owned but not in use. Equipped means owned and
        /// currently in use. Each row shows exactly one matching panel.
        /// </summary>
        public enum State
        {
            Locked,
            Unlocked,
            Equipped
        }

        /// <summary>
        /// Every created row is kept here so ResetStates can re-initialize each one.
        /// </summary>
        private List<CosmeticWaterItem> waterItems;
        private List<CosmeticGlassItem> glassItems;
        private List<CosmeticPencilItem> pencilItems;

        public RectTransform panelWater;
        public GameObject waterPrefab;
        public RectTransform panelGlass;
        public GameObject glassPrefab;
        public RectTransform panelPencil;
        public GameObject pencilPrefab;

        private void Start()
        {
            PanelFade.Hide();

            this.waterItems = new List<CosmeticWaterItem>();
            this.glassItems = new List<CosmeticGlassItem>();
            this.pencilItems = new List<CosmeticPencilItem>();

            foreach (CosmeticWater water in Cosmetics.allWaters)
            {
                CosmeticWaterItem waterItem = GameObject.Instantiate(this.waterPrefab, this.panelWater).GetComponent<CosmeticWaterItem>();
                waterItem.Init(water.id);
                // The clone is activated explicitly, so it shows whatever the template's active
                // state is.
                waterItem.gameObject.SetActive(true);
                // Equipping one item changes the state of the previously equipped row too, so
                // every click refreshes all rows rather than just the clicked one.
                waterItem.onClick.AddListener(this.ResetStates);
                waterItem.onDurationEnded.AddListener(this.ResetStates);

                this.waterItems.Add(waterItem);
            }

            foreach (CosmeticGlass glass in Cosmetics.allGlasses)
            {
                CosmeticGlassItem glassItem = GameObject.Instantiate(this.glassPrefab, this.panelGlass).GetComponent<CosmeticGlassItem>();
                glassItem.Init(glass.id);
                glassItem.gameObject.SetActive(true);
                glassItem.onClick.AddListener(this.ResetStates);
                glassItem.onDurationEnded.AddListener(this.ResetStates);

                this.glassItems.Add(glassItem);
            }

            foreach (CosmeticPencil pencil in Cosmetics.allPencils)
            {
                CosmeticPencilItem pencilItem = GameObject.Instantiate(this.pencilPrefab, this.panelPencil).GetComponent<CosmeticPencilItem>();
                pencilItem.Init(pencil.id);
                pencilItem.gameObject.SetActive(true);
                pencilItem.onClick.AddListener(this.ResetStates);
                pencilItem.onDurationEnded.AddListener(this.ResetStates);

                this.pencilItems.Add(pencilItem);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Item rows load sprites with Resources.Load. Unloading unused assets after the scene
            // is destroyed lets those sprites be released.
            Resources.UnloadUnusedAssets();
        }

        public void ResetStates()
        {
            for (int i = 0; i < this.waterItems.Count; i++)
            {
                // Init re-reads ownership and use from Cosmetics. It also re-checks any
                // limited-unlock duration, restarting that row's countdown from now.
                this.waterItems[i].Init(this.waterItems[i].id);
            }

            for (int i = 0; i < this.glassItems.Count; i++)
            {
                this.glassItems[i].Init(this.glassItems[i].id);
            }

            for (int i = 0; i < this.pencilItems.Count; i++)
            {
                this.pencilItems[i].Init(this.pencilItems[i].id);
            }

            MainController.Instance.UpdateObjects();
        }

        public void Back()
        {
            PanelFade.Show(() =>
            {
                // The panel is hidden again inside the callback, so the main scene is visible once
                // the Cosmetic scene is unloaded.
                PanelFade.Hide();

                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("Cosmetic");

                MainController.Instance.UpdateObjects();
            });
        }
    }
}
