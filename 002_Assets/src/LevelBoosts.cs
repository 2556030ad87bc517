/*
 * Keeps up to three boost slots for a level and lists, in slot order, the names of the slots not
 * set to NONE.
 */
using System.Collections.Generic;
using System.Linq;

public class LevelBoosts
{
    public GameBoost First;
    public GameBoost Second;
    public GameBoost Third;
   

    public IEnumerable<string> AllowedBoosts()
    {
        return new GameBoost[] { First, Second, Third }.Where(boost => boost != GameBoost.NONE).Select(boost => boost.ToString());
    }
   
}
