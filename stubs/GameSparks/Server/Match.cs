// Stand-in for the GameSparks Real-Time match server's script: one match's server part, played on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.RT;
using UnityEngine;

namespace GameSparks.Server
{
    /// <summary>
    /// One match. Answers Ping, Init (the zone's centres) and Sync (its clock); keeps each player's health, armor and
    /// buffs from the hits, heals, armor and buffs the clients report, and from the zone and falls; keeps the bots'
    /// lives, the turrets and the vehicles; answers each avatar state with the client state and the whole death log,
    /// and sends both to all as the log grows; relays the packets a client sends to all or to chosen peers. A player's
    /// end (death or win) goes to the backend.
    /// </summary>
    public class Match
    {
        // The game's packet kinds (opcodes) the server reads or writes.
        const int Init = 1, ClientState = 3, AvatarState = 5, AvatarHit = 6, DeathLog = 7, GiveArmor = 8, VehicleHit = 11,
            VehicleCollision = 12, Medkit = 40, Mine = 43, ApplyBuff = 45, TurretHit = 46, BotHit = 61, RemoteBotHit = 62,
            BotDeathLog = 64, FinishingHit = 66, Sync = 99, Ping = 100, Pong = 101;
        // The game's avatar states, buffs and damage sources the server knows.
        const int InVehicle = 2, Finishing = 10, Bleed = 1, Injury = 2, Burn = 11, Zone = -1, Height = -2, FinishingHitWeapon = -6;

        const int TurretHealth = 50;
        const float FirstZoneRadius = 400f, ZoneStaticTime = 60f, ZoneShrinkTime = 60f, ZoneDamagePerSecond = 10f;
        /// <summary>An avatar this far below the map's level has fallen out of it.</summary>
        const float FallDepth = -20f;
        /// <summary>A turret hit comes three times within this (secure packets carry no number).</summary>
        const float SecureCopiesTime = 0.3f;

        public readonly string Id;
        public readonly List<Participant> Participants = new List<Participant>();
        readonly Dictionary<int, GameSparksRTUnity> peers = new Dictionary<int, GameSparksRTUnity>();
        readonly float startTime = Time.time;
        readonly List<int> deathLog = new List<int>();
        readonly Dictionary<int, int> turrets = new Dictionary<int, int>();
        readonly Dictionary<(int, int, int), float> turretHits = new Dictionary<(int, int, int), float>();
        readonly Dictionary<(int, int, int), float> botHits = new Dictionary<(int, int, int), float>();
        readonly Dictionary<int, int> vehicles = new Dictionary<int, int>();
        int packetNumber, tickFrame = -1;
        float nextSecond;

        internal Match(string id)
        {
            Id = id;
        }

        /// <summary>The match's clock, in seconds from its start.</summary>
        public float Clock
        {
            get { return Time.time - startTime; }
        }

        int AliveCount
        {
            get { return Participants.Count(p => p.Alive) + Participants.Where(p => p.joined).Sum(p => p.botLives); }
        }

        internal Participant Add(string id, string displayName, int characterType)
        {
            var participant = new Participant
            {
                Id = id,
                DisplayName = displayName,
                CharacterType = characterType,
                PeerId = Participants.Count + 1,
                AccessToken = Guid.NewGuid().ToString("N"),
            };
            Participants.Add(participant);
            return participant;
        }

        /// <summary>The peer is ready; it hears of the other connected peers, and they hear of it. A player joins
        /// with the character's health and starting armor, and the bots it is to simulate.</summary>
        internal void Join(GameSparksRTUnity peer, Participant participant)
        {
            peers[participant.PeerId] = peer;
            if (!participant.joined)
            {
                participant.joined = true;
                participant.health = participant.maxHealth = Backend.CharacterValue(participant.CharacterType, 0);
                participant.armor = Backend.CharacterValue(participant.CharacterType, 2);
                participant.botLives = MatchServer.BotsPerPeer;
            }
            peer.Ready(participant.PeerId);
            foreach (var pair in peers.Where(p => p.Key != participant.PeerId))
            {
                peer.PlayerConnected(pair.Key);
                pair.Value.PlayerConnected(participant.PeerId);
            }
        }

