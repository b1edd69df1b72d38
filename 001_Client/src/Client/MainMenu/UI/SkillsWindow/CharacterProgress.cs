/*
 * Shows the cards collected toward unlocking a character as "x/y" text and a fill bar. It also
 * computes the gold price of the missing cards. The buy button raises OnBuyButtonClick with the
 * cost from the last Init, which is 0 before any Init.
 */
using Client.Lobby;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.SkillsWindow
{
    /// <summary>
    /// Unlocking a character: cards x/y and "BuyButton"; the gold cost is the missing cards, 0 opens it free.
    /// </summary>
    class CharacterProgress
    {
        readonly Transform transform;
        readonly ITextMeshProUGUIAdapter cardsLabel;
        readonly Image progressFill;
        readonly ITextMeshProUGUIAdapter costLabel;
        /// <summary>
        /// Cached by Init so the click handler sends the cost shown on the label.
        /// </summary>
        float cost;

        public event OpenCharacterAction OnBuyButtonClick;

        public CharacterProgress(Transform transform)
        {
            this.transform = transform;
            cardsLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("ProgressText");
            progressFill = transform.FindChildComponent<Image>("Progressbar/Image");
            costLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("BuyButton/Cost");
            transform.FindChildComponent<Button>("BuyButton").onClick.AddListener(() => OnBuyButtonClick?.Invoke(cost));
        }

        public void SetActive(bool value)
        {
            transform.gameObject.SetActive(value);
        }

        public void Init(CharacterInfo characterInfo)
        {
            cardsLabel.Text = characterInfo.cardsCount + "/" + characterInfo.needCards;
            // A needCards of 0 counts as full, which avoids a division by zero. Otherwise the
            // ratio is clamped, so extra cards never overfill the bar: 3 of 10 gives 0.3, and 12
            // of 10 gives 1.
            progressFill.fillAmount = characterInfo.needCards == 0 ? 1 : Mathf.Clamp01((float)characterInfo.cardsCount / characterInfo.needCards);
            // The cost is the missing cards times cardCost and is never negative: 3 of 10 at 5
            // each gives 35, and 12 of 10 gives 0.
            cost = Mathf.Max(0, characterInfo.needCards - characterInfo.cardsCount) * characterInfo.cardCost;
            costLabel.Text = cost.ToString();
        }
    }
}
