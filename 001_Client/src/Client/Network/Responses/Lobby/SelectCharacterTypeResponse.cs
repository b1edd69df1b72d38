/*
 * The reply to choosing a character type; it adds nothing to Response.
 */
namespace Client.Network.Responses.Lobby
{
    public class SelectCharacterTypeResponse : Response
    {
    }
}
