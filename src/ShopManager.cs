/*
 * Looks up shop products by id, or picks a random product of a category, from its two
 * dictionaries.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopManager : Singleton<ShopManager>
{
    public Dictionary<string, ProductData> productDatas = new Dictionary<string, ProductData>();
    public Dictionary<ProductCategory, List<ProductData>> categoryProductDatas = new Dictionary<ProductCategory, List<ProductData>>();

    public ProductData RandomProductByCategory(ProductCategory category)
    {
        // An unknown category or an empty list gives null rather than letting Random.Range(0, 0)
        // index an empty list.
        if (!categoryProductDatas.TryGetValue(category, out var items) || items.Count == 0)
        {
            return null;
        }
        return items[Random.Range(0, items.Count)];
    }

    public ProductData GetProductById(string id)
    {
        // A null id gives null, since TryGetValue throws on a null key.
        return id != null && productDatas.TryGetValue(id, out var productData) ? productData : null;
    }
}
