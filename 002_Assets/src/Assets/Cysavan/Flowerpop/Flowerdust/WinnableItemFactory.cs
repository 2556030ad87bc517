/*
 * Static helpers that wrap each reward kind in its IWinnableItem display object. Boosters, outfits
 * and heads pass the resource name that ToResourceName gives for their enum value, while dust
 * takes no argument because its resource name is fixed.
 */
using Assets.Cysavan.AdventureFramework.Slot;
using Assets.Cysavan.Flowerpop.Enums.Extensions;
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.Flowerdust
{
    class WinnableItemFactory
    {
        public static IWinnableItem GetBooster(GameBoost booster)
        {
            return new WinnableBooster(booster.ToResourceName());
        }

        public static IWinnableItem GetDress(AvatarOutfit dress)
        {
            return new WinnableDress(dress.ToResourceName());
        }

        public static IWinnableItem GetHead(AvatarHead head)
        {
            return new WinnableHead(head.ToResourceName());
        }

        public static IWinnableItem GetDust()
        {
            return new WinnableDust();
        }
    }
}
