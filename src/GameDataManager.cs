/*
 * Holds the session's game name, logged-in user and chosen product ids, and finds the chosen
 * product of a category through ShopManager.
 */
using System;
using System.Collections.Generic;
using Nakama;

public class GameDataManager : Singleton<GameDataManager>
{
    public string gameName;
    public IApiUser user;
    public CurrentProductData currentProductData = new CurrentProductData();

    /// <summary>The chosen product of that category, or null.</summary>
    public ProductData GetCurrentProductData(ProductCategory category)
    {
        // Ids are scanned in list order, so the first chosen product of the category wins; ids
        // that ShopManager doesn't know are skipped.
        foreach (var id in currentProductData.products)
        {
            var productData = ShopManager.Instance.GetProductById(id);
            if (productData != null && productData.category == category)
            {
                return productData;
            }
        }
        return null;
    }
}

[Serializable]
public class CurrentProductData
{
    public List<string> products = new List<string>();
}
