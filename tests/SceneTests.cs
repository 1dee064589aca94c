/*
 * Checks single components in a near-empty scene: the configuration World.Boot loads, joystick
 * steering and facing, the balloon string and joint, the Test pushing component and the shop
 * preview. Tests that need only prefabs call World.RegisterAssets instead of booting, spawn
 * prefabs with Spawn and advance the engine with Engine.Run. The shop tests drive
 * BalloonShopCreator with a GameEventMessage or MessageBroker tuples of an event name and product
 * data. They check which shown objects are replaced and which are kept.
 */
using System.Linq;
using UniRx;
using UnityEngine;
using Xunit;

public class SceneTests : Scene
{
    /// <summary>
    /// Places the prefab at z 0 with no rotation; y defaults to 0.
    /// </summary>
    private static GameObject Spawn(string path, float x, float y = 0) =>
        (GameObject)Object.Instantiate(Resources.Load(path), new Vector3(x, y, 0), Quaternion.identity);

    [Fact]
    public void ConfigConfiguresOnAwake()
    {
        // The argument to Boot becomes the first play scene's player limit, here 6.
        World.Boot(6);
        Assert.Equal("pirate", ShopManager.Instance.productDatas["pirate"].id);
        // Characters are listed in the order knight, then pirate.
        Assert.Equal(new[] {"knight", "pirate"}, ShopManager.Instance.categoryProductDatas[ProductCategory.Character].Select(p => p.id));
        Assert.Equal(6, TNetManager.Instance.playSceneData[0].playerLimit);
        Assert.Equal("balloon", GameDataManager.Instance.gameName);
    }

    [Fact]
    public void JoystickPushesPlayerAtMostMaxSpeedFacingTheNearestPlayer()
    {
        World.RegisterAssets();
        // Holds the joystick fully to the right for the whole run.
        new GameObject().AddComponent<VariableJoystick>().Horizontal = 1;
        var player = Spawn("Prefabs/Character/Knight", 0).AddComponent<BalloonPlayer>();
        var child = new GameObject();
        child.transform.SetParent(player.transform);
        // The chained assignment tags all three as Player. The pirate at -3 stays nearer than the
        // one at 20 even after the player moves right.
        player.gameObject.tag = Spawn("Prefabs/Character/Pirate", -3).tag = Spawn("Prefabs/Character/Pirate", 20).tag = "Player";
        Engine.Run(60);
        var body = player.GetComponent<Rigidbody2D>();
        // Speed must exceed 4.9 to the right and not pass maxMoveSpeed, allowing 1e-4 for float
        // error.
        Assert.True(body.velocity.x > 4.9f && body.velocity.magnitude <= player.maxMoveSpeed + 1e-4f);
        Assert.True(player.transform.position.x > 2);
        // Facing the nearer pirate on the left flips the player's x scale to -1, and the child's
        // local x scale is expected to be -1 as well.
        Assert.Equal(-1f, player.transform.localScale.x);
        Assert.Equal(-1f, child.transform.localScale.x);
    }

    [Fact]
    public void WithoutJoystickPlayerStays()
    {
        World.RegisterAssets();
        var player = Spawn("Prefabs/Character/Knight", 1).AddComponent<BalloonPlayer>();
        Engine.Run(10);
        // With no joystick in the scene, 10 steps leave the player exactly at its spawn point.
        Assert.Equal(new Vector3(1, 0, 0), player.transform.position);
    }

