/*
 * Candy peg whose instances take turns through Materials via one static counter, and which can
 * award 20 points before removing itself.
 */
using UnityEngine;

public class SmallCandyPeg : NormalPeg
{
    public Material[] Materials;
    private static int materialCounter;

    protected override void Start()
    {
        SelectMaterial();
        base.Start();
    }

    private void SelectMaterial()
    {
        renderer.material = Materials[materialCounter];
        // With three materials, successive pegs get 0, 1, 2, 0; Materials must hold at least one
        // entry here.
        materialCounter = (materialCounter + 1)%Materials.Length;
    }

    public void Destroy()
    {
        LevelData.MainHUD.AddScore(20, gameObject.transform.position + Vector3.up);
        KillPeg();
    }
}
