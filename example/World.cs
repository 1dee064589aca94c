/*
 * Builds in code the prefabs and scenes the example runs on. RegisterAssets registers six prefabs
 * under Resources paths and wraps each one in a ProductData whose id doubles as its name and icon
 * name. Boot passes these products to an instantiated BalloonConfig. MatchScene lays out a camera,
 * a joystick, spawn points, kill zones and a creator pointed at the Knight, Sword and Red prefabs.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

/// <summary>The host's part: the assets of the build and the scenes a designer would have built in the editor.</summary>
public static class World
{
    /// <summary>Registers the prefabs (characters, weapons, balloons) and returns their products, with blank icons.</summary>
    public static ProductData[] RegisterAssets()
    {
        return new[]
        {
            Product("knight", ProductCategory.Character, Body("Prefabs/Character/Knight", 1)),
            Product("pirate", ProductCategory.Character, Body("Prefabs/Character/Pirate", 1)),
            Product("sword", ProductCategory.Weapon, Body("Prefabs/Weapon/Sword", 0.5f)),
            Product("hammer", ProductCategory.Weapon, Body("Prefabs/Weapon/Hammer", 0.8f)),
            Product("red", ProductCategory.Balloon, Balloon("Prefabs/Balloon/Red")),
            Product("blue", ProductCategory.Balloon, Balloon("Prefabs/Balloon/Blue")),
        };
    }

    private static string Body(string path, float mass)
    {
        // The prefab is named after the last path segment, so Prefabs/Weapon/Sword gives Sword; a
        // path with no slash keeps the whole string, since LastIndexOf returns -1.
        var prefab = Resources.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
        prefab.AddComponent<Rigidbody2D>().mass = mass;
        prefab.AddComponent<Collider2D>();
        Resources.Register(path, prefab);
        return path;
    }

    private static string Balloon(string path)
    {
        // A balloon starts as a Body of mass 0.1, then the registered prefab is loaded back to add
        // the joint, the line renderer and the knots.
        Body(path, 0.1f);
        var prefab = (GameObject)Resources.Load(path);
        prefab.AddComponent<DistanceJoint2D>();
        prefab.AddComponent<LineRenderer>();
        var knots = Resources.NewPrefab("Knots");
        knots.transform.SetParent(prefab.transform);
        knots.transform.localPosition = new Vector3(0, -0.5f, 0);
        // The knots child sits half a unit below the balloon's centre and is handed to
        // BalloonController.
        prefab.AddComponent<BalloonController>().knots = knots.transform;
        return path;
    }

    private static ProductData Product(string id, ProductCategory category, string prefabPath)
    {
        var product = ScriptableObject.CreateInstance<ProductData>();
        product.id = id;
        product.name = id;
        product.category = category;
        product.prefabPath = prefabPath;
        product.icon = new Sprite { name = id };
        return product;
    }

    /// <summary>The boot scene: the game's configuration, which configures on Awake.</summary>
    public static BalloonConfig Boot(int playerLimit = 4)
    {
        var products = RegisterAssets();
        var go = Resources.NewPrefab("BalloonConfig");
        var config = go.AddComponent<BalloonConfig>();
        config.products = products;
        config.playSceneData = new[] {new PlaySceneData {sceneName = "Sky", playerLimit = playerLimit}};
        // The template is cloned, and the BalloonConfig on the clone is returned, not the one on
        // go.
        return Object.Instantiate(go).GetComponent<BalloonConfig>();
    }

    /// <summary>The match scene: camera, joystick, spawn points, kill zones and the creator.</summary>
    public static TNetBalloonCreator MatchScene()
    {
        var camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<ProCamera2D>();
        camera.AddComponent<ProCamera2DPixelPerfect>();
        new GameObject("Joystick").AddComponent<VariableJoystick>();
        foreach (var x in new[] {-6f, 6f})
        {
            // Two spawn points at x -6 and 6, height 2; GameUtil.getSpawnPoint picks randomly
            // among the SpawnPoint-tagged objects.
            new GameObject("SpawnPoint") {tag = "SpawnPoint"}.transform.position = new Vector3(x, 2, 0);
        }
        // The kill zone sits 10 units below the origin, and the balloon kill zone 20 units above
        // it.
        new GameObject("KillZone").AddComponent<KillZone>().transform.position = new Vector3(0, -10, 0);
        new GameObject("BalloonKillZone").AddComponent<BalloonKillZone>().transform.position = new Vector3(0, 20, 0);
        var creator = new GameObject("TNetBalloonCreator").AddComponent<TNetBalloonCreator>();
        creator.characterPrefabPath = "Prefabs/Character/Knight";
        creator.weaponPrefabPath = "Prefabs/Weapon/Sword";
        creator.balloonPrefabPath = "Prefabs/Balloon/Red";
        return creator;
    }
}
