// Stand-in for the GameSparks SDK (GameSparks.Api: requests, responses, messages): not the SDK, only the members the game calls.
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;

namespace GameSparks.Api.Requests
{
    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest()
        {
            Set("deviceId", SystemInfo.deviceUniqueIdentifier);
        }

        public DeviceAuthenticationRequest SetSegments(GSRequestData segments)
        {
            return Set("segments", segments);
        }
    }

    public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
    {
        public AuthenticationRequest SetUserName(string userName)
        {
            return Set("userName", userName);
        }

        public AuthenticationRequest SetPassword(string password)
        {
            return Set("password", password);
        }
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
    {
    }

    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest SetEventKey(string eventKey)
        {
            return Set("eventKey", eventKey);
        }

        public LogEventRequest SetEventAttribute(string key, string value)
        {
            return Set(key, value);
        }

        public LogEventRequest SetEventAttribute(string key, long value)
        {
            return Set(key, value);
        }
    }

    public class GetLeaderboardEntriesRequest : GSTypedRequest<GetLeaderboardEntriesRequest, GetLeaderboardEntriesResponse>
    {
        public GetLeaderboardEntriesRequest SetLeaderboards(List<string> leaderboards)
        {
            return Set("leaderboards", new List<object>(leaderboards));
        }

        public GetLeaderboardEntriesRequest SetPlayer(string player)
        {
            return Set("player", player);
        }
    }

    public class GooglePlayBuyGoodsRequest : GSTypedRequest<GooglePlayBuyGoodsRequest, BuyVirtualGoodsResponse>
    {
        public GooglePlayBuyGoodsRequest SetSignature(string signature)
        {
            return Set("signature", signature);
        }

        public GooglePlayBuyGoodsRequest SetSignedData(string signedData)
        {
            return Set("signedData", signedData);
        }
    }

    public class MatchmakingRequest : GSTypedRequest<MatchmakingRequest, MatchmakingResponse>
    {
        public MatchmakingRequest SetMatchShortCode(string matchShortCode)
        {
            return Set("matchShortCode", matchShortCode);
        }

        public MatchmakingRequest SetSkill(long skill)
        {
            return Set("skill", skill);
        }

        public MatchmakingRequest SetAction(string action)
        {
            return Set("action", action);
        }
    }

    public class ListVirtualGoodsRequest : GSTypedRequest<ListVirtualGoodsRequest, ListVirtualGoodsResponse>
    {
        public ListVirtualGoodsRequest SetTags(List<string> tags)
        {
            return Set("tags", new List<object>(tags));
        }
    }
}

namespace GameSparks.Api.Responses
{
    public class AuthenticationResponse : GSTypedResponse
    {
        public string UserId
        {
            get { return BaseData.GetString("userId"); }
        }

        public string DisplayName
        {
            get { return BaseData.GetString("displayName"); }
        }
    }

    public class AccountDetailsResponse : GSTypedResponse
    {
        public string UserId
        {
            get { return BaseData.GetString("userId"); }
        }

        public string DisplayName
        {
            get { return BaseData.GetString("displayName"); }
        }

        public GSData Currencies
        {
            get { return BaseData.GetGSData("currencies"); }
        }
    }

    public class LogEventResponse : GSTypedResponse
    {
    }

    public class GetLeaderboardEntriesResponse : GSTypedResponse
    {
    }

    /// <summary>The SDK's BuyVirtualGoodResponse, renamed: the game has its own class of that name.</summary>
    public class BuyVirtualGoodsResponse : GSTypedResponse
    {
        public GSData CurrenciesAdded
        {
            get { return BaseData.GetGSData("currenciesAdded"); }
        }
    }

    public class MatchmakingResponse : GSTypedResponse
    {
    }

    public class ListVirtualGoodsResponse : GSTypedResponse
    {
        public class _VirtualGood : GSTypedResponse
        {
            public string Name
            {
                get { return BaseData.GetString("name"); }
            }

            public string Description
            {
                get { return BaseData.GetString("description"); }
            }

            public string ShortCode
            {
                get { return BaseData.GetString("shortCode"); }
            }

            public GSData CurrencyCosts
            {
                get { return BaseData.GetGSData("currencyCosts"); }
            }

            public IList<_BundledGood> BundledGoods
            {
                get { return List("bundledGoods", d => new _BundledGood { BaseData = d }); }
            }
        }

        public class _BundledGood : GSTypedResponse
        {
            public string ShortCode
            {
                get { return BaseData.GetString("shortCode"); }
            }

            public long? Qty
            {
                get { return BaseData.GetLong("qty"); }
            }
        }

        public IList<_VirtualGood> VirtualGoods
        {
            get { return List("virtualGoods", d => new _VirtualGood { BaseData = d }); }
        }
    }
}

namespace GameSparks.Api.Messages
{
    public class MatchFoundMessage : GSTypedResponse
    {
        public class _Participant : GSTypedResponse
        {
            public string Id
            {
                get { return BaseData.GetString("id"); }
            }

            public int? PeerId
            {
                get { return BaseData.GetInt("peerId"); }
            }

            public string DisplayName
            {
                get { return BaseData.GetString("displayName"); }
            }
        }

        public static Action<MatchFoundMessage> Listener;

        public string MatchId
        {
            get { return BaseData.GetString("matchId"); }
        }

        public string Host
        {
            get { return BaseData.GetString("host"); }
        }

        public long? Port
        {
            get { return BaseData.GetLong("port"); }
        }

        public string AccessToken
        {
            get { return BaseData.GetString("accessToken"); }
        }

        public IList<_Participant> Participants
        {
            get { return List("participants", d => new _Participant { BaseData = d }); }
        }
    }

    public class MatchUpdatedMessage : GSTypedResponse
    {
        public class _Participant : GSTypedResponse
        {
            public int? PeerId
            {
                get { return BaseData.GetInt("peerId"); }
            }

            public string DisplayName
            {
                get { return BaseData.GetString("displayName"); }
            }
        }

        public static Action<MatchUpdatedMessage> Listener;

        public IList<_Participant> Participants
        {
            get { return List("participants", d => new _Participant { BaseData = d }); }
        }
    }

    public class MatchNotFoundMessage : GSTypedResponse
    {
        public static Action<MatchNotFoundMessage> Listener;
    }

    public class ScriptMessage : GSTypedResponse
    {
        public static Action<ScriptMessage> Listener;

        public string ExtCode
        {
            get { return BaseData.GetString("extCode"); }
        }

        public GSData Data
        {
            get { return BaseData.GetGSData("data"); }
        }
    }
}
