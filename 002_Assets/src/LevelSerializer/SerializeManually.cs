using Newtonsoft.Json.Linq;

namespace LevelSerializer
{
    /// <summary>
    /// A component that reads its own saved level data.
    /// </summary>
    public interface SerializeManually
    {
        void Deserialize(JObject jo);
    }
}
