/*
 * Whether a payout is credited as cash or as a bonus.
 */
namespace RngEngine.GameEngine
{
    public enum PayoutType
    {
        Cash,
        Bonus
    }
}
