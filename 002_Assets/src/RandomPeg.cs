/*
 * Reads and writes the random peg settings as JSON for level serialization. MaxPegs, Chance and
 * ChanceDecrease go through JSON; ForcedPegs does not.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class RandomPeg : LevelSerializer.SerializeManually
{
    public int MaxPegs;
    public float Chance;
    public float ChanceDecrease;
    public int ForcedPegs;

    /// <summary>
    /// Writes three named properties. ForcedPegs is left out, so it is not saved with the level.
    /// </summary>
    public JObject Serialize()
    {
        return new JObject()
        {
            new JProperty("MaxPegs", MaxPegs),
            new JProperty("Chance", Chance),
            new JProperty("ChanceDecrease", ChanceDecrease)
        };
    }

    /// <summary>
    /// Each key must be present and numeric, or the explicit JToken cast throws. ForcedPegs is not
    /// read here and keeps its current value.
    /// </summary>
    public void Deserialize(JObject j)
    {
        MaxPegs = (int) j["MaxPegs"];
        Chance = (float)j["Chance"];
        ChanceDecrease = (float)j["ChanceDecrease"];
    }
}
