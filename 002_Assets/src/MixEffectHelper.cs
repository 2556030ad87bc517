using UnityEngine;

/**
	The effect helper class handles what happens when a combo is triggered on pegs with certain types.
*/
public static class MixEffectHelper 
{
	//Only allow special combos animations to play with a delay
	private static float lastSpecialCombo = 0;

	//Utilities
	/**
		Hit the first peg near the point and add its score. 
	*/
	public static bool UsePoke(Vector3 point)
	{
		// The cast runs along +z with no distance limit, and "first" means first in the returned
		// array, whose order is not guaranteed.
		foreach(RaycastHit hit in Physics.SphereCastAll(point, 0.8f, Vector3.forward))
		{
            if(hit.collider.tag != "Peg") continue;
            IPeg peg = (IPeg) hit.collider.gameObject.GetComponent(typeof(IPeg)); 

            if(peg != null) {
                // The hit is reported with no source object.
                LevelData.MainHUD.AddScore(peg.GotHit(null, 1), hit.collider.gameObject.transform.position);
                return true;
            }
        }
		return false;
	}
	/**
		Replace the first changeable peg near the point with a new peg.
	*/
	public static bool Transform(Vector3 point, GameObject transformTo)
	{
        foreach(RaycastHit hit in Physics.SphereCastAll(point, 0.8f, Vector3.forward))
        {
            if(hit.collider.tag != "Peg") continue;
            IPeg p = (IPeg) hit.collider.gameObject.GetComponent(typeof(IPeg));  

            if(p != null) {
                // Pegs that cannot be changed are skipped, and the next candidate is tried.
                if(!p.CanBeChanged()) continue;
                GameObject newPeg = (GameObject) Object.Instantiate(transformTo, hit.collider.gameObject.transform.position, Quaternion.identity);
                // The new peg takes the old peg's parent, then the old peg is killed.
                newPeg.transform.parent = hit.collider.gameObject.transform.parent;
                p.KillPeg();
                return true;
            }
        }
        return false;
	}
	/**
		Creates a vortex that pulls in all pegs within the radius.
	*/
	public static void CreateVortex(Vector3 point, float radius)
	{
        GameObject vortexObject = (GameObject) Object.Instantiate(GameLibrary.GetObject("Vortex"), point, Quaternion.identity);
        Vortex vortex = vortexObject.GetComponent<Vortex>();
        foreach(RaycastHit hit in Physics.SphereCastAll(point, radius, Vector3.forward))
        {
            if(hit.collider.tag != "Peg") continue;
            // Only colliders tagged Peg are pulled into the vortex.
            vortex.AddTarget(hit.collider.gameObject);            
        }
	}

