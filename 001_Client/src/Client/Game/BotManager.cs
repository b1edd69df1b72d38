using System.Collections.Generic;
using Client.Game.Attributes;
using Client.Game.Buffs;
using Client.Game.Items;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Bots (avatar ids from 200): the ones this client simulates walk about and shoot whoever they see; the others'
    /// are played from the network. A bot's death is logged for the server.
    /// </summary>
    internal class BotManager
    {
        internal class BotController
        {
            internal AvatarController avatarController;
            /// <summary>
            /// Peers whose avatars are near enough to be sent the bot's state.
            /// </summary>
            internal readonly List<int> nearAvatars = new List<int>();
            internal Vector3 destination;
            /// <summary>
            /// Whom the bot has in sight, since when.
            /// </summary>
            internal AvatarController target;
            internal float targetTime;
        }

        internal struct BotDeathLogEntry
        {
            public int killerId;
            public int victimId;
        }

        /// <summary>
        /// Bots' hits hurt players this much less.
        /// </summary>
        internal const float BotDamageMultiplier = 0.5f;
        const int FirstBotId = 200;
        const int BotsPerPeer = 20;
        const float NearDistance = 100f;
        /// <summary>
        /// A bot opens fire on whom it has had in sight this long.
        /// </summary>
        const float ReactionTime = 1.5f;

        static readonly string[] names = { "Viper", "Ghost", "Hunter", "Raven", "Blaze", "Shadow", "Falcon", "Wolf", "Cobra", "Storm" };

        internal readonly List<BotController> bots = new List<BotController>();
        internal readonly List<BotDeathLogEntry> botDeathLog = new List<BotDeathLogEntry>();

        readonly GameManager gameManager;

        internal BotManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        /// <summary>
        /// How many bots of this client's are dead: the length of the log sent to the server.
        /// </summary>
        internal int BotPacketId
        {
            get { return botDeathLog.Count; }
        }

        /// <summary>
        /// How many bots this client keeps: missing ones are spawned.
        /// </summary>
        internal int BotCount
        {
            set
            {
                while (bots.Count < value)
                    SpawnBot();
            }
        }

        internal string GetBotName(int id)
        {
            return names[id % names.Length];
        }

        void SpawnBot()
        {
            var avatarManager = gameManager.AvatarManager;
            int id = FirstBotId + gameManager.LocalClientId * BotsPerPeer;
            while (bots.Exists(b => b.avatarController.id == id))
                id++;
            var points = GameObject.Find("PlayerSpawnPoints").transform;
            var itemManager = gameManager.ItemManager;
            var avatar = avatarManager.AddAvatar(id, gameManager.LocalClientId, (CharacterType)(id % 3), null, 0);
            avatar.IsBot = true;
            avatar.Equipment.EquipItem(itemManager.knifeItemId, EquipmentSlotType.None);
            avatar.Equipment.EquipItem(itemManager.assaultRifleItemId, EquipmentSlotType.PrimaryWeapon);
            avatar.Inventory[Settings.Instance.itemSettings.Items[itemManager.assaultRifleItemId].baseItem] = 1000;
            avatar.OnSpawn();
            avatar.CalculateAttributes();
            avatar.ResetWeapon(false);
            avatar.Health = avatar.MaxHealth;
            avatar.character.transform.position = points.GetChild((bots.Count + 1) % points.childCount).position;
            // Online every spawn point is a player's: the bot starts out of its weapon's reach of it.
            if (gameManager is MultiplayerGameManager)
                avatar.character.transform.position += Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward * avatar.attributes.GetCalculatedValue(AttributeType.WeaponRange);
            // The tutorial moves its bots itself.
            avatar.IsEnabledLocalTransformSimulation = gameManager.gameMode != GameManager.GameMode.Tutorial;
            bots.Add(new BotController { avatarController = avatar, destination = avatar.character.transform.position });
        }

        /// <summary>
        /// Another client's bot, as its state packets show it.
        /// </summary>
        internal AvatarController InitRemoteBot(int avatarId, int ownerPeerId, CharacterType characterType)
        {
            var avatar = gameManager.AvatarManager.AddAvatar(avatarId, ownerPeerId, characterType, null, 0);
            avatar.IsBot = true;
            avatar.Equipment.EquipItem(gameManager.ItemManager.knifeItemId, EquipmentSlotType.None);
            avatar.OnSpawn();
            avatar.CalculateAttributes();
            avatar.ResetWeapon(false);
            return avatar;
        }

        internal void Update()
        {
            foreach (var bot in bots)
            {
                var avatar = bot.avatarController;
                bot.nearAvatars.Clear();
                foreach (var other in gameManager.AvatarManager.avatars)
                    if (!other.IsBot && !other.isLocalAvatar && other.Health > 0 && (other.character.transform.position - avatar.character.transform.position).sqrMagnitude < NearDistance * NearDistance)
                        bot.nearAvatars.Add(other.peerId);
                if (gameManager.gameMode != GameManager.GameMode.Tutorial && avatar.CurrentState == AvatarController.State.Foot)
                    Think(bot);
            }
        }

        // Shoots the nearest avatar in sight and range; else walks to a spawn point.
        void Think(BotController bot)
        {
            var avatar = bot.avatarController;
            var position = avatar.character.center.position;
            float range = avatar.attributes.GetCalculatedValue(AttributeType.WeaponRange);
            AvatarController target = null;
            foreach (var other in gameManager.AvatarManager.avatars)
            {
                if (other == avatar || other.Health <= 0 || other.CurrentState == AvatarController.State.Dead || other.CurrentState == AvatarController.State.Parachute || !other.Visible)
                    continue;
                var direction = other.character.center.position - position;
                if (direction.magnitude < range && FogOfWarManager.InSight(position, other.character.center.position))
                {
                    target = other;
                    range = direction.magnitude;
                }
            }

            if (target != bot.target)
            {
                bot.target = target;
                bot.targetTime = Time.time;
            }
            if (target != null)
            {
                avatar.TargetPosition = target.character.center.position;
                avatar.TargetLocked = true;
                avatar.WishDirection = avatar.TargetPosition - position;
                avatar.Buttons = Time.time - bot.targetTime < ReactionTime ? Buttons.None : Buttons.Fire;
                avatar.CalculateVelocityByInput(Vector3.zero);
                return;
            }

            var way = bot.destination - avatar.character.transform.position;
            way.y = 0f;
            if (way.magnitude < 1f)
            {
                var points = GameObject.Find("PlayerSpawnPoints").transform;
                bot.destination = points.GetChild(Random.Range(0, points.childCount)).position + Random.insideUnitSphere * 5f;
            }
            avatar.TargetLocked = false;
            avatar.Buttons = Buttons.None;
            avatar.WishDirection = way;
            avatar.CalculateVelocityByInput(way.normalized);
        }

        /// <summary>
        /// Damage to a bot this client simulates. An explosion's buff is given by ExplodeBots, not by the weapon.
        /// </summary>
        internal void HitBot(int shooterId, AvatarController bot, int weaponId, int damage, bool buffApplied, bool explosion)
        {
            if (bot.Health <= 0)
                return;
            var item = Settings.Instance.itemSettings.GetItem(weaponId);
            if (buffApplied && !explosion && item != null && item.buff != BuffType.None)
                bot.AddBuff(item.buff, item.buffTicks, item.buffPeriod, item.buffAmount, item.buffMaxAmount);
            if (shooterId == gameManager.AvatarManager.LocalAvatarId)
                gameManager.AvatarManager.LocalAvatar.DeathMark(bot.id, weaponId);
            bot.Health = Mathf.Max(0, bot.Health - damage);
            if (bot.Health == 0)
                BotDeath(shooterId, bot.id, false, 20);
        }

        /// <summary>
        /// The bots of this client's in radius take the blast.
        /// </summary>
        internal void ExplodeBots(int culpritId, Vector3 position, float radius, int damage, BuffType buff, float buffAmount, float buffPeriod, int buffTicks, float buffMaxAmount)
        {
            foreach (var bot in bots.ToArray())
            {
                var avatar = bot.avatarController;
                if (avatar.id == culpritId || avatar.Health <= 0 || (avatar.character.transform.position - position).sqrMagnitude > radius * radius)
                    continue;
                if (buff != BuffType.None)
                    avatar.AddBuff(buff, buffTicks, buffPeriod, buffAmount, buffMaxAmount);
                HitBot(culpritId, avatar, -1, damage, false, true);
            }
        }

        /// <summary>
        /// A bot dies, thrown away from its killer. A death here of this client's bot is logged for the server;
        /// confirmed is the server's word (the death log).
        /// </summary>
        internal void BotDeath(int killerId, int victimId, bool confirmed, int impulse)
        {
            int index = bots.FindIndex(b => b.avatarController.id == victimId);
            if (index >= 0)
            {
                bots.RemoveAt(index);
                if (!confirmed)
                {
                    botDeathLog.Add(new BotDeathLogEntry { killerId = killerId, victimId = victimId });
                    // Offline nobody else counts the kill.
                    if (!(gameManager is MultiplayerGameManager) && killerId == gameManager.AvatarManager.LocalAvatarId)
                    {
                        gameManager.LocalClient.kills++;
                        gameManager.HUD.ShowKillMessage(GetBotName(victimId));
                    }
                }
            }

            var bot = gameManager.AvatarManager.GetAvatar(victimId);
            if (bot == null || bot.CurrentState == AvatarController.State.Dead)
                return;
            var killer = gameManager.AvatarManager.GetAvatar(killerId);
            var direction = killer == null ? Vector3.zero : (bot.character.transform.position - killer.character.transform.position).normalized;
            bot.Health = 0;
            bot.OnDeath(direction * impulse);
        }
    }
}
