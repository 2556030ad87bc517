/// <summary>
/// One player's best result on a level in a friends' highscore list.
/// </summary>
public class UserLevelScore
{
    public string FacebookId { get; set; }
    public string Username { get; set; }
    public int Score { get; set; }
    public int Stars { get; set; }
}
