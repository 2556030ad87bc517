/// <summary>
/// Component derived from SweetMonoBehaviour whose Start and Update methods run no code.
/// </summary>
public class LogManager : SweetMonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
