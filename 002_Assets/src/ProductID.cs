/// <summary>
/// Shop products; each value is the product's ItemID in ProductFactory, the id the server is sent.
/// </summary>
public enum ProductID
{
    Undefined = -1,
    None = 0,
    Packs_Small = 1,
    Packs_Medium = 2,
    Packs_Large = 3,
    Consumable_Lives = 30,
    Consumable_Bigbucket = 31,
    Consumable_Guide = 32,
    Consumable_Extra_Moves = 33,
    Consumable_FullLives = 34,
    Consumable_Two_Nuts = 35,
    Consumable_Two_Balls = 36,
    FlowerDust_Small = 50,
    FlowerDust_Medium = 51,
    FlowerDust_Large = 52,
    AvatarHead_Surfer = 100,
    AvatarHead_Pirate = 101,
    AvatarHead_Fiftys = 102,
    AvatarHead_Cat = 103,
    AvatarBody_Surfer = 200,
    AvatarBody_Pirate = 201,
    AvatarBody_Fiftys = 202,
    AvatarBody_Cat = 203,
    ExtraMoves0 = 300,
    ExtraMoves1 = 301,
    ExtraMoves2 = 302,
    ExtraMoves3 = 303,
}
