/// <summary>
/// Shop tabs; each number is the Category of its products in ProductFactory, and BOOSTERS_LIFES_FD shows them all.
/// </summary>
public enum ShopItemCategory
{
    BOOSTERS_LIFES_FD = 2,
    FLOWER_DUST,
    CLOTHES,
    LIFES,
    BOOSTER,
}
