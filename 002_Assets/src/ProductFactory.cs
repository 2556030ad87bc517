/*
 * Keeps one lazily built catalog of every shop product, keyed by ProductID, and answers lookups
 * against it. Every public method goes through Products(), which creates the dictionary on its
 * first call and returns that same instance afterwards, so all callers share the same entries.
 * GetShopItem and GetAllItems hand entries out as IProduct. GetProductIdByResourceName maps an
 * avatar resource name back to its key. The shop screen reads the whole list once when it starts
 * and groups it by the integer Category each entry carries.
 */
using System.Collections.Generic;
using System.Linq;

public class ProductFactory 
{
	/// <summary>
	/// Null until the first Products() call fills it; being static, it keeps its value across scene
	/// loads once built.
	/// </summary>
	private static Dictionary<ProductID, Product> allProducts;

	public static IProduct GetShopItem(ProductID id) 
	{ 
		// Checking ContainsKey first avoids the KeyNotFoundException the indexer throws, so an
		// unknown id such as ProductID.Undefined yields null.
		if (Products().ContainsKey(id)) 
		{
			return Products()[id]; 
		}
		
		return null; 
	}

	public static List<IProduct> GetAllItems() 
	{ 
		// Builds a new list on every call, so adding to or removing from the result leaves the
		// cached dictionary unchanged.
		return Products().Values.Select(x => (IProduct)x).ToList(); 
	}
	
	/// <summary>
	/// Linear scan using case-sensitive ordinal string equality; only the avatar clothing entries
	/// set ResourceName, so for example "Hair_Pirate" gives ProductID.AvatarHead_Pirate. The first
	/// match found is returned, and ProductID.Undefined is returned when nothing matches.
	/// </summary>
	public static ProductID GetProductIdByResourceName(string resourceName)
	{
		foreach(KeyValuePair<ProductID, Product> entry in Products())
		{
			if(entry.Value.ResourceName == resourceName)
			{
				return entry.Key;
			}
		}
		return ProductID.Undefined;
	}

