/*
 * Plain holder for joining a match session: the constructor copies its four arguments, match id,
 * host, port and access token, unchanged into the public fields.
 */
namespace Client.Network
{
    /// <summary>
    /// Координаты сессии матча на сервере реального времени.
    /// </summary>
    public class MatchInfo
    {
        public string matchId;
        public string host;
        public int port;
        public string accessToken;

        public MatchInfo(string matchId, string host, int port, string accessToken)
        {
            this.matchId = matchId;
            this.host = host;
            this.port = port;
            this.accessToken = accessToken;
        }
    }
}
