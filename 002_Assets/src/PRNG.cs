/*
 * Implements IRngModule by picking, for each reel row of the pay table's Matrix, a uniform index
 * into that row; the health check returns 1 and the key is "PRNG".
 */
using System;
using RngEngine.GameEngine.Interfaces;
using RngEngine.GameEngine;
using UnityEngine;

public class PRNG : IRngModule
{
    #region IRngModule implementation

    public int[] GetRandomNumber(RngEngine.GameEngine.RngRequest request, RngEngine.GameEngine.PayTable payTable)
    {
        int[] symbols = new int[payTable.Matrix.Length];
        for (int x = 0; x < payTable.Matrix.Length; x++)
        {
            int reelSyms = payTable.Matrix[x].Length;
            // The integer Range excludes its upper bound, giving 0 to reelSyms-1.
            symbols[x] = UnityEngine.Random.Range(0,reelSyms);
        }

        return symbols;
    }

    public long GetHealthcheckRandomNumber()
    {
        return 1L;
    }

    public string Key
    {
        get
        {
            return "PRNG";
        }
    }

    #endregion


}
