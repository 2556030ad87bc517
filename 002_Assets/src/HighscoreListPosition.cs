using System;
using Assets.Cysavan.Flowerpop.GUI;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// One highscore row; rows start hidden and only show once Setup fills them.
/// </summary>
public class HighscoreListPosition : SweetMonoBehaviour
{
    public FriendImage Image;
    public TextMesh PlayerName;
    public TextMesh Score;
    public StarToggle[] Stars;
    public TextMesh Rank;

    public void Awake()
    {
        Deactivate();
    }

    public void Deactivate()
    {
        NGUITools.SetActive(gameObject, false);
        NGUITools.SetActive(Image.gameObject, false);
    }

    // The "userPosition" is the actual position in the list
    public void Setup(int userPosition, UserLevelScore ud)
    {
        NGUITools.SetActive(gameObject, true);
        NGUITools.SetActive(Image.gameObject, true);

        // Only players with a Facebook id get a profile picture.
        if (!string.IsNullOrEmpty(ud.FacebookId))
        {
            Image.SetImage(ud.FacebookId);
        }
        else
        {
            NGUITools.SetActive(gameObject, true);
        }

        PlayerName.text = ud.Username;
        Score.text = ud.Score.ToString();

        // Zero or negative scores show as "-".
        if (ud.Score <= 0)
        {
            Score.text = "-";
        }

        NGUITools.SetActive(Rank.gameObject, true);

        Rank.text = userPosition.ToString();

        // Turns off the stars a reused row showed, then on the first Stars entries; Stars must
        // have at least as many elements as the highest star count.
        foreach (StarToggle star in Stars)
        {
            star.ToggleOff();
        }
        for (int i = 0; i < ud.Stars; i++)
        {
            Stars[i].ToggleOn();
        }
    }
}
