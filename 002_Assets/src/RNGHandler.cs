/*
 * Lazily created singleton that builds a GameEngine whose only module is PRNG, with a request
 * built from the "Paytables/default" resource. Each Spin deducts the spin cost from the dust
 * total, asks the engine for a result and converts it through RNGPrizeHelper.
 */
using UnityEngine;
using RngEngine.GameEngine;
using RngEngine.GameEngine.Interfaces;

public class RNGHandler
{

    private static RNGHandler instance;   

    public static RNGHandler Instance
    {
        get 
        {
            if (instance == null)
            {
                instance = new RNGHandler();
            }
            return instance;
        }
    }

    private RngEngine.GameEngine.GameEngine engine;
    private RngEngine.GameEngine.RngRequest request;

    private RNGHandler()
    {
        IRngModule[] modules = new IRngModule[]
        {
            new PRNG()
        };

        engine = new RngEngine.GameEngine.GameEngine(modules, "PRNG");

        // The constructor runs on first Instance access; if this resource is missing, Load returns
        // null and ToString throws.
        var payTableAsset = Resources.Load("Paytables/default") as TextAsset;

        request = new RngRequest(payTableAsset.ToString(),new int[] { 1 },1,"PRNG");

    }

    public RNGResult Spin(UserDetails ud)
    {
        
        // The cost is deducted before the outcome is known, so zero-win spins still cost dust.
        FlowerDustManager.Instance.TotalDust -= SlotManager.SPIN_COST;
        RngEngine.GameEngine.RngResponse response = engine.GenerateResult(request,"default");

        return RNGPrizeHelper.HandleRNGWin(ud,response);

    }

}