	//Driving force
    /**
    	This is the central logic of the flower-pop cannon once a combo is triggered.
	*/
    public static void CreateMixEffect(Ball ball, IPeg pegHit, IPeg lastPeg, Vector3 point)
    {
        if (pegHit == null)
        {
            // A null peg produces no effect and does not touch the special-combo timer.
            return;
        }
        PegType pegType = pegHit.GetPegType();
        bool isPlayingSpecialPegCombo = false;

        switch (pegType)
        {
            //Spawns six dynamite sticks above the peg
            case PegType.EXPLODING:
                Vector3 dynamitePosition = pegHit.GetGameObject().transform.position;
                // Six sticks are spawned 2 units above the peg at x offsets of ±0.15, ±0.5 and ±1.
                dynamitePosition += Vector3.up * 2;
                GameObject dynamite = GameLibrary.GetObject("DynamiteStick");
                Object.Instantiate(dynamite, dynamitePosition + Vector3.right * -1f, MixEffectHelper.CreateRandomRotation());
                Object.Instantiate(dynamite, dynamitePosition + Vector3.right * -0.5f, MixEffectHelper.CreateRandomRotation());
                Object.Instantiate(dynamite, dynamitePosition + Vector3.right * -0.15f, MixEffectHelper.CreateRandomRotation());
                Object.Instantiate(dynamite, dynamitePosition + Vector3.right * 0.15f, MixEffectHelper.CreateRandomRotation());
                Object.Instantiate(dynamite, dynamitePosition + Vector3.right * 0.5f, MixEffectHelper.CreateRandomRotation());
                Object.Instantiate(dynamite, dynamitePosition + Vector3.right * 1f, MixEffectHelper.CreateRandomRotation());
                isPlayingSpecialPegCombo = true;
                break;
            // Spawns mini balls.
            case PegType.SPAWNBALL:
                SpawnBallPeg spawnPeg = pegHit as SpawnBallPeg;
                spawnPeg.SpawnMiniBalls();
                isPlayingSpecialPegCombo = true;
                break;

            // Gives a bonus score based on the hang time of the ball and the destroyed pegs
            case PegType.NORMAL:
            case PegType.LARGE:
                // The score is hangTime × 15 × base score, grown by the destroyed fraction and
                // floored at 500, plus 20 per added peg (also grown). The total is rounded up to a
                // multiple of 10, so 583.2 becomes 590.
                float result = ball.hangTime * 15 * pegHit.GetBaseScore();
                result += LevelData.MainHUD.destroyedPercent * result;
                result = Mathf.Max(500, result);
                
                float plus = LevelData.MainHUD.addedPegCountBonus * 20;
                plus += plus * LevelData.MainHUD.destroyedPercent;
                result += plus;
                
                int score = Mathf.CeilToInt(result / 10);
                score *= 10;
                
                GameObject hudText = (GameObject) Object.Instantiate(GameLibrary.GetObject("RotatingText"), 
                                                                     point+(Vector3.down*3), Quaternion.identity);
                hudText.renderer.material.color = Color.red;
    
                RotatingText myText = hudText.GetComponent<RotatingText>();
                myText.startSize = .5f;
                myText.endSize = .8f;
                myText.lifeTime = 2.5f;
                myText.delta = new Vector3(0,-1,0);
                myText.SetText("+" + score.ToString());
                // Normal and large pegs do not count as a special combo, so they never trigger or
                // reset the special effect.
                CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("FlowerPopBonus"), point+(Vector3.back*3), Quaternion.identity, true);
                AudioManager.Instance.PlaySoundPersistent("Flowerpop Bonus");
                LevelData.MainHUD.AddScore(score, point, false, true);
                break;
                
            // Give the player an extra large normal ball so they can destroy more pegs.
            case PegType.RUBBER:
                RubberPeg r = pegHit as RubberPeg;
                ball.MegaSize(r.scaleFactor);
                isPlayingSpecialPegCombo = true;
                break;
                
            // Make another whipper give a spinning bonus shot.
            case PegType.WHIP:
                WhipPeg whip = pegHit as WhipPeg;
                whip.StartBonusRotate();
                isPlayingSpecialPegCombo = true;
                break;
                
            // Spawn an angry bee.
            case PegType.HIVE:
                HivePeg hive = (HivePeg)pegHit;
                hive.SpawnAngryBee();
                isPlayingSpecialPegCombo = true;
                break;

            // Play the supernova and make the star peg explode.
            case PegType.STAR:
                Debug.DrawLine(point + Vector3.up*10, point - Vector3.up*10, Color.red , 10f );
                
                StarPeg star = pegHit as StarPeg;
                AudioManager.Instance.PlaySound("Supernova");
                CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("ShockWaveFX"), star.transform.position, Quaternion.identity , true);
                isPlayingSpecialPegCombo = true;
                // The coroutine runs on the star, so it is tied to the star's lifetime rather than
                // this static helper's.
                star.StartCoroutine( star.Explode() );
                
                break;

            // Hit the lantern and toggle all lanterns.
            case PegType.LANTERN:
                // The hit lantern takes its hit first; then every lantern, including this one, is
                // toggled.
                pegHit.GotHit(ball.gameObject, 1);
                LanternPeg[] lanterns = (LanternPeg[])Object.FindObjectsOfType(typeof(LanternPeg));
                foreach(LanternPeg l in lanterns)
                {
                    l.ToggleStop(false);
                }
                isPlayingSpecialPegCombo = true;
                break;
                
            // Trigger the combo hit of the iron gate.
            case PegType.IRONGATE:
                IronGate gate = pegHit as IronGate;
                // The iron gate combo does not raise the special-combo effect.
                gate.ComboHit();
                break;
                
            // Trigger the combo hit of the snow cloud.
            case PegType.SNOWCLOUD:
                SnowCloud snowcloud = (SnowCloud) pegHit;
                snowcloud.ComboHit();
                isPlayingSpecialPegCombo = true;
                break;
                
            // Trigger the combo hit of the ice crystal.
            case PegType.ICECRYSTAL:
                PegIceCrystal icecrystal = (PegIceCrystal) pegHit;
                icecrystal.ComboHit();
                isPlayingSpecialPegCombo = true;
                break;
                
            // Trigger the special combo of the golden nut.
            case PegType.GOLDENNUT:
                GoldenNutPeg gpeg = pegHit as GoldenNutPeg;
                gpeg.SpecialCombo();
                isPlayingSpecialPegCombo = true;
                break;
            
            // Trigger the special combo of the fan peg.
            case PegType.FANPEG:
                FanPeg fpeg = (FanPeg) pegHit;
                fpeg.SpecialCombo();
                isPlayingSpecialPegCombo = true;
                break;
        }
        
        // Only allow a special combo effect once every 0.5 seconds.
        if ( Time.time > lastSpecialCombo + 0.5f && isPlayingSpecialPegCombo )
        {
            // Combos within 0.5 seconds of the last effect still apply their gameplay but spawn no
            // extra effect.
            CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("SpecialCombo"), point - Vector3.forward*2, Quaternion.identity, true);
            lastSpecialCombo = Time.time;
        }
    }
    
    public static Quaternion CreateRandomRotation()
    {
        // Only the y and z angles are random, in whole degrees from 0 to 359.
        return Quaternion.Euler(new Vector3(0, Random.Range(0, 360), Random.Range(0, 360)));
    }
}
