/*
 * Copies the inspector's scene data and game name into shared singletons, then registers each
 * product in the shop by id and in its category list.
 */
using System.Collections.Generic;
using UnityEngine;

public class BalloonConfig : ConfigBehaviour
{
    public string gameName="balloon";

    public ProductData[] products;
    public PlaySceneData[] playSceneData;

    public override void Configure()
    {
        Singleton<TNetManager>.Instance.playSceneData = playSceneData;
        Singleton<GameDataManager>.Instance.gameName = gameName;
        foreach (var item in products)
        {
            // Dictionary.Add throws on a repeated id, so product ids must be unique and this loop
            // cannot run twice into the same ShopManager.
            Singleton<ShopManager>.Instance.productDatas.Add(item.id, item);
            List<ProductData> itemDatas = null;
            // A category's list is created and registered the first time one of its products
            // appears.
            if (!Singleton<ShopManager>.Instance.categoryProductDatas.TryGetValue(item.category, out itemDatas))
            {
                itemDatas = new List<ProductData>();
                Singleton<ShopManager>.Instance.categoryProductDatas.Add(item.category, itemDatas);
            }
            itemDatas.Add(item);

        }
    }
}
