/*
 * Shows a detail popup for one skill and turns its item data into readable text for the current
 * and the next level. The constructor finds every widget under the prefab's "Window" node and
 * wires the buttons. SetSkillAndGoods stores the skill and fills in its level, the upgrade cost
 * and card progress, and the equip button state. It then builds two text blocks from the item
 * settings entries for the skill's itemId and nextLevelItemId: current values, and signed
 * differences to the next level, written in the same order. The equip and upgrade buttons only
 * pass the stored skill to callbacks set by the owner. UpdateSkills plays the level-up animation
 * and redraws the skill from the most recent SetSkillAndGoods call.
 */
#pragma warning disable CS0612

using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Client.UI;
using Client.Network;
using Client.Network.Lobby.Skills;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.Game.Attributes;
using Client.MonoBehaviours;

namespace Client.MainMenu.UI
{
	/// <summary>
	/// Popup view built on MenuView from the skill description prefab; one instance is reused for
	/// whichever skill was last passed to SetSkillAndGoods.
	/// </summary>
	class SkillsDescriptionWindow : MenuView
	{
		private CanvasGroup canvasGroup;
		/// <summary>
		/// Set by the owner. Invoked with the stored skill when the equip button is clicked, and
		/// skipped if null. This view never changes equip state itself.
		/// </summary>
		public Action<Skill> onSkillEquipRequest;
		/// <summary>
		/// Set by the owner. Invoked with the stored skill when the upgrade button is clicked; the
		/// owner is expected to call UpdateSkills afterwards so the view redraws.
		/// </summary>
		public Action<Skill> onSkillUpgradeRequest;

		private ITextMeshProUGUIAdapter titleText;
		private ITextMeshProUGUIAdapter typeText;
		private ITextMeshProUGUIAdapter descText;
		private ITextMeshProUGUIAdapter cardsText;
		private ITextMeshProUGUIAdapter silverText;
		private ITextMeshProUGUIAdapter lvlText;
		private Image progressImage;
		private RectTransform progressImageTransform;
		/// <summary>
		/// Full width and height of the progress bar as laid out in the prefab, captured once so
		/// every resize scales from the original size.
		/// </summary>
		private Vector2 progressImageSize;
		private Text equipText;
		private SkillImage image;
		private Button equipButton;
		private Button upgradeButton;
		private Button closeButton;
		private Animation lvlUpAnimation;
		private ITextMeshProUGUIAdapter lvlUpAnimText;
		/// <summary>
		/// Clip played on the Window node's Animation component when UpdateSkills runs.
		/// </summary>
		private const string lvlUpAnimName = "LevelUpSkill";

		private ITextMeshProUGUIAdapter effectText;
		private ITextMeshProUGUIAdapter nextLvlEffectText;

		/// <summary>
		/// Skill last shown; null until the first SetSkillAndGoods call, which UpdateSkills checks
		/// before doing anything.
		/// </summary>
		private Skill skill;

		public SkillsDescriptionWindow(Transform parent) : base(parent, ResourcesInfo.skillDescriptionViewPrefab)
		{
			// Each child path below must exist in the prefab. FindChildComponent results are used
			// without null checks, so a renamed node fails here or on first use.
			canvasGroup = Transform.GetComponent<CanvasGroup>();
			titleText = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/AbilityName");
			typeText = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/AbilityType");
			descText = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/AbilityDescription");
			cardsText = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/AbilityCost/Text");
			silverText = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/UpgradeButton/Cost");

			image = Transform.FindChildComponent<SkillImage>("Window/AbilityImage");
			equipButton = Transform.FindChildComponent<Button>("Window/Equip");
			equipText = Transform.FindChildComponent<Text>("Window/Equip/Text");

			upgradeButton = Transform.FindChildComponent<Button>("Window/UpgradeButton");
			closeButton = Transform.FindChildComponent<Button>("Window/CloseButton");

			lvlText = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/AbilityLvl");
			lvlUpAnimText = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/AbilityLvlAnim");
			effectText = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/EffectsText");
			nextLvlEffectText = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Window/NextLvlEffectsText");
			// The level-up Animation sits on the Window node itself, not on the label it animates.
			lvlUpAnimation = Transform.FindChildComponent<Animation>("Window");

			progressImage = Transform.FindChildComponent<Image>("Window/AbilityCost/Foreground");
			progressImageTransform = Transform.FindChildComponent<RectTransform>("Window/AbilityCost/Foreground");
			// Reading sizeDelta here, before any skill is shown, keeps the unscaled width. If the
			// width were read later it would compound earlier shrinking.
			progressImageSize = progressImageTransform.sizeDelta;

			equipButton.onClick.AddListener(EquipSkill);
			upgradeButton.onClick.AddListener(UpgradeSkill);
			closeButton.onClick.AddListener(Hide);
			// The TouchSwallower on the root also closes the popup when clicked, in addition to
			// the close button.
			Transform.GetComponent<TouchSwallower>().onClick = Hide;

			// Clip names the MenuView base plays when showing and hiding this view.
			ShowAnimName = "ShowMenuAlpha";
			HideAnimName = "HideMenuAlpha";
		}

