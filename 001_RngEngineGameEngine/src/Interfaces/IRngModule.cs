/*
 * Contract for a keyed random-number source, plus a health-check value.
 */
using System;

namespace RngEngine.GameEngine.Interfaces
{
    public interface IRngModule
    {
        String Key { get; }
        int[] GetRandomNumber(RngRequest request, PayTable payTable);
        long GetHealthcheckRandomNumber();
    }
}
