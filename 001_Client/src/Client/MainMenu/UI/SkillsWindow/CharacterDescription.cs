/*
 * Fills the skills window's character panel. The constructor finds the five text labels once by
 * child name, and each Init overwrites all of them with the given name, description and stats.
 */
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.SkillsWindow
{
    /// <summary>
    /// The character's description in the skills window: name, description, health, armor, speed.
    /// </summary>
    class CharacterDescription
    {
        readonly ITextMeshProUGUIAdapter nameLabel;
        readonly ITextMeshProUGUIAdapter descriptionLabel;
        readonly ITextMeshProUGUIAdapter healthLabel;
        readonly ITextMeshProUGUIAdapter armorLabel;
        readonly ITextMeshProUGUIAdapter speedLabel;

        public CharacterDescription(Transform transform)
        {
            nameLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("NameText");
            descriptionLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("DescriptionText");
            healthLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("HealthText");
            armorLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("ArmorText");
            speedLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("SpeedText");
        }

        public void Init(string name, string description, int maxHealth, int startArmor, float moveSpeed)
        {
            nameLabel.Text = name;
            descriptionLabel.Text = description;
            // Health and armor are whole numbers printed as is.
            healthLabel.Text = maxHealth.ToString();
            armorLabel.Text = startArmor.ToString();
            // The format "0.#" keeps at most one decimal and drops a trailing zero, so 6.5 shows
            // "6.5" and 5.0 shows "5". The decimal separator follows the current culture.
            speedLabel.Text = moveSpeed.ToString("0.#");
        }
    }
}
