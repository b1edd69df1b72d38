/*
 * Tracks the local player's match statistics and reports them as analytics events through the game
 * network: loot pickups, consumable use, kills with the weapon used, a state snapshot every 15
 * seconds of game time, and a summary when the match ends. A kill is reported only once both
 * AddKill and SetLastHitWeaponId have been called for the same victim, in either order;
 * killedByLocalPlayer holds whichever half arrived first. The match summary likewise waits for
 * both SetMatchFinished and SetKillerWeaponId, except when the reason is Top1 or ExitMenu. Update
 * must be called regularly with the current game time to produce the snapshots.
 */
using System.Collections.Generic;
using Client.Analytics;
using Client.Game.Items;
using Client.MonoBehaviours;
using Client.Network;
using Client.Network.Game;

namespace Client.Game
{
    class AnalyticsSender
    {
        public enum MatchFinishReason
        {
            Top1,
            DeathByBot,
            DeathByPlayer,
            DeathByZone,
            DeathBySuicide,
            DeathByAirdrop,
            FellFromHeight,
            DeathByVehicle,
            DeathByVehicleExplosion,
            ExitMenu,
        }

        private const float sendInterval = 15.0f;

        /// <summary>
        /// Markers stored in killedByLocalPlayer meaning "kill reported, weapon not known yet".
        /// They are negative, so AddKill can tell them from weapon ids, which it accepts when above
        /// -1.
        /// </summary>
        private const int botKilled = -100;
        private const int playerKilled = -200;

        /// <summary>
        /// The first snapshot goes out once game time passes 15 seconds.
        /// </summary>
        private float nextSendTime = sendInterval;

        private float takenDamage;
        private float inflictedDamage;
        private float pickedUpItems;
        private float restoredHealth;
        private int kills;
        private int playerKills;
        private float gameTime;
        /// <summary>
        /// -1 means SetMatchFinished has not run yet. SetKillerWeaponId checks this to decide
        /// whether the summary can be sent.
        /// </summary>
        private int place = -1;

        private MatchFinishReason finishReason;
        /// <summary>
        /// -1 means the killer's weapon is not known yet.
        /// </summary>
        private int killerWeaponId = -1;

        private IGameNetwork gameNetwork;

        /// <summary>
        /// Maps a victim id to either the weapon id of the local player's last hit or one of the
        /// kill markers above.
        /// </summary>
        private Dictionary<int, int> killedByLocalPlayer = new Dictionary<int, int>();

        public AnalyticsSender(IGameNetwork gameNetwork)
        {
            this.gameNetwork = gameNetwork;
        }

        public void AddPickedUpLoot(int itemId)
        {
            pickedUpItems++;

            string itemName = GetItemName(itemId);

            AnalyticsData analyticsData = new AnalyticsData("PlayersLooted")
                .AddParam("item", itemName);

            gameNetwork.SendAnalyticsEvent(analyticsData);
        }

        public void AddInflictedDamage(float damage)
        {
            inflictedDamage += damage;
        }

        public void AddRestoredDamage(float amount)
        {
            restoredHealth += amount;
        }

        public void AddTakenDamage(float damage)
        {
            takenDamage += damage;
        }

        /// <summary>
        /// If a weapon is already stored for the victim, the kill is sent with it and the entry is
        /// dropped. Otherwise a marker is stored so a later SetLastHitWeaponId can finish the
        /// report. Example: SetLastHitWeaponId(7, 12) then AddKill(7, false) sends PlayersKill with
        /// weapon 12 as a playerKill.
        /// </summary>
        public void AddKill(int victimId, bool isBot)
        {
            int data;
            if (killedByLocalPlayer.TryGetValue(victimId, out data))
            {
                if (data > -1 || data == (int)DamageSource.Finishing)
                {
                    SendPlayerKill(data, isBot);
                    killedByLocalPlayer.Remove(victimId);
                    return;
                }
            }

            data = isBot ? botKilled : playerKilled;
            killedByLocalPlayer[victimId] = data;
        }

        /// <summary>
        /// A stored kill marker completes the report at once, and the marker also gives the bot
        /// flag. Otherwise the weapon id is stored, replacing any earlier one, so the latest hit is
        /// credited.
        /// </summary>
        public void SetLastHitWeaponId(int victimId, int weaponId)
        {
            int data;
            if (killedByLocalPlayer.TryGetValue(victimId, out data))
            {
                if (data == botKilled || data == playerKilled)
                {
                    SendPlayerKill(weaponId, data == botKilled);
                    killedByLocalPlayer.Remove(victimId);
                    return;
                }
            }

            killedByLocalPlayer[victimId] = weaponId;
        }