	/// <summary>
	/// Lazy initializer behind every public method: the first call allocates the dictionary and
	/// stores it in allProducts, and later calls return the stored instance.
	/// </summary>
	private static Dictionary<ProductID, Product> Products()
	{
		if(allProducts != null)
		{
			return allProducts;
		}

		// A repeated ProductID key in this initializer would throw ArgumentException on first use,
		// because Add rejects duplicates. Name and Description are keys that ShopItemContainer
		// passes to TextResource.GetString. IconIsResource = true means IconPath names a prefab
		// loaded through Resources.Load; otherwise it is a sprite name. Category stores the int of
		// a ShopItemCategory value, which ShopGUI compares when grouping. The four ExtraMoves
		// entries set no Category, so the shop lists them only if Product's default Category
		// equals one of the grouped categories.
		allProducts = new Dictionary<ProductID, Product>()
		{
			{ ProductID.Packs_Small,            new Product() { Category = (int)ShopItemCategory.BOOSTER, Name = "shop.items.smallBoosterPack.name",           Description = "shop.items.smallBoosterPack.description",  ItemID = 1, IconPath = "BoosterPack_SMALL", Cost = 19, Quantity = 1}},
			{ ProductID.Packs_Medium,           new Product() { Category = (int)ShopItemCategory.BOOSTER, Name = "shop.items.mediumBoosterPack.name",          Description = "shop.items.mediumBoosterPack.description", ItemID = 2, IconPath = "BoosterPack_MEDIUM", Cost = 55, Quantity = 3}},
			{ ProductID.Packs_Large,            new Product() { Category = (int)ShopItemCategory.BOOSTER, Name = "shop.items.largeBoosterPack.name",           Description = "shop.items.largeBoosterPack.description",  ItemID = 3, IconPath = "BoosterPack_LARGE", Cost = 79, Quantity = 5}},
			{ ProductID.Consumable_Extra_Moves, new Product() { Category = (int)ShopItemCategory.BOOSTER, Name = "shop.items.extraMovesBooster.name",          Description = "shop.items.extraMovesBooster.description", ItemID = 33, IconPath = "ExtraMovesIcon", IconIsResource = true, Cost = 10, Quantity = 1}},
			{ ProductID.Consumable_Bigbucket,   new Product() { Category = (int)ShopItemCategory.BOOSTER, Name = "shop.items.bigBucket.name",                  Description = "shop.items.bigBucket.description",         ItemID = 31, IconPath = "BigCartIcon", IconIsResource = true, Cost = 8,   Quantity = 1}},
			{ ProductID.Consumable_Guide,       new Product() { Category = (int)ShopItemCategory.BOOSTER, Name = "shop.items.extendedGuide.name",              Description = "shop.items.extendedGuide.description",     ItemID = 32, IconPath = "ExtendedGuideIcon", IconIsResource = true, Cost = 6,   Quantity = 1}},
		    
			{ ProductID.Consumable_Two_Balls,   new Product() { Category = (int)ShopItemCategory.BOOSTER, Name = "shop.items.twoBallsBooster.name",            Description = "shop.items.twoBallsBooster.description",   ItemID = 36, IconPath = "TwoBallsIcon", IconIsResource = true, Cost = 5,   Quantity = 1}},
			{ ProductID.Consumable_Two_Nuts,   new Product() { Category = (int)ShopItemCategory.BOOSTER, Name = "shop.items.twoNutsBooster.name",            Description = "shop.items.twoNutsBooster.description",   ItemID = 35, IconPath = "TwoNutsIcon", IconIsResource = true, Cost = 10,   Quantity = 1}},

			{ ProductID.Consumable_Lives,       new Product() { Category = (int)ShopItemCategory.LIFES, Name = "shop.items.oneLife.name",                    Description = "shop.items.oneLife.description",           ItemID = 30, IconPath = "Lives_ONE",  Cost = 6,    Quantity = 1}},
			{ ProductID.Consumable_FullLives,   new Product() { Category = (int)ShopItemCategory.LIFES, Name = "shop.items.fullLife.name",                   Description = "shop.items.fullLife.description",          ItemID = 34, IconPath = "Lives_ALL",  Cost = 18,    Quantity = 5}},

			{ ProductID.FlowerDust_Small,       new Product() { Category = (int)ShopItemCategory.FLOWER_DUST, Name = "shop.items.smallFlowerdust.name",           Description = "shop.items.smallFlowerdust.description" ,  ItemID = 50, IconPath = "Shop_FD_SMALL",  Cost = 5,    Quantity = 1000}},
			{ ProductID.FlowerDust_Medium,      new Product() { Category = (int)ShopItemCategory.FLOWER_DUST, Name = "shop.items.mediumFlowerdust.name",          Description = "shop.items.mediumFlowerdust.description",  ItemID = 51, IconPath = "Shop_FD_MEDIUM", Cost = 10,   Quantity = 2000}},
			{ ProductID.FlowerDust_Large,       new Product() { Category = (int)ShopItemCategory.FLOWER_DUST, Name = "shop.items.largeFlowerdust.name",            Description = "shop.items.largeFlowerdust.description",   ItemID = 52, IconPath = "Shop_FD_LARGE",  Cost = 15,    Quantity = 5000}},

			{ ProductID.AvatarHead_Pirate,      new Product() { Category = (int)ShopItemCategory.CLOTHES, Name = "shop.items.pirateHead.name",   ResourceName = "Hair_Pirate",      Description = "shop.items.pirateHead.description",  ItemID = 101, IconPath = "Shop_PirateHat",    IsUnique = true, Cost = 99, Quantity = 3}},
			{ ProductID.AvatarHead_Surfer,      new Product() { Category = (int)ShopItemCategory.CLOTHES, Name = "shop.items.surferHead.name",  ResourceName = "Hair_Surfer",      Description = "shop.items.surferHead.description",  ItemID = 100, IconPath = "Shop_SurferHead",  IsUnique = true, Cost = 140, Quantity = 1}},
			{ ProductID.AvatarBody_Pirate,      new Product() { Category = (int)ShopItemCategory.CLOTHES, Name = "shop.items.pirateOutfit.name",   ResourceName = "Dress_Pirate",      Description = "shop.items.pirateOutfit.description",  ItemID = 201, IconPath = "Shop_PirateBody",    IsUnique = true, Cost = 220, Quantity = 3}},
			{ ProductID.AvatarBody_Surfer,      new Product() { Category = (int)ShopItemCategory.CLOTHES, Name = "shop.items.surferOutfit.name",  ResourceName = "Dress_Surfer",      Description = "shop.items.surferOutfit.description",  ItemID = 200, IconPath = "Shop_SurferBody",  IsUnique = true, Cost = 180, Quantity = 1}},
			
			{ ProductID.AvatarHead_Fiftys,      new Product() { Category = (int)ShopItemCategory.CLOTHES, Name = "shop.items.fiftysHead.name",   ResourceName = "Hair_50s",      Description = "shop.items.fiftysHead.description", ItemID = 102, IconPath = "Shop_FiftysHead",  IsUnique = true, Cost = 180, Quantity = 17}},
			{ ProductID.AvatarBody_Fiftys,      new Product() { Category = (int)ShopItemCategory.CLOTHES, Name = "shop.items.fiftysOutfit.name",  ResourceName = "Dress_50s",      Description = "shop.items.fiftysOutfit.description",  ItemID = 202, IconPath = "Shop_FiftysBody",    IsUnique = true, Cost = 180, Quantity = 17}},
						
			{ ProductID.AvatarHead_Cat,      new Product() { Category = (int)ShopItemCategory.CLOTHES, Name = "shop.items.catHead.name",   ResourceName = "Hair_Cat",      Description = "shop.items.catHead.description", ItemID = 103, IconPath = "Shop_CatHead",  IsUnique = true, Cost = 180, Quantity = 18}},
			{ ProductID.AvatarBody_Cat,      new Product() { Category = (int)ShopItemCategory.CLOTHES, Name = "shop.items.catOutfit.name",  ResourceName = "Dress_Cat",      Description = "shop.items.catOutfit.description",  ItemID = 203, IconPath = "Shop_CatBody",    IsUnique = true, Cost = 180, Quantity = 18}},

			{ ProductID.ExtraMoves0,            new Product() { Name = "Extra Moves", ItemID = 300, IconPath = "ExtraMovesIcon", IconIsResource = true, Cost = 12, Quantity = 3}},
			{ ProductID.ExtraMoves1,            new Product() { Name = "Extra Moves", ItemID = 301, IconPath = "ExtraMovesIcon", IconIsResource = true, Cost = 19, Quantity = 3}},
			{ ProductID.ExtraMoves2,            new Product() { Name = "Extra Moves", ItemID = 302, IconPath = "ExtraMovesIcon", IconIsResource = true, Cost = 30, Quantity = 3}},
			{ ProductID.ExtraMoves3,            new Product() { Name = "Extra Moves", ItemID = 303, IconPath = "ExtraMovesIcon", IconIsResource = true, Cost = 50, Quantity = 3}},
		};

		return allProducts;
	}
}
