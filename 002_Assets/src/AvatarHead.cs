/// <summary>
/// Avatar heads, one per entry of AvatarOutfitResourceNames.HeadNames and in its order; the number is the head id.
/// </summary>
public enum AvatarHead
{
    STD,
    SURFER,
    LUMBERJACK,
    PIRATE,
    KNIGHT,
    ONEPIECE,
    FARMER,
    DUDE,
    PUMPKIN,
    DRACULA,
    WEREWOLF,
    MUMMY,
    SNOWMAN,
    VIKING,
    ESKIMO,
    HOCKEY,
    FRANKENSTEIN,
    FIFTYS,
    CAT,
    FIREFIGTH,
    VAGABOND,
    HUNTER,
    COBRA,
    SANTA,
    CANDY,
    UNICORN,
    ICECREAM,
}
