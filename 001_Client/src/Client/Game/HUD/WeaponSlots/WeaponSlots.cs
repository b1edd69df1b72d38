/*
 * Keeps the weapon HUD in step with the local avatar's equipment: two slot buttons, the weapon
 * icon on the shoot joystick, a swap button and a reload progress bar. Each Update fills empty
 * primary or secondary slots with the melee weapon and puts the PrimaryWeapon item on the button
 * chosen by isPrimaryOnLeft, marking that button current. It replays an equip animation when a
 * button's item changes and refreshes the ammo text. UpdateWeaponButton leaves canReload set for
 * the current button, and SetCurrentSlot reads it: tapping the current button fires
 * OnReloadButtonClick, while tapping the other switches weapons. The swap button follows the
 * pickup view's CanSwapWeapon and sets its allowSwapWeapon.
 */
using System;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.UI;
using Client.UI.Concealers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Client.Game.HUD.WeaponSlots
{
    internal class WeaponSlots
    {
        private readonly HUDView hud;

        private readonly RectTransform primarySlotTransform;
        private readonly RectTransform secondarySlotTransform;

        private readonly Button primarySlotButton;
        private readonly Button secondarySlotButton;

        /// <summary>
        /// Ammo text per button, written as "in clip/reserve" by UpdateWeaponButton.
        /// </summary>
        internal readonly ITextMeshProUGUIAdapter ammoLabelPrimary;
        internal readonly ITextMeshProUGUIAdapter ammoLabelSecondary;

        /// <summary>
        /// Shown only on the current button, and only when its clip is short and reserve ammo
        /// exists.
        /// </summary>
        internal readonly GameObject reloadLabelPrimary;
        internal readonly GameObject reloadLabelSecondary;

        private readonly Image primaryTitleImage;
        private readonly Image secondaryTitleImage;

        /// <summary>
        /// These take the title image's previous color each time the title image takes a new rarity
        /// color.
        /// </summary>
        private readonly Image primaryTitleFakeImage;
        private readonly Image secondaryTitleFakeImage;

        private readonly Image primarySlotImage;
        private readonly Image secondarySlotImage;

        public readonly Transform transform;

        private readonly Animator primaryButtonEquipAnimator;
        private readonly Animator secondaryButtonEquipAnimator;

        private readonly ParticleSystem[] primaryButtonParticles;
        private readonly ParticleSystem[] secondaryButtonParticles;

        private readonly Image primaryButtonAnimationImage;
        private readonly Image secondaryButtonAnimationImage;
        private readonly Image primaryButtonAnimationImage2;
        private readonly Image secondaryButtonAnimationImage2;
        private readonly RectTransform primaryButtonAnimationMask;
        private readonly RectTransform secondaryButtonAnimationMask;

        private readonly GameObject reloadProgressObj;

        private readonly Image shootButtonWeaponImageFrame;
        private readonly Image shootButtonWeaponImage;

        private readonly RectTransform swapButtonTransform;
        private readonly GameObject swapButtonObject;

        /// <summary>
        /// Raised y for the current button. It is never assigned here, so it stays 0, against -60
        /// for the other button.
        /// </summary>
        private float topY;
        private float bottomY = -60;

        /// <summary>
        /// Keeps the reload progress bar at offset (0, -50) from the avatar's character while a
        /// reload is shown.
        /// </summary>
        private readonly ObjectTrackerForUI reloadingBarObjTracker;
        private readonly Transform reloadProgressTransformDynamic;
        private readonly Image reloadImageDynamic;

        /// <summary>
        /// Item shown on each button, compared every Update to detect a change; both start as the
        /// knife item.
        /// </summary>
        private int primaryItemId;
        private int secondaryItemId;

        public Action OnReloadButtonClick;

        /// <summary>
        /// Lerp rate per second for the button slide: at 60 fps each frame covers 12/60 = 20% of
        /// the remaining gap.
        /// </summary>
        private const float speed = 12f;

        /// <summary>
        /// Written only by UpdateWeaponButton for the current button; read by SetCurrentSlot.
        /// </summary>
        private bool canReload;

        /// <summary>
        /// Starting x of the two buttons, captured in the constructor; SetCurrentSlot moves the
        /// swap button over the tapped one.
        /// </summary>
        private float leftButtonX;
        private float rightButtonX;

        /// <summary>
        /// Instantiates the prefab and resolves each child by a path that must match the prefab
        /// hierarchy. The shoot-button image is found under the HUD canvas rather than in the
        /// prefab.
        /// </summary>
        public WeaponSlots(HUDView hudView)
        {
            hud = hudView;

            // Because both buttons start on the knife, the first Update compares the new items'
            // base items against the knife's.
            primaryItemId = secondaryItemId = hud.gameManager.ItemManager.knifeItemId;

            Canvas canvas = hudView.canvas;
            Transform weaponSlotsViewPrefab = Resources.Load<Transform>(ResourcesInfo.weaponSlotsViewPrefab);

            transform = GameObject.Instantiate(weaponSlotsViewPrefab);

            primarySlotTransform = transform.FindChildComponent<RectTransform>("PrimaryWeaponButton");
            primarySlotButton = primarySlotTransform.GetComponent<Button>();
            ammoLabelPrimary = primarySlotTransform.FindChildComponent<ITextMeshProUGUIAdapter>("Epic_Weapon_equip/Rectangle_glow_v1/Title/AmmoLabel");
            reloadLabelPrimary = primarySlotTransform.Find("Epic_Weapon_equip/Rectangle_glow_v1/Title/ReloadLabel").gameObject;
            primarySlotImage = primarySlotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/WeaponImage");
            primaryTitleImage = primarySlotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/Title/TitleMask/TitleBack");
            primaryTitleFakeImage = primarySlotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/Title");
            primaryButtonEquipAnimator = primarySlotTransform.FindChildComponent<Animator>("Epic_Weapon_equip");
            primaryButtonAnimationImage = primarySlotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/Image");
            primaryButtonAnimationImage2 = primarySlotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v2");
            primaryButtonAnimationMask = primarySlotTransform.FindChildComponent<RectTransform>("Epic_Weapon_equip/Rectangle_glow_v1");
            primaryButtonParticles = primarySlotTransform.GetComponentsInChildren<ParticleSystem>();
            leftButtonX = primarySlotTransform.anchoredPosition.x;

            secondarySlotTransform = transform.FindChildComponent<RectTransform>("SecondaryWeaponButton");
            secondarySlotButton = secondarySlotTransform.GetComponent<Button>();
            ammoLabelSecondary = secondarySlotTransform.FindChildComponent<ITextMeshProUGUIAdapter>("Epic_Weapon_equip/Rectangle_glow_v1/Title/AmmoLabel");
            reloadLabelSecondary = secondarySlotTransform.Find("Epic_Weapon_equip/Rectangle_glow_v1/Title/ReloadLabel").gameObject;
            secondarySlotImage = secondarySlotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/WeaponImage");
            secondaryTitleImage = secondarySlotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/Title/TitleMask/TitleBack");
            secondaryTitleFakeImage = secondarySlotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/Title");
            secondaryButtonEquipAnimator = secondarySlotTransform.FindChildComponent<Animator>("Epic_Weapon_equip");
            secondaryButtonAnimationImage = secondarySlotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v1/Image");
            secondaryButtonAnimationImage2 = secondarySlotTransform.FindChildComponent<Image>("Epic_Weapon_equip/Rectangle_glow_v2");
            secondaryButtonAnimationMask = secondarySlotTransform.FindChildComponent<RectTransform>("Epic_Weapon_equip/Rectangle_glow_v1");
            secondaryButtonParticles = secondarySlotTransform.GetComponentsInChildren<ParticleSystem>();

            rightButtonX = secondarySlotTransform.anchoredPosition.x;

            reloadProgressObj = transform.Find("ReloadingAnim").gameObject;

            shootButtonWeaponImage = canvas.transform.FindChildComponent<Image>("Joysticks/Look/End/WeaponImage");
            shootButtonWeaponImageFrame = shootButtonWeaponImage.transform.parent.GetComponent<Image>();

            reloadProgressTransformDynamic = transform.Find("ProgressObj");

            reloadingBarObjTracker = new ObjectTrackerForUI(canvas, Camera.main);
            reloadingBarObjTracker.SetUITarget((RectTransform)reloadProgressTransformDynamic);
            reloadingBarObjTracker.Offset = new Vector2(0f, -50);

            reloadImageDynamic = reloadProgressTransformDynamic.FindChildComponent<Image>("ReloadingImageBg/ReloadingImageFill");

            swapButtonObject = transform.Find("SwapWeaponButton").gameObject;
            swapButtonTransform = swapButtonObject.GetComponent<RectTransform>();

            // Confirming a swap only sets the flag; PickUpLootViewManager requests the pickup on
            // its next Update.
            swapButtonObject.GetComponent<Button>().onClick.AddListener(() => { hud.pickUpView.allowSwapWeapon = true; });

            primarySlotButton.onClick.AddListener(() => SetCurrentSlot(true));
            secondarySlotButton.onClick.AddListener(() => SetCurrentSlot(false));

            // Hidden at start; each Update shows it from the pickup view's CanSwapWeapon.
            swapButtonObject.SetActive(false);

            // Shows the knife on both buttons with no animation images or particles.
            UpdateItemImage(primaryItemId, primarySlotButton, primarySlotImage, primaryTitleImage, null);
            UpdateItemImage(secondaryItemId, secondarySlotButton, secondarySlotImage, secondaryTitleImage, null);
        }

        public void Update(AvatarController localAvatar)
        {
            if (localAvatar == null)
            {
                return;
            }

            swapButtonObject.SetActive(hud.pickUpView.CanSwapWeapon);

            UpdatePrimaryWeaponState(localAvatar);

            int meleeWeapon = localAvatar.Equipment.PeekItem(EquipmentSlotType.MeleeWeapon);
            int primaryWeapon = localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);

            // An empty slot (-1) shows the melee weapon instead.
            if (primaryWeapon == -1)
            {
                primaryWeapon = meleeWeapon;
            }

            int secondaryWeapon = localAvatar.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
            if (secondaryWeapon == -1)
            {
                secondaryWeapon = meleeWeapon;
            }

            // The shoot-button icon shows the PrimaryWeapon item, or the melee weapon when that
            // slot is empty, refreshed every frame.
            UpdateItemImage(primaryWeapon, null, shootButtonWeaponImage);

            // The button chosen by isPrimaryOnLeft gets the PrimaryWeapon item and is the one
            // passed as current below, so the current button always shows the PrimaryWeapon item.
            int newPrimaryId = localAvatar.character.isPrimaryOnLeft ? primaryWeapon : secondaryWeapon;
            int newSecondaryId = !localAvatar.character.isPrimaryOnLeft ? primaryWeapon : secondaryWeapon;
            
            if (primaryItemId != newPrimaryId)
            {
                // The same base item with a different id plays "go1" and collapses the title
                // image. A different base plays "go" and collapses the glow mask instead.
                var newBase = Settings.Instance.itemSettings.Items[newPrimaryId].baseItem;
                var oldBase = Settings.Instance.itemSettings.Items[primaryItemId].baseItem;
                if (newBase == oldBase)
                {
                    primaryButtonEquipAnimator.SetTrigger("go1");
                    primaryTitleImage.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
                }
                else
                {
                    primaryButtonEquipAnimator.SetTrigger("go");
                    primaryButtonAnimationMask.sizeDelta = new Vector2(0, 0);
                }

                // Images and colors are applied before primaryItemId is updated; the stored id is
                // what the next frame compares against.
                UpdateItemImage(newPrimaryId, primarySlotButton, primarySlotImage, primaryTitleImage, primaryTitleFakeImage,
                    primaryButtonParticles, primaryButtonAnimationImage, primaryButtonAnimationImage2);

                primaryItemId = newPrimaryId;
            }

            // Mirrors the primary block for the other button.
            if (secondaryItemId != newSecondaryId)
            {
                var newBase = Settings.Instance.itemSettings.Items[newSecondaryId].baseItem;
                var oldBase = Settings.Instance.itemSettings.Items[secondaryItemId].baseItem;
                if (newBase == oldBase)
                {
                    secondaryButtonEquipAnimator.SetTrigger("go1");
                    secondaryTitleImage.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
                }
                else
                {
                    secondaryButtonEquipAnimator.SetTrigger("go");
                    secondaryButtonAnimationMask.sizeDelta = new Vector2(0, 0);
                }

                UpdateItemImage(newSecondaryId, secondarySlotButton, secondarySlotImage, secondaryTitleImage, secondaryTitleFakeImage,
                    secondaryButtonParticles, secondaryButtonAnimationImage, secondaryButtonAnimationImage2);

                secondaryItemId = newSecondaryId;
            }

            // The melee weapon is passed as -1, which clears the ammo and reload text on that
            // button.
            UpdateWeaponButton(
                newPrimaryId != meleeWeapon ? newPrimaryId : -1,
                localAvatar.character.isPrimaryOnLeft,
                localAvatar,
                primarySlotTransform,
                ammoLabelPrimary,
                reloadLabelPrimary);

            UpdateWeaponButton(
                newSecondaryId != meleeWeapon ? newSecondaryId : -1,
                !localAvatar.character.isPrimaryOnLeft,
                localAvatar,
                secondarySlotTransform,
                ammoLabelSecondary,
                reloadLabelSecondary);
        }

        /// <summary>
        /// Loads the sprite and rarity colors for itemId into the given images. It returns false
        /// and hides the image when the id falls outside the item table.
        /// </summary>
        bool UpdateItemImage(
            int itemId,
            Button button,
            Image image,
            Image titleImage = null,
            Image fakeTitleImage = null,
            ParticleSystem[] particles = null,
            Image animationImage = null,
            Image animationImage2 = null)
        {
            Settings.SpawnChanceSettings[] items = Settings.Instance.itemSettings.Items;
            // Ids outside 0..Length-1 hide the image and return false; this includes -1, for an
            // empty slot with no melee fallback.
            if (itemId < 0 || itemId > items.Length - 1)
            {
                if (image.enabled)
                {
                    image.enabled = false;
                }

                return false;
            }

            if (!image.enabled)
            {
                image.enabled = true;
            }

            ItemData data = Settings.Instance.itemSettings.Items[itemId].data;

            string newName = data.name;
            // The sprite name drops everything from the first underscore, so "Axe_2" becomes
            // "Axe". An underscore at index 0, or none at all, keeps the whole name.
            var i = newName.IndexOf('_');
            if (i > 0)
                newName = newName.Substring(0, i);
            
            image.sprite = ItemsSpritesLoader.DownloadSprite(newName, data.slot);
            image.color = Color.white;
            image.preserveAspect = true;

            Color32 rarityColor = RarityColor.Get(data.rarity);

            // fakeTitleImage takes titleImage's current color, so this must run before titleImage
            // is recolored. titleImage must be passed whenever fakeTitleImage is.
            if (fakeTitleImage != null)
            {
                fakeTitleImage.color = titleImage.color;
            }

            if (titleImage != null)
            {
                titleImage.color = rarityColor;
            }

            if (animationImage != null)
            {
                // Both animation images get the rarity color at alpha 0, so animationImage2 must
                // be passed whenever animationImage is.
                Color32 colorTrans = rarityColor;
                colorTrans.a = 0;
                animationImage.color = colorTrans;
                animationImage2.color = colorTrans;
            }

            if (particles != null)
            {
                foreach (ParticleSystem particle in particles)
                {
                    ParticleSystem.MainModule main = particle.main;
                    main.startColor = new ParticleSystem.MinMaxGradient(rarityColor);
                }
            }

            return true;
        }

        /// <summary>
        /// Slides one button toward its raised or lowered y, then writes its ammo text and reload
        /// label; for the current button it also sets canReload.
        /// </summary>
        private void UpdateWeaponButton(
            int itemId,
            bool isCurrent,
            AvatarController localAvatar,
            RectTransform rectTransform,
            ITextMeshProUGUIAdapter ammoLabel,
            GameObject reloadLabel)
        {
            Vector2 pos = rectTransform.anchoredPosition;
            // With speed 12 at 60 fps, t is 0.2: a button at 0 heading to -60 moves to -12, then
            // -21.6, approaching the target. If deltaTime reaches 1/12, Lerp clamps and the button
            // jumps there.
            pos.y = Mathf.Lerp(pos.y, isCurrent ? topY : bottomY, speed * Time.deltaTime);
            rectTransform.anchoredPosition = pos;

            if (!isCurrent)
            {
                reloadLabel.SetActive(false);
            }
            else
            {
                // canReload is reset for the current button and stays false when that button holds
                // no ranged item.
                canReload = false;
            }

            if (itemId < 0)
            {
                reloadLabel.SetActive(false);
                ammoLabel.Text = "";
                return;
            }

            int baseIndex = Settings.Instance.itemSettings.Items[itemId].baseItem;

            // Inventory holds a count per base item with one subtracted, so a count of 3 gives
            // availableAmmo 2; a missing entry gives 0.
            int availableAmmo = localAvatar.Inventory.ContainsKey(baseIndex) ? localAvatar.Inventory[baseIndex] - 1 : 0;
            int inClip = 0;

            {
                // Clip size is the first WeaponAmmoInClip value in the item's base attributes, or
                // 0 if there is none.
                ItemData data = Settings.Instance.itemSettings.Items[itemId].data;
                for (int i = 0; i < data.baseAttributeValues.Length; i++)
                {
                    if (data.baseAttributeValues[i].attributeType == Game.Attributes.AttributeType.WeaponAmmoInClip)
                    {
                        inClip = (int)data.baseAttributeValues[i].value;
                        break;
                    }
                }
            }


            // Without a Clips entry the clip counts as full.
            int currentInClip = localAvatar.Clips.ContainsKey(baseIndex) ? localAvatar.Clips[baseIndex] : inClip;

            // Example: clip size 30, a Clips entry of 12 and an Inventory count of 3 give "12/60".
            ammoLabel.Text = $"{currentInClip}/{(inClip * availableAmmo)}";

            if (isCurrent)
            {
                // canReload needs only a short clip, while the reload label below also needs
                // reserve ammo.
                canReload = currentInClip < inClip;
            }

            reloadLabel.SetActive((currentInClip < inClip && availableAmmo > 0) && isCurrent);
        }

        private void OnReloadButton()
        {
            OnReloadButtonClick?.Invoke();
        }

        /// <summary>
        /// Button tap handler; primary is true for the primary-slot button.
        /// </summary>
        private void SetCurrentSlot(bool primary)
        {
            AvatarController localAvatar = hud.gameManager.AvatarManager.LocalAvatar;
            if (localAvatar == null)
            {
                return;
            }

            // Tapping the button that is already current reloads when canReload is set, and
            // otherwise does nothing.
            if (localAvatar.character.isPrimaryOnLeft == primary)
            {
                if (canReload)
                {
                    OnReloadButton();
                }

                return;
            }

            // Tapping the other button switches weapons and moves the swap button to the tapped
            // button's starting x.
            localAvatar.SwitchWeapon();

            Vector2 pos = swapButtonTransform.anchoredPosition;
            pos.x = primary ? leftButtonX : rightButtonX;
            swapButtonTransform.anchoredPosition = pos;
        }

        /// <summary>
        /// Shows the reload progress bar only while the avatar is on foot or using a consumable,
        /// holds a PrimaryWeapon item, is not melee hitting and is in the Reload weapon state;
        /// every other case hides it.
        /// </summary>
        private void UpdatePrimaryWeaponState(AvatarController localAvatar)
        {
            bool allowReloading = localAvatar.CurrentState == AvatarController.State.Foot || localAvatar.CurrentState == AvatarController.State.UsingConsumable;

            if (!allowReloading)
            {
                DisableReloading(false);
                return;
            }

            if (localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon) < 0
                || localAvatar.IsMeleeHit)
            {
                DisableReloading(false);
                return;
            }

            if (localAvatar.CurWeaponState == AvatarController.WeaponState.Reload)
            {
                // The fill follows the weapon state's progress. The tracker target is set only
                // when the bar first appears, and the tracker is then updated every frame.
                reloadImageDynamic.fillAmount = localAvatar.WeaponStateProgress;
                if (!reloadProgressObj.activeSelf)
                {
                    reloadProgressObj.SetActive(true);
                    reloadProgressTransformDynamic.gameObject.SetActive(true);
                    reloadingBarObjTracker.Target = localAvatar.character.transform;
                }

                reloadingBarObjTracker.Update();

                return;
            }


            DisableReloading(true);
        }

        /// <summary>
        /// Hides the reload animation and the tracked progress bar.
        /// </summary>
        private void DisableReloading(bool showReloadButton)
        {
            reloadProgressObj.SetActive(false);
            reloadProgressTransformDynamic.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows or hides the weapon icon and its frame image on the shoot joystick, leaving the
        /// frame's parent object active.
        /// </summary>
        internal void SetVisible(bool visible)
        {
            shootButtonWeaponImageFrame.enabled = visible;
            shootButtonWeaponImage.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Toggles the frame's parent object, which hides or shows the icon and frame along with
        /// it.
        /// </summary>
        internal void SetEnabled(bool enabled)
        {
            shootButtonWeaponImageFrame.transform.parent.gameObject.SetActive(enabled);
        }
    }
}