		/// <summary>
		/// Fills every widget for the given skill using the player's profile for card counts,
		/// silver and free equip slots. It overwrites all text each call, so it can be called again
		/// for the same or a different skill.
		/// </summary>
		public void SetSkillAndGoods(Skill skill, Profile localProfile)
		{
			// Stored so the button handlers and UpdateSkills act on this skill later.
			this.skill = skill;

			//set level
			lvlText.Text = "lvl " + skill.level;

			// Maximum level is reached once the level exceeds the number of upgrade steps. With 5
			// entries, level 5 still shows upgrade costs and level 6 shows "Maximum".
			if (SkillSystem.skillUpgradeInfo.Count < skill.level)
			{
				// maximum lvl
				cardsText.Text = "Maximum";
				silverText.Text = "N/A";
				// At maximum level the upgrade button is hidden and the bar is collapsed to zero
				// width, keeping its original height.
				upgradeButton.gameObject.SetActive(false);
				Vector2 newSize = progressImageSize;
				newSize.x = 0;
				progressImageTransform.sizeDelta = newSize;
			}
			else if (skill.level == 0)
			{
				// A level 0 skill shows no costs and no upgrade button, the same layout as the
				// maximum-level branch.
				cardsText.Text = "N/A";
				silverText.Text = "N/A";
				upgradeButton.gameObject.SetActive(false);
				Vector2 newSize = progressImageSize;
				newSize.x = 0;
				progressImageTransform.sizeDelta = newSize;
			}
			else
			{
				int cardsCount = localProfile.skillsInventory.GetCardsCount(skill);

				int silverCount;
				int cardsToUpgrade;
				// Outputs the silver cost and the cards needed for the next level. canUpgrade
				// decides only whether the shown button can be clicked.
				bool canUpgrade = localProfile.skillsInventory.GetCanUpgrade(skill, (int)localProfile.silver, out silverCount, out cardsToUpgrade);

				silverText.Text = silverCount.ToString();
				// Shown as owned over required, for example "3 / 10".
				cardsText.Text = cardsCount + " / " + cardsToUpgrade.ToString();

				upgradeButton.gameObject.SetActive(true);
				upgradeButton.interactable = canUpgrade;

				Vector2 newSize = progressImageSize;
				// The float cast avoids integer division, where 3 / 10 would be 0. With a 200 wide
				// bar, 3 of 10 cards gives 0.3 and a width of 60; owning more cards than needed is
				// clamped to the full 200.
				newSize.x *= Mathf.Clamp01((float)cardsCount / cardsToUpgrade);
				progressImageTransform.sizeDelta = newSize;
			}

			//set views
			titleText.Text = LocalizationManager.GetLocalizedValue("skillName" + skill.Name);
			typeText.Text = skill.type.ToString();
			descText.Text = LocalizationManager.GetLocalizedValue("skillDescFull" + skill.Name);
			image.SetSkill(skill, false);
			// Disabled first so that only the branches below that allow equipping need to enable
			// it.
			equipButton.interactable = false;

			if (skill.isEquipped)
			{
				// An equipped skill can always be clicked, and its button is labelled as unequip.
				equipButton.interactable = true;
				equipText.text = LocalizationManager.GetLocalizedValue("skillUnequipButton");
			}
			else
			{
				if (skill.level == 0)
				{
					// A level 0 skill keeps the equip label, but the button stays disabled from
					// the reset above.
					equipText.text = LocalizationManager.GetLocalizedValue("skillEquipButton");
				}
				else
				{
					// Equipping needs at least one null slot in the profile's skill set; with
					// every slot filled the button is disabled and shows the occupied label.
					bool isEmptySlot = localProfile.skillSet.skills.Any(p => p == null);
					equipButton.interactable = isEmptySlot;
					if (!equipButton.interactable)
					{
						equipText.text = LocalizationManager.GetLocalizedValue("skillOccupiedButton");
					}
					else
					{
						equipText.text = LocalizationManager.GetLocalizedValue("skillEquipButton");
					}
				}
			}

			Client.MonoBehaviours.Settings settings = Client.MonoBehaviours.Settings.Instance;
			// Item data for this level and the next are looked up by id in the shared settings. A
			// negative nextLevelItemId means there is no next level, so nextLevel is null and
			// every delta line below is skipped.
			ItemData currentLevel = settings.itemSettings.Items[skill.itemId].data;
			ItemData nextLevel = skill.nextLevelItemId >= 0 ? settings.itemSettings.Items[skill.nextLevelItemId].data : null;
			var currStr = new StringBuilder();
			var nextStr = new StringBuilder();
			// The next-level block opens with a header line giving the target level, for example
			// level 3 produces "... 4".
			nextStr.AppendFormat("{0} {1}\n", LocalizationManager.GetLocalizedValue("atLevel"), skill.level + 1);

			// Custom format with positive, negative and zero sections, so a difference always
			// shows its sign and one or two decimals: 1.5 gives "+1.5", -0.25 gives "-0.25", 2
			// gives "+2.0".
			string pattern = "+0.0#;-0.0#;";

			// Buffs
			switch (currentLevel.buff)
			{
				case BuffType.Bleed:
					currStr.AppendFormat("{0}: {1}\n", LocalizationManager.GetLocalizedValue(currentLevel.buff.ToString()), currentLevel.buffAmount);
					// Duration is period times ticks, so a period of 0.5 with 6 ticks shows 3 sec.
					// The same product is used for every buff duration and its delta.
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("duration"), currentLevel.buffPeriod * currentLevel.buffTicks, LocalizationManager.GetLocalizedValue("sec"));

					if (nextLevel != null)
					{
						nextStr.AppendFormat("{0}\n", (nextLevel.buffAmount - currentLevel.buffAmount).ToString(pattern));
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffPeriod * nextLevel.buffTicks) - (currentLevel.buffPeriod * currentLevel.buffTicks)).ToString(pattern));
					}
					break;
				case BuffType.Slow:
					// Slow stores a fraction, so 0.3 is shown as 30%. The next-level delta is
					// scaled by 100 the same way.
					currStr.AppendFormat("{0}: {1}%\n", LocalizationManager.GetLocalizedValue(currentLevel.buff.ToString()), currentLevel.buffAmount * 100);
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("duration"), currentLevel.buffPeriod * currentLevel.buffTicks, LocalizationManager.GetLocalizedValue("sec"));

					if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", ((nextLevel.buffAmount - currentLevel.buffAmount) * 100).ToString(pattern));
							nextStr.AppendFormat("{0}\n", ((nextLevel.buffPeriod * nextLevel.buffTicks) - (currentLevel.buffPeriod * currentLevel.buffTicks)).ToString(pattern));
						}
					break;
				// Stun and Invisibility show only their total duration, under the buff's own
				// localized name.
				case BuffType.Stun:
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue(currentLevel.buff.ToString()), currentLevel.buffPeriod * currentLevel.buffTicks, LocalizationManager.GetLocalizedValue("sec"));

					if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", ((nextLevel.buffPeriod * nextLevel.buffTicks) - (currentLevel.buffPeriod * currentLevel.buffTicks)).ToString(pattern));
						}
					break;
				case BuffType.Shield:
					currStr.AppendFormat("{0}: {1}\n", LocalizationManager.GetLocalizedValue(currentLevel.buff.ToString()), currentLevel.buffAmount);
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("duration"), currentLevel.buffPeriod * currentLevel.buffTicks, LocalizationManager.GetLocalizedValue("sec"));

					if (nextLevel != null)
					{
						nextStr.AppendFormat("{0}\n", (nextLevel.buffAmount - currentLevel.buffAmount).ToString(pattern));
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffPeriod * nextLevel.buffTicks) - (currentLevel.buffPeriod * currentLevel.buffTicks)).ToString(pattern));
					}
					break;
				case BuffType.Invisibility:
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue(currentLevel.buff.ToString()), currentLevel.buffPeriod * currentLevel.buffTicks, LocalizationManager.GetLocalizedValue("sec"));

					if (nextLevel != null)
					{
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffPeriod * nextLevel.buffTicks) - (currentLevel.buffPeriod * currentLevel.buffTicks)).ToString(pattern));
					}
					break;
				case BuffType.Berserk:
					// Berserk labels its amount as damage, scaled to a percent with a forced plus
					// sign.
					currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("damage"), currentLevel.buffAmount * 100);
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("duration"), currentLevel.buffPeriod * currentLevel.buffTicks, LocalizationManager.GetLocalizedValue("sec"));

					if (nextLevel != null)
					{
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffAmount - currentLevel.buffAmount) * 100).ToString(pattern));
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffPeriod * nextLevel.buffTicks) - (currentLevel.buffPeriod * currentLevel.buffTicks)).ToString(pattern));
					}
					break;
				case BuffType.Speed:
					currStr.AppendFormat("{0}: +{1}\n", LocalizationManager.GetLocalizedValue(currentLevel.buff.ToString()), currentLevel.buffAmount);
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("duration"), currentLevel.buffPeriod * currentLevel.buffTicks, LocalizationManager.GetLocalizedValue("sec"));

					if (nextLevel != null)
					{
						nextStr.AppendFormat("{0}\n", (nextLevel.buffAmount - currentLevel.buffAmount).ToString(pattern));
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffPeriod * nextLevel.buffTicks) - (currentLevel.buffPeriod * currentLevel.buffTicks)).ToString(pattern));
					}
					break;
				case BuffType.Bloodthirst:
					currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("damage"), currentLevel.buffAmount * 100);
					// One amount feeds two lines: an amount of 0.2 shows +20% damage and +10%
					// protection. The deltas use the same 100 and 50 factors.
					currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("protection"), currentLevel.buffAmount * 50);
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("duration"), currentLevel.buffPeriod * currentLevel.buffTicks, LocalizationManager.GetLocalizedValue("sec"));

					if (nextLevel != null)
					{
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffAmount - currentLevel.buffAmount) * 100).ToString(pattern));
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffAmount - currentLevel.buffAmount) * 50).ToString(pattern));
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffPeriod * nextLevel.buffTicks) - (currentLevel.buffPeriod * currentLevel.buffTicks)).ToString(pattern));
					}
					break;
				case BuffType.Drone:
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("duration"), currentLevel.buffPeriod * currentLevel.buffTicks, LocalizationManager.GetLocalizedValue("sec"));
					// Drone damage is taken from element index 2 of baseAttributeValues, so that
					// array must have at least three entries in both levels.
					currStr.AppendFormat("{0}: {1}\n", LocalizationManager.GetLocalizedValue("damage"), currentLevel.baseAttributeValues[2].value);

					if (nextLevel != null)
					{
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffPeriod * nextLevel.buffTicks) - (currentLevel.buffPeriod * currentLevel.buffTicks)).ToString(pattern));
						nextStr.AppendFormat("{0}\n", ((nextLevel.baseAttributeValues[2].value) - (currentLevel.baseAttributeValues[2].value)).ToString(pattern));
					}
					break;
				case BuffType.DefenceMode:
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("duration"), currentLevel.buffPeriod * currentLevel.buffTicks, LocalizationManager.GetLocalizedValue("sec"));
					// DefenceMode shows the same buffAmount twice, as a shield percent and as a
					// speed reduction, and the two delta lines repeat the same difference.
					currStr.AppendFormat("{0}: {1}%\n", LocalizationManager.GetLocalizedValue("Shield"), currentLevel.buffAmount * 100);
					currStr.AppendFormat("{0}: -{1}%\n", LocalizationManager.GetLocalizedValue("Speed"), currentLevel.buffAmount * 100);

					if (nextLevel != null)
					{
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffPeriod * nextLevel.buffTicks) - (currentLevel.buffPeriod * currentLevel.buffTicks)).ToString(pattern));
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffAmount - currentLevel.buffAmount) * 100).ToString(pattern));
						nextStr.AppendFormat("{0}\n", ((nextLevel.buffAmount - currentLevel.buffAmount) * 100).ToString(pattern));
					}
					break;
			}

			// Attributes
			for (int i = 0; i < currentLevel.absoluteModifiers.Length; i++)
			{
				// Absolute modifiers are shown as flat values. The delta reads the next level's
				// modifier at the same index i, so both levels' arrays are paired by position and
				// the next level needs at least as many entries.
				switch (currentLevel.absoluteModifiers[i].attributeType)
				{
					case AttributeType.CameraHeightOffset:
						currStr.AppendFormat("{0}: +{1}\n", LocalizationManager.GetLocalizedValue("visionRange"), currentLevel.absoluteModifiers[i].value);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.absoluteModifiers[i].value - currentLevel.absoluteModifiers[i].value).ToString(pattern));
						}
						break;
					case AttributeType.MaxHealth:
						currStr.AppendFormat("{0}: +{1}\n", LocalizationManager.GetLocalizedValue("maxHealth"), currentLevel.absoluteModifiers[i].value);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.absoluteModifiers[i].value - currentLevel.absoluteModifiers[i].value).ToString(pattern));
						}
						break;
					case AttributeType.PlayerVelocity:
						currStr.AppendFormat("{0}: +{1}\n", LocalizationManager.GetLocalizedValue("movementSpeed"), currentLevel.absoluteModifiers[i].value);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.absoluteModifiers[i].value - currentLevel.absoluteModifiers[i].value).ToString(pattern));
						}
						break;
					case AttributeType.Regeneration:
						currStr.AppendFormat("{0}: {1}\n", LocalizationManager.GetLocalizedValue("regeneration"), currentLevel.absoluteModifiers[i].value);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.absoluteModifiers[i].value - currentLevel.absoluteModifiers[i].value).ToString(pattern));
						}
						break;
					case AttributeType.ArmorPiercing:
						// Armor piercing is shown with a percent sign, but its value is printed
						// without scaling.
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("armorPiercing"), currentLevel.absoluteModifiers[i].value);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.absoluteModifiers[i].value - currentLevel.absoluteModifiers[i].value).ToString(pattern));
						}
						break;
					case AttributeType.WeaponBulletDamage:
						currStr.AppendFormat("{0}: +{1}\n", LocalizationManager.GetLocalizedValue("damage"), currentLevel.absoluteModifiers[i].value);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.absoluteModifiers[i].value - currentLevel.absoluteModifiers[i].value).ToString(pattern));
						}
						break;
				}
			}
			for (int i = 0; i < currentLevel.relativeModifiers.Length; i++)
			{
				// Relative modifiers are shown with a percent sign and printed as stored, without
				// scaling. As with the absolute list, deltas pair entries by index.
				switch (currentLevel.relativeModifiers[i].attributeType)
				{
					case AttributeType.WeaponReloadDuration:
						currStr.AppendFormat("{0}: {1}%\n", LocalizationManager.GetLocalizedValue("reloadDuration"), currentLevel.relativeModifiers[i].value);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.relativeModifiers[i].value - currentLevel.relativeModifiers[i].value).ToString(pattern));
						}
						break;
					case AttributeType.MaxHealth:
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("maxHealth"), currentLevel.relativeModifiers[i].value);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.relativeModifiers[i].value - currentLevel.relativeModifiers[i].value).ToString(pattern));
						}
						break;
					case AttributeType.PlayerVelocity:
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("movementSpeed"), currentLevel.relativeModifiers[i].value);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.relativeModifiers[i].value - currentLevel.relativeModifiers[i].value).ToString(pattern));
						}
						break;
					case AttributeType.Regeneration:
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("regeneration"), currentLevel.relativeModifiers[i].value);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.relativeModifiers[i].value - currentLevel.relativeModifiers[i].value).ToString(pattern));
						}
						break;
					case AttributeType.WeaponBulletDamage:
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("damage"), currentLevel.relativeModifiers[i].value);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.relativeModifiers[i].value - currentLevel.relativeModifiers[i].value).ToString(pattern));
						}
						break;
				}
			}

			// Consumables and drones are cast to ConsumableItemData. The cast throws if the data
			// has another type, and a null nextLevel casts to null, so nData is null when there is
			// no next level.
			if (currentLevel.slot == SlotType.Drone || currentLevel.slot == SlotType.Consumables)
			{
				ConsumableItemData cData = (ConsumableItemData)currentLevel;
				ConsumableItemData nData = (ConsumableItemData)nextLevel;

				// Effect-specific lines. Healing and Damage print only when EffectHealth is
				// positive, while Mine prints it unconditionally.
				switch (cData.effect)
				{
					case ConsumableEffect.Healing:
						if (cData.EffectHealth > 0)
						{
							currStr.AppendFormat("{0}: +{1}\n", LocalizationManager.GetLocalizedValue("health"), cData.EffectHealth);
							if (nData != null)
							{
								nextStr.AppendFormat("{0}\n", (nData.EffectHealth - cData.EffectHealth).ToString(pattern));
							}
						}
						break;
					case ConsumableEffect.Damage:
						if (cData.EffectHealth > 0)
						{
							currStr.AppendFormat("{0}: {1}\n", LocalizationManager.GetLocalizedValue("damage"), cData.EffectHealth);
							if (nData != null)
							{
								nextStr.AppendFormat("{0}\n", (nData.EffectHealth - cData.EffectHealth).ToString(pattern));
							}
						}
						break;
					case ConsumableEffect.Mine:
						currStr.AppendFormat("{0}: {1}\n", LocalizationManager.GetLocalizedValue("damage"), cData.EffectHealth);
						if (nData != null)
						{
							nextStr.AppendFormat("{0}\n", (nData.EffectHealth - cData.EffectHealth).ToString(pattern));
						}
						break;
					case ConsumableEffect.Turret:
					case ConsumableEffect.Gush:
						// Turret and Gush scan every base attribute and print damage, fire rate
						// and range in array order; other attribute types are skipped. Deltas
						// again pair by index.
						for (int i = 0; i < cData.baseAttributeValues.Length; ++i)
						{
							if (cData.baseAttributeValues[i].attributeType == AttributeType.WeaponBulletDamage)
							{
								currStr.AppendFormat("{0}: {1}\n", LocalizationManager.GetLocalizedValue("damage"), cData.baseAttributeValues[i].value);
								if (nData != null)
								{
									nextStr.AppendFormat("{0}\n", (nData.baseAttributeValues[i].value - cData.baseAttributeValues[i].value).ToString(pattern));
								}
							}
							else if (cData.baseAttributeValues[i].attributeType == AttributeType.WeaponFireRate)
							{
								currStr.AppendFormat("{0}: {1}\n", LocalizationManager.GetLocalizedValue("firerate"), cData.baseAttributeValues[i].value);
								if (nData != null)
								{
									nextStr.AppendFormat("{0}\n", (nData.baseAttributeValues[i].value - cData.baseAttributeValues[i].value).ToString(pattern));
								}
							}
							else if (cData.baseAttributeValues[i].attributeType == AttributeType.WeaponRange)
							{
								currStr.AppendFormat("{0}: {1}\n", LocalizationManager.GetLocalizedValue("range"), cData.baseAttributeValues[i].value);
								if (nData != null)
								{
									nextStr.AppendFormat("{0}\n", (nData.baseAttributeValues[i].value - cData.baseAttributeValues[i].value).ToString(pattern));
								}
							}
						}
						// Only turrets also show their assemble time after the attribute lines.
						if (cData.effect == ConsumableEffect.Turret)
						{
							currStr.AppendFormat("{0}: {1}\n", LocalizationManager.GetLocalizedValue("assembleTime"), cData.Time);
							if (nData != null)
							{
								nextStr.AppendFormat("{0}\n", (nData.Time - cData.Time).ToString(pattern));
							}
						}
						break;
				}

				// Reach lines depend on the target kind. Self shows the effect radius only when it
				// is positive; Beam and PointBall show reach distance except for mines, turrets
				// and scanning.
				switch (cData.target)
				{
					case ConsumableTarget.Self:
						if (cData.EffectRadius > 0)
						{
							currStr.AppendFormat("{0}: {1}\n", LocalizationManager.GetLocalizedValue("range"), cData.EffectRadius);
							if (nData != null)
							{
								nextStr.AppendFormat("{0}\n", (nData.EffectRadius - cData.EffectRadius).ToString(pattern));
							}
						}
						break;
					case ConsumableTarget.Beam:
					case ConsumableTarget.PointBall:
						if (cData.effect != ConsumableEffect.Mine && cData.effect != ConsumableEffect.Turret && cData.effect != ConsumableEffect.Scanning)
						{
							currStr.AppendFormat("{0}: {1}\n", LocalizationManager.GetLocalizedValue("range"), cData.ReachDistance);
							if (nData != null)
							{
								nextStr.AppendFormat("{0}\n", (nData.ReachDistance - cData.ReachDistance).ToString(pattern));
							}
						}
						break;
				}

				// Duration is listed only when positive, but cooldown is always listed for
				// consumables.
				if (cData.EffectDuration > 0)
				{
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("duration"), cData.EffectDuration, LocalizationManager.GetLocalizedValue("sec"));
					if (nData != null)
					{
						nextStr.AppendFormat("{0}\n", (nData.EffectDuration - cData.EffectDuration).ToString(pattern));
					}
				}

				currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("cooldown"), cData.Cooldown, LocalizationManager.GetLocalizedValue("sec"));
				if (nData != null)
				{
					nextStr.AppendFormat("{0}\n", (nData.Cooldown - cData.Cooldown).ToString(pattern));
				}
			}
			else if (currentLevel is ItemModifier)
			{
				// Modifier items list range, damage, durability and crit chance only when
				// positive, and cooldown only when negative. A negative cooldown is shown as a
				// reduction, for example "-2 sec".
				ItemModifier cData = (ItemModifier)currentLevel;
				ItemModifier nData = (ItemModifier)nextLevel;

				if (cData.range > 0)
				{
					currStr.AppendFormat("{0}: +{1}\n", LocalizationManager.GetLocalizedValue("range"), cData.range);
					if (nData != null)
					{
						nextStr.AppendFormat("{0}\n", (nData.range - cData.range).ToString(pattern));
					}
				}

				// A flat damage bonus takes priority, and the relative multiplier is shown only
				// when flat damage is not positive.
				if (cData.damage > 0)
				{
					currStr.AppendFormat("{0}: +{1}\n", LocalizationManager.GetLocalizedValue("damage"), cData.damage);
					if (nData != null)
					{
						nextStr.AppendFormat("{0}\n", (nData.damage - cData.damage).ToString(pattern));
					}
				}
				else if (cData.relativeDamage > 1f)
				{
					// The multiplier becomes a bonus percent: 1.25 gives 125 - 100 = 25, shown as
					// +25%. Going to 1.4 gives a delta of (1.4 - 1.25) * 100, shown as "+15.0".
					currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("damage"), Mathf.RoundToInt(cData.relativeDamage * 100 - 100));
					if (nData != null)
					{
						nextStr.AppendFormat("{0}\n", ((nData.relativeDamage - cData.relativeDamage) * 100).ToString(pattern));
					}
				}

				if (cData.buffTime > 0)
				{
					currStr.AppendFormat("{0}: +{1}\n", LocalizationManager.GetLocalizedValue("durability"), cData.buffTime);
					if (nData != null)
					{
						nextStr.AppendFormat("{0}\n", (nData.buffTime - cData.buffTime).ToString(pattern));
					}
				}

				if (cData.critChance > 0)
				{
					// Crit chance is a fraction scaled to a percent, so 0.05 shows +5%.
					currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("critChance"), cData.critChance * 100);
					if (nData != null)
					{
						nextStr.AppendFormat("{0}\n", ((nData.critChance - cData.critChance) * 100).ToString(pattern));
					}
				}

				if (cData.cooldown < 0)
				{
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("cooldown"), cData.cooldown, LocalizationManager.GetLocalizedValue("sec"));
					if (nData != null)
					{
						nextStr.AppendFormat("{0}\n", (nData.cooldown - cData.cooldown).ToString(pattern));
					}
				}
			}
			else if (currentLevel is PassiveSkill)
			{
				// Passive skills add up to two groups: a line set chosen by localBuffType, then
				// one chosen by action, then a cooldown when positive. Types or actions without a
				// case add nothing.
				PassiveSkill cData = (PassiveSkill)currentLevel;
				PassiveSkill nData = (PassiveSkill)nextLevel;
				switch (cData.localBuffType)
				{
					case LocalBuffType.Withdraw:
						// The local buff cases read buff fields from the base item data and
						// compare against nextLevel directly, not against the cast nData.
						currStr.AppendFormat("{0}: +{1}\n", LocalizationManager.GetLocalizedValue("Speed"), currentLevel.buffAmount);
						currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("duration"), currentLevel.buffPeriod * currentLevel.buffTicks, LocalizationManager.GetLocalizedValue("sec"));
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.buffAmount - currentLevel.buffAmount).ToString(pattern));
							nextStr.AppendFormat("{0}\n", ((nextLevel.buffPeriod * nextLevel.buffTicks) - (currentLevel.buffPeriod * currentLevel.buffTicks)).ToString(pattern));
						}
						break;
					case LocalBuffType.Coward:
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("Speed"), currentLevel.buffAmount);
						currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("duration"), currentLevel.buffPeriod * currentLevel.buffTicks, LocalizationManager.GetLocalizedValue("sec"));
						if (nextLevel != null)
						{
							// Some percent deltas append a literal % after the signed number, for
							// example "+5.0%"; others show the number alone.
							nextStr.AppendFormat("{0}%\n", (nextLevel.buffAmount - currentLevel.buffAmount).ToString(pattern));
							nextStr.AppendFormat("{0}\n", ((nextLevel.buffPeriod * nextLevel.buffTicks) - (currentLevel.buffPeriod * currentLevel.buffTicks)).ToString(pattern));
						}
						break;
					case LocalBuffType.Ambush:
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("damage"), currentLevel.buffAmount);
						currStr.AppendFormat("{0}: {1}%\n", LocalizationManager.GetLocalizedValue("maxDamage"), currentLevel.buffMaxAmount);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.buffAmount - currentLevel.buffAmount).ToString(pattern));
							nextStr.AppendFormat("{0}\n", (nextLevel.buffMaxAmount - currentLevel.buffMaxAmount).ToString(pattern));
						}
						break;
					case LocalBuffType.Evolve:
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("damage"), currentLevel.buffAmount);
						if (nextLevel != null)
						{
							nextStr.AppendFormat("{0}\n", (nextLevel.buffAmount - currentLevel.buffAmount).ToString(pattern));
						}
						break;
				}
				switch (cData.action)
				{
					case PassiveSkill.Action.AddArmor:
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("addArmor"), cData.amount);
						if (nData != null)
						{
							nextStr.AppendFormat("{0}%\n", (nData.amount - cData.amount).ToString(pattern));
						}
						break;
					case PassiveSkill.Action.RestoreHealth:
						currStr.AppendFormat("{0}: +{1}\n", LocalizationManager.GetLocalizedValue("restoreHealth"), cData.amount);
						if (nData != null)
						{
							nextStr.AppendFormat("{0}\n", (nData.amount - cData.amount).ToString(pattern));
						}
						break;
					case PassiveSkill.Action.Regeneration:
						currStr.AppendFormat("{0}: {1}%\n", LocalizationManager.GetLocalizedValue("regeneration"), cData.amount);
						if (nData != null)
						{
							nextStr.AppendFormat("{0}%\n", (nData.amount - cData.amount).ToString(pattern));
						}
						break;
					case PassiveSkill.Action.Evolve:
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("damage"), cData.amount);
						// Evolve derives protection as 0.6 of the damage amount, so 10 shows +10%
						// damage and +6% protection. The delta is scaled the same way.
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("protection"), cData.amount * 0.6f);
						if (nData != null)
						{
							nextStr.AppendFormat("{0}\n", (nData.amount - cData.amount).ToString(pattern));
							nextStr.AppendFormat("{0}\n", ((nData.amount - cData.amount) * 0.6f).ToString(pattern));
						}
						break;
					case PassiveSkill.Action.IncreaseHealingEffect:
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("increasedHealingEffect"), cData.amount);
						if (nData != null)
						{
							nextStr.AppendFormat("{0}%\n", (nData.amount - cData.amount).ToString(pattern));
						}
						break;
					case PassiveSkill.Action.DeathMark:
						currStr.AppendFormat("{0}: +{1}%\n", LocalizationManager.GetLocalizedValue("damage"), cData.amount);
						if (nData != null)
						{
							nextStr.AppendFormat("{0}\n", (nData.amount - cData.amount).ToString(pattern));
						}
						break;
					case PassiveSkill.Action.ReturnDamage:
						currStr.AppendFormat("{0}: {1}%\n", LocalizationManager.GetLocalizedValue("damage"), cData.amount);
						if (nData != null)
						{
							nextStr.AppendFormat("{0}\n", (nData.amount - cData.amount).ToString(pattern));
						}
						break;
				}
				if (cData.Cooldown > 0f)
				{
					currStr.AppendFormat("{0}: {1} {2}\n", LocalizationManager.GetLocalizedValue("cooldown"), cData.Cooldown, LocalizationManager.GetLocalizedValue("sec"));
					if (nData != null)
					{
						nextStr.AppendFormat("{0}\n", (nData.Cooldown - cData.Cooldown).ToString(pattern));
					}
				}
			}

			// Both blocks are assigned whole at the end, so a call always replaces the previous
			// skill's text rather than appending to it.
			effectText.Text = currStr.ToString();

			// The next-level block is hidden when there is no next level. Its text is still set,
			// holding only the header line.
			nextLvlEffectText.GameObject.SetActive(skill.nextLevelItemId >= 0);
			nextLvlEffectText.Text = nextStr.ToString();
		}

		/// <summary>
		/// Redraws the stored skill after a change to the profile, such as an upgrade. It does
		/// nothing while the view is disabled or before any skill has been shown.
		/// </summary>
		public void UpdateSkills(Profile localProfile)
		{
			if (!enabled || skill == null)
			{
				return;
			}

			// Runs before the redraw so the animated label copies the level text written by the
			// previous SetSkillAndGoods call; the redraw then writes the current level.
			PlayUpgradeAnim();
			SetSkillAndGoods(skill, localProfile);
		}

		/// <summary>
		/// Button handler that forwards the stored skill to the equip callback; the callback
		/// decides what equipping means.
		/// </summary>
		public void EquipSkill()
		{
			if (onSkillEquipRequest != null)
			{
				onSkillEquipRequest(skill);
			}
		}

		/// <summary>
		/// Button handler that forwards the stored skill to the upgrade callback; it does not check
		/// canUpgrade, since the button's interactable state already does that.
		/// </summary>
		public void UpgradeSkill()
		{
			if (onSkillUpgradeRequest != null)
			{
				onSkillUpgradeRequest(skill);
			}
		}

		/// <summary>
		/// Copies the level label onto the animated text and plays the level-up clip; it reads
		/// lvlText as it stands, so calling it after a redraw would show the new level instead.
		/// </summary>
		void PlayUpgradeAnim()
		{
			lvlUpAnimText.Text = lvlText.Text;

			lvlUpAnimation.Play(lvlUpAnimName);
		}
	}
}
