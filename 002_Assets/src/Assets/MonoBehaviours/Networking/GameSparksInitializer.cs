/*
 * Bridges the lobby and in-match network interfaces to the GameSparks SDK inside one Unity
 * component. Lobby calls send GameSparks requests, and their callbacks parse the returned script
 * data into the shared localProfile, then raise events or call the caller's callback. Server push
 * messages arrive through static listeners registered in Start and update the same profile and
 * match state. The realtime side wraps RTData in OutgoingPacket and IncomingPacket, routes
 * received packets to per-kind handlers, and measures ping with numbered Ping/Pong packets. Update
 * drives the matchmaking timeout, the once-a-second ping, the traffic counters and analytics
 * ticking. Start must run before any request, because it creates handlers and localProfile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Client;
using Client.Analytics;
using Client.Game;
using Client.Lobby;
using Client.MonoBehaviours;
using Client.MonoBehaviours.UI;
using Client.Network;
using Client.Network.Game;
using Client.Network.Lobby;
using Client.Network.Lobby.Skills;
using Client.Network.Responses;
using Client.Network.Responses.Lobby;
using Client.UI;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.Platforms;
using GameSparks.RT;
using GameSparks.RT.Connection;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using LinkAccountResponse = Client.Network.Responses.Lobby.LinkAccountResponse;

public class GameSparksInitializer : MonoBehaviour, ILobbyNetwork, IGameNetwork
{
    /// <summary>
    /// Position in ProxyList. It is static, so every instance shares it, and GetProxyList resets it
    /// to 0 under lockObject each time a new list is downloaded.
    /// </summary>
    public static int ProxyIndex = 0;
    /// <summary>
    /// Monitor object held while GetProxyList replaces ProxyList and ProxyIndex. Other code reading
    /// those two statics has to lock the same object to see a consistent pair.
    /// </summary>
    public static object lockObject = new object();

    #region Match Info

    /// <summary>
    /// Host, port, access token and match id from the last accepted MatchFoundMessage. Connect
    /// takes its endpoint from it, and UdpProxy uses its match id as part of the proxy key.
    /// </summary>
    private MatchInfo matchInfo;

    #endregion

    private LobbyNetworkStatus lobbyNetworkStatus;
    private int ping;
    /// <summary>
    /// Write position into pingRingBuffer. OnPacket takes it modulo the buffer length on every
    /// write, so the slots are reused in turn.
    /// </summary>
    private byte pingRingBufferIndex;
    /// <summary>
    /// Mean of the ten buffered round trips. OnPacket recomputes it on each matching Pong, and 0
    /// means that no Pong has been measured yet.
    /// </summary>
    private int averagePing;
    /// <summary>
    /// Unscaled time of the last Pong whose number matched the newest Ping. Stale Pongs do not move
    /// it.
    /// </summary>
    private float lastReceivePongTime;
    /// <summary>
    /// Unscaled time of the last Ping. Update sends another Ping once more than 1000 ms have passed
    /// since it.
    /// </summary>
    private float lastSendPingTime;
    /// <summary>
    /// Number carried by the newest Ping. Connect resets it to 0, and only a Pong echoing this
    /// exact number counts as a measurement.
    /// </summary>
    private int lastSendedPingPacketIndex;
    /// <summary>
    /// Unscaled time at which Update next moves the byte and packet counters into the per-second
    /// values. It starts at 0, so the first Update rolls over at once.
    /// </summary>
    private float updateNetworkStatsTime;
    /// <summary>
    /// Bytes counted since the last one-second rollover. OutgoingPacket adds the sizes returned by
    /// SendData, and Update zeroes the counter after publishing it.
    /// </summary>
    private int bytesSent;
    private int bytesReceived;
    /// <summary>
    /// When true, OutgoingPacket and OnPacket count packets per kind, and Update publishes those
    /// counts every second.
    /// </summary>
    public bool enableDeepNetworkProfiling;
    private string[] generalNewsfeed;
    /// <summary>
    /// Server clock minus client clock, plus half of the measured round trip, as set by
    /// ClockSyncRequest. Chest and weekly-event deadlines subtract it to turn server timestamps
    /// into client time. It is zero until the first sync completes.
    /// </summary>
    public TimeSpan clientServerTimeDiff;
    private RequestingProfileStatus requestingProfileStatus;
    private Profile localProfile;
    private MatchMakingStatus matchMakingStatus;
    /// <summary>
    /// Time.time at which StartMatchMaking entered InProgress. Update turns the search into
    /// MatchingError 30 seconds after this.
    /// </summary>
    private float matchmakingStartTime;
    private GameSparksRTUnity gameSparksRtUnity;
    private GameNetworkStatus gameNetworkStatus;
    /// <summary>
    /// Peers of the current match. MatchFoundMessage and MatchUpdatedMessage replace the whole
    /// array, and OnPlayerConnect looks up display names in it.
    /// </summary>
    private PlayerInfo[] matchPlayers;
    /// <summary>
    /// One handler per packet kind, filled by SetHandler. OnPacket drops and disposes packets whose
    /// kind has no handler, except Pong, which is handled internally.
    /// </summary>
    private Dictionary<PacketKind, Action<IIncomingPacket>> handlers;
    private Action<PlayerInfo> connectHandler;
    private Action<int> disconnectHandler;
    /// <summary>
    /// Makes sure the exception reporter is attached to the platform only the first time GameSparks
    /// reports itself available. Without it, every reconnect would add one more subscriber.
    /// </summary>
    private bool firstAvailable = true;
    
    /// <summary>
    /// The last ten ping samples in milliseconds, averaged into averagePing.
    /// </summary>
    private readonly int[] pingRingBuffer = new int[10];

    /// <summary>
    /// Per-kind sent counts for the last full second, sorted by kind. Update refills it from
    /// packetSentInLastSecondInternal, but only while deep profiling is on; otherwise it keeps its
    /// old contents.
    /// </summary>
    public readonly SortedDictionary<PacketKind, int>
        packetSentInLastSecond = new SortedDictionary<PacketKind, int>();
    public readonly SortedDictionary<PacketKind, int>
        packetReceiveInLastSecond = new SortedDictionary<PacketKind, int>();

    /// <summary>
    /// Counts accumulated during the current second. Update copies them into the public sorted
    /// snapshot and then clears them.
    /// </summary>
    private readonly Dictionary<PacketKind, int> packetSentInLastSecondInternal =
        new Dictionary<PacketKind, int>();

    private readonly Dictionary<PacketKind, int> packetReceiveInLastSecondInternal =
        new Dictionary<PacketKind, int>();

    private readonly ClientAnalytics analytics = new ClientAnalytics();

    [Serializable]
    private class _SkillData
    {
        public _SkillDataItem[] skills;
    }

    [Serializable]
    private class _SkillDataItem
    {
        public string key;
        public int value;
    }

    /// <summary>
    /// Writes values into a pooled RTData under consecutive keys starting at 1, so the receiver has
    /// to read the same types in the same order. Send transmits the data and disposes it. A Write
    /// after Send dereferences the nulled data field and throws.
    /// </summary>
    private class OutgoingPacket : IOutgoingPacket
    {
        private readonly PacketKind                        kind;
        private readonly GameSparksRT.DeliveryIntent       deliveryIntent;
        private readonly GameSparksRTUnity                 rt;
        private readonly GameSparksInitializer             gs;
        private          RTData                            data;
        private          bool                              sendAll;
        private          int[]                             targetPeers;
        /// <summary>
        /// Next RTData key. It starts at 1, matching IncomingPacket, and each Write call takes one
        /// key.
        /// </summary>
        private          uint                              index = 1;

        /// <summary>
        /// Broadcast-or-default constructor. With sendAll true the packet goes to every peer; with
        /// false and no target list, SendData sends it to peer id 0.
        /// </summary>
        public OutgoingPacket(PacketKind kind,
            GameSparksRT.DeliveryIntent deliveryIntent,
            GameSparksRTUnity rt,
            GameSparksInitializer gs,
            bool sendAll)
        {
            this.kind = kind;
            this.deliveryIntent = deliveryIntent;
            this.rt = rt;
            this.gs = gs;
            this.sendAll = sendAll;
            data = RTData.Get();
        }

        /// <summary>
        /// Targeted constructor. sendAll is forced to false, so SendData uses targetPeers, and a
        /// null array falls back to peer 0.
        /// </summary>
        public OutgoingPacket(PacketKind kind,
            GameSparksRT.DeliveryIntent deliveryIntent,
            GameSparksRTUnity rt,
            GameSparksInitializer gs,
            int[] targetPeers)
        {
            this.kind = kind;
            this.deliveryIntent = deliveryIntent;
            this.rt = rt;
            this.gs = gs;
            this.sendAll = false;
            data = RTData.Get();
            this.targetPeers = targetPeers;
        }

        public PacketKind Kind
        {
            get { return kind; }
        }

        /// <summary>
        /// Transmits and counts the packet but leaves the RTData undisposed, so the same content
        /// can be sent again. A later Send sends it once more and then disposes it.
        /// </summary>
        public void SendWithoutDispose()
        {
            SendData();
            if (gs.enableDeepNetworkProfiling == true)
            {
                // TryGetValue leaves count at 0 for the first packet of a kind, so the first send
                // stores 1 and later sends add one each.
                if (!gs.packetSentInLastSecondInternal.TryGetValue(kind, out int count))
                    count = 0;
                gs.packetSentInLastSecondInternal[kind] = count + 1;
            }
        }

        public void Send()
        {
            SendData();

            if (gs.enableDeepNetworkProfiling == true)
            {
                if (!gs.packetSentInLastSecondInternal.TryGetValue(kind, out int count))
                    count = 0;
                gs.packetSentInLastSecondInternal[kind] = count + 1;
            }

            // Returns the RTData to its pool. Nulling the field makes a second Send or any later
            // Write fail with a NullReferenceException instead of touching disposed data.
            data.Dispose();
            data = null;
        }

        /// <summary>
        /// Picks one of three SendData overloads: all peers, an explicit peer list, or peer 0. The
        /// byte count that the SDK returns is added to bytesSent for the per-second statistic.
        /// </summary>
        private void SendData()
        {
            if (sendAll == true)
            {
                gs.bytesSent += rt.SendData((int)kind, deliveryIntent, data);
            }
            else
            {
                if (targetPeers != null)
                {
                    gs.bytesSent += rt.SendData((int)kind, deliveryIntent, data, targetPeers);
                }
                else
                {
                    gs.bytesSent += rt.SendData((int)kind, deliveryIntent, data, 0);
                }
            }
        }

        public void WriteInt(int value)
        {
            // The post-increment stores the value at the current key and advances index, so a
            // packet written as Int then Float occupies keys 1 and 2.
            data.SetInt(index++, value);
        }

        public void WriteLong(long value)
        {
            data.SetLong(index++, value);
        }

        public void WriteFloat(float value)
        {
            data.SetFloat(index++, value);
        }

        public void WriteDouble(double value)
        {
            data.SetDouble(index++, value);
        }

        public void WriteString(string value)
        {
            data.SetString(index++, value);
        }

        public void WriteVector2(Vector2 value)
        {
            data.SetVector2(index++, value);
        }

        public void WriteVector3(Vector3 value)
        {
            data.SetVector3(index++, value);
        }

        public void WriteVector4(Vector4 value)
        {
            data.SetVector4(index++, value);
        }

        public void WriteQuaternion(Quaternion value)
        {
            // A quaternion is stored as a four-component RTVector in x, y, z, w order.
            // ReadQuaternion unpacks it in the same order.
            data.SetRTVector(index++, new RTVector(value.x, value.y, value.z, value.w));
        }
    }

    /// <summary>
    /// Reads an RTPacket's data by consecutive keys starting at 1, mirroring OutgoingPacket. Each
    /// numeric Read takes .Value of a nullable, so reading a key that the sender did not write
    /// throws InvalidOperationException.
    /// </summary>
    private class IncomingPacket : IIncomingPacket
    {
        private readonly RTPacket packet;

        private uint index = 1;

        public IncomingPacket(RTPacket packet)
        {
            this.packet = packet;
        }

        public int Sender
        {
            // Peer id of the sender as reported by the realtime SDK.
            get { return packet.Sender; }
        }

        public int ReadInt()
        {
            return packet.Data.GetInt(index++).Value;
        }

        public long ReadLong()
        {
            return packet.Data.GetLong(index++).Value;
        }

        public float ReadFloat()
        {
            return packet.Data.GetFloat(index++).Value;
        }

        public double ReadDouble()
        {
            return packet.Data.GetDouble(index++).Value;
        }

        public string ReadString()
        {
            return packet.Data.GetString(index++);
        }

        public Vector2 ReadVector2()
        {
            return packet.Data.GetVector2(index++).Value;
        }

        public Vector3 ReadVector3()
        {
            return packet.Data.GetVector3(index++).Value;
        }

        public Vector4 ReadVector4()
        {
            return packet.Data.GetVector4(index++).Value;
        }

        public Quaternion ReadQuaternion()
        {
            // Reverses WriteQuaternion. Each component of RTVector is nullable and is unwrapped
            // with .Value, so a vector missing any component throws.
            RTVector value = packet.Data.GetRTVector(index++).Value;
            return new Quaternion(value.x.Value, value.y.Value, value.z.Value, value.w.Value);
        }
    }

    #region Interface implementation

    public LobbyNetworkStatus NetworkStatus
    {
        get { return lobbyNetworkStatus; }
    }


    public int Ping
    {
        get { return ping; }
    }

    public float LastReceivePongTime
    {
        get { return lastReceivePongTime; }
    }

    public int BytesSentInLastSecond { get; private set; }
    public int BytesReceivedInLastSecond { get; private set; }
    
    public MatchResultInfo MatchResultInfo { get; private set; }

    public event Action OnWeeklyEventInfoUpdate;

    public event Action OnChestSlotsUpdated;

    public event Action OnMatchResultReceived;

    public event Action OnRatingSystemInfoUpdated;

    public event Action OnCharactersInfoUpdated;

    public bool ProfileReceived { get; private set; }

    public string[] GeneralNewsfeed
    {
        get { return generalNewsfeed; }
    }

    public bool IsAuthorized
    {
        // Authorization is judged only by the platform holding a non-empty user id. Logout sets it
        // to empty, which turns this false again.
        get { return string.IsNullOrEmpty(GS.GSPlatform.UserId) == false; }
    }

    public RequestingProfileStatus RequestingProfileStatus
    {
        get { return requestingProfileStatus; }
    }

    public Profile LocalProfile
    {
        get { return localProfile; }
    }

    public MatchMakingStatus MatchMakingStatus
    {
        get { return matchMakingStatus; }
        // Leaving MatchFound for any other status counts one finished match in the session stats.
        // For example, Disconnect setting Idle after MatchFound raises
        // matchesCountInCurrentSession from 2 to 3. Assigning the backing field directly skips
        // this counting.
        private set
        {
            if (matchMakingStatus == MatchMakingStatus.MatchFound && matchMakingStatus != value)
            {
                // ProfileStats is rebuilt with a new initializer, copying sessionNum and
                // signupDate and adding 1 to the match count.
                localProfile.Stats = new ProfileStats
                {
                    sessionNum                 = localProfile.Stats.sessionNum,
                    signupDate                 = localProfile.Stats.signupDate,
                    matchesCountInCurrentSession = localProfile.Stats.matchesCountInCurrentSession + 1
                };
            }
            matchMakingStatus = value;
        }
    }

    public MatchInfo MatchInfo
    {
        get { return matchInfo; }
    }

    public GameNetworkStatus GameNetworkStatus
    {
        get { return gameNetworkStatus; }
    }

    public PlayerInfo[] MatchPlayers
    {
        get { return matchPlayers; }
    }

    public int LocalPlayer
    {
        // PeerId is null until the realtime session assigns one, and -1 stands for that unassigned
        // state.
        get { return gameSparksRtUnity.PeerId ?? -1; }
    }

    #endregion

    public static string[] ProxyList;

    /// <summary>
    /// Coroutine that refreshes ProxyList forever. Each pass downloads the list with a 10-second
    /// timeout; on success it waits 300 seconds before the next pass, and after any failure it
    /// retries after 2 seconds.
    /// </summary>
    IEnumerator GetProxyList()
    {
        while (true)
        {
            var www = UnityWebRequest.Get(Main.proxyListCheckerUrl);
            www.timeout = 10;
            yield return www.SendWebRequest();
 
            if(www.isNetworkError || www.isHttpError) 
            {
                Debug.LogError("Cannot get proxy list");
                // On a network or HTTP error the wait happens here, and the request is still
                // disposed below before the next attempt.
                yield return new WaitForSeconds(2);
            }
            else 
            {
                bool success = false;
                lock (lockObject)
                {
                    // A body of 10 characters or fewer is treated as a failed download, so a blank
                    // or truncated reply keeps the previous list. Each line of a longer body
                    // becomes one proxy entry.
                    if (www.downloadHandler.text != null && www.downloadHandler.text.Length > 10)
                    {
                        ProxyList = www.downloadHandler.text.Split('\n');
                        ProxyIndex = 0;
                        success = true;
                    }
                    else
                    {
                        Debug.LogError("Cannot get proxy list");
                    }
                }

                // The wait happens outside the lock so that readers of ProxyList are not blocked
                // for the whole interval.
                yield return new WaitForSeconds(success ? 300 : 2);
            }

            www.Dispose();
        }
    }

    public void ResetMatchMakingStatus()
    {
        MatchMakingStatus = MatchMakingStatus.Idle;
    }

    /// <summary>
    /// Awake runs before Start, so localProfile is still null here and SendAnalyticsEvent adds no
    /// session parameters to the ApplicationStart event. The sessionNum user value is incremented
    /// by 1 on each launch.
    /// </summary>
    void Awake()
    {
        InitAnalytics();
        var start = new AnalyticsData("ApplicationStart");
        SendAnalyticsEvent(start);

        var attr = new Dictionary<string,object>();
        attr.Add("sessionNum", 1);
        IncAnalyticsUserData(attr);
    }

    private void Start()
    {
        // Starts the proxy list refresh, points ProxyAddress at port 20000 on the realtime proxy
        // IP from Main, and installs TcpProxy and UdpProxy as the hooks through which ProxyTool
        // maps endpoints.
        StartCoroutine(GetProxyList());

        ProxyAddress.addressServerEndPoint = new IPEndPoint(Main.currentRealtimeProxyIp, 20000);
        ProxyTool.TcpProxy                 = TcpProxy;
        ProxyTool.UdpProxy                 = UdpProxy;

        // GameSparksRTUnity has to sit on the same GameObject. If it is missing this is null, and
        // Connect, CreatePacket and LocalPlayer fail.
        gameSparksRtUnity = GetComponent<GameSparksRTUnity>();
        handlers = new Dictionary<PacketKind, Action<IIncomingPacket>>();
        localProfile = new Profile();

        // The initial status mirrors current availability. The GameSparksAvailable callback below
        // keeps it updated afterwards.
        if (GS.Available)
            lobbyNetworkStatus = LobbyNetworkStatus.Connected;
        else
            lobbyNetworkStatus = LobbyNetworkStatus.Disconnected;

        GS.GameSparksAvailable = isAvailable =>
        {
            Debug.Log("GameSparks changed available status! IsAvailable: " + isAvailable);
            if (isAvailable)
            {
                lobbyNetworkStatus = LobbyNetworkStatus.Connected;
                // A successful connection resets the platform's connect attempt counter so that
                // later reconnects start counting from zero.
                DefaultPlatform.connectAttempts = 0;
                var platform = GS.GSPlatform as PlatformBase;
                if (firstAvailable && platform != null)
                {
                    // Platform exceptions are forwarded to Main.HandleLog as exception-type log
                    // entries.
                    platform.ExceptionReporter += exception =>
                    {
                        Main.HandleLog(exception.Message, exception.StackTrace, LogType.Exception);
                    };
                    firstAvailable = false;
                }
            }
            else
            {
                lobbyNetworkStatus = LobbyNetworkStatus.Disconnected;
                // Losing the lobby during a search turns the search into MatchingError, which lets
                // StartMatchMaking run again. The field is assigned directly, so the setter's
                // match counting does not apply.
                if (matchMakingStatus == MatchMakingStatus.InProgress)
                    matchMakingStatus = MatchMakingStatus.MatchingError;
            }
        };

        // Replaces matchPlayers with the updated participant list. Peers that connected before
        // their details were known, and so were queued by OnPlayerConnect, are then reported to
        // connectHandler.
        MatchUpdatedMessage.Listener += message =>
        {
            if (message.HasErrors == true)
            {
                MatchMakingStatus = MatchMakingStatus.MatchingError;
                Debug.LogError("MatchUpdateMessage received with errors! Details: " + message.Errors.JSON);
            }
            else
            {
                List<PlayerInfo> newPlayers = new List<PlayerInfo>();
                foreach (MatchUpdatedMessage._Participant participant in message.Participants)
                {
                    newPlayers.Add(new PlayerInfo
                    {
                        peerId = (int)participant.PeerId.Value,
                        name   = participant.DisplayName
                    });
                }

                matchPlayers = newPlayers.ToArray();

                // this.newPlayers is the field of queued peer ids, not the local list of
                // PlayerInfo above. Each queued id found in the new array raises connectHandler
                // once with that peer's name.
                for (int i = 0; i < this.newPlayers.Count; i++)
                {
                    int playerId = this.newPlayers[i];
                    for (int j = 0; j < matchPlayers.Length; j++)
                    {
                        PlayerInfo playerInfo = matchPlayers[j];
                        if (playerInfo.peerId == playerId)
                        {
                            connectHandler(new PlayerInfo {peerId = playerId, name = playerInfo.name});
                        }
                    }
                }

                // The queue is emptied even for ids that the update did not contain, so those
                // peers are never reported as connected.
                this.newPlayers.Clear();
            }
        };

        // Accepts a found match only while a search is InProgress. It stores matchInfo, sets
        // MatchFound through the property and builds matchPlayers with character types taken from
        // the script data.
        MatchFoundMessage.Listener += message =>
        {
            if (message.HasErrors == true)
            {
                MatchMakingStatus = MatchMakingStatus.MatchingError;
                Debug.LogError("MatchFoundMessage received with errors! Details: " + message.Errors.JSON);
            }
            else
            {
                // A MatchFound that arrives after cancel or timeout is ignored entirely, so
                // matchInfo and matchPlayers keep their old values.
                if (matchMakingStatus != MatchMakingStatus.InProgress)
                {
                    Debug.LogWarning("Incorrect MatchMakingStatus on MatchFound message!");
                    return;
                }

                matchInfo = new MatchInfo(message.MatchId, message.Host, (int) message.Port.Value, message.AccessToken);
                MatchMakingStatus = MatchMakingStatus.MatchFound;

                List<PlayerInfo> players = new List<PlayerInfo>();
                // Character types are paired with participants by position: the k-th entry belongs
                // to the k-th participant. A shorter list throws ArgumentOutOfRangeException
                // inside the listener.
                List<int> characterTypes = message.ScriptData.GetIntList("characterTypes");
                int index = 0;
                foreach (MatchFoundMessage._Participant participant in message.Participants)
                {
                    SkillSet skillSet = null;
                    // Only the local player's skill set is known on the client, so every other
                    // participant gets a null skillSet.
                    if (participant.Id == LocalProfile.id)
                    {
                        skillSet = LocalProfile.skillSet;
                    }

                    players.Add(new PlayerInfo {peerId = (int) participant.PeerId.Value,
                        name = participant.DisplayName,
                        characterType = (CharacterType)characterTypes[index++],
                        skillSet = skillSet
                    });
                }

                matchPlayers = players.ToArray();
            }
        };

        // A not-found message always ends in MatchTimedOut when it has no errors. Unlike
        // MatchFound, a wrong current status is only logged with a warning and does not stop the
        // change.
        MatchNotFoundMessage.Listener += message =>
        {
            if (message.HasErrors == true)
            {
                MatchMakingStatus = MatchMakingStatus.MatchingError;
                Debug.LogError("MatchNotFoundMessage received with errors! Details: " + message.Errors.JSON);
            }
            else
            {
                if (matchMakingStatus != MatchMakingStatus.InProgress)
                {
                    Debug.LogWarning("Incorrect MatchMakingStatus on MatchNotFound message!");
                }

                MatchMakingStatus = MatchMakingStatus.MatchTimedOut;
            }
        };

        // Dispatches server script messages by ExtCode. Each code is tested separately, and every
        // matching branch updates localProfile or the match result and then raises its event.
        ScriptMessage.Listener += message =>
        {
            if (message.ExtCode == "weeklyEventInfoUpdated")
            {
                // The push message uses the keys currentWeeklyEventInfo and lastWeeklyEventInfo.
                // Unlike UpdateWeeklyEventInfo(GSData), this path does not shift endTime by
                // clientServerTimeDiff.
                var curInfo = message.Data.GetString("currentWeeklyEventInfo");
                localProfile.curWeeklyEventInfo = ParseWeeklyEventInfo(curInfo);
                var lastInfo = message.Data.GetString("lastWeeklyEventInfo");
                localProfile.lastWeeklyEventInfo = ParseWeeklyEventInfo(lastInfo);
                if (OnWeeklyEventInfoUpdate != null) OnWeeklyEventInfoUpdate.Invoke();
            }

            if (message.ExtCode == "chestSlots")
            {
                UpdateChestSlots(message.Data);
            }

            if (message.ExtCode == "MatchResultMessage")
            {
                var chestJSON = message.Data.GetString("chestInfoJSON");
                // Missing fields fall back to place 1, zero kills, zero lifetime and zero damage.
                // allSlotsBusy uses .Value, so a message without it throws.
                var rewardInfo = new MatchResultInfo
                {
                    reward       = ParseRewardInfo(message.Data),
                    place        = message.Data.GetInt("place") ?? 1,
                    killsCount   = message.Data.GetInt("killsCount") ?? 0,
                    lifeTime     = message.Data.GetFloat("lifeTime") ?? 0,
                    chest        = JsonUtility.FromJson<ChestInfo>(chestJSON),
                    damage       = message.Data.GetInt("damage") ?? 0,
                    haveNoEmptySlots = message.Data.GetBoolean("allSlotsBusy").Value
                };
                SetMatchResult(rewardInfo);
            }

            if (message.ExtCode == "currenciesInfo")
            {
                ParseAndUpdateCurrencies(message.Data);
            }

            if (message.ExtCode == "SkillSet")
            {
                SetSkillSetInfo(message.Data);
            }

            if (message.ExtCode == "CharactersInfoUpdated")
            {
                UpdateCharactersInfo(message.Data);
            }

            if (message.ExtCode == "RatingSystemInfo")
            {
                UpdateRatingSystemInfo(message.Data);
            }
        };

        // Registers this component as both the lobby and the game network. The API key is passed
        // only when ConnectToStateServer is set, and null otherwise.
        Main.InitNetworkInterfaces(this, this, GameSparksSettings.ConnectToStateServer ? GameSparksSettings.ApiKey : null);
    }

    IPEndPoint TcpProxy(IPEndPoint endPoint)
    {
        // TCP endpoints are mapped by ProxyAddress from the endpoint alone, with no per-user key.
        return ProxyAddress.GetTcp(endPoint);
    }
    
    /// <summary>
    /// Builds the UDP proxy key as user id followed by match id, then asks ProxyAddress for the
    /// mapped endpoint. For example, user "u1" in match "m7" gives "u1m7". Either part that is
    /// missing becomes a random 32-hex-digit GUID, which makes the key unique for that call.
    /// </summary>
    IPEndPoint UdpProxy(IPEndPoint endPoint)
    {
        string userId = localProfile.id;
        if(string.IsNullOrEmpty(userId))
        {
            Debug.LogWarning("User id not found! Generate unique key");
            userId = Guid.NewGuid().ToString("N");
        }
        string matchKey = null;
        if (matchInfo != null)
        {
            matchKey = matchInfo.matchId;
        }
        if (string.IsNullOrEmpty(matchKey))
        {
            Debug.LogWarning("Match id not found! Generate unique key");
            matchKey = Guid.NewGuid().ToString("N");
        }
        
        userId += matchKey;
        
        return ProxyAddress.GetUdp(userId, endPoint);
    }

    private void CheckConnection()
    {
        // Lobby calls that depend on this throw instead of queueing while GameSparks is
        // unavailable.
        if (lobbyNetworkStatus != LobbyNetworkStatus.Connected) throw new Exception("Lobby connection is not open!");
    }

    private void CheckConnectionAndAuthorization()
    {
        CheckConnection();
        // Both checks throw plain Exceptions, so callers such as StartMatchMaking and
        // UpdateProfile fail synchronously before any request is sent.
        if (IsAuthorized == false) throw new Exception("Not authorized!");
    }

    void SetMatchResult(MatchResultInfo rewardInfo)
    {
        // The result stays readable through MatchResultInfo until StartMatchMaking clears it for
        // the next match.
        MatchResultInfo = rewardInfo;
        if (OnMatchResultReceived != null) OnMatchResultReceived();
    }
    
    /// <summary>
    /// Rebuilds all chest slots from script data. Each slot's SlotNum is its array position, so
    /// slot 0 is the first entry the server sent. OnChestSlotsUpdated is raised afterwards.
    /// </summary>
    void UpdateChestSlots(GSData scriptData)
    {
        ChestSlotInfo[] newSlots = ParseChestSlotInfo(scriptData);
        for (int i=0; i<newSlots.Length; i++)
        {
            newSlots[i].SlotNum = i;
        }
        localProfile.ChestSlotsInfo.Slots = newSlots;
        if (OnChestSlotsUpdated != null) OnChestSlotsUpdated();
    }

    /// <summary>
    /// Fills localProfile from a successful login: id, name, current character and skills. It then
    /// starts a clock sync and resets the session stats with a zero match count.
    /// </summary>
    private void ProcessAuthenticationResponse(AuthenticationResponse response)
    {
        var loginAn = new AnalyticsData("PlayerAuthenticated");
        SendAnalyticsEvent(loginAn);
        
        localProfile.id          = response.UserId;
        localProfile.displayName = response.DisplayName;

        SetCurrentCharacterInfo(response.ScriptData);
        SetSkillSetInfo(response.ScriptData);
        ClockSyncRequest();
        // sessionNum is unwrapped with .Value here, so a login response without it throws.
        // UpdateProfile instead defaults a missing sessionNum to 0.
        var sessionNum = response.ScriptData.GetInt("sessionNum");
        localProfile.Stats = new ProfileStats
        {
            sessionNum                 = sessionNum.Value,
            signupDate                 = DateTime.UtcNow,
            matchesCountInCurrentSession = 0
        };
    }

    /// <summary>
    /// .Value throws if the response carries no currentCharacterType. The integer is cast to
    /// CharacterType without any range check.
    /// </summary>
    private void SetCurrentCharacterInfo(GSData scriptData)
    {
        CharacterType currentCharacterType = (CharacterType)scriptData.GetInt("currentCharacterType").Value;
        localProfile.curCharacterType = currentCharacterType;
    }

    /// <summary>
    /// Copies the virtualGoods map into the skills inventory, converting each value with
    /// Convert.ToInt32. A non-numeric value throws.
    /// </summary>
    private void SetVirtualGoods(GSData scriptData)
    {
        var virtualGoods = scriptData.GetGSData("virtualGoods").BaseData;
        var virtualGoodsInventory =
            new Dictionary<string, int>(virtualGoods.Count);
        foreach (var good in virtualGoods)
        {
            virtualGoodsInventory[good.Key] = Convert.ToInt32(good.Value);
        }

        localProfile.skillsInventory.SetVirtualGoods(virtualGoodsInventory);
    }
    
    /// <summary>
    /// Rebuilds the state of every skill from script data in three passes. First each known skill
    /// is reset and gets its base item id. Then owned skills get their server level, upgrade flag,
    /// card count and item ids. Finally the three active slots are filled and the skill set version
    /// is bumped so observers can notice the change.
    /// </summary>
    private void SetSkillSetInfo(GSData scriptData)
    {
        SetVirtualGoods(scriptData);
        var skillSetInfo = scriptData.GetGSData("skills").BaseData;

        var skillSetActive = scriptData.GetStringList("skill_set_active").ToArray();
        
        // Every skill is reset first, so a skill absent from the server's skills map ends up
        // unequipped at level 0, keeping only its base item id.
        foreach (var skill in SkillSystem.skills)
        {
            skill.Value.SetOwnerProfileId(localProfile.id);
            skill.Value.isEquipped = false;
            skill.Value.level = 0;
            skill.Value.itemId = -1;
            skill.Value.nextLevelItemId = -1;
            
            // Matching is by item data name, and a later match overwrites an earlier one, so the
            // last item with that name wins.
            for(int i = 0; i < Settings.Instance.itemSettings.Items.Length; i++)
            {
                if (skill.Value.Name == Settings.Instance.itemSettings.Items[i].data.name)
                {
                    skill.Value.itemId = i;
                }
            }
        }

        int tmp;
        foreach (var skill in skillSetInfo)
        {
            // Server keys index SkillSystem.skills directly, so an unknown skill key throws
            // KeyNotFoundException.
            Skill s = SkillSystem.skills[skill.Key];
            s.level = Convert.ToInt32(skill.Value);
            // A skill can be upgraded only while the upgrade table has at least as many entries as
            // its level and the inventory allows it with the current silver. The two out values
            // are not used.
            s.canUpgrade = SkillSystem.skillUpgradeInfo.Count >= s.level && localProfile.skillsInventory.GetCanUpgrade(s, (int)localProfile.silver, out tmp, out tmp);
            IMarkerItemInfo possessionInfo = s.GetPossessionInfo();
            int cardsCount = localProfile.skillsInventory.GetCardsCount(s);
            s.SavePossessionInfo(cardsCount);
            // Item names carry a level suffix from level 2 on. A skill named "Skill" at level 1
            // maps to item "Skill" with next item "Skill2"; at level 2 it maps to "Skill2" with
            // next item "Skill3".
            var skillName = s.Name;
            if (s.level > 1)
                skillName += s.level;
            
            var skillNameNextLevel = s.Name + (s.level + 1);
            for(int i = 0; i < Settings.Instance.itemSettings.Items.Length; i++)
            {
                if (skillName == Settings.Instance.itemSettings.Items[i].data.name)
                {
                    s.itemId = i;
                } else if (skillNameNextLevel == Settings.Instance.itemSettings.Items[i].data.name)
                {
                    s.nextLevelItemId = i;
                }
            }
        }

            // Exactly three active slots are read, so a skill_set_active list with fewer than
            // three entries throws. An empty or null entry clears its slot.
            for(int i = 0; i < 3; i++)
            {
                if (string.IsNullOrEmpty(skillSetActive[i]))
                {
                    localProfile.skillSet.skills[i] = null;
                }
                else
                {
                    localProfile.skillSet.skills[i] = SkillSystem.skills[skillSetActive[i]];
                    localProfile.skillSet.skills[i].isEquipped = true;
                }
            }
        
        // Observers compare this counter to detect that the skill set changed, so it is bumped on
        // every rebuild.
        localProfile.skillSet.version++;
    }


    /// <summary>
    /// Resets the SDK and clears the auth token and user id, which makes IsAuthorized false. A
    /// fresh Profile and cleared flags mean the next UpdateProfile counts as the first one again.
    /// </summary>
    public void Logout()
    {
        GS.Reset();
        GS.GSPlatform.AuthToken = "0";
        GS.GSPlatform.UserId = string.Empty;
        localProfile = new Profile();
        ProfileReceived = false;
        requestingProfileStatus = RequestingProfileStatus.Idle;
        generalNewsfeed = null;
    }

    /// <summary>
    /// Requests account details and refreshes the whole profile. A call while one is InProgress
    /// returns without a second request. An error sets the status to Error, and success sets
    /// Updated before parsing.
    /// </summary>
    public void UpdateProfile()
    {
        CheckConnectionAndAuthorization();
        if (requestingProfileStatus == RequestingProfileStatus.InProgress)
            return;

        requestingProfileStatus = RequestingProfileStatus.InProgress;
        new AccountDetailsRequest().Send(response =>
        {
            if (response.HasErrors == true)
            {
                requestingProfileStatus = RequestingProfileStatus.Error;
                Debug.LogError("UpdateProfile failed! Details: " + response.Errors.JSON);
                return;
            }

            requestingProfileStatus = RequestingProfileStatus.Updated;

            // A missing general_newsfeed key clears the feed rather than keeping the old one.
            if (response.ScriptData.ContainsKey("general_newsfeed"))
            {
                generalNewsfeed = response.ScriptData.GetStringList("general_newsfeed").ToArray();
            }
            else
            {
                generalNewsfeed = null;
            }
            
            localProfile.displayName = response.DisplayName;
            localProfile.id          = response.UserId;

            // The GetInt result is a nullable int. Only present currencies overwrite the profile
            // values, so an absent Gold keeps the previous amount.
            var gold = response.Currencies.GetInt("Gold");
            if (gold != null) localProfile.gold = (uint) gold;

            var silver = response.Currencies.GetInt("Silver");
            if (silver != null) localProfile.silver = (uint) silver;

            SetCurrentCharacterInfo(response.ScriptData);
            SetSkillSetInfo(response.ScriptData);
            UpdateWeeklyEventInfo(response.ScriptData);
            UpdateChestSlots(response.ScriptData);

            // Only the presence of VkAccount matters, not its value. Present means exactly one
            // linked account, Vk; absent means none.
            var isVk = response.ScriptData.GetInt("VkAccount");

            if (isVk == null)
            {
                localProfile.linkedAccounts = new Profile.LinkedAccount[0];
            }
            else
            {
                localProfile.linkedAccounts = new Profile.LinkedAccount[1];
                localProfile.linkedAccounts[0] = Profile.LinkedAccount.Vk;
            }
                
            var sessionNum = response.ScriptData.GetInt("sessionNum");
            // The match count is carried over from the current stats, so refreshing the profile
            // does not reset the count for the session.
            localProfile.Stats = new ProfileStats
            {
                sessionNum                 = (sessionNum ?? 0),
                signupDate                 = DateTime.UtcNow,
                matchesCountInCurrentSession = localProfile.Stats.matchesCountInCurrentSession // not update with profile
            };

            UpdateCharactersInfo(response.ScriptData);

            // Rating info is parsed only while none is held yet. Later changes arrive through the
            // RatingSystemInfo script message.
            if (localProfile.ratingSystemInfo == null)
                UpdateRatingSystemInfo(response.ScriptData);

            // ProfileReceived is false after Login, LoginVk, LinkVkAccountRequest and Logout, so
            // the first profile after each of them reports PlayerAuthenticated.
            if (ProfileReceived == false)
            {
                SendAnalyticsEvent(new AnalyticsData("PlayerAuthenticated"));
            }
            var upa = new AnalyticsData("ProfileUpdated");
            SendAnalyticsEvent(upa);
            ProfileReceived = true;
            
            var attr = new Dictionary<string, object>();
            attr.Add("HardCurrency", (float)localProfile.gold);
            attr.Add("SoftCurrency", (float)localProfile.silver);
            // This reads ratingSystemInfo.score, which assumes the rating info was parsed above or
            // earlier.
            attr.Add("Rating", localProfile.ratingSystemInfo.score);
            SetAnalyticsUserData(attr);
        });
    }

    /// <summary>
    /// Tracks whether a weekly event fetch is outstanding so that UpdateWeeklyEventInfo() does not
    /// send duplicate requests.
    /// </summary>
    private enum UpdateWeeklyEventStatus
    {
        Default,
        InProgress,
    }

    private UpdateWeeklyEventStatus weeklyEventUpdateStatus;
    /// <summary>
    /// Fetches weekly event info through a logged event. A call while a fetch is pending does
    /// nothing. The guard is released when the response arrives, whether or not it has errors.
    /// </summary>
    public void UpdateWeeklyEventInfo()
    {
        if (weeklyEventUpdateStatus == UpdateWeeklyEventStatus.InProgress)
            return;
        weeklyEventUpdateStatus = UpdateWeeklyEventStatus.InProgress;
        new LogEventRequest()
            .SetEventKey("get_weekly_event_info")
            .Send(resp =>
            {
                weeklyEventUpdateStatus = UpdateWeeklyEventStatus.Default;
                if (resp.HasErrors == true)
                {
                    // A timeout is only logged as a warning. Any other error is thrown from inside
                    // the response callback.
                    string error = resp.Errors.GetString("error");
                    if (error != null && error.Equals("timeout"))
                        Debug.LogWarning(resp.Errors.JSON);
                    else
                        throw new Exception(resp.Errors.JSON);
                }
                else
                {
                    UpdateWeeklyEventInfo(resp.ScriptData);
                }
            });
    }
    
    /// <summary>
    /// Returns the default value for an empty string or the literal "null". Otherwise it
    /// deserializes the JSON and flags the first participant whose id equals the local profile id.
    /// </summary>
    WeeklyEventInfo ParseWeeklyEventInfo(string infoJson)
    {
        if (string.IsNullOrEmpty(infoJson) || infoJson.Equals("null"))
            return default(WeeklyEventInfo);

        var eventInfo = JsonUtility.FromJson<WeeklyEventInfo>(infoJson);

        for (int i = 0; i < eventInfo.participants.Length; i++)
        {
            if (eventInfo.participants[i].id == localProfile.id)
            {
                eventInfo.participants[i].isLocalPlayer = true;
                break;
            }
        }

        return eventInfo;
    }

    /// <summary>
    /// Refreshes the current and last weekly events from script data. It reports the local player's
    /// rank and score to analytics, shifts the current end time to the client clock and raises
    /// OnWeeklyEventInfoUpdate.
    /// </summary>
    void UpdateWeeklyEventInfo(GSData scriptData)
    {
        localProfile.curWeeklyEventInfo = ParseWeeklyEventInfo(scriptData.GetString("curWeeklyEventInfo"));
        localProfile.lastWeeklyEventInfo = ParseWeeklyEventInfo(scriptData.GetString("lastWeeklyEventInfo"));

        var participants = localProfile.curWeeklyEventInfo.participants;
        // Any is checked before First, so First cannot throw when the local player is not a
        // participant.
        if (participants != null && participants.Any(info => info.id == localProfile.id))
        {
            var local = participants
                .First(info => info.id == localProfile.id);
            var attr = new Dictionary<string, object>();
            attr.Add("TournamentPlace", (float)local.rank);
            attr.Add("TournamentScore", (float)local.score);
            SetAnalyticsUserData(attr);
        }

        // Converts the server end time to the client clock. For example, an end time of 1,000,000
        // ms with a 5,100 ms clock difference becomes 994,900 ms. Only the current event is
        // shifted.
        localProfile.curWeeklyEventInfo.endTime -= (long)clientServerTimeDiff.TotalMilliseconds;
        if (OnWeeklyEventInfoUpdate != null) OnWeeklyEventInfoUpdate();
    }

    /// <summary>
    /// Builds one ChestSlotInfo per entry of chestsInfo. The matching entry of endTimes gives that
    /// slot's deadline on the client clock. A missing chestsInfo list is reported to analytics as
    /// ParseChestSlotCrash and yields no slots.
    /// </summary>
    ChestSlotInfo[] ParseChestSlotInfo(GSData gsData)
    {
        var slotsJSON = gsData.GetStringList("chestsInfo");
        var endTimeSpans = gsData.GetLongList("endTimes");

        ChestSlotInfo[] slots;
        if (slotsJSON == null)
        {
            var analyticParseError = new AnalyticsData("ParseChestSlotCrash");
            analyticParseError.Params.Add("JSON", gsData.JSON);
            SendAnalyticsEvent(analyticParseError);
            slots = new ChestSlotInfo[0];
        }
        else
        {
            slots = new ChestSlotInfo[slotsJSON.Count];
        }

        for (int i = 0; i < slots.Length; i++)
        {
            // endTimes is read by the same index, so it needs at least as many entries as
            // chestsInfo.
            TimeSpan timespan = TimeSpan.FromMilliseconds(endTimeSpans[i]);
            // Milliseconds since the Unix epoch, minus the clock difference. For example, a server
            // end of 1,700,000,000,000 ms with a 5,000 ms difference gives a client-side DateTime
            // 5 seconds earlier.
            var endTime = new System.DateTime(1970, 1, 1) + timespan - clientServerTimeDiff;
            // A slot whose JSON is the literal "null" is an empty slot and gets a default
            // ChestInfo.
            ChestInfo chest = slotsJSON[i] == "null" ? default(ChestInfo) : JsonUtility.FromJson<ChestInfo>(slotsJSON[i]);
            slots[i] = new ChestSlotInfo
            {
                chest   = chest,
                endTime = endTime
            };
        }

        return slots;
    }

    RewardInfo ParseRewardInfo(GSData gsData)
    {
        var rewardJSON = gsData.GetString("rewardInfoJSON");
        return JsonUtility.FromJson<RewardInfo>(rewardJSON);
    }

    void ParseAndUpdateCurrencies(GSData gsData)
    {
        // Both amounts are unwrapped with .Value, so script data missing either of them throws
        // before any profile value changes.
        localProfile.gold = (uint)gsData.GetInt("goldCurrencyAmount").Value;
        localProfile.silver = (uint)gsData.GetInt("silverCurrencyAmount").Value;
    }

    /// <summary>
    /// Parses rating system info from JSON. Empty or "null" input throws NullReferenceException. A
    /// reward with neither goods nor currencies is replaced by null, and the local player is
    /// flagged in every rank group before OnRatingSystemInfoUpdated is raised.
    /// </summary>
    void UpdateRatingSystemInfo(GSData gsData)
    {
        string ratingsJSON = gsData.GetString("RatingSystemInfo");
        if (string.IsNullOrEmpty(ratingsJSON) || ratingsJSON.Equals("null"))
            throw new NullReferenceException("RatingSystemInfo JSON string is empty");

        localProfile.ratingSystemInfo = JsonUtility.FromJson<RatingSystemInfo>(ratingsJSON);
        if (localProfile.ratingSystemInfo.reward != null
            && localProfile.ratingSystemInfo.reward.VGoods == null
            && localProfile.ratingSystemInfo.reward.currencies == null)
        {
            localProfile.ratingSystemInfo.reward = null;
        }

        for (var r = 0; r < localProfile.ratingSystemInfo.rankParticipants.Length; r++)
        {
            var rp = localProfile.ratingSystemInfo.rankParticipants[r];
            for (var i = 0; i < rp.participants.Length; i++)
            {
                // Each participant's flag is assigned rather than only set, so a flag left over
                // from an earlier parse is cleared.
                rp.participants[i].isLocalPlayer = rp.participants[i].id == localProfile.id;
            }
        }
        
        if (OnRatingSystemInfoUpdated != null) OnRatingSystemInfoUpdated.Invoke();
    }

    /// <summary>
    /// Replaces the characters info with one built from the charactersInfo JSON. Null script data
    /// or a missing key throws NullReferenceException before anything changes.
    /// </summary>
    private void UpdateCharactersInfo(GSData gsData)
    {
        if(gsData == null)
            throw new NullReferenceException("gsData == null");

        string json = gsData.GetString("charactersInfo");

        if(json == null)
            throw new NullReferenceException("characters data == null");

        var charInfo = JsonUtility.FromJson<_CharactersInfo>(json);
        localProfile.charactersInfo = new CharactersInfo(charInfo);

        if(OnCharactersInfoUpdated != null)
            OnCharactersInfoUpdated();
    }

    /// <summary>
    /// Authenticates by device. If the device error carries a Login value, that value and the
    /// Password value are used as user name and password for a second AuthenticationRequest. The
    /// callback runs exactly once on either path. A timeout is only logged, so the callback
    /// receives a response with no error set.
    /// </summary>
    public void LoginGuest(Action<LoginResponse> callback)
    {
        new DeviceAuthenticationRequest().Send((resp) =>
        {
            LoginResponse response = new LoginResponse();

            if (resp.HasErrors == true)
            {
                string loginError = resp.Errors.GetString("Login");
                string passwordError = resp.Errors.GetString("Password");

                if (string.IsNullOrEmpty(loginError))
                {
                    string error = resp.Errors.GetString("error");
                    if (error != null && (error.Equals("timeout")))
                        Debug.LogWarning(resp.Errors.JSON);
                    else
                        response.error = resp.Errors.JSON;
                }
                else
                {
                    //Нельзя использовать устройствую аутентификацию,
                    //попытаемся использовать логин/пароль
                    new AuthenticationRequest()
                            .SetUserName (loginError)
                            .SetPassword (passwordError)
                            .Send(authResp =>
                            {
                                if (authResp.HasErrors == true)
                                {
                                    string error = authResp.Errors.GetString("error");
                                    if (error != null && (error.Equals("timeout")))
                                        Debug.LogWarning(authResp.Errors.JSON);
                                    else
                                        response.error = authResp.Errors.JSON;
                                }
                                else
                                {
                                    ProcessAuthenticationResponse(authResp);
                                }

                                try
                                {
                                    callback(response);
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError("Login callback error: " + e);
                                }
                            });
                    // Returning here keeps the outer callback call below from firing; the inner
                    // request calls back on its own.
                    return;
                }
            }
            else
            {
                ProcessAuthenticationResponse(resp);
            }

            // Callback exceptions are logged and swallowed so they cannot escape into the SDK's
            // response dispatch.
            try
            {
                callback(response);
            }
            catch (Exception e)
            {
                Debug.LogError("Login callback error: " + e);
            }
        });
    }
    
    /// <summary>
    /// Authenticates with user name and password. Clearing ProfileReceived and the newsfeed first
    /// makes the next UpdateProfile report PlayerAuthenticated and reload the feed.
    /// </summary>
    public void Login(string login, string password, Action<LoginResponse> callback)
    {
        ProfileReceived = false;
        generalNewsfeed = null;
        new AuthenticationRequest()
            .SetUserName(login)
            .SetPassword(password)
            .Send((resp) =>
            {
                LoginResponse response = new LoginResponse();
                if (resp.HasErrors == true)
                {
                    string error = resp.Errors.GetString("error");
                    if (error != null && (error.Equals("timeout")))
                        Debug.LogWarning(resp.Errors.JSON);
                    else
                    response.error = resp.Errors.JSON;
                }
                else
                {
                    ProcessAuthenticationResponse(resp);
                }

                try
                {
                    callback(response);
                }
                catch (Exception e)
                {
                    Debug.LogError("LoginGuest callback error: " + e);
                }
            });
    }

    /// <summary>
    /// Sends a device authentication whose segments carry the Vk access token. A VkError of
    /// "Success" in the errors is not treated as a failure. In that case the AccountUserName and
    /// AccountPassword from the script data drive a second AuthenticationRequest, and only its
    /// result reaches the callback.
    /// </summary>
    public void LoginVk(string vkAccessToken, Action<LoginResponse> callback)
    {
        ProfileReceived = false;
        generalNewsfeed = null;
        Debug.Log("AUTH VK!");

        GSRequestData scriptData = new GSRequestData();
        scriptData.AddString("VkAccessToken", vkAccessToken);

        new DeviceAuthenticationRequest().SetSegments(scriptData)
            .Send((resp) =>
            {
                LoginResponse response = new LoginResponse();
                if (resp.HasErrors == true)
                {
                    string vkError = resp.Errors.GetString("VkError");
                    // Any VkError other than "Success", including a missing one, is handled like
                    // an ordinary error.
                    if (vkError == null || vkError != "Success")
                    {
                        string error = resp.Errors.GetString("error");
                        if (error != null && (error.Equals("timeout")))
                            Debug.LogWarning(resp.Errors.JSON);
                        else
                            response.error = resp.Errors.JSON;
                    }
                    else
                    {
                        new AuthenticationRequest()
                            .SetUserName (resp.ScriptData.GetString ("AccountUserName"))
                            .SetPassword (resp.ScriptData.GetString ("AccountPassword"))
                            .Send(authResp =>
                            {
                                if (authResp.HasErrors == true)
                                {
                                    string error = authResp.Errors.GetString("error");
                                    if (error != null && (error.Equals("timeout")))
                                        Debug.LogWarning(authResp.Errors.JSON);
                                    else
                                        response.error = authResp.Errors.JSON;
                                }
                                else
                                {
                                    ProcessAuthenticationResponse(authResp);
                                    // After a successful Vk login, Vk is added to linkedAccounts
                                    // when it is not already listed.
                                    if (!localProfile.linkedAccounts.Contains(Profile.LinkedAccount.Vk))
                                    {
                                        List<Profile.LinkedAccount> accounts =
                                            new List<Profile.LinkedAccount>(localProfile.linkedAccounts.Length + 1);
                                        accounts.Add(Profile.LinkedAccount.Vk);
                                        localProfile.linkedAccounts = accounts.ToArray();
                                    }
                                }

                                try
                                {
                                    callback(response);
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError("LoginVK callback error: " + e);
                                }
                            });
                        // Prevents the outer callback from also firing; the nested authentication
                        // calls back on its own.
                        return;
                    }
                }

                try
                {
                    callback(response);
                }
                catch (Exception e)
                {
                    Debug.LogError("LoginVK callback error: " + e);
                }
            });
    }

    /// <summary>
    /// Asks the server to link a Vk account in the given mode. The integer result selects which
    /// extra fields are filled: the existing account name, transfer credentials, or, on success,
    /// the name plus a Vk entry in linkedAccounts.
    /// </summary>
    public void LinkVkAccountRequest(string vkAccessToken, LinkAccountMode linkAccountMode,
        Action<LinkAccountResponse> callback)
    {
        ProfileReceived = false;
        generalNewsfeed = null;
        new LogEventRequest()
            .SetEventKey("link_vk_account")
            .SetEventAttribute("vk_access_token", vkAccessToken)
            .SetEventAttribute("link_account_mode", (int) linkAccountMode)
            .Send(resp =>
            {
                LinkAccountResponse response = new LinkAccountResponse();
                if (resp.HasErrors == true)
                {
                    var error = resp.Errors.GetString("error");
                    if (error != null && error.Equals("timeout"))
                        Debug.LogWarning(resp.Errors.JSON);
                    else
                        response.error = resp.Errors.JSON;
                }
                else
                {
                    // result is unwrapped with .Value and cast without a range check, so a
                    // response without it throws.
                    response.result = (LinkAccountResponse.Result) resp.ScriptData.GetInt("result").Value;
                    if (response.result == LinkAccountResponse.Result.ErrorAccountExists)
                    {
                        response.existsAccountName = resp.ScriptData.GetString("name");
                    }
                    else if (response.result == LinkAccountResponse.Result.Transfer)
                    {
                        response.login = resp.ScriptData.GetString("login");
                        response.password = resp.ScriptData.GetString("password");
                    }
                    else if (response.result == LinkAccountResponse.Result.Success)
                    {
                        response.existsAccountName = resp.ScriptData.GetString("name");

                        if (!localProfile.linkedAccounts.Contains(Profile.LinkedAccount.Vk))
                        {
                            List<Profile.LinkedAccount> accounts =
                                new List<Profile.LinkedAccount>(localProfile.linkedAccounts.Length + 1);
                            accounts.Add(Profile.LinkedAccount.Vk);
                            localProfile.linkedAccounts = accounts.ToArray();
                        }
                    }
                }

                try
                {
                    callback(response);
                }
                catch (Exception e)
                {
                    Debug.LogError("LinkVkAccountRequest callback error: " + e);
                }
            });
    }

    /// <summary>
    /// Fetches the player's entries on five leaderboards. For each leaderboard present in the
    /// reply, it takes the rank and the value of any key containing "scorer" as points, keyed by
    /// leaderboard name.
    /// </summary>
    public void PlayerStatsRequest(Action<PlayerStatsResponse> callback)
    {
        CheckConnection();
        new GetLeaderboardEntriesRequest()
                .SetLeaderboards (new List<string>{ "total_kills_leaderboard", "total_matches_leaderboard", "traveled_distance_leaderboard", "weapons_picked_up_leaderboard", "total_wins_leaderboard" })
                .SetPlayer(GS.GSPlatform.UserId)
                .Send((resp) =>
                {
                    PlayerStatsResponse response = new PlayerStatsResponse ();

                    if (resp.HasErrors == true)
                    {
                        string error = resp.Errors.GetString("error");
                        if (error != null && (error.Equals("timeout")))
                            Debug.LogWarning(resp.Errors.JSON);
                        else
                            response.error = resp.Errors.JSON;
                    }
                    else
                    {
                        // On success a null callback stops processing early. On error the null
                        // callback is invoked below, and the resulting NullReferenceException is
                        // caught and logged.
                        if (callback == null)
                            return;

                        Dictionary<string, PlayerStatsResponse.PlayerStats> statistics = new Dictionary<string, PlayerStatsResponse.PlayerStats>();

                        foreach (var value in resp.BaseData.BaseData)
                        {
                            if (!(value.Value is GSData))
                                continue;

                            string requestName = "scorer";
                            foreach (var statKey in ((GSData) value.Value).BaseData.Keys)
                            {
                                // A second key containing "scorer" under the same leaderboard
                                // would make Dictionary.Add throw on the duplicate name.
                                if (statKey.Contains(requestName))
                                {
                                    PlayerStatsResponse.PlayerStats stat = new PlayerStatsResponse.PlayerStats
                                    {
                                        name = value.Key,
                                        rank = ((GSData) value.Value).GetInt("rank").Value,
                                        points = (int) ((GSData) value.Value).GetLong(statKey).Value,
                                    };

                                    statistics.Add(stat.name, stat);
                                }
                            }
                        }

                        response.stats = statistics;
                    }
                    try
                    {
                        callback(response);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("PlayerStatsRequest callback error: " + e);
                    }
                });
    }

    /// <summary>
    /// Sends a Google Play purchase for server-side checking. Currencies the server added are
    /// applied to the profile, and the skill set version is bumped so views refresh. The callback
    /// is invoked without a null check.
    /// </summary>
    public void ReceiveGoogleProductRequest(string signature, string signedData, Action<ReceiveGoogleProductResponse> callback)
    {
        new GooglePlayBuyGoodsRequest()
        .SetSignature(signature)
        .SetSignedData(signedData)
                .Send((resp) =>
                {
                    ReceiveGoogleProductResponse response = new ReceiveGoogleProductResponse();
                    if (resp.HasErrors == true)
                    {
                        var error = resp.Errors.GetString("error");
                        if (error != null && (error.Equals("timeout")))
                            Debug.LogWarning(resp.Errors.JSON);
                        else
                            response.error = resp.Errors.JSON;
                    }
                    else
                    {
                        Debug.Log("Result purchase: " + resp.JSONString);
                        int? gold = resp.CurrenciesAdded.GetInt("Gold");
                        if(gold != null)
                            localProfile.gold += (uint)gold;
                        int? silver = resp.CurrenciesAdded.GetInt("Silver");
                        if(silver != null)
                            localProfile.silver += (uint)silver;
                        localProfile.skillSet.version++;
                    }
                    callback(response);
                });
    }

    /// <summary>
    /// Signs up for the weekly event and refreshes the event info from the reply. Without a
    /// callback, any error, including a timeout, is thrown from the response handler.
    /// </summary>
    public void WeeklyEventSignUpRequest(Action<WeeklyEventSignUpResponse> callback)
    {
        new LogEventRequest()
                .SetEventKey("weekly_event_sign_up_request")
                .Send((resp) =>
                {
                    WeeklyEventSignUpResponse response = new WeeklyEventSignUpResponse();
                    if (resp.HasErrors == true)
                    {
                        string error = resp.Errors.GetString("error");
                        if (error != null && (error.Equals("timeout")))
                            Debug.LogWarning(resp.Errors.JSON);
                        else
                            response.error = resp.Errors.JSON;

                        if (callback == null)
                            throw new Exception(response.error);
                    }
                    else
                    {
                        UpdateWeeklyEventInfo(resp.ScriptData);
                    }

                    if (callback != null)
                        callback(response);
                });
    }

    /// <summary>
    /// Claims the weekly event reward. On success currencies, skills and event info are all
    /// refreshed from the reply. Without a callback, errors are thrown from the response handler.
    /// </summary>
    public void GetWeeklyEventRewardRequest(Action<GetWeeklyEventRewardResponse> callback)
    {
        new LogEventRequest()
                .SetEventKey("get_weekly_event_reward_request")
                .Send((resp) =>
                {
                    GetWeeklyEventRewardResponse response = new GetWeeklyEventRewardResponse();
                    if (resp.HasErrors == true)
                    {
                        string error = resp.Errors.GetString("error");
                        if (error != null && (error.Equals("timeout")))
                            Debug.LogWarning(resp.Errors.JSON);
                        else
                            response.error = resp.Errors.JSON;

                        if (callback == null)
                            throw new Exception(response.error);
                    }
                    else
                    {
                        ParseAndUpdateCurrencies(resp.ScriptData);
                        SetSkillSetInfo(resp.ScriptData);
                        UpdateWeeklyEventInfo(resp.ScriptData);
                    }

                    if (callback != null)
                        callback(response);
                });
    }

    /// <summary>
    /// Asks the server to open a character, optionally buying cards. On success skills, current
    /// character, currencies and characters info are refreshed before the callback. Non-timeout
    /// errors are thrown, and the callback runs only on success.
    /// </summary>
    public void OpenCharacterRequest(CharacterType characterType, bool buyCards, Action callback)
    {
        new LogEventRequest()
            .SetEventKey("open_character_request")
            .SetEventAttribute("type", (int) characterType)
            .SetEventAttribute("buyCards", Convert.ToInt32(buyCards))
            .Send((resp) => 
            {
                if (resp.HasErrors == true)
                { 
                    var error = resp.Errors.GetString("error");
                    if (error != null && (error.Equals("timeout")))
                        Debug.LogWarning(resp.Errors.JSON);
                    else
                        throw new Exception(resp.Errors.JSON);
                }
                else 
                {
                    SetSkillSetInfo(resp.ScriptData);
                    SetCurrentCharacterInfo(resp.ScriptData);
                    ParseAndUpdateCurrencies(resp.ScriptData);
                    UpdateCharactersInfo(resp.ScriptData);

                    if (callback != null)
                        callback();
                }
            });
    }

    /// <summary>
    /// Starts a search from Idle, MatchingError or MatchTimedOut only; any other status throws. The
    /// status becomes InProgress before the request is sent, and results arrive later through the
    /// MatchFound, MatchNotFound and MatchUpdated listeners.
    /// </summary>
    public void StartMatchMaking(string matchType)
    {
        CheckConnectionAndAuthorization();

        if (matchMakingStatus != MatchMakingStatus.Idle &&
            matchMakingStatus != MatchMakingStatus.MatchingError &&
            matchMakingStatus != MatchMakingStatus.MatchTimedOut)
        {
            throw new Exception("Matchmaking already running!");
        }

        // Set through the property, so a leftover MatchFound counts as a finished match at this
        // point.
        MatchMakingStatus = MatchMakingStatus.InProgress;
        matchmakingStartTime = Time.time;

        var analyticsEvent = new AnalyticsData("MatchmakingRequested");
        SendAnalyticsEvent(analyticsEvent);

        new MatchmakingRequest()
            .SetMatchShortCode(matchType)
            .SetSkill(0)
            .Send(( response ) => 
            {
                if (response.HasErrors == true)
                {
                    // A request error fails only a search that is still running; a search already
                    // cancelled keeps its status.
                    if (matchMakingStatus == MatchMakingStatus.InProgress)
                        matchMakingStatus = MatchMakingStatus.MatchingError;

                    Debug.LogError("MatchMaking request error! Details: " + response.Errors.JSON);
                    return;
                }

                // The MatchFound analytics event records the three equipped skill names, with
                // "Empty" for free slots, plus the match number (or -1) and the current character
                // type.
                var totalMatchesCount = response.ScriptData.GetInt("totalMatchesCount");
                var analytic = new AnalyticsData("MatchFound");
                if (localProfile.skillSet != null && localProfile.skillSet.skills != null)
                {
                    for (var i = 0; i < localProfile.skillSet.skills.Length; i++)
                    {
                        var skillName = localProfile.skillSet.skills[i] != null
                            ? localProfile.skillSet.skills[i].Name
                            : "Empty";
                        analytic.AddParam("skill " + (i + 1), skillName);
                    }
                }
                analytic.AddParam("matchNum", totalMatchesCount != null ? totalMatchesCount.Value : -1);
                analytic.AddParam("characterType", localProfile.curCharacterType.ToString());
                SendAnalyticsEvent(analytic);
            });
            // Runs right after the request is queued, before any response, so the previous match
            // result is cleared as soon as a new search starts.
            MatchResultInfo = null;
    }

    /// <summary>
    /// Cancels a running search. The status is set to Idle before the cancel request is sent, and a
    /// failed cancel is only logged, so the client stays Idle either way.
    /// </summary>
    public void CancelMatchMaking(string matchType)
    {
        CheckConnectionAndAuthorization();

        if (matchMakingStatus != MatchMakingStatus.InProgress)
            throw new Exception("Matchmaking is not running!");

        MatchMakingStatus = MatchMakingStatus.Idle;

        new MatchmakingRequest()
            .SetMatchShortCode(matchType)
            .SetAction("cancel")
            .Send((response) =>
            {
                if (response.HasErrors == true)
                {
                    Debug.LogError("MatchMaking cancel request error! Details: " + response.Errors.JSON);
                }
            });

        var analyticsEvent = new AnalyticsData("CancelMatchmaking");
        SendAnalyticsEvent(analyticsEvent);
    }
    
    /// <summary>
    /// Switches the character locally at once and reverts to the old type if the server reports an
    /// error, including a timeout. On success the type and skills are re-read from the reply.
    /// </summary>
    public void SelectCharacterTypeRequest(CharacterType characterType, Action<SelectCharacterTypeResponse> callback)
    {
        var oldCharacterType = localProfile.curCharacterType;
        localProfile.curCharacterType = characterType;
        
        new LogEventRequest()
            .SetEventKey("set_character_type")
            .SetEventAttribute("type", (int) characterType)
            .Send((resp) =>
            {
                SelectCharacterTypeResponse response = new SelectCharacterTypeResponse();
                if (resp.HasErrors == true)
                {
                    string error = resp.Errors.GetString("error");
                    if (error != null && (error.Equals("timeout")))
                        Debug.LogWarning(resp.Errors.JSON);
                    else
                        response.error = resp.Errors.JSON;
                    
                    localProfile.curCharacterType = oldCharacterType;
                }
                else
                {
                    SetCurrentCharacterInfo(resp.ScriptData);
                    SetSkillSetInfo(resp.ScriptData);
                }

                if(callback != null)
                    callback(response);
            });
    }

    /// <summary>
    /// Requests a skill upgrade. The silver amount and the skill state are refreshed from the reply
    /// before the callback.
    /// </summary>
    public void UpgradeSkill(string skill, Action<SkillResponse> callback)
    {
        new LogEventRequest()
            .SetEventKey("upgrade_skill")
            .SetEventAttribute("skill",   skill)
            .Send((resp) =>
            {
                SkillResponse response = new SkillResponse();
                if (resp.HasErrors == true)
                {
                    string error = resp.Errors.GetString("error");
                    if (error != null && (error.Equals("timeout")))
                        Debug.LogWarning(resp.Errors.JSON);
                    else
                        response.error = resp.Errors.JSON;
                }
                else
                {
                    int? silver = resp.ScriptData.GetInt("Silver");
                    if (silver != null)
                        localProfile.silver = (uint) silver;

                    SetSkillSetInfo(resp.ScriptData);
                }

                if(callback != null)
                    callback(response);
            });
    }

    /// <summary>
    /// Buys a random-content good. Unlike most requests here, response.error is set even for a
    /// timeout. On success currencies, reward, skills and characters info are updated from the
    /// reply.
    /// </summary>
    public void BuyVirtualGood(string code, Action<BuyVirtualGoodResponse> callback)
    {
        new LogEventRequest()
            .SetEventKey("buy_random_content")
            .SetEventAttribute("goodShortCode", code)
            .Send((r) =>
                {
                    BuyVirtualGoodResponse response = new BuyVirtualGoodResponse();
                    if (r.HasErrors == true)
                    {
                        response.error = r.Errors.JSON;
                        string error = r.Errors.GetString("error");
                        if (error != null && (error.Equals("timeout")))
                            Debug.LogWarning(r.Errors.JSON);
                        else
                            Debug.LogError(r.Errors.JSON);
                    }
                    else
                    {
                        ParseAndUpdateCurrencies(r.ScriptData);
                        response.rewardInfo = ParseRewardInfo(r.ScriptData);
                        SetSkillSetInfo(r.ScriptData);
                        UpdateCharactersInfo(r.ScriptData);
                    }

                    if(callback != null)
                        callback(response);
                });
    }
    
    /// <summary>
    /// Lists virtual goods carrying the given tag. Missing Gold or Silver costs become 0, and
    /// bundled goods become the content list. The result is sorted by ascending silver cost, and an
    /// empty array is returned on error.
    /// </summary>
    public void GetVirtualGoods(string category, Action<VirtualGood[]> callback)
    {
        new ListVirtualGoodsRequest()
            .SetTags(new List<string>(1) { category })
            .Send(resp =>
            {
                if (resp.HasErrors == true)
                {
                    Debug.LogError(resp.Errors.JSON);
                    callback(new VirtualGood[0]);
                }
                else
                {
                    var list = new List<VirtualGood>();
                    foreach (var g in resp.VirtualGoods)
                    {
                        VirtualGood good = new VirtualGood();
                        good.name = g.Name;
                        good.description = g.Description;
                        good.code = g.ShortCode;
                        var costs = g.CurrencyCosts;
                        var gold = costs.GetInt("Gold");
                        var silver = costs.GetInt("Silver");
                        good.costGold = gold == null ? 0 : gold.Value;
                        good.costSilver = silver == null ? 0 : silver.Value;
                        var content = new List<RewardInfo.VirtualGood>();
                        foreach (var vg in g.BundledGoods)
                        {
                            // Qty is unwrapped with .Value, so a bundled good without a quantity
                            // throws.
                            content.Add(new RewardInfo.VirtualGood{ name = vg.ShortCode, quantity = vg.Qty.Value });
                        }

                        good.content = content.ToArray();
                        list.Add(good);
                    }
                    callback(list.OrderBy(g => g.costSilver).ToArray());
                }
            });
    }

    /// <summary>
    /// Places a skill into a slot on the server and rebuilds the skill set from the reply.
    /// Non-timeout errors are logged and passed to the callback.
    /// </summary>
    public void SetSkillSlot(string skill, int slotIndex, Action<SkillResponse> callback)
    {
        new LogEventRequest()
            .SetEventKey("set_skill_slot")
            .SetEventAttribute("skill", skill)
            .SetEventAttribute("slot", slotIndex)
            .Send(resp =>
            {
                SkillResponse response = new SkillResponse();
                if (resp.HasErrors == true)
                {
                    string error = resp.Errors.GetString("error");
                    if (error != null && (error.Equals("timeout")))
                        Debug.LogWarning(resp.Errors.JSON);
                    else
                    {
                        response.error = resp.Errors.JSON;
                        Debug.LogError(response.error);
                    }
                }
                else
                {
                    SetSkillSetInfo(resp.ScriptData);
                }

                if(callback != null)
                    callback(response);
            });
    }

    /// <summary>
    /// Clears the chest from its slot before the request so the UI shows it as taken while the
    /// request is pending. On any error the slotInfo read here is written back. On success
    /// currencies, reward, chest slots, skills and characters info come from the reply. A slotNum
    /// out of range throws before anything is sent.
    /// </summary>
    public void OpenChestRequest(int slotNum, bool forcibly, Action<OpenChestResponse> callback)
    {
        ChestSlotInfo slotInfo = localProfile.ChestSlotsInfo.Slots[slotNum];
        localProfile.ChestSlotsInfo.Slots[slotNum].chest = default(ChestInfo);
        new LogEventRequest()
            .SetEventKey("open_chest")
            .SetEventAttribute("slotNum", slotNum)
            .SetEventAttribute("forcibly", Convert.ToInt32(forcibly))
            .Send((resp) =>
            {
                OpenChestResponse response = new OpenChestResponse();
                if (resp.HasErrors == true)
                {
                    string error = resp.Errors.GetString("error");
                    if (error != null && (error.Equals("timeout")))
                        Debug.LogWarning(resp.Errors.JSON);
                    else
                    {
                        response.error = resp.Errors.JSON;
                        // Named error keys map to specific statuses: NotEnoughGold, then
                        // ConcurrentAccessError for another session that touched the chest.
                        // Anything else is OtherError and is logged.
                        if (!string.IsNullOrEmpty(resp.Errors.GetString("NotEnoughGold")))
                        {
                            response.status = OpenChestResponse.Status.NotEnoughGold;
                        }
                        else if (!string.IsNullOrEmpty(resp.Errors.GetString("ConcurrentAccessError")))
                        {
                            response.status = OpenChestResponse.Status.AnotherSessionAccessedChest;
                        }
                        else
                        {
                            response.status = OpenChestResponse.Status.OtherError;
                            Debug.LogError(resp.Errors.JSON);
                        }
                    }
                    localProfile.ChestSlotsInfo.Slots[slotNum] = slotInfo;
                }
                else
                {
                    ParseAndUpdateCurrencies(resp.ScriptData);
                    response.status = OpenChestResponse.Status.Success;
                    response.reward = ParseRewardInfo(resp.ScriptData);
                    UpdateChestSlots(resp.ScriptData);
                    SetSkillSetInfo(resp.ScriptData);
                    UpdateCharactersInfo(resp.ScriptData);
                }
                
                if(callback != null)
                    callback(response);
            });
    }

    /// <summary>
    /// Estimates the clock difference as server timestamp minus client now, plus half the round
    /// trip. For example, a 200 ms exchange and a raw difference of 5,000 ms give 5,100 ms. A
    /// timeout resends the request; other errors leave the previous value unchanged.
    /// </summary>
    private void ClockSyncRequest()
    {
        var sendRequestTime = DateTime.UtcNow;
        new LogEventRequest()
            .SetEventKey("clock_sync_request")
            .Send((response) =>
            {
                if (response.HasErrors == true)
                {
                    var error = response.Errors.GetString("error");
                    if (error != null && (error.Equals("timeout")))
                    {
                        Debug.LogWarning(response.Errors.JSON);
                        ClockSyncRequest(); // Resend
                    }
                }
                else
                {
                    // использование путей серверов через проксисервер: вместо ping * 2 имеем ping * 4, полученное значение неправильно
                    // если нужно использовать такое вычисление то exChangeDuration нужно анализировать через TCP
                    var exChangeDuration = (DateTime.UtcNow - sendRequestTime).TotalMilliseconds;
                    var halfExChange = exChangeDuration / 2.0;
                    
                    long serverDateTimeDiff = response.ScriptData.GetLong("timeStamp").Value
                        - (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;

                    clientServerTimeDiff = TimeSpan.FromMilliseconds(serverDateTimeDiff + halfExChange);
                }
            });
    }


    /// <summary>
    /// Opens the realtime session for a found match. It is allowed only from Disconnected, and the
    /// status stays Connecting until the SDK calls OnReady. The ping counter is reset so Pongs from
    /// an earlier session cannot match.
    /// </summary>
    public void Connect(MatchInfo data)
    {
        if (GameNetworkStatus != GameNetworkStatus.Disconnected)
            throw new Exception("Already connected!");

        gameNetworkStatus   = GameNetworkStatus.Connecting;
        lastSendedPingPacketIndex = 0;
        
        gameSparksRtUnity.Configure(data.host, data.port, data.accessToken, OnPlayerConnect, OnPlayerDisconnect, OnReady, OnPacket);
        gameSparksRtUnity.Connect();
    }

    /// <summary>
    /// Closes the realtime session. Setting Idle through the property counts the match as finished
    /// when the status was MatchFound.
    /// </summary>
    public void Disconnect()
    {
        if (GameNetworkStatus == GameNetworkStatus.Disconnected)
            throw new Exception("Not connected!");

        gameNetworkStatus   = GameNetworkStatus.Disconnected;
        MatchMakingStatus = MatchMakingStatus.Idle;
        gameSparksRtUnity.Disconnect();
    }
    
    /// <summary>
    /// Packets created here target all peers when sendAll is true and peer 0 otherwise.
    /// PacketDeliveryIntent is cast straight to the SDK enum, so the two enums have to share
    /// numeric values.
    /// </summary>
    public IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, bool sendAll = false)
    {
        return new OutgoingPacket(kind, (GameSparksRT.DeliveryIntent) deliveryIntent, gameSparksRtUnity, this, sendAll);
    }

    public IOutgoingPacket CreatePacket(PacketKind kind, PacketDeliveryIntent deliveryIntent, int[] targetPeers)
    {
        return new OutgoingPacket(kind, (GameSparksRT.DeliveryIntent) deliveryIntent, gameSparksRtUnity, this, targetPeers);
    }

    /// <summary>
    /// Sends an unreliable Ping carrying the next sequence number and stamps the send time.
    /// OnPacket accepts only a Pong echoing this latest number.
    /// </summary>
    private void SendPing()
    {
        var packet = CreatePacket(PacketKind.Ping, PacketDeliveryIntent.Unreliable);
        packet.WriteInt(++lastSendedPingPacketIndex);
        packet.Send();

        lastSendPingTime = Time.unscaledTime;
    }

    /// <summary>
    /// The SDK calls this when the session is usable. The first ping goes out immediately instead
    /// of waiting for Update's one-second timer.
    /// </summary>
    private void OnReady(bool sdkIsReady)
    {
        Debug.Log("Connect ready");
        gameNetworkStatus = GameNetworkStatus.Connected;
        
        SendPing();
    }

    /// <summary>
    /// Peer ids that connected before matchPlayers held them. MatchUpdatedMessage reports them to
    /// connectHandler and then empties the list.
    /// </summary>
    private List<int> newPlayers = new List<int>();

    /// <summary>
    /// Reports a connecting peer with the name found in matchPlayers. An unknown id is queued until
    /// the next MatchUpdatedMessage, and with no handler set the event is dropped with a warning
    /// and not queued.
    /// </summary>
    private void OnPlayerConnect(int id)
    {
        if (connectHandler == null)
        {
            Debug.LogWarning("Connect handler is not set!");
        }
        else
        {
            for (int i = 0; i < matchPlayers.Length; i++)
            {
                PlayerInfo playerInfo = matchPlayers[i];
                if (playerInfo.peerId == id)
                {
                    connectHandler(new PlayerInfo {peerId = id, name = playerInfo.name});
                    return;
                }
            }

            newPlayers.Add(id);
        }
    }

    private void OnPlayerDisconnect(int id)
    {
        if (disconnectHandler == null)
        {
            Debug.LogWarning("Disconnect handler is not set!");
        }
        else
        {
            disconnectHandler(id);
        }
    }

    /// <summary>
    /// Regaining focus asks GameSparks to reconnect, since the lobby socket may have dropped while
    /// the app was in the background.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if(hasFocus && GS.GSPlatform != null)
        {
            GS.Reconnect();
        }
    }

    /// <summary>
    /// Per-frame driver. It raises the SDK retry delays while connected, fails searches older than
    /// 30 seconds, sends a ping more than 1000 ms after the last one, rolls the traffic counters
    /// over once per second and ticks analytics.
    /// </summary>
    private void Update()
    {
        if (GS.Available)
        {
            // These are reapplied on every frame while GameSparks is available, so any other value
            // set elsewhere is overwritten.
            GS.Instance.RetryBase = 8000;
            GS.Instance.RetryMax = 20000;
        }

        if (matchMakingStatus == MatchMakingStatus.InProgress && Time.time - matchmakingStartTime > 30)
        {
            MatchMakingStatus = MatchMakingStatus.MatchingError;
        }

        float timeElapsed = (Time.unscaledTime - lastSendPingTime) * 1000f;

        // The ping timer runs whatever the game network status is, so Pings are also created while
        // no realtime session is open.
        if (timeElapsed > 1000f)
        {
            SendPing();
        }

        if (updateNetworkStatsTime <= Time.unscaledTime)
        {
            // The next rollover is scheduled one second from now rather than one second after the
            // previous deadline, so a slow frame delays later rollovers.
            updateNetworkStatsTime = Time.unscaledTime + 1;
            BytesSentInLastSecond = bytesSent;
            BytesReceivedInLastSecond = bytesReceived;
            bytesSent = 0;
            bytesReceived = 0;

            if (enableDeepNetworkProfiling == true)
            {
                packetSentInLastSecond.Clear();
                packetReceiveInLastSecond.Clear();
                foreach (var pair in packetSentInLastSecondInternal)
                {
                    packetSentInLastSecond.Add(pair.Key, pair.Value);
                }
                foreach (var pair in packetReceiveInLastSecondInternal)
                {
                    packetReceiveInLastSecond.Add(pair.Key, pair.Value);
                }
                packetSentInLastSecondInternal.Clear();
                packetReceiveInLastSecondInternal.Clear();
            }
        }

        analytics.Update();
    }
    
    /// <summary>
    /// Handles every realtime packet. It counts bytes and per-kind receipts, turns a matching Pong
    /// into ping and average ping, and passes any other kind to its registered handler. Packets
    /// arriving while ErrorWindow is enabled are ignored.
    /// </summary>
    private void OnPacket(RTPacket packet)
    {
        if (ErrorWindow.Enabled)
            return;

        bytesReceived += packet.PacketSize;
        PacketKind kind = (PacketKind) packet.OpCode;

        if (enableDeepNetworkProfiling == true)
        {
            if (!packetReceiveInLastSecondInternal.TryGetValue(kind, out int count))
                count = 0;
            packetReceiveInLastSecondInternal[kind] = count + 1;
        }

        if (kind == PacketKind.Pong)
        {
            int? index = packet.Data.GetInt(1);
            // A Pong for an older Ping, or one with no number at key 1, fails this comparison and
            // is ignored.
            if (index == lastSendedPingPacketIndex)
            {
                lastReceivePongTime = Time.unscaledTime;
                ping = (int) ((lastReceivePongTime - lastSendPingTime) * 1000f);

                // For example, a first round trip of 80 ms fills all ten slots with 80. A second
                // of 120 ms replaces one slot, and the average becomes (9 × 80 + 120) / 10 = 84.
                pingRingBuffer[pingRingBufferIndex++ % pingRingBuffer.Length] = ping;

                if (averagePing == 0)
                {
                    for (int i = 0; i < pingRingBuffer.Length; i++)
                        pingRingBuffer[i] = ping;
                    averagePing = ping;
                }
                else
                {
                    averagePing = 0;
                    for (int i = 0; i < pingRingBuffer.Length; i++)
                        averagePing += pingRingBuffer[i];
                    averagePing /= pingRingBuffer.Length;
                }
            }
        }
        else
        {
            Action<IIncomingPacket> handler;
            if (!handlers.TryGetValue(kind, out handler))
            {
                // Packets with no handler are still disposed, so unhandled kinds do not hold
                // pooled data.
                packet.Data?.Dispose();
                return;
            }

            IncomingPacket incomingPacket = new IncomingPacket(packet);
            // The handler has to read everything synchronously: the packet data is disposed as
            // soon as the handler returns.
            handler(incomingPacket);
        }

        packet.Data?.Dispose();
    }

    /// <summary>
    /// At most one handler per packet kind. Setting a kind again replaces the old handler and logs
    /// a warning.
    /// </summary>
    public void SetHandler(PacketKind kind, Action<IIncomingPacket> handler)
    {
        if (handlers.ContainsKey(kind))
            Debug.LogWarning("Overwritten exists handler! Kind: " + kind);

        handlers[kind] = handler;
    }

    /// <summary>
    /// Replaces both peer callbacks together. Passing null for either one makes the matching event
    /// log a warning instead.
    /// </summary>
    public void SetPlayersHandlers(Action<PlayerInfo> onConnect, Action<int> onDisconnect)
    {
        connectHandler = onConnect;
        disconnectHandler = onDisconnect;
    }

    /// <summary>
    /// Removes all packet and peer handlers. Packets that arrive afterwards are disposed unhandled,
    /// and peer events only log warnings.
    /// </summary>
    public void ClearHandlers()
    {
        handlers.Clear();
        connectHandler = null;
        disconnectHandler = null;
    }  

    /// <summary>
    /// Adds the session number and the count of matches in the session once a session number is
    /// known, which happens after authentication or a profile update. Then the event is forwarded
    /// to the analytics dispatcher.
    /// </summary>
    public void SendAnalyticsEvent(AnalyticsData gameEvent)
    {
        if (localProfile != null)
        {
            if (localProfile.Stats.sessionNum > 0)
            {
                var stats = localProfile.Stats;
                gameEvent.AddParam("sessionNum", stats.sessionNum);
                gameEvent.AddParam("matchesInSession", stats.matchesCountInCurrentSession);
            }
        }
        analytics.SendEvent(gameEvent);
    }

    public void SetAnalyticsUserData(Dictionary<string,object> data)
    {
        analytics.SetUserData(data);
    }

    public void IncAnalyticsUserData(Dictionary<string,object> data)
    {
        analytics.IncUserDataVal(data);
    }

    /// <summary>
    /// Resets the analytics dispatcher to a single DevToDev implementor, initialised with the
    /// device identifier, and starts it. Awake calls it before any event is sent.
    /// </summary>
    void InitAnalytics()
    {
        var analyticsSettings = GameSparksSettings.AnalyticsConfig;
        var devToDevAnalytics =
            new DevToDevAnalytics(analyticsSettings.DevToDevAppId, analyticsSettings.DevToDevSecretKey);
        devToDevAnalytics.Init(SystemInfo.deviceUniqueIdentifier);
        analytics.ClearImplementors();
        analytics.AddClientAnalytics(devToDevAnalytics);
        analytics.Start();
    }

}
