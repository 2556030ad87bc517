/*
 * String constants named for a bonus round and a free spin.
 */
namespace RngEngine.GameEngine
{
    public static class StaticDefinedTypes
    {
        public const string BONUSROUND = "BONUSROUND";
        public const string FREESPIN = "FREESPIN";
    }
}
