namespace Client.Network.Lobby.Skills
{
    /// <summary>
    /// Скилы в активных слотах (null - пустой слот).
    /// </summary>
    public class SkillSet
    {
        public Skill[] skills = new Skill[3];
        public int version;
    }
}
