/*
 * Purchase reply: the base error text plus the RewardInfo the server sends.
 */
using Client.Lobby;

namespace Client.Network.Responses.Lobby
{
    public class BuyVirtualGoodResponse : Response
    {
        public RewardInfo rewardInfo;
    }
}