        /// <summary>A player who leaves alive is out of the match, in the place it had, with the bots it simulated.</summary>
        internal void Leave(GameSparksRTUnity peer)
        {
            foreach (var id in peers.Where(p => p.Value == peer).Select(p => p.Key).ToList())
            {
                peers.Remove(id);
                foreach (var other in peers.Values) other.PlayerDisconnected(id);
                var participant = Player(id);
                if (participant.Alive && !participant.ended)
                {
                    End(participant, AliveCount);
                    participant.botLives = 0;
                    Death(participant, id, 0);
                }
            }
        }

        /// <summary>Every packet a peer sends comes here, dispatched by opcode. Targets: none = every peer, 0 = the server.</summary>
        internal void Receive(int sender, int opCode, RTData data, int[] targets)
        {
            var player = Player(sender);
            var r = new Reader(data);
            switch (opCode)
            {
                case Ping:
                    Send(sender, Pong, new Writer().Int(r.Int()));
                    break;
                case Init:
                    if (player.spawnTime < 0) player.spawnTime = Clock;
                    var init = new Writer().Int(MatchServer.ZoneCenters.Length);
                    foreach (var center in MatchServer.ZoneCenters) init.Vector2(center);
                    Send(sender, Init, init.Int(0));
                    break;
                case Sync:
                    Send(sender, Sync, new Writer().Float(r.Float()).Long((long)(Clock * 1000)));
                    break;
                case AvatarState:
                    TakeState(player, r);
                    Send(sender, ClientState, State());
                    Send(sender, DeathLog, Log());
                    break;
                case AvatarHit:
                    int shooter = r.Int(), victim = r.Int(), weapon = r.Int(), packed = r.Int();
                    Hit(victim, shooter, weapon, packed >> 1, 0, (packed & 1) != 0);
                    break;
                case BotHit:
                    int bot = r.Int(), botVictim = r.Int(), botWeapon = r.Int(), botPacked = r.Int();
                    Hit(botVictim, bot, botWeapon, (botPacked >> 1) & 0x7FFF, botPacked >> 16, (botPacked & 1) != 0);
                    break;
                case Medkit:
                    int medkitNumber = r.Int(), heal = r.Int();
                    if (player.numbers.Add(medkitNumber) && player.Alive)
                        player.health = Math.Min(player.maxHealth, player.health + heal);
                    break;
                case GiveArmor:
                    int armor = r.Int();
                    if (player.numbers.Add(r.Int()) && player.Alive)
                        player.armor = Math.Min(0xFF, player.armor + armor);
                    break;
                case ApplyBuff:
                    int buffNumber = r.Int(), item = r.Int();
                    if (player.numbers.Add(buffNumber) && player.Alive)
                        AddBuff(player, MatchData.Item(item), sender, item);
                    break;
                case Mine:
                    int mineId = r.Int();
                    if (MatchData.Item((mineId >> 22) & 0x3FF)?.effect == MatchData.TurretEffect && !turrets.ContainsKey(mineId))
                        turrets[mineId] = TurretHealth;
                    break;
                case TurretHit:
                    HitTurret(r.Int(), r.Int(), r.Int());
                    break;
                case FinishingHit:
                    int finishing = r.Int();
                    var finished = Player(finishing & 0xFFFF);
                    if (finished != null && finished.Alive) Death(finished, (finishing >> 16) & 0xFFFF, FinishingHitWeapon);
                    break;
                case RemoteBotHit:
                    int botHitPacked = r.Int();
                    r.Int();
                    HitBot(r.Int(), r.Int(), (botHitPacked >> 1) & 0x7FFF);
                    break;
                case BotDeathLog:
                    TakeBotDeaths(player, r);
                    break;
                case VehicleHit:
                    int vehicleShooter = r.Int(), vehicleHit = r.Int();
                    DamageVehicle(vehicleHit >> 16, vehicleHit & 0xFFFF, vehicleShooter);
                    break;
                case VehicleCollision:
                    DamageVehicle(r.Int(), (int)r.Float(), sender);
                    break;
            }
            foreach (int target in targets.Length == 0 ? peers.Keys.Where(k => k != sender).ToArray() : targets.Where(t => t != 0))
                Send(target, opCode, data.Copy(), sender);
        }