    [Fact]
    public void BalloonStringFollowsPlayerAndJointDropsWithoutOne()
    {
        World.RegisterAssets();
        var player = Spawn("Prefabs/Character/Knight", 0).AddComponent<BalloonPlayer>();
        var balloon = Spawn("Prefabs/Balloon/Red", 1, 2);
        // The joint should connect the balloon to the player's body once it is added.
        player.AddBalloon(balloon.GetComponent<Rigidbody2D>());
        player.transform.position = new Vector3(-2, 0, 0);
        Engine.Run(1);
        var joint = balloon.GetComponent<DistanceJoint2D>();
        Assert.True(joint.enabled && joint.connectedBody == player.GetComponent<Rigidbody2D>());
        var line = balloon.GetComponent<LineRenderer>();
        // The string starts 0.5 below the balloon's (1, 2) spawn point and ends at the player's
        // moved position (-2, 0).
        Assert.Equal((new Vector3(1, 1.5f, 0), new Vector3(-2, 0, 0)), (line.GetPosition(0), line.GetPosition(1)));
        // Once the player is destroyed, one step is expected to disable the joint.
        Object.Destroy(player.gameObject);
        Engine.Run(1);
        Assert.False(joint.enabled);
    }

    [Fact]
    public void TestPushesItsBodyAlongX()
    {
        World.RegisterAssets();
        var body = Spawn("Prefabs/Weapon/Sword", 0);
        // A force of 30 for 30 steps must move the body past 0.4 on x with y still exactly 0.
        body.AddComponent<Test>().force = 30;
        Engine.Run(30);
        Assert.True(body.transform.position.x > 0.4f && body.transform.position.y == 0);
    }

    [Fact]
    public void ShopPreviewShowsChosenThenPickedProducts()
    {
        World.Boot();
        GameDataManager.Instance.currentProductData.products.AddRange(new[] {"knight", "sword"});
        var shop = new GameObject().AddComponent<BalloonShopCreator>();
        shop.transform.position = new Vector3(2, 1, 0);
        // The event shows the chosen products: Knight holding Sword.
        Doozy.Engine.GameEventMessage.SendEvent("UpdateCurrentCharacter");
        var knight = shop.characterObj;
        var sword = knight.GetComponent<BalloonPlayer>().weapon;
        Assert.Equal(("Knight", "Sword"), (knight.name, sword.name));
        // The preview sits at the shop's position, scaled to 1.44.
        Assert.Equal((new Vector3(2, 1, 0), 1.44f), (knight.transform.position, knight.transform.localScale.x));
        // The preview sword is expected to be rotated -60 degrees about z.
        Assert.Equal(Quaternion.Euler(0, 0, -60), sword.transform.rotation);

        // Picking a character destroys the old one and its weapon, and the new one keeps the
        // chosen Sword.
        MessageBroker.Default.Publish(("UpdateCharacter", ShopManager.Instance.productDatas["pirate"]));
        var pirate = shop.characterObj;
        Assert.True(knight == null && sword == null);
        Assert.Equal(("Pirate", "Sword"), (pirate.name, pirate.GetComponent<BalloonPlayer>().weapon.name));
        var pirateSword = pirate.GetComponent<BalloonPlayer>().weapon;
        // Picking a weapon swaps only the weapon: the pirate stays and its old sword is destroyed.
        MessageBroker.Default.Publish(("UpdateCharacter", ShopManager.Instance.productDatas["hammer"]));
        Assert.Equal("Hammer", pirate.GetComponent<BalloonPlayer>().weapon.name);
        Assert.True(pirateSword == null);
    }

    [Fact]
    public void PickingTheShownProductChangesNothing()
    {
        World.Boot();
        var shop = new GameObject().AddComponent<BalloonShopCreator>();
        var knight = ShopManager.Instance.productDatas["knight"];
        MessageBroker.Default.Publish(("UpdateCharacter", knight));
        MessageBroker.Default.Publish(("UpdateCharacter", ShopManager.Instance.productDatas["sword"]));
        var shown = (shop.characterObj, shop.characterObj.GetComponent<BalloonPlayer>().weapon);
        // Picking the knight again while it is shown must keep the same character and weapon
        // objects, which the tuple comparison checks by reference.
        MessageBroker.Default.Publish(("UpdateCharacter", knight));
        Assert.Equal(shown, (shop.characterObj, shop.characterObj.GetComponent<BalloonPlayer>().weapon));
    }
}
