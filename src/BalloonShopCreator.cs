/*
 * Builds a preview character from shop selections. productDic holds the chosen product per
 * category and lastProductDic holds what is currently instantiated, so prefabs are rebuilt only
 * when a selection differs. Requests arrive either as a game event that replays the whole current
 * selection, or as a MessageBroker tuple carrying one product. The character is built before the
 * weapon, because the weapon is handed to the character's BalloonPlayer.
 */
using Doozy.Engine;
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class BalloonShopCreator : MonoBehaviour
{
    private IDisposable disposable;

    public Dictionary<ProductCategory, ProductData> productDic = new Dictionary<ProductCategory, ProductData>();

    private Dictionary<ProductCategory, ProductData> lastProductDic = new Dictionary<ProductCategory, ProductData>();

    public GameObject characterObj;

    void Start()
    {

    }

    public void UpdateCurrentCharacter()
    {
        
        print("UpdateCurrentCharacter");
        // Ids that are not in the shop are skipped. The order of ids does not matter, because
        // selections pile up in productDic, and a weapon that comes before its character is built
        // once the character arrives.
        foreach (var item in Singleton<GameDataManager>.Instance.currentProductData.products)
        {
            if (Singleton<ShopManager>.Instance.productDatas.TryGetValue(item, out var productData))
            {
                UpdateCharacter(productData);
            }
        }
    }

    

    public void UpdateCharacter(ProductData data = null)
    {
        if(data != null)
        {
            productDic[data.category] = data;

        }
        bool haveChanged = false;
        if (productDic.TryGetValue(ProductCategory.Character, out var product))
        {
            if (!isLastProduct(product))
            {
                if (characterObj != null)
                {
                    // The weapon here is not a child of the character, so it is destroyed on its
                    // own before the character goes.
                    characterObj.GetComponent<BalloonPlayer>().DestoryWeapon();
                    Destroy(characterObj);
                }


                var itemAsset = Resources.Load(product.prefabPath);
                characterObj = Instantiate(itemAsset, transform.position, Quaternion.identity) as GameObject;
                characterObj.transform.localScale = Vector3.one * 1.44f;
                lastProductDic[product.category] = product;

                // Flagging the change forces the weapon below to be rebuilt, because the old
                // weapon was destroyed with the previous character.
                haveChanged = true;
            }

        }
        else
        {
            // With no character selected, any preview is removed and the weapon step is skipped.
            if (characterObj != null)
            {
                characterObj.GetComponent<BalloonPlayer>().DestoryWeapon();
                Destroy(characterObj);
            }
            return;

        }


        if (productDic.TryGetValue(ProductCategory.Weapon, out var weaponProduct))
        {
            if (!isLastProduct(weaponProduct) || haveChanged)
            {
                var itemAsset = Resources.Load(weaponProduct.prefabPath);
                var weaponObj = Instantiate(itemAsset, transform.position, Quaternion.Euler(new Vector3(0, 0, -60))) as GameObject;
                weaponObj.transform.localScale = Vector3.one * 1.44f;
                var player = characterObj.GetOrAddComponent<BalloonPlayer>();
                player.DestoryWeapon();
                player.SetWeapon(weaponObj.GetComponent<Rigidbody2D>());
                lastProductDic[weaponProduct.category] = weaponProduct;
            }


        }
    }

    public bool isLastProduct(ProductData data)
    {
        // True only when the instantiated product of the same category has the same id.
        return lastProductDic.TryGetValue(data.category, out var productData) && productData.id.Equals(data.id);
    }
    public void UpdateCharacter()
    {
    }
    private void OnEnable()
    {
        Message.AddListener<GameEventMessage>(OnMessage);
        disposable = MessageBroker.Default.Receive<(string eventName, ProductData productData)>().Subscribe(x =>
        {

            if ("UpdateCharacter".Equals(x.eventName))
            {
                UpdateCharacter(x.productData);
            }

        });

    }

    private void OnDisable()
    {
        Message.RemoveListener<GameEventMessage>(OnMessage);
        disposable.Dispose();
    }
    private void OnMessage(GameEventMessage message)
    {
        if ("UpdateCurrentCharacter".Equals(message.EventName))
        {
            UpdateCurrentCharacter();
        }
    }

}