        /// <summary>The server's frame: buffs tick (bleeding and burning hurt), and each second the zone hurts whoever is outside it.</summary>
        internal void Tick()
        {
            if (tickFrame == Time.frameCount) return;
            tickFrame = Time.frameCount;
            foreach (var player in Participants.Where(p => p.Alive).ToList())
            {
                foreach (var pair in player.buffs.Where(b => b.Value.ticks > 0 && Clock >= b.Value.nextTick).ToList())
                {
                    pair.Value.ticks--;
                    pair.Value.nextTick += pair.Value.period;
                    if (pair.Key == Bleed || pair.Key == Burn) Wound(player, (int)pair.Value.amount, pair.Value.caster, pair.Value.weapon);
                }
            }
            if (Clock < nextSecond) return;
            nextSecond = Clock + 1f;
            ZoneNow(out var center, out float radius);
            foreach (var player in Participants.Where(p => p.Alive && p.position != null).ToList())
                if (Vector2.Distance(new Vector2(player.position.Value.x, player.position.Value.z), center) > radius)
                    Wound(player, (int)ZoneDamagePerSecond, Zone, Zone);
        }

        /// <summary>The safe zone as the client's ZoneInfoProcessor draws it: around each centre in turn, half as wide
        /// as the one before; each stage waits, then shrinks to the next.</summary>
        void ZoneNow(out Vector2 center, out float radius)
        {
            var centers = MatchServer.ZoneCenters;
            int stage = (int)(Clock / (ZoneStaticTime + ZoneShrinkTime));
            if (stage >= centers.Length - 1)
            {
                center = centers[centers.Length - 1];
                radius = FirstZoneRadius / (1 << (centers.Length - 1));
                return;
            }
            float shrink = Mathf.Clamp01((Clock - stage * (ZoneStaticTime + ZoneShrinkTime) - ZoneStaticTime) / ZoneShrinkTime);
            center = centers[stage] + (centers[stage + 1] - centers[stage]) * shrink;
            radius = Mathf.Lerp(FirstZoneRadius / (1 << stage), FirstZoneRadius / (1 << (stage + 1)), shrink);
        }

        /// <summary>Where the avatar is (server coordinates) and the vehicle it is in; one below the map has fallen.</summary>
        void TakeState(Participant player, Reader r)
        {
            r.Float();
            int flags = r.Int();
            if (((flags >> 15) & 1) == 0 || !player.Alive) return;
            r.Int();
            r.Int();
            int state = flags & 0xF;
            if (state == InVehicle)
            {
                int seat = r.Int();
                player.vehicleId = seat & 0xFF;
                if (seat >> 8 == 1) player.position = r.Vector3();
            }
            else if (state != Finishing)
            {
                player.vehicleId = 0;
                player.position = r.Vector3();
            }
            if (player.position != null && player.position.Value.y < FallDepth) Death(player, Height, Height);
        }

        /// <summary>Armor takes what the armor piercing leaves, health the rest (an injury adds its amount); the
        /// weapon's buff comes with a hit that says so.</summary>
        void Hit(int victimId, int shooterId, int weaponId, int damage, int piercing, bool buff)
        {
            var victim = Player(victimId);
            if (victim == null || !victim.Alive) return;
            if (buff) AddBuff(victim, MatchData.Item(weaponId), shooterId, weaponId);
            if (damage <= 0) return;
            if (victim.buffs.TryGetValue(Injury, out var injury) && injury.ticks > 0) damage += (int)injury.amount;
            int absorbed = Math.Min(victim.armor, damage - damage * Mathf.Clamp(piercing, 0, 100) / 100);
            victim.armor -= absorbed;
            int taken = Math.Min(victim.health, damage - absorbed);
            var shooter = Player(shooterId);
            if (shooter != null && shooter != victim) shooter.damage += absorbed + taken;
            Wound(victim, taken, shooterId, weaponId);
        }

        void Wound(Participant player, int damage, int culpritId, int weaponId)
        {
            if (!player.Alive) return;
            player.health = Math.Max(0, player.health - damage);
            if (player.health == 0) Death(player, culpritId, weaponId);
        }

