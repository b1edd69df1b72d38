/*
 * Lists a shop category's goods from the lobby server and buys them. Fill removes the old rows and
 * requests the category's goods; the reply clones the hidden template row for each good. Update
 * enables a buy button only while the profile holds enough gold and silver. A good with no gold or
 * silver cost is bought through googlePurchaseManager. Any other good is bought through the lobby,
 * and a chest bought that way is then shown.
 */
using System.Collections.Generic;
using System.Linq;
using Client.Lobby;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    /// <summary>
    /// Магазин: золото (за реальные деньги), серебро и сундуки (за золото или серебро).
    /// </summary>
    internal class Shop : MenuView
    {
        private readonly MainMenuManager mainMenuManager;
        private readonly Transform content;
        private readonly Transform itemTemplate;
        private readonly ITextMeshProUGUIAdapter messageLabel;
        private readonly List<KeyValuePair<VirtualGood, Button>> items = new List<KeyValuePair<VirtualGood, Button>>();
        private string category;

        public Shop(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/Shop")
        {
            this.mainMenuManager = mainMenuManager;
            content = Transform.Find("Content");
            itemTemplate = Transform.Find("Content/Item");
            // The template stays hidden; only its clones are shown as rows.
            itemTemplate.gameObject.SetActive(false);
            messageLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("MessageText");
        }

        public void FillCategory(string category)
        {
            Fill(category, false);
        }

        public void FillVirtualCategory(string category)
        {
            Fill(category, true);
        }

        public void Update()
        {
            var profile = mainMenuManager.lobbyNetwork.LocalProfile;
            foreach (var item in items)
                item.Value.interactable = item.Key.costGold <= profile.gold && item.Key.costSilver <= profile.silver;
        }

        private void Fill(string category, bool chests)
        {
            this.category = category;
            messageLabel.Text = "";
            // Removes the old rows by destroying the object each buy button sits under, then
            // empties the list.
            foreach (var item in items)
                Object.Destroy(item.Value.transform.parent.gameObject);
            items.Clear();
            mainMenuManager.lobbyNetwork.GetVirtualGoods(category, goods =>
            {
                // Drops stale replies. After FillCategory("A") then FillCategory("B"), A's reply
                // sees category "B" and returns. Once rows exist, another reply for the current
                // category also returns, so goods are not added twice.
                if (this.category != category || items.Count > 0)
                    return;
                foreach (var good in goods)
                    AddItem(good, chests);
            });
        }

        private void AddItem(VirtualGood good, bool chest)
        {
            var item = Object.Instantiate(itemTemplate, content, false);
            item.name = good.code;
            item.gameObject.SetActive(true);
            item.FindChildComponent<ITextMeshProUGUIAdapter>("NameText").Text = LocalizationManager.GetLocalizedValue(good.name);
            item.FindChildComponent<ITextMeshProUGUIAdapter>("DescriptionText").Text = LocalizationManager.GetLocalizedValue(good.description);
            // The price prefers gold, then silver: costGold 0 and costSilver 50 shows "50", and
            // both zero shows the real-money label.
            item.FindChildComponent<ITextMeshProUGUIAdapter>("CostText").Text = good.costGold > 0 ? good.costGold.ToString() : good.costSilver > 0 ? good.costSilver.ToString() : LocalizationManager.GetLocalizedValue("shopRealPrice");
            var button = item.FindChildComponent<Button>("BuyButton");
            button.onClick.AddListener(() => Buy(good, chest));
            items.Add(new KeyValuePair<VirtualGood, Button>(good, button));
        }

        private void Buy(VirtualGood good, bool chest)
        {
            // Both costs at zero mark a real-money good, which is bought through
            // googlePurchaseManager instead of the lobby.
            if (good.costGold == 0 && good.costSilver == 0)
            {
                mainMenuManager.googlePurchaseManager.Purchase(good.code, response =>
                    messageLabel.Text = LocalizationManager.GetLocalizedValue(response.HasError ? "shopPurchaseFailed" : "shopPurchaseDone"));
                return;
            }
            mainMenuManager.lobbyNetwork.BuyVirtualGood(good.code, response =>
            {
                messageLabel.Text = LocalizationManager.GetLocalizedValue(response.HasError ? "shopPurchaseFailed" : "shopPurchaseDone");
                if (!response.HasError && chest)
                {
                    // Only a successful chest purchase shows the chest. Its name comes from the
                    // good's first content entry, which is null when content is empty. Its
                    // crackingTime is -1, and its reward is the one the server returned.
                    mainMenuManager.ShowBoughtChest(new ChestInfo
                    {
                        name = good.content.Select(c => c.name).FirstOrDefault(),
                        crackingTime = -1f,
                        reward = response.rewardInfo
                    });
                }
            });
        }
    }
}
