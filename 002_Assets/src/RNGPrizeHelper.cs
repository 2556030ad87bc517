/*
 * Turns an engine response into the prize a player receives. A player who does not own body 2 is
 * diverted first: an EXTENDED_GUIDE boost while that boost count is at most 2, then body 2 shown
 * as three 1-symbols. Otherwise the first entry of each matrix row becomes the shown symbol, and
 * TotalWin selects the prize: 15000, 14000, 13000 and 12000 unlock avatar items, other values
 * above 99 pay dust, and 1 to 99 grant a random boost of that amount. Owned bodies or heads are
 * swapped for a five-boost prize.
 */
using System;
using System.Linq;
using UnityEngine;
using RngEngine.GameEngine;
using RngEngine.GameEngine.Interfaces;

public class RNGPrizeHelper
{

    /// <summary>
    /// Indexed by a random world below MaxWorldUnlocked, clamped to the last entry.
    /// </summary>
    static int[] dressByWorld = { 2, 7, 6, 4, 8, 9, 10, 11, 12, 13, 14, 15, 19, 20, 21, 22, 23, 24, 25 };
    static int[] headByWorld = { 2, 6, 5, 4, 8, 9, 10, 11, 12, 13, 14, 15, 19, 20, 21, 22, 24, 25, 26 };

    public static RNGResult HandleRNGWin(UserDetails ud, RngResponse response)
    {
       

        RNGResult r = new RNGResult();

        // One symbol per response matrix row, filled below.
        r.Symbols = new int[3];


        if (!AvatarService.Body.Contains(2))
        {
            if (BoostManager.BoostCount(GameBoost.EXTENDED_GUIDE) <= 2)
            {
                return forceGiveBoost(GameBoost.EXTENDED_GUIDE);
            }
            else
            {
                r.Symbols[0] = 1;
                r.Symbols[1] = 1;
                r.Symbols[2] = 1;
                r.Body = 2;
                return r;
            }
        }

        int i = 0;
        foreach (var row in response.Matrix)
        {            
            r.Symbols[i] = row[0];
            i++;
        }



        if (response.TotalWin <= 0)
        {
            return r;
        }
        if (response.TotalWin == 15000)
        {
            r.Extra = handleAvatarWin(ud, 2);            
        }
        else if (response.TotalWin == 14000)
        {
            r.Body = handleAvatarWin(ud, 0);
            if (AvatarService.Body.Contains(r.Body.Value))
            {
                r = forceGiveBoost(GameBoost.EXTRA_MOVES);                
            }
            
        }
        else if (response.TotalWin == 13000)
        {
            r.Head = handleAvatarWin(ud, 1);
            if (AvatarService.Head.Contains(r.Head.Value))
            {
                r = forceGiveBoost(GameBoost.LARGE_BUCKET);
            }
            
        }
        else if (response.TotalWin == 12000)
        {
            // decideItemUnlock matches no branch for types 2 and 3, so Extra and Texture receive
            // 0.
            r.Texture = handleAvatarWin(ud, 3);
        }
        else if (response.TotalWin > 99)
        {           
            r.DustWin = Convert.ToInt32(response.TotalWin);
            // Stores the total returned by ChangeTotalDust after adding the win.
            r.FlowerDust = FlowerDustManager.Instance.ChangeTotalDust(r.DustWin);

            // Dust wins never display symbol 3; it is replaced by 1.
            if (r.Symbols[0] == 3)
            {
                r.Symbols[0] = 1;
            }
            if (r.Symbols[1] == 3)
            {
                r.Symbols[1] = 1;
            }
            if (r.Symbols[2] == 3)
            {
                r.Symbols[2] = 1;
            }
        }
        else
        {
            r.Boost = handleBoostWin();
            r.BoostAmount = Convert.ToInt32(response.TotalWin);
        }

        return r;

    }

    private static RNGResult forceGiveBoost(GameBoost boost)
    {
        RNGResult r = new RNGResult(); r.Symbols = new int[3];

        r.Symbols[0] = 3;
        r.Symbols[1] = 2;
        r.Symbols[2] = 3;
        r.Boost = (int)boost;
        r.BoostAmount = 5;

        return r;
        
    }

    public static int[] GetDressByWorld()
    {
        return dressByWorld;
    }

    public static int[] GetHeadByWorld()
    {
        return headByWorld;
    }

    private static int decideItemUnlock(UserDetails ud, int avatarType)
    {
        int n = 0;
        if (avatarType == 0)
        {
            // With MaxWorldUnlocked 4, Range(0,4) gives 0 to 3, so one of 2, 7, 6, 4; with 30, the
            // index is clamped to 18.
            n = dressByWorld[Mathf.Min(dressByWorld.Length-1, UnityEngine.Random.Range(0, ud.MaxWorldUnlocked))];
        }
        else if (avatarType == 1)
        {
            n = headByWorld[Mathf.Min(headByWorld.Length-1, UnityEngine.Random.Range(0, ud.MaxWorldUnlocked))];
        }

        return n;
    }

    private static int handleBoostWin()
    {
        GameBoost boost = GameBoost.EXTENDED_GUIDE;
        // The integer Range excludes 3, so each of the three boosts has a one-in-three chance.
        int boostInt = UnityEngine.Random.Range(0, 3);
        switch (boostInt)
        {
            case 0:
                {
                    boost = GameBoost.EXTENDED_GUIDE;
                    break;
                }
            case 1:
                {
                    boost = GameBoost.EXTRA_MOVES;
                    break;
                }
            case 2:
                {
                    boost = GameBoost.LARGE_BUCKET;
                    break;
                }
        }

        return (int)boost;
    }

    private static int handleAvatarWin(UserDetails ud, int avatarType)
    {
        return decideItemUnlock(ud, avatarType);
    }

}
