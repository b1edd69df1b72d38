/*
 * Builds a match and drives it. The constructor queues loading steps; a loader runs them before
 * the first Update. Each frame Update runs every manager in a fixed order, then, when this is not
 * a MultiplayerGameManager, plays the server's part: it applies the damage that grenades, mines,
 * the zone and explosions leave, heals medkits, ticks buffs down and decides win and loss. The
 * virtual Request methods are where avatars, bots, loot and the HUD ask for changes; here most of
 * them apply the change directly, and an override can replace that. Offline, chests and dropped
 * items take ids built from the local client id.
 */
using System;
using System.Collections.Generic;
using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.Game.HUD;
using Client.Game.Items;
using Client.Game.Vehicle;
using Client.MonoBehaviours;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby.Skills;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Client.Game
{
    /// <summary>
    /// The match: builds its managers, runs them each frame. Offline (tutorial, balance test) it also does the
    /// server's part: damage, deaths, pickups, drops, chests, buffs. MultiplayerGameManager sends those to the server.
    /// </summary>
    internal class GameManager
    {
        /// <summary>
        /// Of these, this class treats only Tutorial apart: no loot reset, no parachute, no zone,
        /// an unhurt player and no win or loss screen.
        /// </summary>
        internal enum GameMode
        {
            Normal,
            Battle,
            Tutorial,
            BalanceTest,
        }

        /// <summary>
        /// Fixed at construction.
        /// </summary>
        internal readonly GameMode gameMode;
        internal readonly GameRandom random = new GameRandom();
        /// <summary>
        /// Run in order by the loader (Main), one a frame, before the first Update.
        /// </summary>
        internal readonly Queue<Action<GameManager>> LoadingSteps = new Queue<Action<GameManager>>();

        /// <summary>
        /// Recounted by UpdateOffline each frame; when the local avatar dies it gives the place
        /// shown on the match-finished screen.
        /// </summary>
        internal int alivePlayersCount;
        /// <summary>
        /// While set, Update skips the input manager.
        /// </summary>
        internal bool disableInputManager;

        internal InputManager inputManager;
        internal MineManager mineManager;
        internal GrenadeManager grenadeManager;
        /// <summary>
        /// The HUD's belt and UpdateOffline both read this instance: the belt through the delegate
        /// set in CreateHud, UpdateOffline through its consumeIndex and consumeTimer.
        /// </summary>
        internal ConsumablesManager consumablesManger;

        internal AvatarManager AvatarManager { get; private set; }
        internal VehicleManager VehicleManager { get; private set; }
        internal LootManager LootManager { get; private set; }
        internal HUDView HUD { get; private set; }
        internal BotManager BotManager { get; private set; }
        internal EffectManager EffectManager { get; private set; }
        internal CameraController CameraController { get; private set; }
        internal GameAudioManager GameAudioManager { get; private set; }
        internal ItemManager ItemManager { get; private set; }
        internal ZoneInfoProcessor ZoneInfoProcessor { get; private set; }
        internal AirdropManager AirdropManager { get; private set; }
        internal ChestManager ChestManager { get; private set; }
        internal NotificationManager NotificationManager { get; private set; }
        internal FogOfWarManager FogOfWarManager { get; private set; }
        internal AudibilityManager AudibilityManager { get; private set; }

        internal World World { get; private set; }
        /// <summary>
        /// World position of the server's (and the map's) origin.
        /// </summary>
        internal Vector3 MapOffset { get; private set; }
        internal bool IsBusy { get; set; }
        /// <summary>
        /// Grows only while a local avatar exists and is never reset here.
        /// </summary>
        internal float TimeSinceLocalAvatarSpawn { get; private set; }

        Laser laser;
        TutorialManager tutorialManager;
        /// <summary>
        /// The one offline player, peer id 1.
        /// </summary>
        readonly PlayerInfo[] clients = { new PlayerInfo { peerId = 1, name = "Player" } };
        /// <summary>
        /// Health lost each second outside the safe zone.
        /// </summary>
        const int ZoneDamage = 5;

        /// <summary>
        /// How many of consumablesManger's consumes UpdateOffline has already handled.
        /// </summary>
        int consumeIndex;
        /// <summary>
        /// Only its value modulo 100 goes into chest ids.
        /// </summary>
        int chestCount;
        /// <summary>
        /// Seconds gathered toward the next zone-damage tick.
        /// </summary>
        float zoneDamageTime;
        // When each of the local avatar's buffs loses its next tick.
        readonly Dictionary<BuffType, float> buffTickTimes = new Dictionary<BuffType, float>();
        /// <summary>
        /// Set once the win or loss screen has been shown, so neither is shown again.
        /// </summary>
        bool gameOver;

        /// <summary>
        /// The steps are queued in this order so that the managers exist before the HUD and the
        /// offline spawn use them. SpawnOffline is queued only when this is not a
        /// MultiplayerGameManager.
        /// </summary>
        internal GameManager(GameMode gameMode)
        {
            this.gameMode = gameMode;
            LoadingSteps.Enqueue(gameManager => gameManager.CreateManagers());
            LoadingSteps.Enqueue(gameManager => gameManager.CreateHud());
            if (Offline)
                LoadingSteps.Enqueue(gameManager => gameManager.SpawnOffline());
        }

        /// <summary>
        /// True for GameManager itself and for any subclass that is not a MultiplayerGameManager.
        /// </summary>
        bool Offline
        {
            get { return !(this is MultiplayerGameManager); }
        }

        internal virtual int LocalClientId
        {
            get { return clients[0].peerId; }
        }

        internal virtual PlayerInfo[] Clients
        {
            get { return clients; }
        }

        internal virtual PlayerInfo LocalClient
        {
            get { return clients[0]; }
        }

        /// <summary>
        /// Seconds since the scene loaded; medkit ends and buff ticks are timed against this.
        /// </summary>
        internal virtual float GameTime
        {
            get { return Time.timeSinceLevelLoad; }
        }

        /// <summary>
        /// A World must be in the scene, or World.left throws. AudibilityManager takes
        /// AvatarManager, so it is built after it. Vehicle hits are handled here only offline.
        /// </summary>
        void CreateManagers()
        {
            World = Object.FindObjectOfType<World>();
            MapOffset = new Vector3(World.left, 0f, World.bottom);
            ItemManager = new ItemManager();
            EffectManager = new EffectManager();
            GameAudioManager = new GameAudioManager();
            AvatarManager = new AvatarManager(this);
            VehicleManager = new VehicleManager(this);
            BotManager = new BotManager(this);
            CameraController = new CameraController(this);
            ZoneInfoProcessor = new ZoneInfoProcessor(this);
            AirdropManager = new AirdropManager();
            ChestManager = new ChestManager(this);
            NotificationManager = new NotificationManager(this);
            FogOfWarManager = new FogOfWarManager(this);
            AudibilityManager = new AudibilityManager(AvatarManager);
            LootManager = new LootManager(this);
            mineManager = new MineManager(this);
            grenadeManager = new GrenadeManager(this);
            consumablesManger = new ConsumablesManager(this);
            laser = new Laser(this);
            if (gameMode != GameMode.Tutorial)
                LootManager.ResetItems();
            if (Offline)
                VehicleManager.OnVehicleHit += DamageVehicle;
        }

        /// <summary>
        /// The belt's use delegate ignores clicks while there is no local avatar, because
        /// UseConsumable returns on null.
        /// </summary>
        void CreateHud()
        {
            HUD = new HUDView(this);
            HUD.consumables.useConsumable = itemId => consumablesManger.UseConsumable(AvatarManager.LocalAvatar, itemId);
            HUD.consumables.dispose = DisposeConsumable;
            inputManager = new InputManager(this);
        }

        /// <summary>
        /// The local avatar takes the first child of PlayerSpawnPoints. Outside the tutorial it
        /// starts 8 units above that point and parachutes down. With 10 spawn points there are 9
        /// bots. Vehicles take ids from 1, in the order of the VehicleSpawnPoints children.
        /// </summary>
        void SpawnOffline()
        {
            var points = GameObject.Find("PlayerSpawnPoints").transform;
            if (LocalClient.skillSet == null)
                LocalClient.skillSet = FirstSkills(LocalClient.characterType);
            var avatar = AvatarManager.AddAvatar(LocalClientId, LocalClientId, LocalClient.characterType, LocalClient.skillSet, 0);
            avatar.Equipment.EquipItem(ItemManager.knifeItemId, EquipmentSlotType.None);
            avatar.OnSpawn();
            avatar.CalculateAttributes();
            avatar.ResetWeapon(false);
            avatar.Health = avatar.MaxHealth;
            var tutorial = gameMode == GameMode.Tutorial;
            avatar.character.transform.position = points.GetChild(0).position + (tutorial ? Vector3.zero : Vector3.up * 8);
            AvatarManager.SetLocalAvatar(avatar);
            if (!tutorial)
                avatar.Parachute();
            // The other spawn points get bots.
            BotManager.BotCount = points.childCount - 1;

            var vehiclePoints = GameObject.Find("VehicleSpawnPoints").transform;
            for (int i = 0; i < vehiclePoints.childCount; i++)
                VehicleManager.CreateVehicle(i + 1, vehiclePoints.GetChild(i).position, vehiclePoints.GetChild(i).rotation, Settings.Instance.vehicleSettings.maxHealth);

            if (gameMode == GameMode.Tutorial)
                tutorialManager = new TutorialManager(this);
            else
            {
                // The zone closes on the first centre, then on a point off it: the server's choice when there is one.
                var center = new Vector2(avatar.character.transform.position.x, avatar.character.transform.position.z) - new Vector2(MapOffset.x, MapOffset.z);
                // The centre is given relative to MapOffset, so it is in server coordinates; the
                // second centre lies 250 units along x.
                ZoneInfoProcessor.SetupZone(new List<Vector2> { center, center + new Vector2(250f, 0f) });
            }
        }

        // Offline the player plays the character's first skills, at their first level.
        static SkillSet FirstSkills(CharacterType characterType)
        {
            // Takes the matching skills in the dictionary's enumeration order until every slot is
            // filled.
            var skillSet = new SkillSet();
            int slot = 0;
            foreach (var skill in SkillSystem.skills.Values)
            {
                // Once the slots are full the loop keeps going but adds nothing more.
                if (skill.characterType != characterType || slot == skillSet.skills.Length)
                    continue;
                // itemId is the index of the item whose data is named after the skill, or -1 when
                // there is none.
                skillSet.skills[slot++] = new Skill
                {
                    Name = skill.Name,
                    Code = skill.Code,
                    type = skill.type,
                    characterType = characterType,
                    level = 1,
                    itemId = Array.FindIndex(Settings.Instance.itemSettings.Items, item => item.data.name == skill.Name),
                };
            }
            return skillSet;
        }

        /// <summary>
        /// Input is read first so that this frame's actions reach the managers, and effects update
        /// after the managers that emit them. UpdateOffline comes last, so it handles the damage
        /// that grenades and mines queued this same frame.
        /// </summary>
        internal virtual void Update()
        {
            if (!disableInputManager)
                inputManager.Update();
            tutorialManager?.Update();
            BotManager.Update();
            AvatarManager.Update();
            VehicleManager.Update();
            grenadeManager.Update();
            consumablesManger.Update();
            LootManager.Update();
            mineManager.Update();
            AudibilityManager.Update();
            FogOfWarManager.Update();
            ZoneInfoProcessor.Update();
            ChestManager.Update();
            laser.Update();
            EffectManager.Update();
            UpdateConsumables();
            HUD.Update();
            if (AvatarManager.LocalAvatar != null)
                TimeSinceLocalAvatarSpawn += Time.deltaTime;
            if (Offline)
                UpdateOffline();
        }

        /// <summary>
        /// The camera moves after every avatar and vehicle has moved this frame.
        /// </summary>
        internal virtual void LateUpdate()
        {
            CameraController.LateUpdate();
        }

        internal virtual void Stop()
        {
            AvatarManager.Clear();
            LootManager.Cleanup();
        }

        // The belt shows the local avatar's consumables and skills: the slots not set this frame are cleared.
        void UpdateConsumables()
        {
            // UpdateVersion starts a pass, each Set call marks its slot, and Clear then empties
            // the slots no call marked; the roll item is kept off the belt.
            var avatar = AvatarManager.LocalAvatar;
            if (avatar == null)
                return;
            HUD.consumables.UpdateVersion();
            foreach (var pair in avatar.Inventory)
            {
                var data = Settings.Instance.itemSettings.Items[pair.Key].data;
                if (data is PassiveSkill)
                    HUD.consumables.SetPassiveConsumable(pair.Key);
                else if (data is ConsumableItemData && pair.Key != ItemManager.RollItemId)
                    HUD.consumables.SetConsumableAmount(pair.Key, pair.Value);
            }
            HUD.consumables.Clear();
        }

        // The server's part of a match, done here when there is no server.
        void UpdateOffline()
        {
            // Offline nothing else reads these queues: after damage is applied, all six are
            // emptied, including projectiles, interruptions, new mines and mine explosions.
            foreach (var damage in grenadeManager.pendingDamage)
                ApplyHit(AvatarManager.GetAvatar(damage.victimAvatar), damage.culprit, damage.itemId, damage.damage, damage.buff);
            foreach (var damage in mineManager.pendingDamage)
                ApplyHit(AvatarManager.GetAvatar(damage.victimPeer), damage.culpritPeer, damage.weaponId, damage.damage, damage.buffApplied);
            grenadeManager.pendingDamage.Clear();
            grenadeManager.pendingProjectiles.Clear();
            grenadeManager.pendingInterruption.Clear();
            mineManager.pendingDamage.Clear();
            mineManager.pendingMines.Clear();
            mineManager.pendingMineExplosion.Clear();

            // pendingConsumable holds the item id shifted left 16 by ConsumablesManager, and >> 16
            // recovers it. A heal is due when an unhandled consume exists and its timer has less
            // than 0.2 seconds left.
            var avatar = AvatarManager.LocalAvatar;
            // A medkit heals as its use ends (MultiplayerGameManager sends Medkit then).
            if (avatar != null && avatar.pendingConsumable >= 0 && consumeIndex < consumablesManger.consumeIndex && consumablesManger.consumeTimer < 0.2f)
            {
                // Catching up to the manager's count handles several quick consumes as one.
                consumeIndex = consumablesManger.consumeIndex;
                var consumable = (ConsumableItemData)Settings.Instance.itemSettings.Items[avatar.pendingConsumable >> 16].data;
                if (consumable.effect == ConsumableEffect.Healing)
                {
                    // The bonus is a percentage: EffectHealth 50 with a bonus of 20 heals 60,
                    // capped at MaxHealth. A bonus of -150 gives -25, which heals 0.
                    float heal = consumable.EffectHealth * (1f + avatar.attributes.GetCalculatedValue(AttributeType.RelativeTakenHealBonus) * 0.01f);
                    avatar.Health = Mathf.Min(avatar.MaxHealth, avatar.Health + Mathf.Max(0, (int)heal));
                }
            }

            // A buff loses a tick each period from when it was given, as the server counts them (its state tells it online).
            if (avatar != null)
                foreach (var buff in avatar.buffs)
                    if (buff.isActive && buffTickTimes.TryGetValue(buff.buffType, out float tickTime) && GameTime >= tickTime)
                    {
                        // The next tick is set from the scheduled time, not the current one, so
                        // late frames do not drift: given at 10 with period 2, ticks fall at 12,
                        // 14 and so on, even when a frame lands at 12.3.
                        buffTickTimes[buff.buffType] = tickTime + buff.period;
                        avatar.SetBuffDuration(buff.buffType, buff.remainingTicks - 1, buff.period, buff.amount);
                    }

            // Outside the safe zone the avatar is hurt each second.
            zoneDamageTime += Time.deltaTime;
            if (zoneDamageTime >= 1f)
            {
                // Subtracting one second keeps the remainder, so a frame ending at 1.3 seconds
                // leaves 0.3 toward the next tick.
                zoneDamageTime -= 1f;
                var zone = ZoneInfoProcessor.GetZoneInfo().curZone;
                var center = new Vector3(zone.center.x, 0f, zone.center.y) + MapOffset;
                // No damage while the zone's radius is 0 or less; the distance ignores height.
                if (avatar != null && zone.radius > 0f && Utility.DistanceXZ(avatar.character.transform.position, center) > zone.radius)
                    ApplyHit(avatar, (int)DamageSource.Zone, (int)DamageSource.Zone, ZoneDamage, false);
            }

            // The count includes the local avatar; once it dies, ApplyHit clears LocalAvatar, so a
            // later count of one alive cannot show a win.
            alivePlayersCount = 0;
            foreach (var a in AvatarManager.avatars)
                if (a.Health > 0)
                    alivePlayersCount++;
            if (avatar != null && alivePlayersCount == 1 && !gameOver && gameMode != GameMode.Tutorial)
            {
                gameOver = true;
                HUD.matchFinishedScreen.ShowWinMessage();
                GameAudioManager.PlayWin();
            }
        }

        /// <summary>
        /// Bot shooters' damage is scaled first. Piercing is the shooter's ArmorPiercing percentage
        /// as a fraction in 0..1, and only the unpierced part can be absorbed by armor. For damage
        /// 40 with 25 percent piercing, 30 is absorbable: with 20 armor, 20 is absorbed and health
        /// loses 20; with 50 armor, 30 is absorbed and health loses 10.
        /// </summary>
        void ApplyHit(AvatarController victim, int shooterId, int weaponId, int damage, bool buffApplied)
        {
            if (victim == null || victim.Health <= 0)
                return;
            // The tutorial's player is not hurt: its health is not shown, and the tutorial plays on to its end.
            if (gameMode == GameMode.Tutorial && victim == AvatarManager.LocalAvatar)
                return;
            var shooter = AvatarManager.GetAvatar(shooterId);
            if (shooter != null && shooter.IsBot)
                damage = (int)(damage * BotManager.BotDamageMultiplier);
            float piercing = shooter == null ? 0f : Mathf.Clamp01(shooter.attributes.GetCalculatedValue(AttributeType.ArmorPiercing) * 0.01f);
            int absorbed = Mathf.Min(victim.Armor, (int)(damage * (1f - piercing)));
            victim.Armor -= absorbed;
            victim.Health = Mathf.Max(0, victim.Health - (damage - absorbed));
            var item = Settings.Instance.itemSettings.GetItem(weaponId);
            if (buffApplied && item != null && item.buff != BuffType.None)
            {
                victim.AddBuff(item.buff, item.buffTicks, item.buffPeriod, item.buffAmount, item.buffMaxAmount);
                // The first tick of the buff falls one period after it is given.
                buffTickTimes[item.buff] = GameTime + item.buffPeriod;
            }
            if (victim.Health > 0)
                return;

            // Offline the only player is the local one; bots die through the BotManager.
            var impulse = shooter == null ? Vector3.zero : (victim.character.transform.position - shooter.character.transform.position).normalized * 20f;
            // The body is pushed 20 units of impulse away from the shooter, or not at all when
            // there is no shooter.
            victim.OnDeath(impulse);
            if (victim != AvatarManager.LocalAvatar)
                return;
            // The local player's primary and secondary weapons drop in a chest one unit in front
            // of the body; nothing drops when both slots are empty.
            RequestChestDrop(Rarity.Player, victim.character.transform.position + victim.character.transform.forward, victim.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon), victim.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon));
            AvatarManager.SetLocalAvatar(null);
            if (gameMode == GameMode.Tutorial || gameOver)
                return;
            gameOver = true;
            CameraController.DeathCamMode = true;
            // Counted before this death, so the count still includes the victim: with three alive,
            // the player finishes third.
            int place = alivePlayersCount;
            // Negative shooter ids are DamageSource values such as the zone.
            if (shooterId < 0)
                HUD.matchFinishedScreen.ShowLoseMessage((DamageSource)shooterId, place);
            else if (shooter == victim)
                HUD.matchFinishedScreen.ShowSuicideMessage(place);
            else
                HUD.matchFinishedScreen.ShowLoseMessage(shooter != null && shooter.IsBot ? BotManager.GetBotName(shooterId) : "Unknown", place);
            GameAudioManager.PlayLose();
        }

        void DamageVehicle(int shooterId, int vehicleId, int damage, Vector3 position)
        {
            var vehicle = VehicleManager.GetVehicle(vehicleId);
            // Shooter ids of 200 and up get the bot damage multiplier; the vehicle is destroyed at
            // 0 health or below.
            vehicle.health -= shooterId >= 200 ? (int)(damage * BotManager.BotDamageMultiplier) : damage;
            if (vehicle.health <= 0)
                VehicleManager.DestroyVehicle(vehicleId);
        }

        /// <summary>
        /// Takes one from the local inventory and throws it to the ground; an entry that reaches 0
        /// stays in the inventory.
        /// </summary>
        void DisposeConsumable(int itemId)
        {
            var avatar = AvatarManager.LocalAvatar;
            if (avatar == null || !avatar.Inventory.TryGetValue(itemId, out int amount) || amount <= 0)
                return;
            avatar.Inventory[itemId] = amount - 1;
            RequestItemDrop(itemId, avatar.character.transform.position, true);
        }

        /// <summary>
        /// Offline the hit is applied at once, with the shooter's armor piercing and the bot damage
        /// multiplier.
        /// </summary>
        internal virtual void RequestHitPlayer(int shooterId, int victimInstance, int weaponId, int damage, bool buffApplied)
        {
            if (Offline)
                ApplyHit(AvatarManager.GetAvatar(victimInstance), shooterId, weaponId, damage, buffApplied);
        }

        /// <summary>
        /// Only avatars that are bots are hit; BotManager applies the damage.
        /// </summary>
        internal virtual void RequestHitBot(int victimId, int shooterId, int weaponId, int damage, int piercing, bool buffApplied)
        {
            var bot = AvatarManager.GetAvatar(victimId);
            if (bot != null && bot.IsBot)
                BotManager.HitBot(shooterId, bot, weaponId, damage, buffApplied, false);
        }

        /// <summary>
        /// Every client shows the blast and adds its noise, but only the client whose avatar caused
        /// it goes on to deal damage.
        /// </summary>
        internal void RequestExplosion(int culpritId, int itemId, Vector3 position, float radius, int damage, int ownerId, bool buffApplied)
        {
            EffectManager.CreateExplosion(position, radius, ownerId != AvatarManager.LocalAvatarId);
            AudibilityManager.AddNoise(AudibilityManager.NoiseType.Explosion, position);
            if (!AvatarManager.IsLocal(culpritId))
                return;
            mineManager.Explosion(culpritId, damage, position, radius);
            foreach (var avatar in AvatarManager.avatars)
            {
                // Bots, the culprit, dead avatars and avatars outside the radius (squared distance
                // against squared radius) are skipped.
                if (avatar.IsBot || avatar.id == culpritId || avatar.Health <= 0 || (avatar.character.transform.position - position).sqrMagnitude > radius * radius)
                    continue;
                // A percentage: 100 damage with a bonus of -30 becomes 70, and never less than 0.
                float bonus = avatar.attributes.GetCalculatedValue(AttributeType.RelativeTakenExplosiveDamageBonus) * 0.01f;
                RequestHitPlayer(culpritId, avatar.id, itemId, Mathf.Max(0, (int)(damage * (1f + bonus))), buffApplied);
            }
        }

        internal virtual int RequestItemPickup(int instanceId)
        {
            return LootManager.PickupItem(instanceId);
        }

        internal virtual void RequestItemDrop(int itemId, Vector3 position, bool applyParabolicTrajectory = false)
        {
            if (itemId < 0)
                return;
            // Ids are LocalClientId * 500 plus a running offset: client 1 with offset 3 drops item
            // 503. A negative item id drops nothing.
            int instanceId = LocalClientId * 500 + LootManager.instanceOffset++;
            LootManager.SetItem(instanceId, itemId, position);
            if (applyParabolicTrajectory)
                LootManager.ApplyParabolicTrajectory(instanceId);
        }

        /// <summary>
        /// There is no null check, so a local avatar must exist. Attributes are recalculated and
        /// the weapon reset after the change.
        /// </summary>
        internal void RequestLocalPlayerEquip(int itemId, EquipmentSlotType slot)
        {
            var avatar = AvatarManager.LocalAvatar;
            avatar.Equipment.EquipItem(itemId, slot);
            avatar.CalculateAttributes();
            avatar.ResetWeapon(false);
        }

        internal void RequestLocalPlayerUnequip(EquipmentSlotType slot)
        {
            var avatar = AvatarManager.LocalAvatar;
            avatar.Equipment.UnequipItem(slot);
            avatar.CalculateAttributes();
            avatar.ResetWeapon(false);
        }

        /// <summary>
        /// Armor is capped at MaxArmor.
        /// </summary>
        internal virtual void RequestGiveArmor(int armor)
        {
            var avatar = AvatarManager.LocalAvatar;
            if (avatar != null)
                avatar.Armor = Mathf.Min(avatar.MaxArmor, avatar.Armor + armor);
        }

        /// <returns>The chest's id; negative when there is nothing to drop.</returns>
        internal virtual int RequestChestDrop(Rarity rarity, Vector3 position, int weapon1, int weapon2)
        {
            if (weapon1 < 0 && weapon2 < 0)
                return -1;
            // Postfix ++ applies before %: with chestCount at 104, client 1 gets chest 104 and
            // chestCount becomes 105. Ids repeat every 100 chests.
            int chestId = LocalClientId * 100 + chestCount++ % 100;
            ChestManager.AddChest(rarity, position, weapon1, weapon2, chestId);
            return chestId;
        }

        // The opener opens the airdrop or chest itself; offline there is no one else to tell.
        internal virtual void RequestAirdropOpen(int id)
        {
        }

        internal virtual void RequestChestOpen(int id)
        {
        }

        /// <summary>
        /// Works like the buff path in ApplyHit, but on the local avatar and without a hit.
        /// </summary>
        internal virtual void RequestApplyBuff(int itemId)
        {
            var avatar = AvatarManager.LocalAvatar;
            var item = Settings.Instance.itemSettings.GetItem(itemId);
            if (avatar != null && item != null)
            {
                avatar.AddBuff(item.buff, item.buffTicks, item.buffPeriod, item.buffAmount, item.buffMaxAmount);
                buffTickTimes[item.buff] = GameTime + item.buffPeriod;
            }
        }

        /// <summary>
        /// Health never goes below 0; every mine with the id is hit.
        /// </summary>
        internal virtual void RequestMineHit(int mineId, int shooterId, int damage)
        {
            foreach (var mine in mineManager.mines)
                if (mine.id == mineId)
                    mine.health = Mathf.Max(0, mine.health - damage);
        }

        internal virtual void RequestFinishingHit(int killerId, int victimId)
        {
            var victim = AvatarManager.GetAvatar(victimId);
            if (victim == null)
                return;
            // Damage is the knee state's full health plus the depth of deathHealth: deathHealth
            // -50 and kneeStateMaxHealth 100 give 150.
            int damage = Mathf.Abs(Settings.Instance.kneeStateSettings.deathHealth) + Settings.Instance.kneeStateSettings.kneeStateMaxHealth;
            if (victim.IsBot)
                RequestHitBot(victimId, killerId, (int)DamageSource.Finishing, damage, 1, false);
            else
                RequestHitPlayer(killerId, victimId, (int)DamageSource.Finishing, damage, false);
        }

        /// <summary>
        /// These analytics hooks do nothing here.
        /// </summary>
        internal virtual void SendAnalyticsUseConsumable(ConsumableItemData consumable)
        {
        }

        internal virtual void SendAnalyticsExitMatch()
        {
        }
    }
}
