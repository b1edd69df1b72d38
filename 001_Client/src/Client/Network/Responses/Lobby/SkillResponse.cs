/*
 * The reply to a skill request; it adds nothing to Response.
 */
namespace Client.Network.Responses.Lobby
{
    public class SkillResponse : Response
    {
    }
}
