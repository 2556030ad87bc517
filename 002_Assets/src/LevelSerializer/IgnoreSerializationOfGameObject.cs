/*
 * Declares a component with no members of its own; it only inherits from SweetMonoBehaviour.
 */
namespace LevelSerializer {
    public class IgnoreSerializationOfGameObject : SweetMonoBehaviour {}
}
