// The host's tutorial scene: the objects that the tutorial's code finds by name or type (scene files are not written).
// The road runs east: the start and the bush (x -36..-30), the barrels before the truck that blocks the road
// (x -20), the three bots (x -4..4), the railway (x 1), then the grenade room (x 10, z 27). Avatars' points are 1 m
// up, where an avatar's transform stands (the middle of its capsule).
using Client.MonoBehaviours;
using Client.MonoBehaviours.Tutorial;
using UnityEngine;

namespace Host
{
    public static class TutorialScene
    {
        public static void Build()
        {
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            new GameObject("World", typeof(World));
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();
            ground.size = new Vector3(200, 1, 200);
            ground.transform.position = new Vector3(0, -0.5f, 0);

            // The player, then the bots: the first one, the three on the road, the two drivers, the five of the grenade room.
            Points("PlayerSpawnPoints", new Vector3(-36, 1, -8), new Vector3(-24, 1, -3.1f),
                new Vector3(-2, 1, 2), new Vector3(4, 1, 8), new Vector3(4, 1, -4), new Vector3(30, 1, -20), new Vector3(34, 1, -20),
                new Vector3(20, 1, 40), new Vector3(22, 1, 40), new Vector3(24, 1, 40), new Vector3(26, 1, 40), new Vector3(28, 1, 40));
            Child(null, "TutorialPlayerTarget", new Vector3(-36, 1, -3.7f));
            Points("TutorialBotWaypoints", new Vector3(-30.2f, 1, -3.1f), new Vector3(-31, 1, -3.1f));
            Points("TutorialBotWaypoints3", new Vector3(-4, 1, 6), new Vector3(-5, 1, 6));
            Points("TutorialBotWaypoints4", new Vector3(-4, 1, -2), new Vector3(-5, 1, -2));
            for (int i = 5; i <= 9; i++)
                Points("TutorialBotWaypoints" + i, new Vector3(16 + (i - 5) * 0.5f, 1, 31), new Vector3(15, 1, 31));
            Points("VehicleSpawnPoints", new Vector3(30, 0, -30), new Vector3(36, 0, -30));
            Points("TutorialGrenadeSpawnPoints", new Vector3(10, 0.5f, 25.5f), new Vector3(11.4f, 0.5f, 25.5f));

            var collection = new GameObject("TutorialObjects").AddComponent<TutorialObjectCollection>();
            // Nothing is animated here: the train has gone by, its wagons past the crossing.
            var train = Child(collection.gameObject, "Train", new Vector3(1, 0, 40));
            collection.trainAnimator = train.AddComponent<Animator>();
            collection.trainWagons = new[] { Child(train, "Wagon1", new Vector3(1, 0, 40)), Child(train, "Wagon2", new Vector3(1, 0, 52)) };
            collection.trainChecker = Child(collection.gameObject, "Crossing", new Vector3(1, 0, 0)).AddComponent<WagonsChecker>();
            collection.railwayGateAnimators = new[] { Animator(collection.gameObject, "RailwayGate1", new Vector3(1, 0, -5)), Animator(collection.gameObject, "RailwayGate2", new Vector3(1, 0, 5)) };
            collection.busAnimator = Animator(collection.gameObject, "Bus", new Vector3(6, 0, 15));
            collection.busCollisionChecker = Child(collection.busAnimator.gameObject, "CollisionChecker", new Vector3(1, 0, 15)).AddComponent<WagonsChecker>();

            collection.externalCollision = Wall(collection.gameObject, "ExternalCollision", new Vector3(-40, 1, 0), new Vector3(1, 4, 40));
            collection.marker = Child(collection.gameObject, "BushMarker", new Vector3(-31, 0, -3.3f));
            collection.truckCollision = Wall(collection.gameObject, "Truck", new Vector3(-19, 1, 0), new Vector3(1, 4, 40));
            collection.barrelsExplosionAnimator = Animator(collection.gameObject, "Barrels", new Vector3(-20.5f, 0, -3));
            collection.barrelsCollision = Wall(collection.barrelsExplosionAnimator.gameObject, "Collision", new Vector3(-20.5f, 0.75f, -3), new Vector3(1, 1.5f, 2));
            collection.barrelsBulletReceiver = collection.barrelsCollision.AddComponent<BulletReceiver>();

            collection.grenadeRoomMarker = Child(collection.gameObject, "GrenadeRoomMarker", new Vector3(10.7f, 0, 26));
            collection.finishHelicopter = Child(collection.gameObject, "FinishHelicopter", new Vector3(10, 10, 30));
            collection.finishHelicopter.SetActive(false);
            collection.animatedVehicles = new Behaviour[] { Animator(collection.gameObject, "AnimatedCar1", new Vector3(14, 0, 36)), Animator(collection.gameObject, "AnimatedCar2", new Vector3(19, 0, 36)) };
            collection.vehicleDust = new[] { Child(collection.animatedVehicles[0].gameObject, "Dust", new Vector3(14, 0, 34)), Child(collection.animatedVehicles[1].gameObject, "Dust", new Vector3(19, 0, 34)) };
        }

        static void Points(string name, params Vector3[] positions)
        {
            var parent = new GameObject(name);
            for (int i = 0; i < positions.Length; i++)
                Child(parent, "Point" + i, positions[i]);
        }

        /// <summary>An animation that waits for the tutorial to start it.</summary>
        static Animator Animator(GameObject parent, string name, Vector3 position)
        {
            var animator = Child(parent, name, position).AddComponent<Animator>();
            animator.enabled = false;
            return animator;
        }

        /// <summary>A solid box that stops the avatars and the bullets.</summary>
        static GameObject Wall(GameObject parent, string name, Vector3 position, Vector3 size)
        {
            var wall = Child(parent, name, position);
            wall.AddComponent<BoxCollider>().size = size;
            return wall;
        }

        static GameObject Child(GameObject parent, string name, Vector3 position)
        {
            var child = new GameObject(name);
            if (parent != null)
                child.transform.SetParent(parent.transform, false);
            child.transform.position = position;
            return child;
        }
    }
}
