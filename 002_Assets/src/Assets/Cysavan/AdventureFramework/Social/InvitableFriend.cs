namespace Assets.Cysavan.AdventureFramework.Social
{
    /// <summary>
    /// A Facebook friend who can be invited to play.
    /// </summary>
    public class InvitableFriend
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string PictureUrl { get; set; }
    }
}
