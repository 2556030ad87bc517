/*
 * Maps AvatarOutfit and AvatarHead values to "Avatar/<name>" resource paths. The enum value's
 * integer is used as an index into parallel name arrays, so body 3 gives "Avatar/Dress_Pirate" and
 * head 7 gives "Avatar/Hair_Dude". Each lookup first checks that the array length equals the
 * enum's member count and throws if it does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class AvatarOutfitResourceNames {
    /// <summary>
    /// The entry at index i serves the outfit whose value is i, so a new dress needs an enum member
    /// and a name at the matching position. The length check does not catch a wrong order.
    /// </summary>
    public static readonly string[] BodyNames = new string[] {
        "Dress_Basic",
        "Dress_Surfer",
        "Dress_Lumberjack",
        "Dress_Pirate",
        "Dress_Knight",
        "Dress_Standard",
        "Dress_OnePiece",
        "Dress_Farmer",
        "Dress_Pumpkin",
        "Dress_Dracula",
        "Dress_Werewolf",
        "Dress_Mummy",
        "Dress_Snowman",
        "Dress_Viking",
        "Dress_Eskimo",
        "Dress_Hockey",
        "Dress_Frankenstein",
        "Dress_50s",
        "Dress_Cat",
        "Dress_Cowboy",
        "Dress_Mexican",
        "Dress_Indian",
        "Dress_Cobra",
        "Dress_Candy",
        "Dress_Unicorn",
        "Dress_Icecream"
    };

    /// <summary>
    /// The 27 head names follow the same rule, matched to AvatarHead by position.
    /// </summary>
    public static readonly string[] HeadNames = new string[] {
        "Hair_Standard",
        "Hair_Surfer",
        "Hair_Lumberjack",
        "Hair_Pirate",
        "Hair_Knight",
        "Hair_OnePiece",
        "Hair_Farmer",
        "Hair_Dude",
        "Hair_Pumpkin",
        "Hair_Dracula",
        "Hair_Werewolf",
        "Hair_Mummy",
        "Hair_Snowman",
        "Hair_Viking",
        "Hair_Eskimo",
        "Hair_Hockey",
        "Hair_Frankenstein",
        "Hair_50s",
        "Hair_Cat",
        "Hair_Cowboy",
        "Hair_Mexican",
        "Hair_Indian",
        "Hair_Cobra",
        "Hair_Santa",
        "Hair_Candy",
        "Hair_Unicorn",
        "Hair_Icecream"
    }; 


}

public static class AvatarOutfitExtensions {
    public static string ToResourceName(this AvatarOutfit outfit) {
        if (AvatarOutfitResourceNames.BodyNames.Length != Enum.GetNames(typeof(AvatarOutfit)).Length) {
            throw new Exception("AvatarOutfit enum and resource names do not match!");
        }
        // ElementAt throws for a value that is negative or past the array, such as a cast from an
        // out-of-range integer.
        return string.Format("Avatar/{0}", AvatarOutfitResourceNames.BodyNames.ElementAt((int)outfit));
    }

    public static string ToResourceName(this AvatarHead head) {
        if (AvatarOutfitResourceNames.HeadNames.Length != Enum.GetNames(typeof(AvatarHead)).Length) {
            throw new Exception("AvatarHead enum and resource names do not match!");
        }
        return string.Format("Avatar/{0}", AvatarOutfitResourceNames.HeadNames.ElementAt((int)head));
    }

    /// <summary>
    /// The receiver is ignored; the method returns every member of the enum.
    /// </summary>
    public static IEnumerable<AvatarOutfit> ToList(this AvatarOutfit outfit) {
        return (AvatarOutfit[])Enum.GetValues(typeof(AvatarOutfit));
    }

    public static IEnumerable<AvatarHead> ToList(this AvatarHead head) {
        return (AvatarHead[])Enum.GetValues(typeof(AvatarHead));
    }
};
