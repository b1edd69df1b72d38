// The host's scenes: the objects that the game's code finds by name or type (scene files are not written).
using Client.Game;
using Client.MainMenu;
using GameSparks.RT;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// Each builder is a callback stored with SceneManager.RegisterScene under the scene name that
    /// Main later passes to SceneManager.LoadScene.
    /// </summary>
    public static class Scenes
    {
        /// <summary>Registers the scenes and makes the boot scene: the network object with Main; the menu loads next.</summary>
        public static GameObject Boot()
        {
            // The builders are registered before Main.LoadMainMenu below, which loads one of these
            // scene names right away.
            SceneManager.RegisterScene(Main.MainMenuScene, MainMenu);
            SceneManager.RegisterScene(Main.GameScene, Game);
            SceneManager.RegisterScene(Main.TutorialScene, TutorialScene.Build);
            var root = new GameObject("GameSparks");
            root.AddComponent<GameSparksRTUnity>();
            root.AddComponent<GameSparksInitializer>();
            // Unity runs Awake when the component is added to an active object, so Main has
            // subscribed to scene loads and is kept across loads before LoadMainMenu is called.
            root.AddComponent<Main>();
            // With no tutorial_state saved, this loads the tutorial scene instead of the menu.
            Main.LoadMainMenu();
            return root;
        }

        static void MainMenu()
        {
            var camera = new GameObject("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            new GameObject("MainCanvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>().worldCamera = camera.GetComponent<Camera>();

            var back = new GameObject("BackCanvas", typeof(RectTransform));
            var background = back.AddComponent<Client.MainMenu.UI.Background>();
            // Both backgrounds are empty children of BackCanvas.
            background.characterBackground = Child(back, "CharacterBackground");
            background.noCharacterBackground = Child(back, "NoCharacterBackground");

            var chest = new GameObject("Reward_box");
            // The Animation sits on the Model child, while ChestAnimController sits on Reward_box
            // itself.
            chest.AddComponent<ChestAnimController>().chestAnimation = Child(chest, "Model").AddComponent<Animation>();

            var character = new GameObject("Character3d");
            // Adds one child with an Animator for each CharacterType value, named after that
            // value; a Locked child is added after them.
            foreach (CharacterType type in System.Enum.GetValues(typeof(CharacterType)))
                Child(character, type.ToString()).AddComponent<Animator>();
            Child(character, "Locked");

            var points = new GameObject("MenuCameraPoints");
            var menuCamera = new GameObject("MenuCamera").AddComponent<MenuCamera>();
            menuCamera.characterPoint = Point(points, "CharacterPoint", new Vector3(0, 1.5f, -4));
            menuCamera.searchingPoint = Point(points, "SearchingPoint", new Vector3(0, 1.5f, -6));
            menuCamera.chestPoint = Point(points, "ChestPoint", new Vector3(3, 1, -3));
        }

        static void Game()
        {
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            new GameObject("World", typeof(Client.MonoBehaviours.World));
            // A 1000 by 1 by 1000 box lowered by half its height, so its top face lies at y 0.
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();
            ground.size = new Vector3(1000, 1, 1000);
            ground.transform.position = new Vector3(0, -0.5f, 0);
            // The player's point at the middle; a bot's out of its weapons' reach.
            var players = new GameObject("PlayerSpawnPoints");
            // Zone 1 is at the origin and zone 2 is 60 m away on both x and z, about 85 m apart.
            Point(players, "Point0", new Vector3(0, 1.5f, 0)).gameObject.AddComponent<Client.MonoBehaviours.SpawnPoint>().zoneId = 1;
            Point(players, "Point1", new Vector3(60, 1.5f, 60)).gameObject.AddComponent<Client.MonoBehaviours.SpawnPoint>().zoneId = 2;
            var vehicles = new GameObject("VehicleSpawnPoints");
            Point(vehicles, "Point0", new Vector3(0, 0, 10));
            var loot = new GameObject("LootSpawnPoints");
            // Loot beside each zone's point.
            for (int i = 0; i < 32; i++)
                Point(loot, "Point" + i, new Vector3(i % 4 * 5 - 7.5f + i / 16 * 60, 0, i / 4 % 4 * 5 - 20 + i / 16 * 60));
        }

        static Transform Point(GameObject parent, string name, Vector3 position)
        {
            var point = Child(parent, name).transform;
            // Because this is set after parenting, it is a world position, not an offset from the
            // parent.
            point.position = position;
            return point;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            // Passing false keeps the new child's default local transform, so it starts at its
            // parent's position.
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
