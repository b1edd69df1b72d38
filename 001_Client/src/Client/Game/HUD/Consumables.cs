/*
 * Builds and drives the HUD's consumable, skill and roll buttons from one prefab, and loads an
 * icon sprite for each base consumable, passive or drone item at construction. Each button is a
 * Slot whose press, drag, hold and release callbacks report use through useConsumable and disposal
 * through dispose, sharing the canceled and disposed flags across one gesture. Update is meant to
 * run every frame: it redraws cooldown fill, countdown text and tints, and moves consumable slots
 * between raised and resting positions. To drop items no longer held, a caller bumps the counter
 * with UpdateVersion, restamps held items through SetConsumableAmount or SetPassiveConsumable,
 * then calls Clear, which empties slots left with an older stamp.
 */
using Client.MonoBehaviours;
using Client.Game.Items;
using Client.Network.Lobby.Skills;
using Client.UI;
using Client.UI.Concealers;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
	class Consumables
	{
		readonly Transform transform;
		Slot rollSlot;
		Slot[] consumableSlots;
		Slot[] skillSlots;
		Transform cancelArea;
		Transform disposeArea;
		IObjectConcealer concealer;
		/// <summary>
		/// Invoked with the item id when a consumable or drone slot is pressed while stocked and
		/// off cooldown.
		/// </summary>
		internal System.Action<int> useConsumable;
		/// <summary>
		/// Invoked with the item id on release, but only if the latest drag position was over the
		/// dispose area.
		/// </summary>
		internal System.Action<int> dispose;
		/// <summary>
		/// Accumulates during a gesture (drag over cancel or dispose, or a hold that shows a skill
		/// description) and is cleared only by an accepted press.
		/// </summary>
		internal bool canceled;
		/// <summary>
		/// Reflects only the latest drag position, so dragging back off the dispose area before
		/// release clears it; reset after every release.
		/// </summary>
		bool disposed;
		/// <summary>
		/// Indexed by item id and sized by the highest matching id; entries that are not base
		/// consumable, passive or drone items stay null.
		/// </summary>
		Sprite[] sprites;
		/// <summary>
		/// Current sync generation, compared with each Slot.version by Clear.
		/// </summary>
		int version;
		AvatarManager avatarManager;

		bool enabled = true;
		bool stunned;

		/// <summary>
		/// Handler of the most recent accepted press; nothing here resets it.
		/// </summary>
		public Handler CurrentHandler { get; private set; }

		class Slot
		{
			public GameObject root;
			public RectTransform rootTransform;
			public int itemId;
			public bool inUse;
			public Image icon;
			public Image iconTop;
			public Image outline;
			public Image circle;
			public Image circleGlow;
			public GameObject glow;
			public ITextMeshProUGUIAdapter text;
			/// <summary>
			/// Zero marks the slot empty: UpdateCooldown then disables its handler, and
			/// SetConsumableAmount may reuse it for another item.
			/// </summary>
			public int amount;
			public Image cooldownImage;
			public ITextMeshProUGUIAdapter cooldownText;
			public float cooldown; // max = Time.time + Cooldown
			public Image bevelImage;
			public Handler handler;
			public UnityStandardAssets.CrossPlatformInput.ButtonHandler buttonHandler;
			public Animation cooldownAnimation;
			public Color32 readyIconColor, cooldownIconColor;
			/// <summary>
			/// Generation of the last sync pass that confirmed this slot's item.
			/// </summary>
			public int version;
		}

		internal Consumables(HUDView hud)
		{
			avatarManager = hud.gameManager.AvatarManager;

			// Walks from the highest index down, so the first match sizes sprites just large
			// enough for every lower id.
			for(var i = Settings.Instance.itemSettings.Items.Length - 1; i >= 0; i--)
			{
				var item = Settings.Instance.itemSettings.Items[i];
				if (item.data.slot == SlotType.Consumables ||
					item.data.slot == SlotType.PassiveConsumables ||
					item.data.slot == SlotType.Drone)
				{
					if (item.baseItem == i)
					{
						if (sprites == null)
						{
							sprites = new Sprite[i + 1];
						}
						string path = item.data.name;
						// The sprite name is the item name up to its first underscore, e.g.
						// "Name_2" loads "Name"; names with no underscore, or one at position 0,
						// are used whole.
						int index = path.IndexOf('_');
						if (index > 0)
						{
							path = path.Substring(0, index);
						}
						sprites[i] = Resources.Load<Sprite>("Sprites/Items/Consumables/" + path);
					}
				}
			}

			var prefab = Resources.Load<Transform>("Prefabs/UI/HUD/Consumables");
			this.transform = Transform.Instantiate(prefab, hud.canvas.transform);

			var consumablesRoot = this.transform.Find("Consumables");
			this.consumableSlots = new Slot[consumablesRoot.childCount];
			for (var i = 0; i < consumableSlots.Length; i++)
			{
				var slotTransform = consumablesRoot.GetChild(i);
				consumableSlots[i] = CreateSlot(slotTransform, hud);
			}

			// The roll button keeps one charge so UpdateCooldown never treats it as empty; its
			// icon stays translucent, with alpha 178 when ready and 102 on cooldown.
			rollSlot = CreateSlot(this.transform.Find("RollButton"), hud);
			rollSlot.amount = 1;
			rollSlot.icon.enabled = true;
			rollSlot.readyIconColor = rollSlot.icon.color = new Color32(255, 255, 255, 178);
			rollSlot.cooldownIconColor = new Color32(255, 255, 255, 102);
			// sprites only has this entry if the roll item id is itself a base consumable, passive
			// or drone item.
			rollSlot.icon.sprite = sprites[hud.gameManager.ItemManager.RollItemId];
			rollSlot.circle.gameObject.SetActive(true);
			rollSlot.outline.gameObject.SetActive(true);
			rollSlot.text.Enabled = false;
			rollSlot.itemId = hud.gameManager.ItemManager.RollItemId;

			var skillsRoot = this.transform.Find("Skills");
			this.skillSlots = new Slot[skillsRoot.childCount];
			for (var i = 0; i < skillSlots.Length; i++)
			{
				var slotTransform = skillsRoot.GetChild(i);
				skillSlots[i] = CreateSlot(slotTransform, hud);
			}

			concealer = new AlphaScaleConcealer(this.transform.gameObject, true);
			concealer.SetUpdater(hud);

			cancelArea = this.transform.Find("Cancel");
			disposeArea = this.transform.Find("Dispose");
		}

		internal void SetRollButtonEnabled(bool value)
		{
			rollSlot.root.SetActive(value);
		}

		/// <summary>
		/// SkillCircle, Circle, Icon, Cooldown and Cooldown/Text are dereferenced without null
		/// checks, so every slot in the prefab needs them; the other children are optional.
		/// </summary>
		Slot CreateSlot(Transform slotTransform, HUDView hud)
		{
			var icon = slotTransform.Find("Icon")?.GetComponent<Image>();
			var iconTop = slotTransform.Find("IconTop")?.GetComponent<Image>();
			var circle = slotTransform.Find("SkillCircle").GetComponent<Image>();
			var circleGlow = slotTransform.Find("SkillCircle/CircleGlow")?.GetComponent<Image>();
			var glow = slotTransform.Find("Glow")?.gameObject;
			var outline = slotTransform.Find("Circle").GetComponent<Image>();
			var cooldownImage = slotTransform.Find("Cooldown")?.GetComponent<Image>();
			var cooldownText = slotTransform.Find("Cooldown/Text")?.GetComponent<ITextMeshProUGUIAdapter>();
			var bevelImage = slotTransform.Find("Bevel")?.GetComponent<Image>();
			var cooldownAnimation = slotTransform.GetComponent<Animation>();

			// Speed 0 freezes the reload clip so UpdateCooldown can scrub it through
			// normalizedTime instead of letting it play.
			if (cooldownAnimation != null && cooldownAnimation["SkillReloading"] != null)
			{
				cooldownAnimation["SkillReloading"].speed = 0;
			}

			cooldownImage.gameObject.SetActive(false);
			cooldownText.Enabled = false;

			if (cooldownImage)
			{
				cooldownImage.fillAmount = 0;
			}
			icon.color = new Color(1, 1, 1, 1);
			if (iconTop != null)
			{
				iconTop.color = new Color(1, 1, 1, 1);
			}

			var handler = slotTransform.GetComponent<Handler>();
			if (handler != null)
			{
				handler.maxDistance *= 3;
			}

			var slot = new Slot
			{
				root = slotTransform.gameObject,
				rootTransform = slotTransform.GetComponent<RectTransform>(),
				icon = icon,
				iconTop = iconTop,
				circle = circle,
				circleGlow = circleGlow,
				glow = glow,
				outline = outline,
				cooldownImage = cooldownImage,
				cooldownText = cooldownText,
				text = slotTransform.Find("Text") ?.GetComponent<ITextMeshProUGUIAdapter>(),
				cooldownAnimation = cooldownAnimation,
				bevelImage = bevelImage,
				handler = handler,
				buttonHandler = slotTransform.GetComponent<UnityStandardAssets.CrossPlatformInput.ButtonHandler>(),
			};
			// Returning false rejects the press for an empty or cooling slot, and slot types other
			// than consumable or drone are accepted without using anything. An accepted press
			// resets canceled, fades the pressed icon, restores every other consumable slot and
			// the roll slot to ready tints, and reports the item. It then shows the cancel area,
			// and the dispose area only for non-skill items.
			handler?.SetPressCallback(() =>
			{
				slot.inUse = true;
				var data = Settings.Instance.itemSettings.Items[slot.itemId].data;
				if (data.slot != SlotType.Consumables && data.slot != SlotType.Drone) return true;

				if (slot.amount == 0 || slot.cooldown > Time.time)
				{
					return false;
				}

				canceled = false;
				CurrentHandler = handler;
				hud.gameManager.inputManager.setInitialConsumableDistanceFlag = true;

				if (data is ConsumableItemData)
				{
					slot.icon.color = new Color(slot.icon.color.r, slot.icon.color.g, slot.icon.color.b, 0);
					if (slot.iconTop != null)
					{
						slot.iconTop.color = new Color(slot.iconTop.color.r,
							slot.iconTop.color.g, slot.iconTop.color.b, 0);
					}
					slot.circle.color = new Color(1, 1, 1, 0);
				}

				foreach (var s in this.consumableSlots)
				{
					if (slot == s) continue;
					s.icon.color = s.readyIconColor;
					if (s.iconTop != null)
					{
						s.iconTop.color = s.readyIconColor;
					}
					s.circle.color = new Color(1, 1, 1, 1);
				}

				if(slot != rollSlot)
				{
					rollSlot.icon.color = rollSlot.readyIconColor;
					rollSlot.circle.color = new Color(1, 1, 1, 1);
				}

				var consumableItemData = (ConsumableItemData)data;

				useConsumable.Invoke(slot.itemId);

				cancelArea.gameObject.SetActive(true);
				disposeArea.gameObject.SetActive(!consumableItemData.Skill);

				return true;
			});
			// Each area counts as hit inside a 50-unit square around its position: a touch 30
			// right and 40 below the cancel area hits, while one 60 away on either axis misses.
			handler?.SetDragCallback(position =>
			{
				slot.inUse = true;
				var dragDistance = (Vector2)cancelArea.position - position;
				canceled |= Mathf.Abs(dragDistance.x) < 50 && Mathf.Abs(dragDistance.y) < 50;
				if (disposeArea.gameObject.activeSelf)
				{
					dragDistance = (Vector2)disposeArea.position - position;
					disposed = Mathf.Abs(dragDistance.x) < 50 && Mathf.Abs(dragDistance.y) < 50;
					canceled |= disposed;
				}
			});
			// Hides the description and both areas and fires dispose only for a drag that ended on
			// the dispose area; canceled is left for the next accepted press to reset.
			handler?.SetReleaseCallback(() =>
			{
				slot.inUse = false;
				hud.description.Hide();
				cancelArea.gameObject.SetActive(false);
				disposeArea.gameObject.SetActive(false);
				if (disposed)
				{
					dispose.Invoke(slot.itemId);
				}
				disposed = false;
			});

			// Looks for the skill whose itemId matches this slot. If one is found, it hides both
			// areas, shows the localized name and full description under keys built from the
			// skill's Name, and sets canceled. Items with no matching skill only get inUse set.
			handler?.SetHoldCallback(() =>
			{
				slot.inUse = true;
				foreach (var skillPair in SkillSystem.skills)
				{
					if (skillPair.Value.itemId == slot.itemId)
					{
						cancelArea.gameObject.SetActive(false);
						disposeArea.gameObject.SetActive(false);
						var description = LocalizationManager.GetLocalizedValue("skillDescFull" + skillPair.Value.Name);
						var name = LocalizationManager.GetLocalizedValue("skillName" + skillPair.Value.Name);
						hud.description.Show(name, description);
						canceled = true;
						break;
					}
				}
			});

			return slot;
		}

		/// <summary>
		/// True when any consumable slot is empty or already holds this item; skill slots are not
		/// checked.
		/// </summary>
		public bool CanBeAdded(int itemId)
		{
			foreach (var s in consumableSlots)
			{
				if (s.amount == 0 || s.itemId == itemId)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Lights the first consumable slot holding this id; nothing in this class turns the glow
		/// off again.
		/// </summary>
		internal void ForceHighlight(int itemId)
		{
			foreach (var s in consumableSlots)
			{
				if (s.itemId == itemId)
				{
					s.glow.SetActive(true);
					break;
				}
			}
		}

		/// <summary>
		/// Stores an absolute end time of now plus base cooldown plus modifier on the first
		/// matching slot, searching the roll slot, then consumable slots, then skill slots. For
		/// example, a Cooldown of 8 with modifier -2 at time 100 gives 106. Passive skills search
		/// only skill slots, and other item types are ignored.
		/// </summary>
		public void SetCooldown(int itemId, float cooldownModifier)
		{
			var data = Settings.Instance.itemSettings.Items[itemId].data as ConsumableItemData;
			if (data != null)
			{
				if (rollSlot.itemId == itemId)
				{
					rollSlot.cooldown = Time.time + data.Cooldown + cooldownModifier;
					return;
				}

				foreach (var s in consumableSlots)
				{
					if (s.itemId == itemId)
					{
						s.cooldown = Time.time + data.Cooldown + cooldownModifier;
						return;
					}
				}

				foreach (var slot in skillSlots)
				{
					if (slot.itemId == itemId)
					{
						slot.cooldown = Time.time + data.Cooldown + cooldownModifier;
						break;
					}
				}
			}
			else
			{
				var passiveSkillData = Settings.Instance.itemSettings.Items[itemId].data as PassiveSkill;
				if (passiveSkillData)
				{
					foreach (var slot in skillSlots)
					{
						if (slot.itemId == itemId)
						{
							slot.cooldown = Time.time + passiveSkillData.Cooldown + cooldownModifier;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Redraws one slot from its stored end time each frame. An empty slot only has its handler
		/// disabled. A disabled HUD, or a stun on a consumable without IgnoreStun, greys the slot
		/// and hides its timer; passive skills have no consumable data and are never greyed by
		/// stun.
		/// </summary>
		void UpdateCooldown(Slot slot)
		{
			if (slot.amount == 0)
			{
				slot.handler.enabled = false;
				return;
			}

			var data = Settings.Instance.itemSettings.Items[slot.itemId].data as ConsumableItemData;

			if (!enabled || (stunned && data != null && !data.IgnoreStun))
			{
				if (slot.handler != null)
				{
					slot.handler.enabled = false;
				}
				slot.icon.color = slot.cooldownIconColor;
				if (slot.iconTop != null)
				{
					slot.iconTop.color = slot.cooldownIconColor;
				}
				slot.circle.color = new Color(0, 0, 0, 0.5f);
				slot.cooldownText.Enabled = false;
				slot.outline.gameObject.SetActive(true);
				slot.cooldownImage.gameObject.SetActive(false);
				return;
			}
			else if (slot.handler != null)
			{
				slot.handler.enabled = true;
			}

			// A full cooldown defaults to 1 for items that are neither consumable nor passive, and
			// is floored at 0.1 to keep the division below bounded.
			float maxCooldown = 1;
			if (data != null)
			{
				maxCooldown = data.Cooldown;
			}
			else
			{
				var passiveData = Settings.Instance.itemSettings.Items[slot.itemId].data as PassiveSkill;
				if (passiveData != null)
				{
					maxCooldown = passiveData.Cooldown;
				}
			}

			if (maxCooldown <= 0.1f)
			{
				maxCooldown = 0.1f;
			}

			var cooldown = slot.cooldown - Time.time;
			// Fraction already elapsed, clamped to 0..1: with 3 s left of 12 it gives 1 - 0.25 =
			// 0.75, and an end time already passed gives 1.
			var cooldownProgress = Mathf.Clamp01(1 - cooldown / maxCooldown);
			
			if (slot.cooldownAnimation != null)
			{
				slot.cooldownAnimation.Play();
				// A full bar rewinds the clip to its first frame rather than holding the last one.
				slot.cooldownAnimation["SkillReloading"].normalizedTime = cooldownProgress == 1 ? 0 : cooldownProgress;
			}
			else
			{
				slot.cooldownImage.fillAmount = cooldownProgress;
			}

			if (cooldown > 0)
			{
				slot.cooldownImage.gameObject.SetActive(true);
				slot.cooldownText.Enabled = true;
				// Rounds up, so 0.2 s left still shows 1.
				slot.cooldownText.Text = Mathf.CeilToInt(cooldown).ToString();
				slot.icon.color = slot.cooldownIconColor;
				if (slot.iconTop != null)
				{
					slot.iconTop.color = slot.cooldownIconColor;
				}
				slot.circle.color = new Color(0, 0, 0, 0.5f);
				slot.outline.gameObject.SetActive(true);
			}
			else
			{
				// Countdown text that is still enabled marks the first ready frame, which lights
				// the glow once.
				if (slot.cooldownText.Enabled)
				{
					slot.cooldownText.Enabled = false;
					slot.glow.SetActive(true);
				}
				slot.icon.color = slot.readyIconColor;
				if (slot.iconTop != null)
				{
					slot.iconTop.color = slot.readyIconColor;
				}
				slot.circle.color = Color.white;
				slot.outline.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// A consumable slot is raised to y=85 with its plain icon while the local avatar is using
		/// that item or the slot is being touched; otherwise it rests at y=-60 showing its count
		/// and top icon. Roll input is enabled only after the roll cooldown has passed.
		/// </summary>
		internal void Update()
		{
			foreach (var slot in consumableSlots)
			{
				UpdateCooldown(slot);
				// && binds tighter than ||, so a touched slot rises even when it is not the
				// avatar's chosen item, as long as a local avatar exists.
				if (avatarManager.LocalAvatar != null &&
					(avatarManager.LocalAvatar.CurrentState == AvatarController.State.UsingConsumable &&
					avatarManager.LocalAvatar.chosenConsumable == slot.itemId || slot.inUse))
				{
					slot.text.Enabled = false;
					slot.icon.enabled = true;
					slot.iconTop.enabled = false;
					var anchoredPosition = slot.rootTransform.anchoredPosition;
					anchoredPosition.y = 85;
					slot.rootTransform.anchoredPosition = anchoredPosition;
				}
				else
				{
					slot.text.Enabled = slot.amount > 0;
					slot.icon.enabled = false;
					slot.iconTop.enabled = slot.amount > 0;
					var anchoredPosition = slot.rootTransform.anchoredPosition;
					anchoredPosition.y = -60;
					slot.rootTransform.anchoredPosition = anchoredPosition;
				}
			}

			foreach (var slot in skillSlots)
			{
				UpdateCooldown(slot);
			}

			UpdateCooldown(rollSlot);
			rollSlot.buttonHandler.enabled = rollSlot.cooldown <= Time.time;
		}

		public void SetStunned(bool stunned)
		{
			this.stunned = stunned;
		}

		public void SetEnabled(bool enabled)
		{
			this.enabled = enabled;
		}

		internal void Show() => concealer.Show();
		internal void Hide() => concealer.Hide();

		internal void UpdateVersion()
		{
			version++;
		}

		/// <summary>
		/// Resets every consumable and skill slot whose stamp differs from the current version; the
		/// roll slot is never cleared.
		/// </summary>
		internal void Clear()
		{
			foreach (var slot in consumableSlots)
			{
				if (slot.version != version)
				{
					slot.amount = 0;
					slot.cooldownImage.gameObject.SetActive(false);
					slot.icon.enabled = false;
					if (slot.iconTop != null)
					{
						slot.iconTop.enabled = false;
					}
					slot.circle.gameObject.SetActive(false);
					slot.outline.gameObject.SetActive(false);
					slot.text.Enabled = false;
				}
			}

			foreach (var slot in skillSlots)
			{
				if (slot.version != version)
				{
					slot.amount = 0;
					slot.icon.enabled = false;
					slot.cooldownImage.gameObject.SetActive(false);
					slot.circle.gameObject.SetActive(false);
					slot.outline.gameObject.SetActive(false);
					slot.text.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Skill items go to skill slots and other consumables to consumable slots. A non-empty
		/// slot already holding the id is restamped and updated, and an amount of 0 hides it.
		/// Otherwise a positive amount fills the first empty slot; if there is none, the item is
		/// not shown.
		/// </summary>
		internal void SetConsumableAmount(int itemId, int amount)
		{
			var data = (ConsumableItemData)Settings.Instance.itemSettings.Items[itemId].data;
			Slot emptySlot = null;
			var slots = data.Skill ? skillSlots : consumableSlots;
			for (int i = 0; i < slots.Length; i++)
			{
				var slot = slots[i];

				if (slot.amount == 0)
				{
					if (emptySlot == null)
					{
						emptySlot = slot;
					}
					continue;
				}

				if (slot.itemId == itemId)
				{
					slot.version = version;
					// An unchanged amount returns after the restamp, leaving the visuals as they
					// are.
					if (slot.amount == amount)
					{
						return;
					}
					slot.amount = amount;
					slot.text.Text = amount.ToString();
					if (amount == 0)
					{
						slot.icon.enabled = false;
						if (slot.iconTop != null)
						{
							slot.iconTop.enabled = false;
						}
						slot.circle.gameObject.SetActive(false);
						slot.outline.gameObject.SetActive(false);
						slot.text.Enabled = false;
					}
					else
					{
						slot.icon.enabled = true;
						if (slot.iconTop != null)
						{
							slot.iconTop.enabled = true;
						}
						slot.circle.gameObject.SetActive(true);
						slot.outline.gameObject.SetActive(true);
						slot.text.Enabled = !data.Skill;
					}
					return;
				}
			}

			if (amount > 0 && emptySlot != null)
			{

				emptySlot.version = version;
				emptySlot.itemId = itemId;
				emptySlot.amount = amount;
				emptySlot.text.Enabled = !data.Skill;
				emptySlot.text.Text = emptySlot.amount.ToString();
				emptySlot.icon.enabled = true;
				if (emptySlot.iconTop != null)
				{
					emptySlot.iconTop.enabled = true;
				}
				emptySlot.circle.gameObject.SetActive(true);
				emptySlot.outline.gameObject.SetActive(true);
				emptySlot.circle.color = new Color(1, 1, 1, 1);
				var spawnSetting = Settings.Instance.itemSettings.Items[itemId];
				var baseItem = spawnSetting.baseItem;
				// Icons come from the base item, so all variants of an item share one sprite.
				emptySlot.icon.sprite = sprites[baseItem];
				if (emptySlot.iconTop != null)
				{
					emptySlot.iconTop.sprite = sprites[baseItem];
				}
				if (emptySlot.circleGlow != null)
				{
					emptySlot.circleGlow.color = RarityColor.Get(spawnSetting.data.rarity);
				}
				if (data.Skill)
				{
					if (emptySlot.bevelImage != null)
					{
						emptySlot.bevelImage.enabled = true;
					}
					// Skills get an orange tint, with half alpha while on cooldown.
					emptySlot.readyIconColor = new Color32(255, 159, 98, 255);
					emptySlot.cooldownIconColor = new Color32(255, 159, 98, 127);
				}
				else
				{
					if (emptySlot.bevelImage != null)
					{
						emptySlot.bevelImage.enabled = false;
					}
					// Color converts to white Color32, and the alpha is then set to 255 when ready
					// and 102 on cooldown.
					emptySlot.readyIconColor = new Color(1, 1, 1, 1);
					emptySlot.cooldownIconColor = new Color(1, 1, 1, 1);
					emptySlot.readyIconColor.a = 255;
					emptySlot.cooldownIconColor.a = 102;
				}
				emptySlot.icon.color = emptySlot.readyIconColor;
				if (emptySlot.iconTop != null)
				{
					emptySlot.iconTop.color = emptySlot.readyIconColor;
				}
			}
		}

		/// <summary>
		/// Restamps a skill slot that already holds the passive item. Otherwise, on the last
		/// iteration, it fills the first empty skill slot with one charge and a blue tint. A match
		/// at any index breaks the loop before the fill step, so the item is never placed twice.
		/// </summary>
		internal void SetPassiveConsumable(int itemId)
		{
			Slot emptySlot = null;
			for (int i = 0; i < skillSlots.Length; i++)
			{
				var slot = skillSlots[i];
				if (slot.itemId == itemId && slot.amount != 0)
				{
					slot.version = version;
					break;
				}
				if (slot.amount == 0 && emptySlot == null)
				{
					emptySlot = slot;
				}
				if (i == skillSlots.Length - 1 && emptySlot != null)
				{
					emptySlot.version = version;
					emptySlot.itemId = itemId;
					// An amount of 1 marks the slot as occupied for Clear, UpdateCooldown and
					// later lookups; the count text is not changed here.
					emptySlot.amount = 1;
					emptySlot.outline.gameObject.SetActive(true);
					var baseItem = Settings.Instance.itemSettings.Items[itemId].baseItem;
					emptySlot.icon.sprite = sprites[baseItem];
					emptySlot.readyIconColor = new Color32(98, 194, 255, 255);
					emptySlot.cooldownIconColor = new Color32(98, 194, 255, 127);
					emptySlot.icon.color = emptySlot.readyIconColor;
					if (emptySlot.iconTop != null)
					{
						emptySlot.iconTop.color = emptySlot.readyIconColor;
					}
					emptySlot.icon.enabled = true;
					if (emptySlot.iconTop != null)
					{
						emptySlot.iconTop.enabled = true;
					}
					emptySlot.circle.gameObject.SetActive(true);
					emptySlot.cooldownText.Enabled = false;
					if (emptySlot.bevelImage != null)
					{
						emptySlot.bevelImage.enabled = false;
					}
				}
			}
		}
	}
}
