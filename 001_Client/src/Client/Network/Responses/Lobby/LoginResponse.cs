/*
 * The reply to a login request; it adds nothing to Response.
 */
namespace Client.Network.Responses.Lobby
{
    public class LoginResponse : Response
    {
    }
}
