/*
 * Shows the nearest pickable item's name above it and requests its pickup once the local avatar
 * has stood still long enough. Every 0.5 seconds the loot manager searches near the avatar's last
 * recorded position, or drops its target unless the avatar is on foot or kneeling. Each frame,
 * movement or a change in carried items restarts a countdown, and the pickup is requested when it
 * reaches zero. A weapon matching neither of two filled weapon slots instead raises CanSwapWeapon
 * and waits for allowSwapWeapon, which the swap button in WeaponSlots sets.
 */
using Client.Game.Buffs;
using Client.Game.Helpers;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.UI;
using Client.UI.Concealers.Builders;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Client.UI.Concealers;

namespace Client.Game.HUD
{
    internal class PickUpLootViewManager
    {
        private IObjectConcealer objNameConcealer;
        private Text objNameLabel;
        
        /// <summary>
        /// Seconds between nearest-loot searches; timeToUpdNearestLoot starts at zero, so the first
        /// search runs on the first Update.
        /// </summary>
        private float nearestLootUpdInterval = 0.5f;
        private float timeToUpdNearestLoot;

        /// <summary>
        /// Pickup countdown in seconds; refilled from the setting whenever the avatar moves, but
        /// not after a pickup.
        /// </summary>
        private float timeLeftForPickUp = Settings.Instance.playerSettings.timeForItemPickUp;
        public readonly Transform rootTransform;

        private readonly LocalAvatarItemsComparer itemsComparer;
        private HUDView hud;

        /// <summary>
        /// Set by the swap-weapon button; while true the pickup is requested at once instead of
        /// waiting for the countdown, unless the avatar is dead.
        /// </summary>
        internal bool allowSwapWeapon = false;

        public ObjectTrackerForUI TargetHighlighter { get; private set; }

        /// <summary>
        /// True while the target weapon waits for a swap confirmation; WeaponSlots shows the swap
        /// button from it.
        /// </summary>
        internal bool CanSwapWeapon { get; private set; }
        private float swapWeaponStartTime;
        public bool IsVisible { get; private set; } = false;
        /// <summary>
        /// Set when carried items change; pickups stay blocked until the avatar moves, which clears
        /// it.
        /// </summary>
        private bool needMoveForPickupAvailable = false;
        /// <summary>
        /// Set to the avatar's position on every frame the movement check fires; it is both the
        /// search origin and the point the 0.7-unit check measures from.
        /// </summary>
        private Vector3 lastPlayerPos = Vector3.zero;
        /// <summary>
        /// Instantiates the view under the HUD canvas. Its ObjectName child gets a concealer that
        /// starts hidden and a tracker that holds it at offset (0, 50) from whatever target is set
        /// later.
        /// </summary>
        public PickUpLootViewManager(HUDView hud, ConcealerBuilder concealerBuilder)
        {
            this.hud = hud;
            itemsComparer = new LocalAvatarItemsComparer(hud.gameManager);
            
            Transform lootPickupViewPrefab = Resources.Load<Transform>(ResourcesInfo.lootPickupViewPrefabPath);

            rootTransform = GameObject.Instantiate(lootPickupViewPrefab);
            rootTransform.SetParent(hud.canvas.transform, false);

            Transform objName = rootTransform.Find("ObjectName").transform;
            objNameLabel = objName.FindChildComponent<Text>("Text");

            concealerBuilder.IsVisibleAtStart = false;
            concealerBuilder.TargetObject = objName.gameObject;
            objNameConcealer = concealerBuilder.BuildConcealer();

            TargetHighlighter = new ObjectTrackerForUI(hud.canvas, Camera.main);
            TargetHighlighter.SetUITarget((RectTransform)objName);
            TargetHighlighter.Offset = new Vector2(0f, 50);
        }

