/*
 * The reply to a Google product request; it adds nothing to Response.
 */
namespace Client.Network.Responses.Lobby
{
    public class ReceiveGoogleProductResponse : Response
    {
    }
}
