  /*
   * Runs the client side of a networked match on top of the shared GameManager. The constructor
   * seeds the match random generator and queues a loading step that builds the avatar prediction
   * and vehicle sync helpers and registers one handler per incoming PacketKind. Those handlers
   * decode bit-packed integers and write the results into avatars, bots, loot, chests, mines,
   * grenades and vehicles. Update drives the outgoing side on timers: init requests until the
   * server answers, clock syncs, resends of queued secure packets, and a 50 ms local avatar state
   * packet followed by pending consumables, bot states and bot death log. Every packed layout
   * written here has to stay in step with the matching reader and with the server.
   */
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using Client.Network;
  using Client.MonoBehaviours;
  using Client.Network.Game;
  using Client.Game.Items;
  using Client.Game.Buffs;
  using Client.Game.Attributes;
  using Client.Game.Vehicle;
  using Object = UnityEngine.Object;
  
  
  
  namespace Client.Game
  {
    /// <summary>
    /// Network-driven game manager. It needs an IGameNetwork and MatchInfo at construction, and its
    /// packet handlers only exist after the queued loading step has run.
    /// </summary>
    internal class MultiplayerGameManager : GameManager
    {
      /// <summary>
      /// Created in the loading step, not in the constructor, so it is null until LoadingSteps
      /// runs. Update and the avatar and bot state handlers use it without a null check.
      /// </summary>
      private PlayerNetworkPredictionManager playerNetworkPredictionManager;
      /// <summary>
      /// Also created in the loading step. SpawnVehicles, called from OnInit, relies on it already
      /// existing, and it does because the Init handler is registered in that same step.
      /// </summary>
      private VehicleNetworkSyncManager vehicleNetworkSyncManager;
  
      internal readonly IGameNetwork gameNetwork;
      internal readonly MatchInfo matchInfo;
  
      /// <summary>
      /// Set by the first Init or ClientState packet. OnDeathLog drops every death log until this
      /// is true.
      /// </summary>
      private bool initMessageRecieved;
  
      /// <summary>
      /// Sequence number written into several secure packets (mines, loot pickup, armor, medkit,
      /// buffs). Each use post-increments it, so the first packet carries 1.
      /// </summary>
      private int serverPacketNumber = 1;
      /// <summary>
      /// Number of the newest ClientState packet applied. -1 lets the first packet through, and any
      /// packet whose number is not greater is dropped as stale or duplicate.
      /// </summary>
      private int lastReceivedPacketClient = -1;
      /// <summary>
      /// Size of the server death log already shown. OnDeathLog only acts on entries at or beyond
      /// this index and then sets it to the log length from the packet.
      /// </summary>
      private int lastReceivedPacketDeathLog = 0;
      /// <summary>
      /// Bot death count the server reports for this client. -1 means no ClientState has arrived
      /// yet, and SendBotDeathLog sends nothing until it is 0 or more.
      /// </summary>
      private int lastAcknowledgedBotDeathLog = -1;
      /// <summary>
      /// Set once the local lose or win screen has been shown, so later death log entries cannot
      /// show a second result.
      /// </summary>
      private bool localGameOver;
      /// <summary>
      /// Last consumablesManger.consumeIndex already reported. A medkit packet is only built when
      /// the manager's index has moved past this value.
      /// </summary>
      private int consumeIndex;
  
      /// <summary>
      /// Holder for a list of zone centres. Nothing in this class reads or writes it.
      /// </summary>
      internal class GameInfo
      {
        public List<Vector3> zoneCenters = new List<Vector3>();
      }
  
      internal override int LocalClientId
      {
        // The local peer id as the network layer reports it. It is compared against packet senders
        // to skip the client's own echoed packets.
        get {return gameNetwork.LocalPlayer;}
      }
  
      internal override PlayerInfo[] Clients
      {
        get {return gameNetwork.MatchPlayers;}
      }
  
      internal override PlayerInfo LocalClient
      {
        get 
        {
          // Returns null only while the player list is missing or empty. Once players exist, First
          // throws if none of them has the local peer id.
          if (gameNetwork == null || gameNetwork.MatchPlayers == null || gameNetwork.MatchPlayers.Length == 0) return null;
  
          return gameNetwork.MatchPlayers.First(p => p.peerId == gameNetwork.LocalPlayer);
        }
      }
  
      internal bool InitMessageRecieved
      {
        get { return initMessageRecieved; }
      }
  
      /// <summary>
      /// True when the given id matches the match this manager was built for.
      /// </summary>
      internal bool CheckMatch(string matchId)
      {
        return matchInfo.matchId == matchId;
      }
  
      /// <summary>
      /// Server clock in seconds as last measured by OnSync. GameTime treats 0 as "no sync received
      /// yet".
      /// </summary>
      private float serverTime;
      /// <summary>
      /// Server time minus Time.timeSinceLevelLoad, measured at the last sync. Adding it to the
      /// local clock gives the estimated server time.
      /// </summary>
      private float serverTimeOffset;
      /// <summary>
      /// Time.time of the last Sync reply. Update marks the game busy once this is more than 2
      /// seconds old.
      /// </summary>
      private float lastSyncPacketReceiveTime;
      /// <summary>
      /// Largest game time handed out so far, which keeps GameTime from running backwards.
      /// </summary>
      private float displayedServerTime;
      /// <summary>
      /// The ring buffer size must stay a power of two, because the write index is wrapped with a
      /// bit mask (counter &amp; 15) rather than a modulo.
      /// </summary>
      private const int LatencyBufferSize = 16;
      private const int LatencyBufferMask = LatencyBufferSize - 1;
      /// <summary>
      /// Total number of samples ever written. It only grows, so once past 16 every slot holds a
      /// real sample.
      /// </summary>
      private int latencyBufferCounter = 0;
      /// <summary>
      /// One-way latency samples in seconds, each half of a measured round trip.
      /// </summary>
      private float[] latencyBuffer = new float[LatencyBufferSize];
  
      private AnalyticsSender analyticsSender;
  
      /// <summary>
      /// Mean of the stored samples. Before 16 syncs only the filled slots are averaged: after 3
      /// syncs of 0.04, 0.06 and 0.05 it returns 0.05. It is 0 before the first sync.
      /// </summary>
      internal float Latency
      {
        get
        {
          int count = Mathf.Min(latencyBufferCounter, LatencyBufferSize);
          if (count == 0)
            return 0;
  
          float sum = 0;
          for (int i = 0; i < count; ++i)
            sum += latencyBuffer[i];
          return sum / count;
        }
      }
  
      /// <summary>
      /// Estimated server time in seconds. It is 0 until the first sync, then local level time plus
      /// the server offset. It is clamped to never decrease, so a new offset that is 30 ms lower
      /// holds the value still rather than stepping it back.
      /// </summary>
      internal override float GameTime
      {
        get 
        {
          if (serverTime == 0)
            return 0;
  
          displayedServerTime = Mathf.Max(
            displayedServerTime, 
            Time.timeSinceLevelLoad + serverTimeOffset);
          return displayedServerTime;
        }
      }
  
      /// <summary>
      /// Set once by OnInit. Until then Update keeps asking for Init and skips all other sending,
      /// and most handlers ignore incoming state.
      /// </summary>
      internal bool IsReady
      {
        get;
        private set;
      }
  
      /// <summary>
      /// When true, Update stops all sending and several handlers and requests return early.
      /// </summary>
      internal bool IsDisconnected
      {
        get;
        set;
      }
  
      /// <summary>
      /// Unscaled-time deadlines for the periodic work in Update: secure resend every 0.15 s, init
      /// retry every 1 s, clock sync every 0.5 s, avatar state every 0.05 s.
      /// </summary>
      private float
        nextSecurePacketTime = 0,
        nextInitTime = 0,
        nextClockTime = 0,
        nextPacketTime = 0;
  
      /// <summary>
      /// Outgoing packets that are sent again on later ticks. Each entry is dropped after its final
      /// send in Update.
      /// </summary>
      private List<SecurePacket> securePackets = new List<SecurePacket>(64);
  
      /// <summary>
      /// Seeds the shared random generator with the match id, so every client in the same match
      /// starts the same sequence. SpawnAvatar draws its spawn index from this sequence.
      /// </summary>
      internal MultiplayerGameManager(IGameNetwork gameNetwork, MatchInfo matchInfo)
        :base(GameMode.Normal)
      {
        this.gameNetwork = gameNetwork;
        this.matchInfo = matchInfo;
        IsReady = false;
        random.SetSeed(matchInfo.matchId);
  
        // Deferred setup run by the base class during loading. It receives the base type and casts
        // it back to reach the private handlers.
        LoadingSteps.Enqueue(delegate(GameManager gameManager)
        {
          MultiplayerGameManager mgameManager = (MultiplayerGameManager)gameManager;
  
          mgameManager.playerNetworkPredictionManager = new PlayerNetworkPredictionManager(mgameManager);
          mgameManager.vehicleNetworkSyncManager = new VehicleNetworkSyncManager(mgameManager);
  
          // Only the disconnect callback is given. The first player handler slot is passed as
          // null.
          mgameManager.gameNetwork.SetPlayersHandlers(null, mgameManager.OnPlayerDisconnect);
          mgameManager.gameNetwork.SetHandler(PacketKind.AvatarState, mgameManager.OnAvatarState);
          mgameManager.gameNetwork.SetHandler(PacketKind.ClientState, mgameManager.OnClientState);
          mgameManager.gameNetwork.SetHandler(PacketKind.LootState, mgameManager.OnLootState);
  
          mgameManager.gameNetwork.SetHandler(PacketKind.DeathLog, mgameManager.OnDeathLog);
          
          mgameManager.gameNetwork.SetHandler(PacketKind.Grenade, mgameManager.OnProjectile);
          mgameManager.gameNetwork.SetHandler(PacketKind.GrenadeInterruption, mgameManager.OnProjectileInterruption);
          mgameManager.gameNetwork.SetHandler(PacketKind.Mine, mgameManager.OnMine);
          mgameManager.gameNetwork.SetHandler(PacketKind.MineExplosion, mgameManager.OnMineExplosion);
  
          mgameManager.gameNetwork.SetHandler(PacketKind.AirdropOpen, mgameManager.OnAirdropOpen);
          mgameManager.gameNetwork.SetHandler(PacketKind.ChestOpen, mgameManager.OnChestOpen);
          mgameManager.gameNetwork.SetHandler(PacketKind.ChestDrop, mgameManager.OnChestDrop);
  
          mgameManager.gameNetwork.SetHandler(PacketKind.Init, mgameManager.OnInit);
          mgameManager.gameNetwork.SetHandler(PacketKind.Sync, mgameManager.OnSync);
  
          mgameManager.gameNetwork.SetHandler(PacketKind.BotState, mgameManager.OnBotState);
          mgameManager.gameNetwork.SetHandler(PacketKind.RemoteBotHit, mgameManager.OnRemoteBotHit);
  
          mgameManager.gameNetwork.SetHandler(PacketKind.Echo, mgameManager.OnEchoPos);
  
          // Local vehicle hits and collisions are turned into packets. Stop removes both
          // subscriptions, so Stop is what detaches them.
          mgameManager.VehicleManager.OnVehicleHit += mgameManager.SendVehicleHit;
          mgameManager.VehicleManager.OnVehicleCollision += mgameManager.SendVehicleCollision;
  
          NotificationManager.ShowFirstChestMessage();
        });
  
        this.IsDisconnected = false;
        analyticsSender = new AnalyticsSender (gameNetwork);
      }
  
      /// <summary>
      /// Unsubscribes the vehicle events before base.Stop, then disconnects and clears the
      /// handlers, so no packet handler fires after the network is closed.
      /// </summary>
      internal override void Stop()
      {
        VehicleManager.OnVehicleHit -= SendVehicleHit;
        VehicleManager.OnVehicleCollision -= SendVehicleCollision;
        base.Stop();
        gameNetwork.Disconnect();
        gameNetwork.ClearHandlers();
      }
  
      private void OnPlayerDisconnect(int playerId)
      {
      }
  
      /// <summary>
      /// Creates the avatar for a peer at a holding height of (0, 50, 0), with local transform
      /// simulation off. For the local peer it also picks a spawn point in the chosen map zone and
      /// starts the parachute. First throws if the peer is not in MatchPlayers.
      /// </summary>
      private AvatarController SpawnAvatar(int peerId)
      {
        PlayerInfo client = gameNetwork.MatchPlayers.First(p => p.peerId == peerId);
  
        Transform spawnPoints = GameObject.Find("PlayerSpawnPoints").transform;
        int pointCount = spawnPoints.childCount;
  
        AvatarController avatarController = AvatarRespawn(peerId, peerId, client.characterType);
        avatarController.character.transform.position = new Vector3(0, 50, 0);
        avatarController.IsEnabledLocalTransformSimulation = false;
  
        if (peerId == gameNetwork.LocalPlayer)
        {
          // Keeps only the spawn points whose zoneId equals the zone chosen on the map button.
          List<Transform> localSpawnPoints = new List<Transform>(16);
          for (int i = 0; i < pointCount; i++)
          {
            SpawnPoint point = spawnPoints.GetChild(i).GetComponent<SpawnPoint>();
            if (point != null && point.zoneId == MapButton.ZoneId)
              localSpawnPoints.Add(point.transform);
          }
  
          // The random draw ranges over all spawn children, not just the zone ones, plus the peer
          // id. The modulo below then wraps it into the zone list. Example: 20 children, draw 7,
          // peer 3 gives 10; with 4 zone points the index is 10 % 4 = 2.
          int spawnIndex = random.NextInt(0, pointCount) + peerId;
          pointCount = localSpawnPoints.Count;
  
          AvatarManager.SetLocalAvatar(avatarController);
          HUD.respawnTimer.Hide();
          // Places the avatar 8 units above the chosen point before it parachutes down.
          avatarController.character.transform.position = localSpawnPoints[spawnIndex % pointCount].position + Vector3.up * 8;
          avatarController.Parachute();
        }
  
        return avatarController;
      }
  
      /// <summary>
      /// Creates one vehicle per child of VehicleSpawnPoints, with ids starting at 1 (child 0
      /// becomes vehicle 1). Each vehicle is seeded into the sync manager at rest, so remote
      /// updates start from the spawn pose.
      /// </summary>
      private void SpawnVehicles()
      {
        Transform spawnPoints = GameObject.Find("VehicleSpawnPoints").transform;
        int pointCount = spawnPoints.childCount;
        int vehicleMaxHealth = Settings.Instance.vehicleSettings.maxHealth;
  
        for (int i = 0; i < pointCount; i++)
        {
          Vector3 position = spawnPoints.GetChild(i).transform.position;
          Quaternion rotation = spawnPoints.GetChild(i).transform.rotation;
          VehicleManager.CreateVehicle(i + 1, position, rotation, vehicleMaxHealth);
          vehicleNetworkSyncManager.
            UpdateNotControlledVehicleNetworkData(i + 1, position, rotation, Vector3.zero);
        }
      }
  
      /// <summary>
      /// Sends the packet once now and queues it with a count of 2. Update resends it at the next
      /// 0.15 s tick, then on the tick after sends it a last time with Send and removes it. That
      /// makes three transmissions in all, over an unreliable channel.
      /// </summary>
      private void SendSecurePacket(IOutgoingPacket packet)
      {
        var securePacket = new SecurePacket {packet = packet, sendCount = 2};
        securePacket.packet.SendWithoutDispose();
        securePackets.Add(securePacket);
      }      
  
      private void OnEchoPos(IIncomingPacket packet)
      {
      }
  
      /// <summary>
      /// Applies another player's 50 ms state packet. The read order has to mirror the writer in
      /// Update: time, flags, passive hash, equipment hash, then the fields for the current state.
      /// Packets from the local client, or for avatars that are dead, missing or without the exists
      /// bit, are not read past the flags.
      /// </summary>
      private void OnAvatarState(IIncomingPacket packet)
      {
        int playerPeerId = packet.Sender;
        if (playerPeerId == LocalClientId) 
            return;
  
        float time = packet.ReadFloat();
        int flags = packet.ReadInt();
        // Flag layout from Update: bits 0-3 state, bits 4-6 buttons, bits 7-14 protection, bit 15
        // avatar-exists. This reader ignores the protection byte.
        AvatarController.State state = (AvatarController.State)(flags & 0xF);
        Buttons buttons = (Buttons)((flags >> 4) & 0x7);
  
        AvatarController avatarController = AvatarManager.GetAvatar(playerPeerId);
        if (avatarController != null && avatarController.Health > 0 && ((flags >> 15) & 0x1) == 1 && state != AvatarController.State.None)
        {
          int passiveHash = packet.ReadInt();
          if (avatarController.passiveHash != passiveHash)
          {
            avatarController.InitPassives(passiveHash);
          }
          int equipmentHash = packet.ReadInt();
          // Equipment is not touched while the remote avatar is in the Gush state.
          if((avatarController.Equipment.itemHash != equipmentHash) && (state != AvatarController.State.Gush))
          {
            // The low byte and the top byte of the hash hold two item ids stored plus one, so a
            // stored 0 decodes to -1. If they equal the current secondary and primary, the hash is
            // a primary and secondary swap and is treated as a weapon switch instead of a full
            // re-equip.
            int equipment1Id = (equipmentHash & 0xFF) - 1;
            int equipment2Id = ((equipmentHash >> 0x18) & 0xFF) - 1;
            if (equipment1Id == avatarController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon) && equipment2Id == avatarController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon))
            {
              // When ready, the swap is applied at once and the side flag flipped. During switch
              // preparation it is also applied, and the preparation state, which ResetWeapon would
              // otherwise clear, is restored. In any other state except disarm the normal switch
              // animation is started.
              if (avatarController.CurWeaponState == AvatarController.WeaponState.Ready)
              {
                avatarController.Equipment.EquipFromHash(equipmentHash);
                avatarController.CalculateAttributes();
                avatarController.ResetWeapon(false);
                avatarController.character.isPrimaryOnLeft = !avatarController.character.isPrimaryOnLeft;
              }
              else if (avatarController.CurWeaponState == AvatarController.WeaponState.SwitchPreparation)
              {
                avatarController.Equipment.EquipFromHash(equipmentHash);
                avatarController.CalculateAttributes();
                avatarController.ResetWeapon(false);
                avatarController.CurWeaponState = AvatarController.WeaponState.SwitchPreparation;
                avatarController.character.isPrimaryOnLeft = !avatarController.character.isPrimaryOnLeft;
              }
              else if (avatarController.CurWeaponState != AvatarController.WeaponState.SwitchDisarment)
              {
                avatarController.SwitchWeapon();
              }
            }
            else
            {
              avatarController.Equipment.EquipFromHash(equipmentHash);
              avatarController.CalculateAttributes();
              avatarController.ResetWeapon(false);
            }
          }
  
          switch (state)
          {
            case AvatarController.State.Foot:
            case AvatarController.State.Knee:
              // An avatar in a finishing move ignores foot or knee updates, and the packet's
              // remaining fields are left unread.
              if (avatarController.CurrentState != AvatarController.State.Finishing)
              {
                if (avatarController.CurrentState == AvatarController.State.InVehicle)
                  avatarController.LeaveFromVehicle();
                if (avatarController.CurrentState == AvatarController.State.UsingConsumable)
                  avatarController.StopUsingConsumable();
  
                if (state == AvatarController.State.Knee)
                  avatarController.SetKneeState();
                else
                  avatarController.RiseFromKnees();
  
                Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                Vector3 velocity = packet.ReadVector3();
                Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
  
                playerNetworkPredictionManager.UpdateAvatarNetworkData(playerPeerId, time, position, wishDirection, velocity, buttons, state);
              }
              break;
  
            // In-vehicle packets pack the vehicle id in bits 0-7 and the seat in bits 8-23. Only
            // seat 1 carries the vehicle's position, rotation, velocity and control bits.
            case AvatarController.State.InVehicle:
              int controlByte = packet.ReadInt();
              int seatId = (controlByte >> 8) & 0xFFFF;
              int vehicleId = controlByte & 0xFF;
              if (seatId == 1)
              {
                Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                Vector3 rotation = packet.ReadVector3();
                Vector3 velocity = packet.ReadVector3();
                int controlInt = packet.ReadInt();
  
                Vehicle.Vehicle vehicle = VehicleManager.GetVehicle(vehicleId);
                // An avatar shown in a different vehicle is pulled out first. It is only put into
                // the new vehicle from the Foot state, and the transform from the packet that
                // causes the entry is not forwarded to the sync manager.
                if (avatarController.CurrentState == AvatarController.State.InVehicle && avatarController.VehicleId != vehicleId)
                  avatarController.LeaveFromVehicle();
                if (avatarController.CurrentState != AvatarController.State.InVehicle)
                {
                  if (vehicle != null && avatarController.CurrentState == AvatarController.State.Foot)
                    avatarController.EnterInVehicle(vehicle, seatId);
                }
                else
                {
                  if (vehicle != null)
                  {
                    vehicleNetworkSyncManager.UpdateControlledVehicleNetworkData(
                      vehicleId, position,
                      Quaternion.Euler(rotation), velocity, controlInt);
                  }
                }
              }
              break;
  
            case AvatarController.State.UsingConsumable:
              if (avatarController.CurrentState == AvatarController.State.InVehicle)
                avatarController.LeaveFromVehicle();
  
              Vector3 pos = PacketTemplates.ReadWorldPosition(packet, MapOffset);
              Vector3 vel = packet.ReadVector3();
              Vector3 wDir = GetDirectionFrom16BitAngle(packet.ReadInt());
  
              playerNetworkPredictionManager.UpdateAvatarNetworkData(playerPeerId, time, pos, wDir, vel, buttons, state);
  
              int itemId = packet.ReadInt();
              float timeUse = packet.ReadFloat();
              byte usageId = (byte)packet.ReadInt();
  
              // The consumable only starts when the avatar is not already using one and the
              // packet's usage counter differs from the last one applied, so the repeated 50 ms
              // packets for one use start it only once.
              if (avatarController.CurrentState != AvatarController.State.UsingConsumable && avatarController.consumableUsageIndex != usageId)
              {
                avatarController.chosenConsumable = itemId;
                avatarController.UseConsumable(timeUse);
                avatarController.consumableUsageIndex = usageId;
              }
              break;
  
            case AvatarController.State.Gush:
              if (avatarController.CurrentState == AvatarController.State.InVehicle)
              {
                avatarController.LeaveFromVehicle();
              }
              Vector3 gushPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
              Vector3 gushVelocity = packet.ReadVector3();
              Vector3 gushWishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
              playerNetworkPredictionManager.UpdateAvatarNetworkData(playerPeerId, time, gushPosition, gushWishDirection,
                gushVelocity, buttons, state);
              int gushId = packet.ReadInt();
              float gushTime = packet.ReadFloat();
  
              // Like consumables, the gush effect is applied once per id, not on every repeated
              // packet.
              if (avatarController.CurrentState != AvatarController.State.Gush &&
                  avatarController.consumableInApply != gushId)
                avatarController.ApplyGush(gushId, gushTime);
              break;
  
            // Stunned and parachuting avatars send no velocity, so the prediction data is given
            // zero velocity.
            case AvatarController.State.Stunned:
            case AvatarController.State.Parachute:
              if (avatarController.CurrentState == AvatarController.State.InVehicle)
                avatarController.LeaveFromVehicle();
              Vector3 stunPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
              Vector3 stunWishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
              playerNetworkPredictionManager.UpdateAvatarNetworkData(playerPeerId, time, stunPosition,
                stunWishDirection, Vector3.zero, buttons, state);
              break;
            // For dash and roll the position field is the dash end point written by the sender,
            // not the current position.
            case AvatarController.State.Dash:
            case AvatarController.State.Roll:
              if (avatarController.CurrentState == AvatarController.State.InVehicle)
                avatarController.LeaveFromVehicle();
              Vector3 dashPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
              Vector3 dashWishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
              playerNetworkPredictionManager.UpdateAvatarNetworkData(playerPeerId, time, dashPosition,
                dashWishDirection, Vector3.zero, buttons, state);
              break;
  
            case AvatarController.State.Finishing:
              ProcessFinishingStatePacket(packet);
              break;
          }
        }
      }
  
      /// <summary>
      /// Applies a bot simulated by another client. The sender's own avatar must exist and be
      /// alive. A remote bot is created on first sight. The reads mirror SendBotsState: flags, bot
      /// id, equipment hash, one tick count per buff, state fields, then one packed buff entry per
      /// buff.
      /// </summary>
      private void OnBotState(IIncomingPacket packet)
      {
        int playerPeerId = packet.Sender;
        if (playerPeerId == LocalClientId) 
            return;
  
        AvatarController controller = AvatarManager.GetAvatar(playerPeerId);
        if (controller == null || controller.Health <= 0 || controller.CurrentState == AvatarController.State.None) 
            return;
  
        float time = packet.ReadFloat();
        int flags = packet.ReadInt();
        // Bot flag layout: health in the top 16 bits, state bits 12-15, buttons bits 10-11,
        // character type bits 8-9.
        int health = (flags >> 16) & 0xFFFF;
        AvatarController.State state = (AvatarController.State)((flags >> 12) & 0xF);
        Buttons buttons = (Buttons)((flags >> 10) & 3);
        CharacterType characterType = (CharacterType)((flags >> 8) & 3);
  
        int botAvatarId = packet.ReadInt();
  
        AvatarController botController = AvatarManager.GetAvatar(botAvatarId);
        if (botController == null)
        {
          botController = BotManager.InitRemoteBot(botAvatarId, playerPeerId, characterType);
          botController.IsBot = true;
        }
  
        // With health 0 nothing past the bot id is read, and the bot just takes the new health at
        // the end of this block.
        if (botController != null)
        {
          if (health > 0)
          {
            botController.lastReceivedTime = GameTime;
            int botEquipmentHash = packet.ReadInt();
            if (botController.Equipment.itemHash != botEquipmentHash)
            {
              int equipment1Id = (botEquipmentHash & 0xFF) - 1;
              int equipment2Id = ((botEquipmentHash >> 0x18) & 0xFF) - 1;
              if (equipment1Id == botController.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon) && equipment2Id == botController.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon))
              {
                if (botController.CurWeaponState == AvatarController.WeaponState.Ready)
                {
                  botController.Equipment.EquipFromHash(botEquipmentHash);
                  botController.CalculateAttributes();
                  botController.ResetWeapon(false);
                  botController.character.isPrimaryOnLeft = !botController.character.isPrimaryOnLeft;
                }
                else if (botController.CurWeaponState == AvatarController.WeaponState.SwitchPreparation)
                {
                  botController.Equipment.EquipFromHash(botEquipmentHash);
                  botController.CalculateAttributes();
                  botController.ResetWeapon(false);
                  botController.CurWeaponState = AvatarController.WeaponState.SwitchPreparation;
                  botController.character.isPrimaryOnLeft = !botController.character.isPrimaryOnLeft;
                }
                else if (botController.CurWeaponState != AvatarController.WeaponState.SwitchDisarment)
                {
                  botController.SwitchWeapon();
                }
              }
              else
              {
                botController.Equipment.EquipFromHash(botEquipmentHash);
                botController.CalculateAttributes();
                botController.ResetWeapon(false);
              }
            }
  
            // обновляем баффы
            for (int i = 0; i < botController.buffs.Count; i++)
            {
              // Both buff loops here and the writer treat a buff's position in the list as its
              // BuffType. A count of 0 deactivates that buff, and any other count refreshes it
              // with period 1 and amount 2.
              int remainingTicks = packet.ReadInt();
              if (remainingTicks == 0)
              {
                botController.buffs[i].isActive = false;
              }
              else
              {
                botController.SetBuffDuration((BuffType)i, remainingTicks, 1f, 2f);
              }
            }
  
            switch (state)
            {
              case AvatarController.State.Foot:
              case AvatarController.State.Knee:
                if (botController.CurrentState == AvatarController.State.InVehicle)
                {
                  Debug.LogError("Why the hell is he in the truck?");
                  botController.LeaveFromVehicle();
                }
  
                // A bot that is finishing another avatar keeps that state instead of kneeling, but
                // a non-knee state always raises it.
                if (state == AvatarController.State.Knee && botController.CurrentState != AvatarController.State.Finishing)
                  botController.SetKneeState();
                else if (state != AvatarController.State.Knee)
                  botController.RiseFromKnees();
  
                Vector3 position = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                Vector3 velocity = packet.ReadVector3();
                Vector3 wishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
                playerNetworkPredictionManager.UpdateAvatarNetworkData(botAvatarId, time, position, wishDirection, velocity, buttons, state);
                break;
  
              // No extra fields follow for this state, matching SendBotsState, which writes none
              // for it.
              case AvatarController.State.InVehicle:
                Debug.LogError("Why the hell is he in the truck?");
                // deprecated - ignore
                break;
  
              case AvatarController.State.UsingConsumable:
                if (botController.CurrentState == AvatarController.State.InVehicle)
                  botController.LeaveFromVehicle();
  
                Vector3 pos = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                Vector3 vel = packet.ReadVector3();
                Vector3 wDir = GetDirectionFrom16BitAngle(packet.ReadInt());
  
                playerNetworkPredictionManager.UpdateAvatarNetworkData(botAvatarId, time, pos, wDir, vel, buttons, state);
  
                int itemId = packet.ReadInt();
                float timeUse = packet.ReadFloat();
                byte usageId = (byte)packet.ReadInt();
  
                if (botController.CurrentState != AvatarController.State.UsingConsumable && botController.consumableUsageIndex != usageId)
                {
                  botController.chosenConsumable = itemId;
                  botController.UseConsumable(timeUse);
                  botController.consumableUsageIndex = usageId;
                }
                break;
  
              case AvatarController.State.Gush:
                if (botController.CurrentState == AvatarController.State.InVehicle)
                {
                  Debug.LogError("Why the hell is he in the truck?");
                  botController.LeaveFromVehicle();
                }
                Vector3 gushPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                Vector3 gushVelocity = packet.ReadVector3();
                Vector3 gushWishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
                playerNetworkPredictionManager.UpdateAvatarNetworkData(botAvatarId, time, gushPosition, gushWishDirection, gushVelocity,
                  buttons, state);
                int gushId = packet.ReadInt();
                float gushTime = packet.ReadFloat();
  
                if (botController.CurrentState != AvatarController.State.Gush && botController.consumableInApply != gushId)
                  botController.ApplyGush(gushId, gushTime);
                break;
  
              case AvatarController.State.Stunned:
              case AvatarController.State.Parachute:
                if (botController.CurrentState == AvatarController.State.InVehicle)
                {
                  Debug.LogError("Why the hell is he in the truck?");
                  botController.LeaveFromVehicle();
                }
                Vector3 stunPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                Vector3 stunWishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
                playerNetworkPredictionManager.UpdateAvatarNetworkData(botAvatarId, time, stunPosition, stunWishDirection, Vector3.zero, buttons, state);
                break;
              case AvatarController.State.Dash:
              case AvatarController.State.Roll:
                if (botController.CurrentState == AvatarController.State.InVehicle)
                {
                  Debug.LogError("Why the hell is he in the truck?");
                  botController.LeaveFromVehicle();
                }
                Vector3 dashPosition = PacketTemplates.ReadWorldPosition(packet, MapOffset);
                Vector3 dashWishDirection = GetDirectionFrom16BitAngle(packet.ReadInt());
                playerNetworkPredictionManager.UpdateAvatarNetworkData(botAvatarId, time, dashPosition, dashWishDirection, Vector3.zero, buttons, state);
                break;
              case AvatarController.State.Finishing:
                ProcessFinishingStatePacket(packet);
                break;
            }
  
            // читаем инфу по баффам
            for (int i = 0; i < botController.buffs.Count; i++)
            {
              // Top 16 bits are the index into the bot's buff list, low 16 bits the remaining
              // ticks. The existing period and amount are kept.
              int newBuffPacked = packet.ReadInt();
              int buffIndex = newBuffPacked >> 16;
              int remainingTicks = newBuffPacked & 0xFFFF;
              BuffInfo buffInfo = botController.buffs[buffIndex];
              botController.SetBuffDuration(buffInfo.buffType, remainingTicks, buffInfo.period, buffInfo.amount);
            }
          }
          botController.Health = health;
        }
      }
  
      /// <summary>
      /// Hit on a bot, sent by a client that does not simulate it. It is applied only if the target
      /// is a bot simulated by this client. Flags carry the buff bit at bit 0 and damage in bits
      /// 1-15, so the piercing that RequestHitBot packs from bit 16 up is not read here.
      /// </summary>
      private void OnRemoteBotHit(IIncomingPacket packet)
      {
        if (!IsReady || IsDisconnected) return;
        int flags = packet.ReadInt();
        int weaponId = packet.ReadInt();
        int shooterId = packet.ReadInt();
        int targetId = packet.ReadInt();
        int damage = (flags >> 1) & 0x7FFF;
        bool buffApplied = ((flags >> 0) & 0x1) != 0;
        AvatarController avatar = AvatarManager.GetAvatar(targetId);
        if (avatar == null)
          return;
        if (avatar.IsBot && avatar.peerId == AvatarManager.LocalAvatarId)
          BotManager.HitBot(shooterId, avatar, weaponId, damage, buffApplied, false);
      }
  
      /// <summary>
      /// Authoritative per-player snapshot from the server. initMessageRecieved and the alive count
      /// are set even when the packet is later dropped. Stale numbers are discarded before anything
      /// else is read. The loop's reads depend on each player's health: dead players carry a
      /// finishing vector, living ones carry skill hit data and marked ids, and both then carry
      /// buffs.
      /// </summary>
      private void OnClientState(IIncomingPacket packet)
      {
        initMessageRecieved = true;
        int packetNumber = packet.ReadInt();
        if (packetNumber <= lastReceivedPacketClient)
            return;
        alivePlayersCount = packet.ReadInt();
        if (!IsReady || IsDisconnected)
            return;
  
        int playerCount = packet.ReadInt();
        for (int i = 0; i < playerCount; i++)
        {
          int description1Packed = packet.ReadInt();
          // First word: peer id, bot deaths, kills and bot lives, one byte each from high to low.
          int peerId = (description1Packed >> 24) & 0xFF;
          int botDeaths = (description1Packed >> 16) & 0xFF;
          int kills = (description1Packed >> 8) & 0xFF;
          int botLives = (description1Packed >> 0) & 0xFF;
          int description2Packed = packet.ReadInt();
          // Second word: health in the top 12 bits (0-4095), vehicle health in the next 12, armor
          // in the low 8 bits.
          int health = (description2Packed >> 20) & 0xFFF;
          int vehicleHealth = (description2Packed >> 8) & 0xFFF;
          int armor = description2Packed & 0xFF;
  
          AvatarController playerController = AvatarManager.GetAvatar(peerId);
          // Remote players that are alive but have no avatar yet are spawned here. The local
          // player is spawned only through OnInit.
          if (playerController == null && health > 0 && peerId != LocalClientId)
          {
            playerController = SpawnAvatar(peerId);
          }
          if (health <= 0)
          {
            // For a dead player, y carries the weapon that killed them and is then zeroed. x and z
            // become the avatar's velocity, which AvatarDeath passes to OnDeath.
            Vector3 finishingData = packet.ReadVector3();
              int killerWeaponId = (int) finishingData.y;
              finishingData.y = 0;
  
              if (playerController != null)
              {
                  playerController.Velocity = finishingData;
              }
  
              if (peerId == AvatarManager.LocalAvatarId)
              {
                  analyticsSender.SetKillerWeaponId(killerWeaponId);
              }
              else if (AvatarManager.LocalAvatarId != -1)
              {
                  analyticsSender.SetLastHitWeaponId(peerId, killerWeaponId);
              }
          }
          else
          {
            int skillHitData = packet.ReadInt();
            playerController?.UpdateSkillHitData(skillHitData);
  
            // Marked ids are single bytes packed four per int. A length of 5 reads (5 + 3) / 4 = 2
            // ints: four ids from the first and one from the low byte of the second.
            int markedIdPacketLength = packet.ReadInt();
            if (markedIdPacketLength > 0)
            {
              for (int j = 0; j < (markedIdPacketLength + 3) / 4; j++)
              {
                int markedIdPacket = packet.ReadInt();
                for (int q = j * 4, t = 0; t < 4 && q + t < markedIdPacketLength; t++)
                {
                  if (playerController != null)
                    playerController.markedAvatars.Add((markedIdPacket >> t * 8) & 0xFF);
                }
              }
            }
          }
  
          // Each buff word holds the BuffType in the top 16 bits and remaining ticks in the low
          // 16. Period and amount floats follow only when ticks are above zero, so the read count
          // per buff depends on that value.
          int buffsCount = packet.ReadInt();
          bool inKneeState = false;
          for (int j = 0; j < buffsCount; j++)
          {
            int buffDescriptionPacked = packet.ReadInt();
            BuffType buffType = (BuffType)((buffDescriptionPacked >> 16) & 0xFFFF);
            int remainingTicks = buffDescriptionPacked & 0xFFFF;
            bool receivedBuffActive = remainingTicks > 0;
            if (remainingTicks > 0)
            {
              float period = packet.ReadFloat();
              float amount = packet.ReadFloat();
              if (playerController != null)
                playerController.SetBuffDuration(buffType, remainingTicks, period, amount);
            }
            else
            {
              if (playerController != null)
                playerController.buffs[(int)buffType].isActive = false;
            }
            // An active KneeStateRegen buff is how the server reports that the player is down on
            // their knees.
            if (receivedBuffActive && buffType == BuffType.KneeStateRegen)
            {
              inKneeState = true;
            }
          }
  
          PlayerInfo player = gameNetwork.MatchPlayers.FirstOrDefault(mp => mp.peerId == peerId);
          if (player != null)
          {
            player.kills = kills;
            // Deaths and lives here are set to 0 or 1 from the current health, not counted.
            player.deaths = health > 0 ? 0 : 1;
            player.lives = health > 0 ? 1 : 0;
          }
  
          if (vehicleHealth > 0 && playerController != null)
          {
            Vehicle.Vehicle vehicle = VehicleManager.GetVehicle(playerController.VehicleId);
            if (vehicle != null)
            {
              vehicle.health = vehicleHealth;
            }
          }
  
          // For the local peer the server also reports how many bots are left and how many bot
          // deaths it has taken in. SendBotDeathLog sends the entries from that index onward.
          if (peerId == gameNetwork.LocalPlayer)
          {
            BotManager.BotCount = botLives;
            lastAcknowledgedBotDeathLog = botDeaths;
          }
  
          if (playerController != null)
          {
            // Применение описания от сервера
            if (playerController.Health > 0 && health <= 0)
            {
              AvatarDeath(playerController);
            }
              
            // Knee state and the damage analytics are only handled for the local avatar. The old
            // Health is compared before it is overwritten below, so a drop from 100 to 70 records
            // 30 taken.
            if (playerController.isLocalAvatar != false)
            {
              if (inKneeState)
              {
                if (playerController.CurrentState != AvatarController.State.Finishing)
                {
                  playerController.SetKneeState();  
                }
              }
              else if (inKneeState == false)
              {
                playerController.RiseFromKnees();
                if (playerController.Health > health)
                {
                  analyticsSender.AddTakenDamage(playerController.Health - health);
                }
                else if (playerController.Health < health)
                {
                  analyticsSender.AddRestoredDamage(health - playerController.Health);
                }
              }
            }
            playerController.Health = health;
            playerController.Armor = armor;
          }
        }
        // Recorded only after every player entry has been applied. A packet that returns early
        // because the manager is not ready leaves it unchanged.
        lastReceivedPacketClient = packetNumber;
  
        int mineCount = packet.ReadInt();
        // Every known mine is zeroed first, so any mine missing from this list ends up at health
        // 0.
        for (int i = 0; i < mineManager.mines.Count; i++)
        {
          mineManager.mines[i].health = 0;
        }
        for (int i = 0; i < mineCount; i++)
        {
          int id = packet.ReadInt();
          int health = packet.ReadInt();
          for (int j = 0; j < mineManager.mines.Count; j++)
          {
            MineManager.Mine mine = mineManager.mines[j];
            if (mine.id == id)
            {
              mine.health = health;
              break;
            }
          }
        }
      }
  
      /// <summary>
      /// Loot change from another client. Type 0 removes the instance in the high 16 bits. Any
      /// other type places item id (low 16 bits) at a position, and bit 0 adds the thrown arc.
      /// RequestItemDrop sets bit 16 so a plain drop is never type 0.
      /// </summary>
      private void OnLootState(IIncomingPacket packet)
      {
        if (packet.Sender == LocalClientId) return;
  
        int type = packet.ReadInt();
        if (type != 0)
        {
          int flagAndInstance = packet.ReadInt();
          Vector3 position = packet.ReadVector3();
          int instance = (flagAndInstance >> 16) & 0xFFFF;
          LootManager.SetItem(instance, flagAndInstance & 0xFFFF, position);
          if ((type & 1) != 0)
            LootManager.ApplyParabolicTrajectory(instance);
        }
        else
        {
          int instanceDescription = packet.ReadInt();
          LootManager.RemoveLootInstance((instanceDescription >> 16) & 0xFFFF);
        }
      }
  
      /// <summary>
      /// Processes the server's cumulative death log. Every entry is read, but only entries from
      /// lastReceivedPacketDeathLog on are acted on. After the loop that marker becomes the
      /// logLength field, not entryCount.
      /// </summary>
      private void OnDeathLog(IIncomingPacket packet)
      {
        if (!initMessageRecieved)
          return;        
        
          int logLength = packet.ReadInt();
          int entryCount = packet.ReadInt();
          int newEntryCount = entryCount - lastReceivedPacketDeathLog;
          for (int i = 0; i < entryCount; i++)
          {
              int entry = packet.ReadInt();
              // Victim and killer are 10-bit fields stored plus 10, so values down to -10 fit.
              // Negative killers are environment DamageSource values. Victims 101-199 are
              // vehicles, and ids 200 and up are bots.
              int victimPeerId = ((entry >> 20) & 0x3ff) - 10;
              int killerPeerId = ((entry >> 8) & 0x3ff) - 10;
              int aliveCount = entry & 0xff;
              if (i >= lastReceivedPacketDeathLog)
              {
                  // A vehicle entry destroys vehicle victimId - 100, for example victim 103
                  // destroys vehicle 3, and takes no other action.
                  if (victimPeerId > 100 && victimPeerId < 200)
                  {
                      VehicleManager.DestroyVehicle(victimPeerId - 100);
                  }
                  else
                  {
                      bool isLocalPlayerKiller = killerPeerId == LocalClientId;
  
                      // On each kill by the local player, every passive skill with a Kill
                      // condition grants its local buff.
                      if (isLocalPlayerKiller)
                      {
                          if (this.AvatarManager.LocalAvatar != null)
                          {
                              for (int m = 0;
                                  m < this.AvatarManager.LocalAvatar.passiveSkills.Count;
                                  m++)
                              {
                                  PassiveSkill passiveSkill =
                                      Settings.Instance.itemSettings.Items[
                                              this.AvatarManager.LocalAvatar.passiveSkills[m]]
                                          .data as PassiveSkill;
  
                                  if (passiveSkill != null && passiveSkill.condition == PassiveSkill.Condition.Kill && passiveSkill.localBuffType != LocalBuffType.None)
                                  {
                                      this.AvatarManager.LocalAvatar.AddLocalBuff(passiveSkill.localBuffType);
                                  }
                              }
                          }
                      }
  
                      Client.Network.PlayerInfo victimPlayer = gameNetwork.MatchPlayers.FirstOrDefault(p =>p.peerId == victimPeerId);
                      string victimName = (victimPlayer != null) ? victimPlayer.name : "Unknown";
                      Client.Network.PlayerInfo killerPlayer = gameNetwork.MatchPlayers.FirstOrDefault(p => p.peerId == killerPeerId);
                      string killerName =(killerPlayer != null) ? killerPlayer.name : "Unknown";
  
                      bool victimIsBot = victimPeerId >= 200;
                      bool killerIsBot = killerPeerId >= 200;
                      
                      if (victimIsBot)
                      {
                        victimName = BotManager.GetBotName(victimPeerId);
                        // The bot death is applied for every bot victim in a new entry, whoever
                        // the killer was.
                        BotManager.BotDeath(killerPeerId, victimPeerId, true, 20);
                      }
                        
                      if (isLocalPlayerKiller)
                      {
                          if (victimPeerId != LocalClientId)
                              analyticsSender.AddKill(victimPeerId, victimIsBot);
                      }
                     
                      if (killerIsBot)
                      {
                        killerName = BotManager.GetBotName(killerPeerId);
                      }
                        
                      if (killerPeerId == LocalClientId && victimPeerId != killerPeerId)
                        HUD.ShowKillMessage(victimName);
                      // The lose screen is skipped when the local player's death is the last entry
                      // of a batch with more than one new entry and at most one player left. That
                      // case then reaches the win check below. Placement shown is aliveCount + 1.
                      if (victimPeerId == gameNetwork.LocalPlayer && !localGameOver)
                      {
                          if (!(newEntryCount > 1 && aliveCount <= 1 &&
                                i == entryCount - 1))
                          {
                              AnalyticsSender.MatchFinishReason matchFinishReason =
                                  AnalyticsSender.MatchFinishReason.DeathByPlayer;
                              // A negative killer id is the environment cause itself, cast to
                              // DamageSource for the lose message and the finish reason.
                              if (killerPeerId < 0)
                              {
                                  DamageSource damageSource = (DamageSource) killerPeerId;
                                  CameraController.DeathCamMode = true;
                                  HUD.matchFinishedScreen.ShowLoseMessage(damageSource, aliveCount + 1);
                                  localGameOver = true;
                                  switch (damageSource)
                                  {
                                      case DamageSource.Airdrop:
                                          matchFinishReason =
                                              AnalyticsSender.MatchFinishReason.DeathByAirdrop;
                                          break;
                                      case DamageSource.Height:
                                          matchFinishReason =
                                              AnalyticsSender.MatchFinishReason.FellFromHeight;
                                          break;
                                      case DamageSource.Vehicle:
                                          matchFinishReason =
                                              AnalyticsSender.MatchFinishReason.DeathByVehicle;
                                          break;
                                      case DamageSource.VehicleExplosion:
                                          matchFinishReason =
                                              AnalyticsSender.MatchFinishReason.DeathByVehicle;
                                          break;
                                      case DamageSource.Zone:
                                          matchFinishReason =
                                              AnalyticsSender.MatchFinishReason.DeathByZone;
                                          break;
                                  }
                              }
                              else if (killerPeerId == victimPeerId)
                              {
                                  CameraController.DeathCamMode = true;
                                  HUD.matchFinishedScreen.ShowSuicideMessage(aliveCount + 1);
                                  localGameOver = true;
                                  matchFinishReason =
                                      AnalyticsSender.MatchFinishReason.DeathBySuicide;
                              }
                              else
                              {
                                  CameraController.DeathCamMode = true;
                                  HUD.matchFinishedScreen.ShowLoseMessage(killerName, aliveCount + 1);
                                  localGameOver = true;
                                  if (killerIsBot)
                                  {
                                      matchFinishReason =
                                          AnalyticsSender.MatchFinishReason.DeathByBot;
                                  }
                              }
                              
                              GameAudioManager.PlayLose();
                      
                              analyticsSender.SetMatchFinished(aliveCount + 1, LocalClient.kills, GameTime, matchFinishReason);
                          }
                      }
                      // The win screen needs the last entry of the packet to report at most one
                      // player alive and no result already shown.
                      if (i == entryCount - 1 && aliveCount <= 1 && !localGameOver)
                      {
                          HUD.matchFinishedScreen.ShowWinMessage();
                          localGameOver = true;
                          
                          GameAudioManager.PlayWin();
                          
                          analyticsSender.SetMatchFinished(1, LocalClient.kills, GameTime, AnalyticsSender.MatchFinishReason.Top1);
                      }
                  }
              }
          }
  
          lastReceivedPacketDeathLog = logLength;
      }
  
      /// <summary>
      /// Adds a remote grenade unless its id is already known. The two Vector4s mirror
      /// SendConsumables: start xyz plus distance, then direction x and z plus the curve values a
      /// and b. Direction y is rebuilt as 0.
      /// </summary>
      private void OnProjectile(IIncomingPacket packet)
      {
        int projectileId = packet.ReadInt();
        if (grenadeManager.projectiles.Exists((p) => p.id == projectileId)) return;
        float time = packet.ReadFloat();
        Vector4 startPositionDistance = packet.ReadVector4();
        Vector4 directionBA = packet.ReadVector4();
        grenadeManager.AddProjectile(projectileId, 
          time, 
          new GrenadeManager.Trajectory
          {
              startPosition = new Vector3(startPositionDistance.x, startPositionDistance.y, startPositionDistance.z),
              direction = new Vector3(directionBA.x, 0, directionBA.y),
              distance = startPositionDistance.w,
              a = directionBA.z,
              b = directionBA.w
          });
      }
  
      private void OnProjectileInterruption(IIncomingPacket packet)
      {
        int projectileId = packet.ReadInt();
        Vector3 position = packet.ReadVector3();
        grenadeManager.DestroyProjectile(projectileId, position);
      }
  
      private void OnMine(IIncomingPacket packet)
      {
        int id = packet.ReadInt();
        float time = packet.ReadFloat();
        Vector3 position = packet.ReadVector3();
        mineManager.AddMine(id, time, position);
      }
  
      /// <summary>
      /// Puts the mine into its warning state and only moves its explosion earlier, never later.
      /// Unknown ids are ignored.
      /// </summary>
      private void OnMineExplosion(IIncomingPacket packet)
      {
        int mineId = packet.ReadInt();
        float time = packet.ReadFloat();
        for (int i = 0; i < mineManager.mines.Count; i++)
        {
          MineManager.Mine mine = mineManager.mines[i];
          if (mine.id == mineId)
          {
            mine.state = MineManager.MineState.Warning;
            if (mine.explosionTime > time)
              mine.explosionTime = time;
            break;
          }
        }
      }
      
      /// <summary>
      /// Handled once. The first Init sets the ready flags, reads the zone centres and active
      /// consumables, then spawns the local avatar and all vehicles and sets up the zone. Repeats
      /// from the retry loop in Update are ignored.
      /// </summary>
      private void OnInit(IIncomingPacket packet)
      {
        if (IsReady)
          return;
        initMessageRecieved = true;
        IsReady = true;
  
        List<Vector2> zoneCenters = new List<Vector2>();
        int zoneCentersLength = packet.ReadInt();
        for (int i = 0; i < zoneCentersLength; i++)
        {
          Vector2 zoneCenter = packet.ReadVector2();
          zoneCenters.Add(zoneCenter);
        }
        List<int> activeConsumables = new List<int>();
        int activeConsumablesLength = packet.ReadInt();
        for (int i = 0; i < activeConsumablesLength; i++)
        {
          int consumableId = packet.ReadInt();
          activeConsumables.Add(consumableId);
        }
        
        SpawnAvatar(gameNetwork.LocalPlayer);
        SpawnVehicles();
        ZoneInfoProcessor.SetupZone(zoneCenters);
      }
  
      /// <summary>
      /// The clock reply echoes the local send time from SendSyncRequest. Half the round trip is
      /// taken as one-way latency. Example: sent at 10.0 s, received at 10.2 s gives 0.1 s; server
      /// 5000 ms then means 5.1 s, and the offset is 5.1 - 10.2 = -5.1 s.
      /// </summary>
      private void OnSync(IIncomingPacket packet)
      {
        float clientStamp = packet.ReadFloat();
        long measuredServerTimeMilliseconds = packet.ReadLong();
        
        float halfLatency = (Time.timeSinceLevelLoad - clientStamp) * 0.5f;
        float measuredServerTime = measuredServerTimeMilliseconds * 0.001f 
          + halfLatency;
        serverTimeOffset = measuredServerTime 
          - Time.timeSinceLevelLoad;
        serverTime = measuredServerTime;
  
        // The mask wraps the index into 0-15. The 17th sample overwrites slot 0.
        latencyBuffer[latencyBufferCounter & LatencyBufferMask] = halfLatency;
        latencyBufferCounter++;
  
        lastSyncPacketReceiveTime = Time.time;
      }
  
      /// <summary>
      /// Adds the avatar with the player's skill set, gives it the knife, then runs spawn,
      /// attribute calculation and weapon reset in that order, so attributes include the knife.
      /// </summary>
      private AvatarController AvatarRespawn(int avatarId, int peerId, CharacterType characterType)
      {
        PlayerInfo playerInfo = gameNetwork.MatchPlayers.FirstOrDefault(mp => mp.peerId == peerId);
        AvatarController resultController = AvatarManager.AddAvatar(avatarId, peerId, characterType, playerInfo.skillSet, 0);
        resultController.Equipment.EquipItem(ItemManager.knifeItemId, EquipmentSlotType.None);
        resultController.OnSpawn();
        resultController.CalculateAttributes();
        resultController.ResetWeapon(false);
        return resultController;
      }
  
      /// <summary>
      /// Takes the avatar out of any vehicle before OnDeath. For the local avatar it also drops a
      /// player chest with its two weapons just in front of it and clears the local avatar
      /// reference.
      /// </summary>
      private void AvatarDeath(AvatarController victimPlayer)
      {
        if (victimPlayer != null)
        {
          if (victimPlayer.CurrentState == AvatarController.State.InVehicle)
          {
            victimPlayer.LeaveFromVehicle();
          }
          victimPlayer.OnDeath(victimPlayer.Velocity);
          if (victimPlayer == AvatarManager.LocalAvatar)
          {
            RequestChestDrop(Rarity.Player, victimPlayer.character.transform.position + victimPlayer.character.transform.forward, victimPlayer.Equipment.PeekItem(EquipmentSlotType.PrimaryWeapon), victimPlayer.Equipment.PeekItem(EquipmentSlotType.SecondaryWeapon));
            AvatarManager.SetLocalAvatar(null);
          }
        }
      }
      
      private void OnAirdropOpen(IIncomingPacket packet)
      {
        int id = packet.ReadInt();
  
        AirdropManager.OpenAirdrop(id);
      }
  
      private void OnChestOpen(IIncomingPacket packet)
      {
        int id = packet.ReadInt();
  
        ChestManager.OpenChest(id);
      }
  
      /// <summary>
      /// Chest word: chest id in bits 8-23, rarity in the low byte. Weapons are two 16-bit ids
      /// stored plus one, so a stored 0 decodes to -1, the value RequestChestDrop started from.
      /// </summary>
      private void OnChestDrop(IIncomingPacket packet)
      {
        int descriptionPacked = packet.ReadInt();
        int chestId = (descriptionPacked >> 8) & 0xFFFF;
        Rarity rarity = (Rarity) (descriptionPacked & 0xFF);
        Vector3 position = packet.ReadVector3();
        int weaponsDecriptionPacked = packet.ReadInt();
        int weapon1 = ((weaponsDecriptionPacked >> 16) & 0xFFFF) - 1;
        int weapon2 = ((weaponsDecriptionPacked >> 0) & 0xFFFF) - 1;
  
        ChestManager.AddChest(rarity, position, weapon1, weapon2, chestId);
      }
  
      /// <summary>
      /// Routes a hit by shooter kind. The local player's hits are always sent. If the weapon has a
      /// buff modifier, a second zero-damage buff hit is sent with the modifier's item. Vehicle
      /// explosions are passed on as they are. Bot hits are only sent by the client simulating the
      /// bot. Any other shooter sends nothing.
      /// </summary>
      private void SendPlayerHit(int shooterId, int victimInstance, int weaponId, int damage,
        bool buffApplied)
      {
          if (shooterId == AvatarManager.LocalAvatarId)
          {
              analyticsSender.AddInflictedDamage(damage);
              PacketTemplates.SendHitPacket(gameNetwork, shooterId, victimInstance, weaponId, damage, buffApplied);
              ItemModifier modifier;
              if (AvatarManager.LocalAvatar.GetItemModifier(weaponId, out modifier) &&
                  modifier.buff != BuffType.None)
              {
                  PacketTemplates.SendHitPacket(gameNetwork, shooterId, victimInstance,
                      modifier.item, 0, true);
              }
          }
          else if (shooterId == (int)DamageSource.VehicleExplosion)
          {
              PacketTemplates.SendHitPacket(gameNetwork, shooterId, victimInstance, weaponId, damage, buffApplied);
          }
          else if (shooterId >= 200)
          {
              // Piercing defaults to 50, but is only used when the bot is found, in which case its
              // ArmorPiercing attribute clamped to 0-100 replaces it.
              int armorPiercing = 50;
              BotManager.BotController botController = BotManager.bots.Find(b => b.avatarController.id == shooterId);
              if (botController != null)
              {
                  armorPiercing =
                      (int) botController.avatarController.attributes.GetCalculatedValue(
                          AttributeType.ArmorPiercing);
                  armorPiercing = Mathf.Clamp(armorPiercing, 0, 100);
  
                  if (botController.avatarController.peerId == AvatarManager.LocalAvatarId)
                  {
                      // Finishing blows go out with piercing 1 and the raw damage. Primary weapon
                      // hits use the damage multiplier and report the bot's equipped primary as
                      // the weapon.
                      if (weaponId == (int)DamageSource.Finishing)
                      {
                          PacketTemplates.SendBotHitPacket(gameNetwork, victimInstance, shooterId, damage, 1,
                              weaponId, false);
                      }
                      else if (Settings.Instance.itemSettings.Items[weaponId].data.slot ==
                               SlotType.PrimaryWeapon)
                      {
                          PacketTemplates.SendBotHitPacket(gameNetwork, victimInstance, shooterId,
                              (int) (damage * BotManager.BotDamageMultiplier), armorPiercing,
                              botController.avatarController.Equipment
                                  .PeekItem(EquipmentSlotType.PrimaryWeapon), buffApplied);
                      }
                      else
                      {
                          // Other bot damage shrinks as fewer players remain. With 10 of 50 alive
                          // the ratio is 0.2, Lerp(1, 0.2, 0.2) is 0.84, and 100 damage is sent as
                          // 84.
                          float alivesRatio = (float) alivePlayersCount / Settings.Instance.totalPlayerCount;
                          float hitDamage = Mathf.Lerp(1f, 0.2f, alivesRatio) * damage;
                          PacketTemplates.SendBotHitPacket(gameNetwork, victimInstance, shooterId,
                              (int) hitDamage, 0, weaponId, buffApplied);
                      }
                  }
              }
          }
      }
  
      /// <summary>
      /// Sent only while a local avatar exists. Vehicle id goes in the high 16 bits and damage in
      /// the low 16. Damage from bot shooters (id 200 and up) is scaled by the bot damage
      /// multiplier first.
      /// </summary>
      private void SendVehicleHit(int shooterId, int vehicleId, int damage, Vector3 vehiclePosition)
      {
        if (AvatarManager.LocalAvatar != null)
        {
          IOutgoingPacket packet = gameNetwork.CreatePacket(
            PacketKind.VehicleHit,
            PacketDeliveryIntent.UnreliableSequenced, false);
          packet.WriteInt(shooterId);
          if (shooterId >= 200)
          {
              packet.WriteInt(vehicleId << 16 | (int) (damage * BotManager.BotDamageMultiplier));
          }
          else
          {
              packet.WriteInt(vehicleId << 16 | damage);
          }
          PacketTemplates.WriteWorldPosition(packet, vehiclePosition, MapOffset);
          packet.Send();
        }
      }
  
      /// <summary>
      /// Only the local avatar driving the vehicle reports collisions, so a crash is sent once and
      /// not by every passenger.
      /// </summary>
      private void SendVehicleCollision(int vehicleId, float magnitude)
      {
          var vehicle = VehicleManager.GetVehicle(vehicleId);
          if (AvatarManager.LocalAvatar != null 
              && vehicle != null 
              && vehicle.DriverId == AvatarManager.LocalAvatar.id)
          {
            PacketTemplates.SendVehicleCollisionPacket(gameNetwork, vehicleId, magnitude);
          }
      }
  
      /// <summary>
      /// Packs the yaw of a direction into 0-65535. 90° becomes 90 / 360 × 65535 = 16383, and 360°
      /// wraps to 0.
      /// </summary>
      private int Get16BitAngle(Vector3 direction)
      {
        return (int)(Mathf.Repeat(Quaternion.LookRotation(direction, Vector3.up).eulerAngles.y, 360) 
          / 360f * 0xFFFF);
      }
  
      /// <summary>
      /// Inverse of Get16BitAngle, giving a flat unit vector. 16383 decodes to about 89.99°.
      /// </summary>
      private Vector3 GetDirectionFrom16BitAngle(int angle)
      {
        return Quaternion.Euler(0f, angle / 65535f * 360, 0f) * Vector3.forward;
      }
  
      internal override void Update()
      {
        // Flags the game busy when no clock reply has come for over 2 seconds. Before the first
        // reply this compares against time 0.
        IsBusy = Mathf.Abs(Time.time - lastSyncPacketReceiveTime) > 2;
        // Проверяем на получение init пакета
        if (!IsReady && Time.unscaledTime >= nextInitTime)
        {
          SendInitRequest();
          nextInitTime = Time.unscaledTime + 1f;
        }
  
        // Nothing else runs until the init reply has arrived, the network is connected and the
        // manager is not marked disconnected.
        if (!IsReady || gameNetwork.GameNetworkStatus != GameNetworkStatus.Connected || IsDisconnected)
          return;
  
  
        //Проверяем на время для Clock пакета
        if (Time.unscaledTime >= nextClockTime)
        {
          SendSyncRequest();
          nextClockTime = Time.unscaledTime + 0.5f;
        }
  
        if (Time.unscaledTime >= nextSecurePacketTime)
        {
          // The index only advances when an entry stays in the list, because RemoveAt shifts the
          // next entry into slot i.
          for (int i = 0; i < securePackets.Count; )
          {
            SecurePacket oldPacket = securePackets[i];
            if (--oldPacket.sendCount > 0)
            {
              oldPacket.packet.SendWithoutDispose();
              i++;
            }
            else
            {
              oldPacket.packet.Send();
              securePackets.RemoveAt(i);
            }
          }
          nextSecurePacketTime = Time.unscaledTime + 0.15f;
        }
  
        // Remote avatars and vehicles are advanced before base.Update, which runs the shared
        // simulation on top of them.
        playerNetworkPredictionManager.Update();
        vehicleNetworkSyncManager.Update();
        base.Update();
  
  
  
        //The move is made every 50ms
        if (Time.unscaledTime >= nextPacketTime)
        {
          AvatarController avatar = AvatarManager.LocalAvatar;
          
          // An avatar in the None state is treated as absent. Only the time and zero flags are
          // sent for it, which receivers ignore.
          bool avatarIsExist = avatar != null && avatar.CurrentState != AvatarController.State.None;
          
          int flags = 0;
          if (avatarIsExist)
          {
            Buttons buttons = avatar.Buttons;
            // The attack button is only reported while the weapon is ready.
            if (avatar.CurWeaponState != AvatarController.WeaponState.Ready)
              buttons &= ~Buttons.LeftMouse;
            flags |= (int)avatar.CurrentState;
            flags |= (int)buttons << 4;
            // Protection from 0 to 1 becomes 0-255 in bits 7-14, just below the exists bit.
            flags |= Mathf.RoundToInt(avatar.Protection * 0xFF) << 7; //For PERSPECTIVEDEFENCE SKILL
            
            flags |= (avatarIsExist ? 1 : 0) << 15;
          }
          IOutgoingPacket packet = gameNetwork.CreatePacket(
            PacketKind.AvatarState, 
            PacketDeliveryIntent.UnreliableSequenced, true);
          packet.WriteFloat(GameTime);
          packet.WriteInt(flags);
          if (avatarIsExist)
          {
              // Passive skills go into 10-bit slots stored plus one, so 0 means an empty slot.
              // Passives 4 and 9 give 5 | 10 << 10. The receiver compares this value with its own
              // hash to decide whether to rebuild passives.
              int passiveSkillPacked = 0;
              var passiveCount = avatar.passiveSkills.Count;
              for (int i = 0; i < passiveCount; i++)
              {
                  int passive = avatar.passiveSkills[i] + 1;
                  passiveSkillPacked |= passive << 10 * i;
              }
              packet.WriteInt(passiveSkillPacked);
            packet.WriteInt(avatar.Equipment.itemHash);
            // The state fields below have to match, in order, the reads in OnAvatarState and the
            // bot state handler for the same state.
            if (avatar.CurrentState == AvatarController.State.Foot || avatar.CurrentState == AvatarController.State.Knee)
            {
              PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
              packet.WriteVector3(avatar.NetworkVelocity);
              packet.WriteInt(Get16BitAngle(avatar.WishDirection));
              // An extra field follows the foot data: the attack consumables counter, with bit 16
              // set while the avatar is not hidden.
              int attackUsedConsumablesPacked = avatar.attackConumablesUsed;
              if (!avatar.Hidden) attackUsedConsumablesPacked |= 1 << 16;
              packet.WriteInt(attackUsedConsumablesPacked);
            }
            else if (avatar.CurrentState == AvatarController.State.InVehicle)
            {
              int vehicleControlByte = avatar.VehicleId;
              vehicleControlByte |= avatar.VehicleSeatId << 8;
              packet.WriteInt(vehicleControlByte);
              // Only seat 1 writes the vehicle's transform, velocity and control bits. Other seats
              // send just the vehicle and seat word.
              if (avatar.VehicleSeatId == 1)
              {
                Vehicle.Vehicle vehicle = VehicleManager.GetVehicle(avatar.VehicleId);
                PacketTemplates.WriteWorldPosition(packet, vehicle.gameObject.transform.position, MapOffset);
                packet.WriteVector3(vehicle.rigidBody.rotation.eulerAngles);
                packet.WriteVector3(vehicle.rigidBody.velocity);
                packet.WriteInt(vehicle.controls.SaveToInt());
              }
            }
            else if (avatar.CurrentState == AvatarController.State.UsingConsumable)
            {
              PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
              packet.WriteVector3(avatar.Velocity);
              packet.WriteInt(Get16BitAngle(avatar.WishDirection));
              packet.WriteInt(avatar.chosenConsumable);
              packet.WriteFloat(avatar.consumableUseEndTime);
              packet.WriteInt(avatar.consumableUsageIndex);
            }
            else if (avatar.CurrentState == AvatarController.State.Gush)
            {
              PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
              packet.WriteVector3(avatar.Velocity);
              packet.WriteInt(Get16BitAngle(avatar.WishDirection));
              packet.WriteInt(avatar.consumableInApply);
              packet.WriteFloat(avatar.consumableApplyEndTime);
            }
            else if (avatar.CurrentState == AvatarController.State.Stunned || avatar.CurrentState == AvatarController.State.Parachute)
            {
              PacketTemplates.WriteWorldPosition(packet, avatar.character.transform.position, MapOffset);
              packet.WriteInt(Get16BitAngle(avatar.WishDirection));
            }
            else if (avatar.CurrentState == AvatarController.State.Dash || avatar.CurrentState == AvatarController.State.Roll)
            {
              PacketTemplates.WriteWorldPosition(packet, avatar.DashEndPosition, MapOffset);
              packet.WriteInt(Get16BitAngle(avatar.WishDirection));
            }
            else if (avatar.CurrentState == AvatarController.State.Finishing)
            {
              WriteFinishingState(packet, avatar);
            }
            // Pending consumables and bot states are sent only while the local avatar exists. The
            // bot death log and the state packet itself always go out.
            SendConsumables();
            SendBotsState();
          }
          SendBotDeathLog();
          packet.Send();
          nextPacketTime = Time.unscaledTime + 0.05f;
        }
        analyticsSender.Update(GameTime, LocalClient);
      }
  
      /// <summary>
      /// Sends one state packet per locally simulated bot, addressed only to the peers in that
      /// bot's nearAvatars list. The layout must match OnBotState.
      /// </summary>
      void SendBotsState()
      {
        if (!IsReady || IsDisconnected) return;
        if (AvatarManager.LocalAvatar == null || AvatarManager.LocalAvatar.CurrentState == AvatarController.State.None) return;
  
        for (int b = 0; b < BotManager.bots.Count; b++)
        {
          BotManager.BotController botController = BotManager.bots[b];
          AvatarController avatarController = botController.avatarController;
            
          bool avatarIsExist = avatarController != null && avatarController.CurrentState != AvatarController.State.None;
  
          int flags = 0;
          if (avatarIsExist)
          {
            // Buttons are reported only when some button is held and the weapon is ready.
            // Otherwise 0 is sent.
            bool canClick = avatarController.Buttons != Buttons.None;
            canClick &= avatarController.CurWeaponState == AvatarController.WeaponState.Ready;
            flags |= avatarController.Health << 16;
            flags |= (int) avatarController.CurrentState << 12;
            flags |= ((canClick) ? (int) avatarController.Buttons : 0) << 10;
            flags |= (int) avatarController.CharacterType << 8;
          }
          
          IOutgoingPacket packet = gameNetwork.CreatePacket(
            PacketKind.BotState,
            PacketDeliveryIntent.UnreliableSequenced, botController.nearAvatars.ToArray());
          packet.WriteFloat(GameTime);
          packet.WriteInt(flags);
          packet.WriteInt(avatarController.id);
          if (avatarIsExist)
          {
            packet.WriteInt(avatarController.Equipment.itemHash);
            // пишем инфу по баффам
            for (int i = 0; i < avatarController.buffs.Count; i++)
            {
              BuffInfo buffInfo = avatarController.buffs[i];
              if (buffInfo.isActive)
              {
                packet.WriteInt(buffInfo.remainingTicks);
              }
              else
              {
                packet.WriteInt(0);
              }
            }
            if (avatarController.CurrentState == AvatarController.State.Foot 
              || avatarController.CurrentState == AvatarController.State.Knee)
            {
              PacketTemplates.WriteWorldPosition(packet, avatarController.character.transform.position, MapOffset);
              packet.WriteVector3(avatarController.Velocity);
              packet.WriteInt(Get16BitAngle(avatarController.WishDirection));
            }
            else if (avatarController.CurrentState == AvatarController.State.InVehicle)
            {
              Debug.LogError("Why the hell is he in the truck?");
              //deprecated - ignore
            }
            else if (avatarController.CurrentState == AvatarController.State.UsingConsumable)
            {
              PacketTemplates.WriteWorldPosition(packet, avatarController.character.transform.position, MapOffset);
              packet.WriteVector3(avatarController.Velocity);
              packet.WriteInt(Get16BitAngle(avatarController.WishDirection));
              packet.WriteInt(avatarController.chosenConsumable);
              packet.WriteFloat(avatarController.consumableUseEndTime);
              packet.WriteInt(avatarController.consumableUsageIndex);
            }
            else if (avatarController.CurrentState == AvatarController.State.Gush)
            {
              PacketTemplates.WriteWorldPosition(packet, avatarController.character.transform.position, MapOffset);
              packet.WriteVector3(avatarController.Velocity);
              packet.WriteInt(Get16BitAngle(avatarController.WishDirection));
              packet.WriteInt(avatarController.consumableInApply);
              packet.WriteFloat(avatarController.consumableApplyEndTime);
            }
            else if (avatarController.CurrentState == AvatarController.State.Stunned || avatarController.CurrentState == AvatarController.State.Parachute)
            {
              PacketTemplates.WriteWorldPosition(packet, avatarController.character.transform.position, MapOffset);
              packet.WriteInt(Get16BitAngle(avatarController.WishDirection));
            }
            else if (avatarController.CurrentState == AvatarController.State.Dash || avatarController.CurrentState == AvatarController.State.Roll)
            {
              PacketTemplates.WriteWorldPosition(packet, avatarController.DashEndPosition, MapOffset);
              packet.WriteInt(Get16BitAngle(avatarController.WishDirection));
            }
            else if (avatarController.CurrentState == AvatarController.State.Finishing)
            {
              WriteFinishingState(packet, avatarController);
            }
  
            // Second buff block: the type in the high 16 bits and ticks in the low 16, with ticks
            // left at 0 for inactive buffs.
            for (int i = 0; i < avatarController.buffs.Count; i++)
            {
              BuffInfo buffInfo = avatarController.buffs[i];
              if (buffInfo.isActive)
              {
                packet.WriteInt(((int) buffInfo.buffType << 16) | buffInfo.remainingTicks);
              }
              else
              {
                packet.WriteInt((int) buffInfo.buffType << 16);
              }
            }
          }
          packet.Send();
        }
      }
      
      /// <summary>
      /// Shared late update runs only while the network is connected.
      /// </summary>
      internal override void LateUpdate()
      {
        if (gameNetwork.GameNetworkStatus != GameNetworkStatus.Connected)
          return;
        base.LateUpdate();
      }
  
  
      /// <summary>
      /// Sends the local level time. The server echoes it back, and OnSync uses it to measure the
      /// round trip.
      /// </summary>
      private void SendSyncRequest()
      {
        IOutgoingPacket packet = gameNetwork.CreatePacket(
          PacketKind.Sync, PacketDeliveryIntent.Unreliable, false);
        packet.WriteFloat(Time.timeSinceLevelLoad);
        packet.Send();
      }
  
      /// <summary>
      /// Empty request. Update repeats it every second until the Init reply sets IsReady.
      /// </summary>
      private void SendInitRequest()
      {
        IOutgoingPacket packet = gameNetwork.CreatePacket(
          PacketKind.Init, PacketDeliveryIntent.Unreliable, false);
        packet.Send();
      }
  
      /// <summary>
      /// Turns everything the mine, grenade and consumable managers queued since the last tick into
      /// secure packets, then clears each queue. Damage entries go through SendPlayerHit so the
      /// same shooter rules apply.
      /// </summary>
      private void SendConsumables()
      {
        for (int i = 0; i < mineManager.pendingMines.Count; i++)
        {
          MineManager.Mine mine = mineManager.pendingMines[i];
          IOutgoingPacket packet = gameNetwork.CreatePacket(
            PacketKind.Mine,
            PacketDeliveryIntent.UnreliableSequenced, true);
          packet.WriteInt(mine.id);
          packet.WriteFloat(mine.startTime);
          packet.WriteVector3(mine.transform.localPosition);
          packet.WriteInt(serverPacketNumber++);
          SendSecurePacket(packet);
        }
        mineManager.pendingMines.Clear();
  
        for (int i = 0; i < mineManager.pendingMineExplosion.Count; i++)
        {
          IOutgoingPacket packet = gameNetwork.CreatePacket(
            PacketKind.MineExplosion,
            PacketDeliveryIntent.UnreliableSequenced, true);
          packet.WriteInt(mineManager.pendingMineExplosion[i].mineId);
          packet.WriteFloat(mineManager.pendingMineExplosion[i].explosionTime);
          SendSecurePacket(packet);
        }
        mineManager.pendingMineExplosion.Clear();
        
        for (int i = 0; i < grenadeManager.pendingProjectiles.Count; i++)
        {
          GrenadeManager.Projectile projectile = grenadeManager.pendingProjectiles[i];
          IOutgoingPacket packet = gameNetwork.CreatePacket(
            PacketKind.Grenade,
            PacketDeliveryIntent.UnreliableSequenced, true);
          packet.WriteInt(projectile.id);
          packet.WriteFloat(projectile.startTime);
          packet.WriteVector4(new Vector4(projectile.trajectory.startPosition.x,
            projectile.trajectory.startPosition.y, projectile.trajectory.startPosition.z,
            projectile.trajectory.distance));
          packet.WriteVector4(new Vector4(projectile.trajectory.direction.x,
            projectile.trajectory.direction.z, projectile.trajectory.a, projectile.trajectory.b));
          SendSecurePacket(packet);
        }
        grenadeManager.pendingProjectiles.Clear();
        
        for (int i = 0; i < grenadeManager.pendingInterruption.Count; i++)
        {
          IOutgoingPacket packet = gameNetwork.CreatePacket(
            PacketKind.GrenadeInterruption,
            PacketDeliveryIntent.UnreliableSequenced, true);
          packet.WriteInt(grenadeManager.pendingInterruption[i].projectileId);
          packet.WriteVector3(grenadeManager.pendingInterruption[i].position);
          SendSecurePacket(packet);
        }
        grenadeManager.pendingInterruption.Clear();
        
        for (int i = 0; i < grenadeManager.pendingDamage.Count; i++)
        {
          SendPlayerHit(
              grenadeManager.pendingDamage[i].culprit,
              grenadeManager.pendingDamage[i].victimAvatar,
              grenadeManager.pendingDamage[i].itemId, 
              grenadeManager.pendingDamage[i].damage,
              grenadeManager.pendingDamage[i].buff);
        }
        grenadeManager.pendingDamage.Clear();
        
        for (int i = 0; i < mineManager.pendingDamage.Count; i++)
        {
          SendPlayerHit(
              mineManager.pendingDamage[i].culpritPeer,
              mineManager.pendingDamage[i].victimPeer,
              mineManager.pendingDamage[i].weaponId, 
              mineManager.pendingDamage[i].damage,
              mineManager.pendingDamage[i].buffApplied);
        }
        mineManager.pendingDamage.Clear();
  
        // A medkit packet is built only when a consumable is pending, the consume counter has
        // moved past the last one reported, and the consume timer is under 0.2 s. The item id sits
        // in the top 16 bits of pendingConsumable.
        if (AvatarManager.LocalAvatar != null
            && AvatarManager.LocalAvatar.pendingConsumable >= 0 
            && consumeIndex < consumablesManger.consumeIndex
            && consumablesManger.consumeTimer < 0.2f)
        {
          consumeIndex = consumablesManger.consumeIndex;
          ConsumableItemData consumable = (ConsumableItemData)Settings.Instance.itemSettings.Items[AvatarManager.LocalAvatar.pendingConsumable >> 16].data;
          ConsumableEffect effect = consumable.effect;
          if (effect == ConsumableEffect.Healing)
          {
            int healAmount = (int)consumable.EffectHealth;
            if (AvatarManager.LocalAvatar != null)
            {
              // RelativeTakenHealBonus is a percentage. A 50 heal with 20 bonus adds 10 and sends
              // 60. The clamp raises a negative total to 0.
              float heal = AvatarManager.LocalAvatar.attributes.GetCalculatedValue(
                 AttributeType.RelativeTakenHealBonus) * 0.01f * healAmount;
              healAmount += (int) heal;
              healAmount = Mathf.Clamp(healAmount, 0, healAmount);
              
            }
            IOutgoingPacket packet = gameNetwork.CreatePacket(
            PacketKind.Medkit,
            PacketDeliveryIntent.UnreliableSequenced, false);
            packet.WriteInt(serverPacketNumber++);
            packet.WriteInt(healAmount);
            SendSecurePacket(packet);
          }
        }
      }
  
      /// <summary>
      /// Resends, every 50 ms, the local bot deaths the server has not yet taken in. The total
      /// count goes first, then killer and victim pairs from the acknowledged index. Example:
      /// acknowledged 3, total 5 sends entries 3 and 4.
      /// </summary>
      private void SendBotDeathLog()
      {
        if (!IsReady || IsDisconnected) return;
        if (lastAcknowledgedBotDeathLog >= 0 && BotManager.BotPacketId > lastAcknowledgedBotDeathLog)
        {
          IOutgoingPacket packet = gameNetwork.CreatePacket(
            PacketKind.BotDeathLog, PacketDeliveryIntent.UnreliableSequenced, false);
          packet.WriteInt(BotManager.BotPacketId);
          for (int i = lastAcknowledgedBotDeathLog; i < BotManager.BotPacketId; i++)
          {
            packet.WriteInt(BotManager.botDeathLog[i].killerId);
            packet.WriteInt(BotManager.botDeathLog[i].victimId);
          }
          packet.Send();
        }
      }
  
      /// <summary>
      /// Applies the hit through the base game first, then reports it. Both are skipped before init
      /// or after disconnect.
      /// </summary>
      internal override void RequestHitPlayer(int shooterId, 
  	    int victimInstance, int weaponId, int damage, bool buffApplied)
      {
        if (!IsReady || IsDisconnected)
          return;
        
        base.RequestHitPlayer(shooterId, victimInstance, weaponId, damage, buffApplied);
        
        SendPlayerHit(shooterId, victimInstance, weaponId, damage, buffApplied);
      }
  
      /// <summary>
      /// The base call returns the picked item id, or a negative value if there is nothing to pick
      /// up. Only a real pickup sends a removal packet (type 0, instance &lt;&lt; 16 | item) and
      /// records analytics.
      /// </summary>
      internal override int RequestItemPickup(int instanceId)
      {
        int itemId = base.RequestItemPickup(instanceId);
        if (itemId >= 0)
        {
          IOutgoingPacket packet = gameNetwork.CreatePacket(
            PacketKind.LootState, 
            PacketDeliveryIntent.UnreliableSequenced, true);
          packet.WriteInt(0);
          packet.WriteInt((instanceId << 16) | itemId);
          packet.WriteInt(serverPacketNumber++);
          SendSecurePacket(packet);
          analyticsSender.AddPickedUpLoot(itemId);
        }
        return itemId;
      }
  
      internal override void RequestGiveArmor(int armor)
      {
        IOutgoingPacket packet = gameNetwork.CreatePacket(
          PacketKind.GiveArmor,
          PacketDeliveryIntent.UnreliableSequenced, false);
        packet.WriteInt(armor);
        packet.WriteInt(serverPacketNumber++);
        SendSecurePacket(packet);
      }
  
      /// <summary>
      /// Creates the dropped item locally before announcing it. Instance ids are LocalClientId ×
      /// 500 plus a running offset, so client 3 with offset 7 gets 1507, inside its own block of
      /// 500.
      /// </summary>
      internal override void RequestItemDrop(int itemId, Vector3 position, bool applyParabolicTrajectory = false)
      {
        if (itemId < 0)
        {
          return;
        }
  
        int instanceId = LocalClientId * 500 + LootManager.instanceOffset++;
  
        LootManager.SetItem(instanceId, itemId, position);
        if (applyParabolicTrajectory)
          LootManager.ApplyParabolicTrajectory(instanceId);
  
        IOutgoingPacket packet = gameNetwork.CreatePacket(
          PacketKind.LootState, 
          PacketDeliveryIntent.UnreliableSequenced, true);
          packet.WriteInt(65536 | (applyParabolicTrajectory ? 1 : 0));
          packet.WriteInt((instanceId << 16) | itemId);
        packet.WriteVector3(position);
        SendSecurePacket(packet);
      }
  
      /// <summary>
      /// Weapon ids are shifted by one before packing, so -1 (no weapon) travels as 0. OnChestDrop
      /// subtracts the one again. A negative chest id from the base call sends nothing.
      /// </summary>
      internal override int RequestChestDrop(Rarity rarity, Vector3 position, int weapon1, int weapon2)
      {
        int chestId = base.RequestChestDrop(rarity, position, weapon1, weapon2);
        if (chestId<0)
        {
          return chestId;
        }
        weapon1++;
        weapon2++;
        IOutgoingPacket packet = gameNetwork.CreatePacket(
          PacketKind.ChestDrop, 
          PacketDeliveryIntent.UnreliableSequenced, true);
        packet.WriteInt((chestId << 8) | (int) rarity);
        packet.WriteVector3(position);
        packet.WriteInt((weapon1 << 16) | weapon2);
        SendSecurePacket(packet);
        return chestId;
      }
  
      internal override void RequestAirdropOpen(int id)
      {
        IOutgoingPacket packet = gameNetwork.CreatePacket(
          PacketKind.AirdropOpen, 
          PacketDeliveryIntent.UnreliableSequenced, true);
        packet.WriteInt(id);
        SendSecurePacket(packet);
      }
  
      internal override void RequestChestOpen(int id)
      {
        IOutgoingPacket packet = gameNetwork.CreatePacket(
          PacketKind.ChestOpen, 
          PacketDeliveryIntent.UnreliableSequenced, true);
        packet.WriteInt(id);
        SendSecurePacket(packet);
      }
  
      internal override void RequestApplyBuff(int itemId)
      {
        IOutgoingPacket packet = gameNetwork.CreatePacket(
          PacketKind.ApplyBuff,
          PacketDeliveryIntent.UnreliableSequenced, false);
        packet.WriteInt(serverPacketNumber++);
        packet.WriteInt(itemId);
        SendSecurePacket(packet);
      }
  
      /// <summary>
      /// Mine hits are sent with the TurretHit packet kind. Damage dealt by the local avatar is
      /// also counted in analytics.
      /// </summary>
      internal override void RequestMineHit (int mineId, int shooterId, int damage)
      {
        IOutgoingPacket packet = gameNetwork.CreatePacket(
          PacketKind.TurretHit,
          PacketDeliveryIntent.UnreliableSequenced, false);
        packet.WriteInt(mineId);
        packet.WriteInt(shooterId);
        packet.WriteInt(damage);
        SendSecurePacket(packet);
        if (shooterId == AvatarManager.LocalAvatarId)
          analyticsSender.AddInflictedDamage(damage);
      }
  
      /// <summary>
      /// A bot in a finishing move only accepts Finishing damage. A bot this client simulates is
      /// hit directly. Otherwise a RemoteBotHit goes only to the peer simulating the bot, and a
      /// local shooter marks the bot for the death credit.
      /// </summary>
      internal override void RequestHitBot(int victimId, int shooterId, int weaponId, int damage, int piercing, bool buffApplied)
      {
        if (!IsReady || IsDisconnected)
          return;
        AvatarController botController = AvatarManager.GetAvatar(victimId);
        if (botController == null || !botController.IsBot) return;
        if (botController.CurrentState == AvatarController.State.Finishing && weaponId != (int)DamageSource.Finishing) return;
        if (shooterId == AvatarManager.LocalAvatarId)
        {
          analyticsSender.AddInflictedDamage(damage);
          analyticsSender.SetLastHitWeaponId(victimId, weaponId);
        }
        
        // Если убиваем мы - тогда без сети
        if (botController.peerId == AvatarManager.LocalAvatarId)
        {
          BotManager.HitBot(shooterId, botController, weaponId, damage, buffApplied, false);
        }
        // Отправляем пакет, только если хотим ударить бота, которым не управляем.
        else
        {
          // Piercing from bit 16, damage in bits 1-15, buff flag in bit 0. OnRemoteBotHit reads
          // back only the damage and buff parts.
          int packed = 0;
          packed |= piercing << 16;
          packed |= damage << 1;
          packed |= buffApplied ? 1 : 0;
          IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.RemoteBotHit, PacketDeliveryIntent.UnreliableSequenced, new[]{ botController.peerId });
          packet.WriteInt(packed);
          packet.WriteInt(weaponId);
          packet.WriteInt(shooterId);
          packet.WriteInt(victimId);
          SendSecurePacket(packet);
          if(shooterId == AvatarManager.LocalAvatarId)
            AvatarManager.LocalAvatar?.DeathMark(botController.id,weaponId);
        }
      }
  
      internal void RequestTestBot(BotTest botTest)
      {
      }
  
      internal override void SendAnalyticsUseConsumable(ConsumableItemData consumable)
      {
        analyticsSender.SendUseConsumable(consumable);
      }
  
      internal override void SendAnalyticsExitMatch()
      {
        analyticsSender.SetMatchFinished(alivePlayersCount + 1, LocalClient.kills, GameTime,
          AnalyticsSender.MatchFinishReason.ExitMenu);
      }
      
      /// <summary>
      /// A bot victim first takes enough Finishing damage to clear both knee health and the death
      /// threshold. With deathHealth -50 and kneeStateMaxHealth 100 that is 150. A bot killer gets
      /// the adrenaline buff, and the killer and victim pair is always sent.
      /// </summary>
      internal override void RequestFinishingHit(int killerId, int victimId)
      {
        AvatarController victimController = AvatarManager.GetAvatar(victimId);
        if (victimController == null)
        {
          return;
        }
        
        if (victimController.IsBot)
        {
          int damage = Mathf.Abs(Settings.Instance.kneeStateSettings.deathHealth)
                       + Settings.Instance.kneeStateSettings.kneeStateMaxHealth;
          RequestHitBot(victimId, killerId, (int)DamageSource.Finishing, damage, 1, false);
        }
        
        AvatarController killerController = AvatarManager.GetAvatar(killerId);
        if (killerController != null && killerController.IsBot)
        {
          float finisherBuffDuration = Settings.Instance.kneeStateSettings.adrenalineBuffTime;
          float finisherBuffAmount = Settings.Instance.kneeStateSettings.adrenalineBuffAmount;
          killerController.AddBuff(BuffType.FinishingAdrenaline, (int)finisherBuffDuration, 1f, finisherBuffAmount, finisherBuffAmount);
        }
        
        IOutgoingPacket packet = gameNetwork.CreatePacket(PacketKind.FinishingHit, PacketDeliveryIntent.UnreliableSequenced, false);
        int description = 0;
        description |= killerId << 16;
        description |= victimId;
        packet.WriteInt(description);
        SendSecurePacket(packet);
      }
  
      /// <summary>
      /// Reads the word written by WriteFinishingState. Bit 0 says an opponent is present, the
      /// killer id is in bits 16-31 and the victim in bits 1-15. The finisher with the higher id
      /// wins a clash: a victim already being finished by id 4 is released when killer 7 arrives,
      /// but a lower id than the current one is ignored.
      /// </summary>
      private void ProcessFinishingStatePacket(IIncomingPacket packet)
      {
        int description = packet.ReadInt();
        if (Convert.ToBoolean(description & 0x01))
        {
          int killerId = (description >> 16) & 0xFFFF;
          int victimId = (description >> 1) & 0x7FFF;
          AvatarController killer = AvatarManager.GetAvatar(killerId);
          AvatarController victim = AvatarManager.GetAvatar(victimId);
          if (killer == null || victim == null)
            return;
          
          if (victim.CurrentState == AvatarController.State.Finishing)
          {
            if (victim.FinishingOpponentId < killerId)
            {
              AvatarController killedOpponent = AvatarManager.GetAvatar(victim.FinishingOpponentId);
              if (killedOpponent != null)
              {
                killedOpponent.CancelFinishing();
              }
              victim.CancelFinishing();
            }
            else
            {
              return;
            }
          }
  
          // No finishing move starts if the killer is already in one, or if either avatar is in
          // the None state.
          if(killer.CurrentState == AvatarController.State.Finishing || killer.CurrentState == AvatarController.State.None || victim.CurrentState == AvatarController.State.None)
          {
            return;
          }
          killer.FinishingKiller(victim);
        }
      }
  
      /// <summary>
      /// Writes the finisher's id and target id only while the avatar has a target and no knee buff
      /// of its own. Otherwise it writes just the 0 flag.
      /// </summary>
      private void WriteFinishingState(IOutgoingPacket packet, AvatarController avatar)
      {
        bool writeOpponentId = avatar.CanFinishEnemy != null
                                && avatar.HasKneeStateBuff == false;
        int description = writeOpponentId ? 1 : 0;
        if (writeOpponentId)
        {
          description |= avatar.id << 16;
          description |= avatar.CanFinishEnemy.id << 1;
        }
        packet.WriteInt(description);
      }
      /// <summary>
      /// Queued outgoing packet with the number of sends it has left. Update sends it again until
      /// that number reaches zero.
      /// </summary>
      private class SecurePacket { public IOutgoingPacket packet; public int sendCount; }
    }
  }
