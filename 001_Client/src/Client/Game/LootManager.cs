/*
 * Owns the loot lying in the level, keyed by instance id. ResetItems fills random spawn points
 * with items chosen by weighted chance, and SetItem instantiates each item and drops it onto the
 * ground. PickupItem, RemoveLootInstance and PopItemInstance take items out again; PickupItem also
 * updates the local avatar's inventory and weapon slots. ApplyParabolicTrajectory sets up a throw
 * animation that Update plays each frame, along with fog-of-war fading, and
 * FindNearestItemInstance chooses the PickupTarget the player can reach.
 */
using Client.Game.Items;
using Client.MonoBehaviours;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Client.Game
{
    class LootManager
    {
        /// <summary>
        /// Runtime record of one item on the ground. itemId indexes Settings.itemSettings.Items,
        /// while instanceId is the dictionary key.
        /// </summary>
        internal class ItemInstance
        {
            public GameObject gameObject;
            public Item item;
            public ItemData itemData;
            public int instanceId;
            public int itemId;
            public Quaternion initialRotation;
            /// <summary>
            /// Cached fog-of-war result, refreshed only on every sixth frame in Update.
            /// </summary>
            public bool lastVisible;
            /// <summary>
            /// Current fade level, from 0 (hidden) to 1 (opaque).
            /// </summary>
            public float itemTransparency = 1f;

            public Vector3 trajectoryStart;
            public Vector3 trajectoryEnd;
            public float trajectoryHeight;
            /// <summary>
            /// 1 means the item is resting. ApplyParabolicTrajectory sets it to 0, Update advances
            /// it back to 1, and the pickup search skips items while it is below 1.
            /// </summary>
            public float trajectoryProgress = 1f;
        }

        /// <summary>
        /// Nearest pickable item found by the last FindNearestItemInstance call, or null.
        /// </summary>
        internal ItemInstance PickupTarget { get; private set; }

        internal Dictionary<int, ItemInstance> items = new Dictionary<int, ItemInstance>();
        private ItemsPrefabsLoader loader = new ItemsPrefabsLoader();

        internal readonly GameManager gameManager;

        internal int instanceOffset = 500;
        private int lastConsumableId = -1;
        private float lastConsumableIdShow = 0.0f;
        /// <summary>
        /// Excluded from the line-of-sight raycast in FindNearestItemInstance so the player's own
        /// colliders do not block it.
        /// </summary>
        private readonly int playerLayer = LayerMask.NameToLayer("Player");
        /// <summary>
        /// Player position where the blocked consumable was first met; it is used to re-arm the
        /// inventory-full message once the player moves away.
        /// </summary>
        private Vector3 lastTryConsumablePickupPos;

        internal LootManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        internal void ResetItems()
        {
            // Destroys any loot from a previous round first, so instance ids can restart at 1.
            Cleanup();

            var parent = GameObject.Find("LootSpawnPoints").transform;
            int pointsCount = parent.childCount;
            List<Vector3> points = new List<Vector3>(pointsCount);
            for (int i = 0; i < pointsCount; i++)
            {
                points.Add(parent.GetChild(i).position);
            }

            // pointsAmount is the fraction of spawn points to fill: 0.4 with 20 points gives 8
            // items. The clamp keeps the count between 0 and the number of points.
            int amount = Mathf.FloorToInt(Settings.Instance.itemSettings.pointsAmount * pointsCount);

            amount = Mathf.Clamp(amount, 0, pointsCount);

            List<float> itemsChance = new List<float>(50);
            float totalChance = 0;
            // Running totals turn the chances into a cumulative table: chances 2, 1, 1 give 2, 3,
            // 4, with totalChance 4.
            for (int i = 0; i < Settings.Instance.itemSettings.Items.Length; i++)
            {
                var spawnChance = Settings.Instance.itemSettings.Items[i];
                totalChance += spawnChance.chance;
                itemsChance.Add(totalChance);
            }

            int currentInstanceId = 1;
            while (amount-- > 0)
            {
                var index = gameManager.random.NextInt(0, points.Count);
                var position = points[index];
                // Removing the chosen point means no two items share a spawn point.
                points.RemoveAt(index);

                var roll = gameManager.random.NextFloat() * totalChance;
                int itemDataIndex = -1;
                // The first bound above the roll is taken: with the table 2, 3, 4, a roll of 2.5
                // picks index 1.
                for (int j = 0; j < itemsChance.Count; j++)
                {
                    if (roll < itemsChance[j])
                    {
                        itemDataIndex = j;
                        break;
                    }
                }
                SetItem(currentInstanceId++, itemDataIndex, position);
            }
        }

        internal void Cleanup()
        {
            if (items.Count > 0)
            {
                foreach (var item in items)
                    UnityEngine.Object.Destroy(item.Value.gameObject);
                items.Clear();
            }
        }

        internal int PickupItem(int instanceId)
        {
            AvatarController localPlayer = gameManager.AvatarManager.LocalAvatar;
            if (localPlayer == null)
                return -1;
            
            if (!items.TryGetValue(instanceId, out ItemInstance itemInstance))
                return -1;
            
            // The world object is removed before the inventory is touched; every return after this
            // point hands back the item id.
            RemoveLootInstance(instanceId);

            // Weapons are counted in the inventory under their base item id, so different rarities
            // of one weapon share a single count.
            if (itemInstance.itemData.slot == SlotType.PrimaryWeapon)
            {
                int baseItemId = Settings.Instance.itemSettings.Items[itemInstance.itemId].baseItem;
                int primaryItem = localPlayer.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon);
                int secondaryItem = localPlayer.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon);
                int primaryBaseItem = primaryItem >= 0 ? Settings.Instance.itemSettings.Items[primaryItem].baseItem : -1;
                int secondaryBaseItem = secondaryItem >= 0 ? Settings.Instance.itemSettings.Items[secondaryItem].baseItem : -1;
                if (!localPlayer.Inventory.ContainsKey(baseItemId))
                {
                    localPlayer.Inventory[baseItemId] = 2;
                }
                else
                {
                    // An existing count rises only if this weapon is already equipped, or if the
                    // count has dropped to zero or below.
                    if (primaryBaseItem == baseItemId || secondaryBaseItem == baseItemId || localPlayer.Inventory[baseItemId] <= 0)
                        localPlayer.Inventory[baseItemId]++;
                }

                // If the picked weapon matches an equipped one, it replaces that one only when its
                // rarity is strictly higher.
                if (primaryBaseItem == baseItemId)
                {
                    ItemData currentItemData = Settings.Instance.itemSettings.Items[primaryItem].data;
                    if (itemInstance.itemData.rarity > currentItemData.rarity)
                        gameManager.RequestLocalPlayerEquip(itemInstance.itemId, EquipmentSlotType.PrimaryWeapon);
                }
                else if (secondaryBaseItem == baseItemId)
                {
                    ItemData currentItemData = Settings.Instance.itemSettings.Items[secondaryItem].data;
                    if (itemInstance.itemData.rarity > currentItemData.rarity)
                        gameManager.RequestLocalPlayerEquip(itemInstance.itemId, EquipmentSlotType.SecondaryWeapon);
                }
                else
                {
                    // primaryItem and secondaryItem were read before these requests, so after a
                    // swap both are still non-negative and neither branch below runs.
                    if (primaryItem >= 0 && secondaryItem >= 0)
                    {
                        if (primaryItem != itemInstance.itemId && secondaryItem != itemInstance.itemId)
                        {
                            // When both slots hold other weapons, the primary one is dropped at
                            // the player's position and unequipped, and the new one is equipped
                            // with no slot named.
                            gameManager.RequestItemDrop(primaryItem, localPlayer.character.transform.position, false);
                            gameManager.RequestLocalPlayerUnequip(EquipmentSlotType.PrimaryWeapon);
                            gameManager.RequestLocalPlayerEquip(itemInstance.itemId, EquipmentSlotType.None);
                        }
                    }
                    if (primaryItem < 0)
                        gameManager.RequestLocalPlayerEquip(itemInstance.itemId, EquipmentSlotType.PrimaryWeapon);
                    else if (secondaryItem < 0)
                        gameManager.RequestLocalPlayerEquip(itemInstance.itemId, EquipmentSlotType.SecondaryWeapon);
                }
            }
            else
            {
                // Other items are counted under their own id, starting at 1.
                if (localPlayer.Inventory.ContainsKey(itemInstance.itemId))
                    localPlayer.Inventory[itemInstance.itemId]++;
                else
                    localPlayer.Inventory[itemInstance.itemId] = 1;
            }

            return itemInstance.itemId;
        }

        internal void SetItem(int instanceId, int itemDataId, Vector3 position)
        {
            // An instance id that is already known is ignored, so a repeated spawn leaves the
            // existing object untouched.
            if (items.TryGetValue(instanceId, out ItemInstance itemInstance))
                return;

            // Moves the spawn point down onto the first Default-layer surface within 30 units
            // below it; with no hit, the given position is kept.
            if (Physics.Raycast(new Ray(position, Vector3.down), out RaycastHit hitInfo, 30, LayerMask.GetMask(new string[] { "Default" })))
            {
                position = hitInfo.point;
            }

            ItemData itemData = Settings.Instance.itemSettings.Items[itemDataId].data;

            //Instance item
            var itemObject = loader.LoadAndInstantiate(itemData.name, itemData.slot, itemData.rarity);
            
            //Set base params
            itemObject.transform.position = position;
            // Only the yaw is randomized, keeping the prefab's tilt; it comes from
            // UnityEngine.Random, not from the game's random.
            itemObject.transform.rotation = Quaternion.Euler(itemObject.transform.rotation.eulerAngles.x, UnityEngine.Random.Range(0f, 360f), itemObject.transform.rotation.eulerAngles.z);
            // The rotation is stored so that Update can restore it after a throw's spin.
            itemInstance = new ItemInstance
            {
                gameObject = itemObject,
                item = itemObject.GetComponent<Item>(),
                itemData = itemData,
                instanceId = instanceId,
                itemId = itemDataId,
                initialRotation = itemObject.transform.rotation
            };

            items[instanceId] = itemInstance;
        }

        internal void RemoveLootInstance(int instanceId)
        {
            if(items.TryGetValue(instanceId, out ItemInstance itemInstance))
            {
                UnityEngine.Object.Destroy(itemInstance.gameObject);
                items.Remove(instanceId);
            }
        }

        /// <summary>
        /// Same removal as RemoveLootInstance, but it returns the item id, or -1 when the id is
        /// unknown.
        /// </summary>
        internal int PopItemInstance(int instanceId)
        {
            if (items.TryGetValue(instanceId, out ItemInstance itemInstance))
            {
                UnityEngine.Object.Destroy(itemInstance.gameObject);
                items.Remove(instanceId);
                return itemInstance.itemId;
            }
            return -1;
        }

        internal void ApplyParabolicTrajectory(int instanceId)
        {
            if (!items.TryGetValue(instanceId, out ItemInstance item))
                return;

            // Seeding from the game seed plus the instance id makes one instance's throw repeat
            // for the same seed, without drawing from the shared random stream.
            ulong seed = gameManager.random.GetSeed() + (ulong)instanceId;
            RNGState rngState = new RNGState();
            RandomXoroshiro.Seed(ref rngState, seed);
            float trajectoryHeight = 1f + RandomXoroshiro.NextFloat(ref rngState) * 5f;

            float trajectorySize = 1.6f + RandomXoroshiro.NextFloat(ref rngState) * 1.5f;
            float angle = 0;
            bool success = false;
            // Tries up to five headings, casting from half a unit above the item along the throw.
            // The first heading with no Default-layer hit within trajectorySize is used.
            for (int i = 0; i < 5; i++)
            {
                angle += RandomXoroshiro.NextFloat(ref rngState) * Mathf.PI * 2.0f;
                var testDirection = new Vector3(trajectorySize * Mathf.Cos(angle), 0.0f, trajectorySize * Mathf.Sin(angle));
                if (!Physics.Raycast(new Ray(item.gameObject.transform.position + new Vector3(0.0f, 0.5f, 0.0f), testDirection), trajectorySize, LayerMask.GetMask(new string[] { "Default" })))
                {
                    success = true;
                    break;
                }

                // After a blocked try, the angle is reset to a multiple of 72 degrees before the
                // next random offset is added, so retries spread around the circle; the first
                // failure resets it to 0.
                angle = i * 72 * Mathf.Deg2Rad;
            }
            // If all five tries are blocked, the last angle is kept and the throw is shortened to
            // the distance of the obstacle.
            if (!success)
            {
                var testDirection = new Vector3(trajectorySize * Mathf.Cos(angle), 0.0f, trajectorySize * Mathf.Sin(angle));
                if (Physics.Raycast(new Ray(item.gameObject.transform.position + new Vector3(0.0f, 0.5f, 0.0f), testDirection), out RaycastHit hitInfo, trajectorySize, LayerMask.GetMask(new string[] { "Default" })))
                {
                    trajectorySize = hitInfo.distance;
                }
            }

            var endPos = item.gameObject.transform.position + new Vector3(trajectorySize * Mathf.Cos(angle), 0.0f, trajectorySize * Mathf.Sin(angle));

            // Casts down from 1 unit above the landing point and rests the item 0.07 above the
            // surface it finds.
            if (Physics.Raycast(new Ray(endPos + new Vector3(0.0f, 1.0f, 0.0f), Vector3.down), out RaycastHit hitInfo2, 30, LayerMask.GetMask(new string[] { "Default" })))
            {
                endPos.y = hitInfo2.point.y + 0.07f;
            }

            // Setting progress to 0 is what starts the animation in Update.
            item.trajectoryProgress = 0.0f;
            item.trajectoryStart = item.gameObject.transform.position;
            item.trajectoryEnd = endPos;
            item.trajectoryHeight = trajectoryHeight;
        }

        internal void Update()
        {
            foreach (var item in items.Values)
            {
                if (item.item.visibleBehaviour.IsVisible)
                {
                    // Fog is sampled 0.4 above the item on every sixth frame only, and the last
                    // result is reused in between.
                    if(Time.frameCount % 6 == 0)
                        item.lastVisible = gameManager.FogOfWarManager.PointIsVisible(item.gameObject.transform.position + new Vector3(0f, 0.4f, 0f));

                    var targetTransparency = item.lastVisible ? 1f : 0f;
                    // Fades at 3 units per second, so a full fade takes a third of a second.
                    var newTransparency = Mathf.MoveTowards(item.itemTransparency, targetTransparency, Time.deltaTime * 3f);
                    if (newTransparency != item.itemTransparency)
                    {
                        // Material mode follows the fade level: opaque at exactly 1, switched to
                        // transparent when leaving either end, and at 0 only the opacity is set.
                        if (newTransparency != 0)
                        {
                            if (newTransparency == 1f)
                                TransparencyManager.MakeOpaque(item.item.itemMaterial);
                            else
                            {
                                if (item.itemTransparency == 0)
                                    TransparencyManager.MakeTransparent(item.item.itemMaterial);
                                else if (item.itemTransparency == 1)
                                    TransparencyManager.MakeTransparent(item.item.itemMaterial);

                                TransparencyManager.SetOpacity(item.item.itemMaterial, newTransparency);
                            }
                        }
                        else
                            TransparencyManager.SetOpacity(item.item.itemMaterial, 0f);

                        var psColor = item.item.psMaterial.GetColor("_Color");
                        // Particle alpha scales with the fade: halfway gives half of
                        // defaultParticleColor.
                        psColor.a = Mathf.LerpUnclamped(0, item.item.defaultParticleColor, newTransparency);
                        item.item.psMaterial.SetColor("_Color", psColor);

                        item.itemTransparency = newTransparency;
                    }
                }

                if (item.trajectoryProgress != 1)
                {
                    var pos = Vector3.LerpUnclamped(item.trajectoryStart, item.trajectoryEnd, item.trajectoryProgress);
                    // The sine adds the arc: the offset is 0 at both ends and reaches
                    // trajectoryHeight at progress 0.5.
                    pos.y += Mathf.Sin(item.trajectoryProgress * Mathf.PI) * item.trajectoryHeight;
                    item.gameObject.transform.position = pos;
                    // The spin rate is 1, 2 or 3 times the base, chosen by instance id, so
                    // neighbouring items tumble differently.
                    var spinSpeed = item.instanceId % 3 + 1;
                    item.gameObject.transform.Rotate(Vector3.right, spinSpeed * Time.deltaTime * 300);
                    item.gameObject.transform.Rotate(-Vector3.back, spinSpeed * Time.deltaTime * 30);
                    item.gameObject.transform.Rotate(-Vector3.down, spinSpeed * Time.deltaTime * 600);

                    // Progress grows by 2 per second, so a throw lasts about half a second.
                    item.trajectoryProgress += Time.deltaTime * 2.0f;

                    // Snapping to the end point and the stored rotation removes the last frame's
                    // overshoot and any leftover spin.
                    if (item.trajectoryProgress >= 1.0f)
                    {
                        item.trajectoryProgress = 1.0f;
                        item.gameObject.transform.position = item.trajectoryEnd;
                        item.gameObject.transform.rotation = item.initialRotation;
                    }
                }
            }
        }

        public void FindNearestItemInstance(Vector3 pos, float radius)
        {
            float nearestDistance = float.MaxValue;
            // The previous target's progress is reset before the search, so only the new target
            // can show it.
            if(PickupTarget != null)
                PickupTarget.item.SetProgress(0.0f);
            PickupTarget = null;
            int consumableIdNotBeAdded = -1;
            foreach (var instance in items.Values)
            {
                if (instance.trajectoryProgress != 1)
                    continue;
                if(!instance.item.visibleBehaviour.IsVisible)
                    continue;

                var itemPos = instance.gameObject.transform.position;
                // Distance is measured on the ground plane, ignoring height.
                float distance = Vector2.Distance(new Vector2(itemPos.x, itemPos.z), new Vector2(pos.x, pos.z));
                // Keeps the closest item within radius; an item exactly at radius still counts.
                if (distance >= nearestDistance || distance > radius)
                    continue;

                // Beyond 0.6 the item must be in line of sight. The first hit from pos toward it,
                // ignoring the player layer and within twice the radius, must be the item's own
                // root transform, so a wall or a child collider rejects it.
                if (distance > 0.6f)
                {
                    //Second check for 'raycast' check
                    if (!Physics.Raycast(pos, (itemPos - pos), out RaycastHit hit, radius * 2, ~(1 << playerLayer)))
                        continue;
                    if (hit.transform != null && hit.transform != instance.gameObject.transform)
                        continue;
                }

                // A consumable the HUD cannot take is remembered rather than targeted. The player
                // position is recorded only when this consumable differs from the last one
                // reported.
                if(Settings.Instance.itemSettings.Items[instance.itemId].data.slot == SlotType.Consumables && !gameManager.HUD.consumables.CanBeAdded(instance.itemId))
                {
                    consumableIdNotBeAdded = instance.instanceId;
                    if(lastConsumableId != consumableIdNotBeAdded)
                        lastTryConsumablePickupPos = pos;
                    continue;
                }
                
                // A valid target found after a blocked consumable cancels that report for this
                // call.
                consumableIdNotBeAdded = -1;
                nearestDistance = distance;
                PickupTarget = instance;
            }

            // The inventory-full message needs no target, a blocked consumable other than the last
            // one reported, and more than 3 seconds since the last message.
            if (PickupTarget == null && consumableIdNotBeAdded != -1 && lastConsumableId != consumableIdNotBeAdded && Time.time - lastConsumableIdShow > 3.0f)
            {
                lastConsumableId = consumableIdNotBeAdded;
                lastConsumableIdShow = Time.time;
                gameManager.HUD.ShowLocalPlayerMessage(LocalizationManager.GetLocalizedValue("inventoryIsFullMessage"));
            }
            // Moving more than 0.3 from where the blocked consumable was met forgets it, so coming
            // back to it can show the message again.
            if (lastConsumableId != -1 && PickupTarget == null && Vector3.Distance(lastTryConsumablePickupPos, pos) > 0.3f)
            {
                lastConsumableId = -1;
            }
        }

        /// <summary>
        /// Unlike FindNearestItemInstance, this leaves the target's progress as it is.
        /// </summary>
        public void ClearPickupTarget()
        {
            PickupTarget = null;
        }
    }
}
