/// <summary>
/// Avatar bodies, one per entry of AvatarOutfitResourceNames.BodyNames and in its order; the number is the body id.
/// </summary>
public enum AvatarOutfit
{
    BASIC,
    SURFER,
    LUMBERJACK,
    PIRATE,
    KNIGHT,
    STD,
    ONEPIECE,
    FARMER,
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
    CANDY,
    UNICORN,
    ICECREAM,
}