        public void SendUseConsumable(ConsumableItemData consumable)
        {
            // The Skill flag decides which event name is used.
            var eventName = consumable.Skill ? "PlayersUseSkill" : "PlayersUseLoot";

            AnalyticsData analyticsData = new AnalyticsData(eventName)
                .AddParam("name", consumable.name);

            gameNetwork.SendAnalyticsEvent(analyticsData);
        }

        public void Update(float gameTime, PlayerInfo localClient)
        {
            // The null checks return before nextSendTime advances, so the snapshot is tried again
            // on the next call.
            if (gameTime > nextSendTime)
            {
                if (gameNetwork == null)
                {
                    UnityEngine.Debug.LogWarning("gameNetwork == null!");
                    return;
                }

                if (localClient == null)
                {
                    UnityEngine.Debug.LogWarning("localClient == null");
                    return;
                }

                // Advancing by the interval keeps snapshots on multiples of 15 seconds. After a
                // long gap, each call sends one snapshot until the schedule catches up.
                nextSendTime += sendInterval;

                // The kill count is read from localClient, not from the kills field, which is
                // filled only at match end.
                AnalyticsData analyticsData = new AnalyticsData("PlayersGameState")
                    .AddParam("kills", localClient.kills)
                    .AddParam("characterType", localClient.characterType)
                    .AddParam("gameTime", gameTime)
                    .AddParam("inflictedDamage", inflictedDamage)
                    .AddParam("pickedUpItems", pickedUpItems);

                gameNetwork.SendAnalyticsEvent(analyticsData);
            }
        }

        public void SetKillerWeaponId(int id)
        {
            killerWeaponId = id;

            if (place != -1)
            {
                SendMatchFinished();
            }
        }

        public void SetMatchFinished(int place, int killsCount, float gameTime, MatchFinishReason reason)
        {
            this.place = place;
            this.kills = killsCount;
            this.gameTime = gameTime;
            this.finishReason = reason;

            // Top1 and ExitMenu send at once, because no killer weapon will follow.
            if (killerWeaponId != -1 || reason == MatchFinishReason.ExitMenu || reason == MatchFinishReason.Top1)
            {
                SendMatchFinished();
            }
        }

        void SendMatchFinished()
        {
            string killerName = GetItemName(killerWeaponId);

            AnalyticsData analyticsData = new AnalyticsData("MatchFinished")
                .AddParam("kills", kills)
                .AddParam("playerKills", playerKills)
                .AddParam("gameTime", gameTime)
                .AddParam("gameEnd", finishReason.ToString())
                .AddParam("killedBy", killerName)
                .AddParam("place", place)
                .AddParam("inflictedDamage", inflictedDamage)
                .AddParam("takenDamage", takenDamage)
                .AddParam("restoredDamage", restoredHealth);
            gameNetwork.SendAnalyticsEvent(analyticsData);
            // Besides the event, per-user counters are incremented: kills always, one death or win
            // unless the player left through the menu, and topEnd for the last place.
            var data = new Dictionary<string, object>();

            data.Add("killNum", kills);

            if (finishReason != MatchFinishReason.ExitMenu)
            {
                if (place != 1)
                    data.Add("deathNum", 1);
                else
                    data.Add("winNum", 1);
            }

            // The place equals the total player count only for the player who finished last.
            if (place == Settings.Instance.totalPlayerCount)
                data.Add("topEnd", 1);

            gameNetwork.IncAnalyticsUserData(data);
        }

        void SendPlayerKill(int weaponId, bool isBot)
        {
            string killType = isBot ? "botKill" : "playerKill";
            string weaponName = GetItemName(weaponId);

            AnalyticsData analyticsData = new AnalyticsData("PlayersKill")
                .AddParam("killType", killType)
                .AddParam("weapon", weaponName);

            gameNetwork.SendAnalyticsEvent(analyticsData);

            // Only kills of non-bot victims are counted in playerKills.
            if (!isBot)
            {
                ++playerKills;
            }
        }

        /// <summary>
        /// Looks the id up in the item settings first, then among the DamageSource values, and
        /// falls back to the number as text. For example, an id that matches neither gives "-1" for
        /// -1.
        /// </summary>
        string GetItemName(int itemId)
        {
            ItemData itemData = Settings.Instance.itemSettings.GetItem(itemId);
            if (itemData != null)
                return itemData.name;

            foreach (var val in System.Enum.GetValues(typeof(DamageSource)))
            {
                if ((int)val == itemId)
                {
                    return val.ToString();
                }
            }

            return itemId.ToString();
        }
    }
}
