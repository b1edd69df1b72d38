/*
 * Adds no fields; success means HasError is false.
 */
namespace Client.Network.Responses.Lobby
{
    public class WeeklyEventSignUpResponse : Response
    {
    }
}