        /// <summary>As the client's AddBuff: the ticks restart, the amount adds up to its maximum.</summary>
        void AddBuff(Participant player, ItemInfo item, int casterId, int weaponId)
        {
            if (item == null || item.buff == 0 || item.buffTicks <= 0) return;
            if (!player.buffs.TryGetValue(item.buff, out var buff)) player.buffs[item.buff] = buff = new Buff();
            if (buff.ticks <= 0) buff.amount = 0;
            buff.ticks = item.buffTicks;
            buff.period = item.buffPeriod;
            buff.amount = Math.Min(buff.amount + item.buffAmount, Math.Max(item.buffAmount, item.buffMaxAmount));
            buff.nextTick = Clock + item.buffPeriod;
            buff.caster = casterId;
            buff.weapon = weaponId;
        }

        void HitTurret(int mineId, int shooterId, int damage)
        {
            if (!turrets.ContainsKey(mineId) || !FirstCopy(turretHits, (mineId, shooterId, damage))) return;
            turrets[mineId] -= damage;
            if (turrets[mineId] <= 0) turrets.Remove(mineId);
            var shooter = Player(shooterId);
            if (shooter != null) shooter.damage += damage;
        }

        /// <summary>A player's hit on a bot another peer simulates counts in the player's damage.</summary>
        void HitBot(int shooterId, int botId, int damage)
        {
            var shooter = Player(shooterId);
            if (shooter != null && FirstCopy(botHits, (botId, shooterId, damage))) shooter.damage += damage;
        }

        /// <summary>Whether this is the first of a secure packet's three copies.</summary>
        bool FirstCopy(Dictionary<(int, int, int), float> hits, (int, int, int) key)
        {
            if (hits.TryGetValue(key, out float time) && Clock - time < SecureCopiesTime) return false;
            hits[key] = Clock;
            return true;
        }

        /// <summary>The bot deaths a peer logged (killer, victim pairs from the last one acknowledged on): each costs
        /// the peer a bot life and goes in the death log.</summary>
        void TakeBotDeaths(Participant player, Reader r)
        {
            int total = r.Int();
            var pairs = new List<(int killer, int victim)>();
            while (r.HasInt) pairs.Add((r.Int(), r.Int()));
            for (int i = Math.Max(player.botDeaths, total - pairs.Count); i < total; i++)
            {
                var (killerId, victimId) = pairs[i - (total - pairs.Count)];
                player.botDeaths = i + 1;
                player.botLives = Math.Max(0, player.botLives - 1);
                var killer = Player(killerId);
                if (killer != null) killer.kills++;
                AddDeath(victimId, killerId);
            }
            CheckWin();
        }

        void DamageVehicle(int vehicleId, int damage, int culpritId)
        {
            int health = VehicleHealth(vehicleId);
            if (health <= 0 || damage <= 0) return;
            vehicles[vehicleId] = Math.Max(0, health - damage);
            if (vehicles[vehicleId] == 0) AddDeath(100 + vehicleId, culpritId);
        }

        int VehicleHealth(int vehicleId)
        {
            return vehicles.TryGetValue(vehicleId, out int health) ? health : MatchData.VehicleHealth;
        }

        void Death(Participant victim, int killerId, int weaponId)
        {
            victim.health = 0;
            victim.killerWeapon = weaponId;
            var killer = Player(killerId);
            victim.impulse = killer?.position != null && victim.position != null ? (victim.position.Value - killer.position.Value).normalized * 20f : Vector3.zero;
            if (killer != null && killer != victim) killer.kills++;
            AddDeath(victim.PeerId, killerId);
            End(victim, AliveCount + 1);
            CheckWin();
        }

        /// <summary>A death log entry: victim, killer (a damage source when negative) and how many are left alive.
        /// Every peer gets the client state (the kills as they are now), then the whole log.</summary>
        void AddDeath(int victimId, int killerId)
        {
            deathLog.Add(((victimId + 10) & 0x3FF) << 20 | ((killerId + 10) & 0x3FF) << 8 | Math.Min(AliveCount, 0xFF));
            foreach (int peer in peers.Keys.ToList())
            {
                Send(peer, ClientState, State());
                Send(peer, DeathLog, Log());
            }
        }

