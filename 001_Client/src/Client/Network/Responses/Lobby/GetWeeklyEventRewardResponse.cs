/*
 * Adds no fields, so a reply succeeded exactly when HasError is false.
 */
namespace Client.Network.Responses.Lobby
{
    public class GetWeeklyEventRewardResponse : Response
    {
    }
}