        public void Update()
        {
            AvatarController localAvatar = hud.gameManager.AvatarManager.LocalAvatar;

            // A missing avatar counts as unable, so the search branch below never reads a null
            // avatar.
            bool canPickUpItems = localAvatar != null && (localAvatar.CurrentState == AvatarController.State.Foot
            || localAvatar.CurrentState == AvatarController.State.Knee);

            timeToUpdNearestLoot -= Time.deltaTime;
            if (timeToUpdNearestLoot <= 0)
            {
                timeToUpdNearestLoot = nearestLootUpdInterval;
                if (!canPickUpItems)
                {
                    hud.gameManager.LootManager.ClearPickupTarget();
                }
                else
                {
                    // Searches from the stored position, not the live one, raised by the eye
                    // height, with radius 3.
                    Vector3 searchPosition = new Vector3(lastPlayerPos.x, lastPlayerPos.y + localAvatar.EyeHeight, lastPlayerPos.z);
                    hud.gameManager.LootManager.FindNearestItemInstance(searchPosition, 3f);
                }

                if (hud.gameManager.LootManager.PickupTarget == null)
                {
                    HideItemHighlighting();
                }
                else
                {
                    TargetHighlighter.Target = hud.gameManager.LootManager.PickupTarget.gameObject.transform;
                    objNameLabel.text = hud.gameManager.LootManager.PickupTarget.gameObject.name;
                    objNameConcealer.Show();
                }
            }
            TargetHighlighter.Update();

            if (localAvatar == null)
            {
                return;
            }

            if (itemsComparer.CheckItemsChanged())
            {
                needMoveForPickupAvailable = true;
            }

            // Any movement restarts the pickup: walking 0.8 units from lastPlayerPos, a speed
            // above 0.3, or losing the foot/knee state moves lastPlayerPos to the current
            // position, refills the countdown, drops swap state and ends the frame.
            if (Vector3.Distance(localAvatar.character.transform.position, lastPlayerPos) > 0.7f ||
                !canPickUpItems || localAvatar.Velocity.magnitude > 0.3f)
            {
                lastPlayerPos = localAvatar.character.transform.position;
                CanSwapWeapon = false;
                allowSwapWeapon = false;
                timeLeftForPickUp = Settings.Instance.playerSettings.timeForItemPickUp;
                needMoveForPickupAvailable = false;
                return;
            }

            if (needMoveForPickupAvailable)
            {
                CanSwapWeapon = false;
                allowSwapWeapon = false;
                return;
            }

            if (hud.gameManager.LootManager.PickupTarget != null)
            {
                if (hud.gameManager.LootManager.PickupTarget.itemData is WeaponItemData)
                {
                    int primaryItem = localAvatar.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
                    int secondaryItem = localAvatar.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);

                    // Weapons are compared by base item, and -1 marks an empty slot, so a weapon
                    // sharing an equipped weapon's base falls through to the normal countdown.
                    int targetItem = Settings.Instance.itemSettings.Items[hud.gameManager.LootManager.PickupTarget.itemId].baseItem;
                    int firstItem = primaryItem < 0 ? -1 : Settings.Instance.itemSettings.Items[primaryItem].baseItem;
                    int secondItem = secondaryItem < 0 ? -1 : Settings.Instance.itemSettings.Items[secondaryItem].baseItem;

                    // The prompt applies only when both slots are filled and neither matches; with
                    // a free slot the weapon is picked up by countdown.
                    if (firstItem >= 0 && firstItem != targetItem && secondItem >= 0 && secondItem != targetItem)
                    {
                        if (!allowSwapWeapon)
                        {
                            // The first waiting frame records the start time. After 2 seconds the
                            // hint is shown and the start time is pushed to float.MaxValue, so the
                            // hint appears once per wait. Returning keeps the countdown from
                            // running.
                            if (!CanSwapWeapon)
                            {
                                swapWeaponStartTime = Time.time;
                                CanSwapWeapon = true;
                            }
                            else
                            {
                                if (Time.time - swapWeaponStartTime > 2f)
                                {
                                    swapWeaponStartTime = float.MaxValue;
                                    hud.ShowLocalPlayerMessage("Press swap weapon button!");
                                }
                            }
                            return;
                        }
                        CanSwapWeapon = false;
                    }
                }

                if (!allowSwapWeapon)
                {
                    timeLeftForPickUp -= Time.deltaTime;
                    // Progress is the elapsed share, so 1 - progress is the remaining share. With
                    // 2 seconds total and 0.5 left, progress is 0.75 and the item shows 0.25.
                    float progress = (Settings.Instance.playerSettings.timeForItemPickUp - timeLeftForPickUp)
                                     / Settings.Instance.playerSettings.timeForItemPickUp;
                    hud.gameManager.LootManager.PickupTarget.item.SetProgress(1 - progress);
                }
            }

            if (timeLeftForPickUp <= 0 || (allowSwapWeapon && localAvatar.CurrentState != AvatarController.State.Dead))
            {
                if (hud.gameManager.LootManager.PickupTarget != null)
                {
                    allowSwapWeapon = false;
                    // The target is cleared after the request, so the same item is not requested
                    // again on the next frame.
                    int itemId = hud.gameManager.RequestItemPickup(hud.gameManager.LootManager.PickupTarget.instanceId);
                    hud.gameManager.GameAudioManager.PlayItemPickup(itemId);
                    hud.gameManager.LootManager.ClearPickupTarget();
                }
            }
        }

        private void HideItemHighlighting()
        {
            TargetHighlighter.Target = null;
            objNameConcealer.Hide();
        }
    }
}
