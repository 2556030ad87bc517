/// <summary>
/// The scores a level needs for one, two and three stars.
/// </summary>
public struct LevelStars
{
    public int FirstStar { get; set; }
    public int SecondStar { get; set; }
    public int ThirdStar { get; set; }
}