        /// <summary>DeathLog: the whole log, its length twice, then each entry.</summary>
        Writer Log()
        {
            var log = new Writer().Int(deathLog.Count).Int(deathLog.Count);
            foreach (int entry in deathLog) log.Int(entry);
            return log;
        }

        /// <summary>The last one alive, if a player, wins.</summary>
        void CheckWin()
        {
            var winner = Participants.FirstOrDefault(p => p.Alive);
            if (AliveCount == 1 && winner != null) End(winner, 1);
        }

        void End(Participant player, int place)
        {
            if (player.ended) return;
            player.ended = true;
            Backend.MatchEnded(player, place, player.kills, Clock - Math.Max(0, player.spawnTime), player.damage);
        }

        /// <summary>ClientState: the alive count; for each player who joined: ids, kills and bot lives, health,
        /// vehicle health and armor, how they died or their marks (none), their buffs; then the live turrets.</summary>
        Writer State()
        {
            var w = new Writer().Int(++packetNumber).Int(AliveCount);
            var listed = Participants.Where(p => p.joined).ToList();
            w.Int(listed.Count);
            foreach (var p in listed)
            {
                w.Int(p.PeerId << 24 | (p.botDeaths & 0xFF) << 16 | (p.kills & 0xFF) << 8 | (p.botLives & 0xFF));
                int vehicleHealth = p.vehicleId > 0 ? VehicleHealth(p.vehicleId) : 0;
                w.Int((p.health & 0xFFF) << 20 | (vehicleHealth & 0xFFF) << 8 | (p.armor & 0xFF));
                if (p.health <= 0) w.Vector3(new Vector3(p.impulse.x, p.killerWeapon, p.impulse.z));
                else w.Int(0).Int(0);
                w.Int(p.buffs.Count);
                foreach (var pair in p.buffs)
                {
                    w.Int(pair.Key << 16 | Math.Max(0, pair.Value.ticks));
                    if (pair.Value.ticks > 0) w.Float(pair.Value.period).Float(pair.Value.amount);
                }
            }
            w.Int(turrets.Count);
            foreach (var pair in turrets) w.Int(pair.Key).Int(pair.Value);
            return w;
        }

        Participant Player(int peerId)
        {
            return Participants.FirstOrDefault(p => p.PeerId == peerId);
        }

        void Send(int peerId, int opCode, Writer writer)
        {
            Send(peerId, opCode, writer.data, 0);
        }

        /// <summary>Delivers a packet to a connected peer on a later frame; the data becomes the receiver's.</summary>
        void Send(int peerId, int opCode, RTData data, int sender)
        {
            if (!MatchServer.Reachable || !peers.TryGetValue(peerId, out var peer))
            {
                data.Dispose();
                return;
            }
            peer.Deliver(new RTPacket { OpCode = opCode, Sender = sender, Data = data, PacketSize = data.Size });
        }

        /// <summary>A packet's fields in order, from index 1, as the client writes them.</summary>
        class Reader
        {
            readonly RTData data;
            uint index = 1;

            public Reader(RTData data)
            {
                this.data = data;
            }

            public bool HasInt
            {
                get { return data.GetInt(index) != null; }
            }

            public int Int()
            {
                return data.GetInt(index++) ?? 0;
            }

            public float Float()
            {
                return data.GetFloat(index++) ?? 0;
            }

            public Vector3 Vector3()
            {
                return data.GetVector3(index++) ?? UnityEngine.Vector3.zero;
            }
        }

        /// <summary>A packet's fields in order, from index 1, as the client reads them.</summary>
        class Writer
        {
            public readonly RTData data = RTData.Get();
            uint index = 1;

            public Writer Int(int value)
            {
                data.SetInt(index++, value);
                return this;
            }

            public Writer Long(long value)
            {
                data.SetLong(index++, value);
                return this;
            }

            public Writer Float(float value)
            {
                data.SetFloat(index++, value);
                return this;
            }

            public Writer Vector2(Vector2 value)
            {
                data.SetVector2(index++, value);
                return this;
            }

            public Writer Vector3(Vector3 value)
            {
                data.SetVector3(index++, value);
                return this;
            }
        }
    }
}
