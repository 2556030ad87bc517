/*
 * Teleports objects that carry ITeleportabel from one teleport to a randomly chosen exit. The exit
 * hides the ball briefly, flashes its highlight particles, and can redirect the ball's velocity
 * along its own backward axis. While powered down, the exit ignores new entries and holds off the
 * end of the turn. For serialization, exits are stored as position-based IDs. On load, each
 * teleport renames itself from its ID, and Start resolves the exits by finding those names.
 */
using System;
using System.Collections;
using LevelSerializer;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class Teleport : SweetMonoBehaviour, SerializeManually
{
    public Teleport[] Exits;
    public bool AimedTeleport;
    public float SpeedModifier = 1f;
    private bool isPoweredDown;
    public ParticleSystem[] NormalParticles;
    public ParticleSystem[] HighlightParticles;

    private string[] unloadArray;

    /// <summary>
    /// Exits are resolved after the fade-in, by which point every loaded teleport has renamed
    /// itself. Teleports placed in the editor have no unloadArray and keep their assigned Exits.
    /// </summary>
    private IEnumerator Start()
    {
        while (FadeManager.IsFadingIn)
        {
            yield return null;
        }

        if (unloadArray != null && unloadArray.Length > 0)
        {
            for (int i = 0; i < unloadArray.Length; i++)
            {
                var go = GameObject.Find("Teleport" + unloadArray[i]);

                Exits[i] = go.GetComponent<Teleport>();
            }
        }
    }

    /// <summary>
    /// Swaps normal for highlight particles for 0.7 s, then switches them back.
    /// </summary>
    private IEnumerator Highlight()
    {
        AudioManager.Instance.PlaySound("Worm Hole Impact");
        foreach (var particle in NormalParticles)
        {
            particle.enableEmission = false;
        }

        foreach (var particle in HighlightParticles)
        {
            particle.enableEmission = true;
        }

        yield return new WaitForSeconds(0.7f);

        foreach (var particle in NormalParticles)
        {
            particle.enableEmission = true;
        }

        foreach (var particle in HighlightParticles)
        {
            particle.enableEmission = false;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // A teleport with no exits does nothing. A powered-down teleport ignores entries, which
        // stops a ball that just arrived from being sent on again.
        if (Exits.Length < 1 || isPoweredDown) return;

        //Whatever enters this warp should be teleported
        var t = (ITeleportabel)other.GetComponent(typeof(ITeleportabel));
        // Only objects with an ITeleportabel component are moved. The exit is picked uniformly,
        // with the integer Random.Range excluding Exits.Length, and can be this teleport if it
        // lists itself.
        if (t != null)
        {
            StartCoroutine(Highlight());

            //Choose 1 random exit
            Teleport e = Exits[UnityEngine.Random.Range(0, Exits.Length)];

            //Fire the obj to the chosen exit
            e.LaunchBall(other.gameObject);
        }
    }

    private void LaunchBall(GameObject go)
    {
        // An aimed exit keeps the ball's speed but points it along -forward, scaled by
        // SpeedModifier. For example, speed 10 with modifier 1.5 becomes 15.
        if (AimedTeleport)
        {
            var newPath = -transform.forward;
            var ballSpeed = go.rigidbody.velocity.magnitude;
            go.rigidbody.velocity = newPath * ballSpeed * SpeedModifier;
        }

        var t = (ITeleportabel)go.GetComponent(typeof(ITeleportabel));
        t.Teleport(transform.position);
        StartCoroutine(PowerDown(go));
    }

    /// <summary>
    /// Runs on the exit. The ball is hidden for 0.7 s while the end of the turn is blocked, then
    /// shown again. The exit stays powered down 0.5 s longer, 1.2 s in all.
    /// </summary>
    private IEnumerator PowerDown(GameObject ball)
    {
        LevelData.MainHUD.PreventEndOfTurn();
        isPoweredDown = true;

        // The trail is switched off while hidden, so no streak is drawn from the old position.
        var tail = ball.GetComponentInChildren<TrailRenderer>();
        if (tail)
        {
            tail.enabled = false;
        }

        ball.SetActive(false);
        yield return new WaitForSeconds(0.3f);

        StartCoroutine(Highlight());
        yield return new WaitForSeconds(0.4f);

        ball.SetActive(true);
        if (tail)
        {
            tail.enabled = true;
        }
        LevelData.MainHUD.AllowEndOfTurn();

        yield return new WaitForSeconds(0.5f);
        isPoweredDown = false;      
    }

    void OnDrawGizmos()
    {
        if (!AimedTeleport) return;
        Gizmos.color = Color.green;
        Gizmos.DrawRay(transform.position, -transform.forward * (2 + SpeedModifier));
    }

    #region Serialization

    /// <summary>
    /// The ID is rounded x followed directly by rounded y, with no separator. For example, (1.234,
    /// -5.678) gives "1.23-5.68".
    /// </summary>
    public string GetUniqueID()
    {
        float x = Mathf.Round(transform.position.x * 100f) / 100f;
        float y = Mathf.Round(transform.position.y*100f)/100f;

        return x + string.Empty + y;
    }

    public JObject Serialize()
    {
        var jObj = new JObject();
        jObj.Add(new JProperty("SpeedModifier", SpeedModifier));
        jObj.Add(new JProperty("AimedTeleport", AimedTeleport));
        var arr = new JArray();
        foreach (Teleport exit in Exits)
        {
            arr.Add(exit.GetUniqueID());
        }
        jObj.Add("Exits", arr);
        return jObj;
    }

    /// <summary>
    /// The object is named "Teleport" plus its ID, so other teleports can find it in Start. Exits
    /// is sized here but filled in Start from unloadArray.
    /// </summary>
    public void Deserialize(JObject jObj)
    {
        SpeedModifier = (float)jObj["SpeedModifier"];
        AimedTeleport = (bool)jObj["AimedTeleport"];
        gameObject.name = "Teleport" + GetUniqueID();

        JArray teleports = (JArray)jObj["Exits"];
        unloadArray = new string[teleports.Count];
        for (int i = 0; i < teleports.Count; i++)
        {
            unloadArray[i] = (string)teleports[i];
        }

        Exits = new Teleport[teleports.Count];
    }

    #endregion
}
