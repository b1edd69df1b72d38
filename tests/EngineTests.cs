using UnityEngine;
using UnityEngine.AI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Tests
{
    /// <summary>The engine stand-in's physics, navigation, animator state and virtual input.</summary>
    public class EngineTests : EngineTest
    {
        static T Make<T>(string name, Vector3 position, string layer = "Default") where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.layer = LayerMask.NameToLayer(layer);
            return go.AddComponent<T>();
        }

        static BoxCollider Ground()
        {
            var ground = Make<BoxCollider>("Ground", new Vector3(0, -0.5f, 0));
            ground.size = new Vector3(100, 1, 100);
            return ground;
        }

        [Fact]
        public void RaysHitTheNearestColliderInTheirLayers()
        {
            var ground = Ground();
            var ball = Make<SphereCollider>("Ball", new Vector3(0, 0, 5), "Player");
            var capsule = Make<CapsuleCollider>("Capsule", new Vector3(0, 0.5f, 10));
            Make<SphereCollider>("Ghost", new Vector3(0, 0, 2), "Ignore Raycast");

            Assert.True(Physics.Raycast(new Ray(new Vector3(0, 0, 0), Vector3.forward), out var hit, 100));
            Assert.Equal(ball, hit.collider);
            Assert.Equal(4.5f, hit.distance, 2);
            Assert.True(hit.normal == Vector3.back);
            Assert.True(Physics.Raycast(Vector3.zero, Vector3.forward, out hit, 100, ~LayerMask.GetMask("Player", "Ignore Raycast")));
            Assert.Equal(capsule.transform, hit.transform);
            Assert.Equal(9.5f, hit.point.z, 2);
            Assert.False(Physics.Raycast(Vector3.zero, Vector3.forward, 4));
            Assert.True(Physics.Raycast(Vector3.zero, Vector3.forward, 4, ~0), "the Ignore Raycast layer is hit when asked for");

            Assert.True(Physics.Raycast(new Vector3(3, 10, 3), Vector3.down, out hit));
            Assert.Equal(ground, hit.collider);
            Assert.Equal(10f, hit.distance, 2);
            Assert.False(Physics.Raycast(new Vector3(3, -0.5f, 3), Vector3.down, 10, ~0), "a ray from inside a collider does not hit it");

            ball.isTrigger = true;
            Assert.True(Physics.Raycast(Vector3.zero, Vector3.forward, out hit));
            Assert.Equal(ball, hit.collider);
            Assert.True(Physics.Raycast(Vector3.zero, Vector3.forward, out hit, 100, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore));
            Assert.Equal(capsule, hit.collider);

            Assert.True(Physics.SphereCast(new Vector3(0.8f, 0.6f, 0), 0.5f, Vector3.forward, out hit, 100, LayerMask.GetMask("Default")));
            Assert.Equal(capsule, hit.collider);
            Assert.Equal(9.4f, hit.distance, 2);
            Assert.True(Physics.Linecast(new Vector3(0, 1, 0), new Vector3(0, 1, 20), out hit, LayerMask.GetMask("Default")));
            Assert.Equal(9.5f, hit.distance, 2);
            Assert.Equal(new Collider[] { ball }, Physics.OverlapSphere(new Vector3(0, 0, 6), 0.6f, LayerMask.GetMask("Player")));
            Assert.True(Physics.CheckBox(new Vector3(0, 1, 11), Vector3.one, Quaternion.Euler(0, 45, 0), LayerMask.GetMask("Default")));
            Assert.False(Physics.CheckBox(new Vector3(0, 2, 20), Vector3.one, Quaternion.identity, LayerMask.GetMask("Default")));
        }

        [Fact]
        public void CharacterControllersFallWalkAndStopAtWalls()
        {
            Ground();
            var wall = Make<BoxCollider>("Wall", new Vector3(0, 1, 3));
            var player = Make<CharacterController>("Player", new Vector3(0, 3, 0));
            player.center = new Vector3(0, 1, 0);
            var other = Make<CharacterController>("Other", new Vector3(0, 0.5f, 1.5f));
            other.center = new Vector3(0, 1, 0);
            Physics.IgnoreCollision(player, other);

            for (int i = 0; i < 100; i++) player.SimpleMove(Vector3.zero);
            Assert.True(player.isGrounded);
            Assert.Equal(0f, player.transform.position.y, 1);

            for (int i = 0; i < 100; i++) player.SimpleMove(new Vector3(0, 0, 2));
            Assert.True(player.isGrounded);
            Assert.Equal(2f, player.transform.position.z, 1);

            Physics.IgnoreCollision(player, other, false);
            player.Move(new Vector3(0, 0, -5));
            Assert.Equal(2f, player.transform.position.z, 1);
        }

        [Fact]
        public void AgentsWalkStraightToTheirDestination()
        {
            var agent = Make<NavMeshAgent>("Agent", Vector3.zero);
            agent.speed = 2;
            agent.SetDestination(new Vector3(3, 0, 4));
            EngineLoop.Run(1);
            Assert.Equal(2f, agent.velocity.magnitude, 1);
            Assert.True(agent.transform.forward == new Vector3(0.6f, 0, 0.8f));
            EngineLoop.Run(5);
            Assert.True(agent.transform.position == agent.pathEndPosition);
            Assert.True(agent.velocity == Vector3.zero);
        }

        [Fact]
        public void AnimatorsHoldTheirParametersAndStateTime()
        {
            var animator = Make<Animator>("Animator", Vector3.zero);
            animator.enabled = false;
            animator.SetBool("End", value: true);
            animator.SetFloat("Speed", 2);
            EngineLoop.Run(1);
            Assert.True(animator.GetBool("End"));
            Assert.Equal(2f, animator.GetFloat("Speed"));
            animator.enabled = true;
            animator.speed = 2;
            EngineLoop.Run(1);
            Assert.Equal(2f, animator.GetCurrentAnimatorStateInfo(0).normalizedTime, 2);
        }

        [Fact]
        public void VirtualButtonsAreDownInTheFrameAfterThePress()
        {
            var handler = new GameObject("Roll").AddComponent<ButtonHandler>();
            handler.Name = "Roll";
            handler.SetDownState();
            Assert.False(CrossPlatformInputManager.GetButtonDown("Roll"));
            EngineLoop.Step();
            Assert.True(CrossPlatformInputManager.GetButtonDown("Roll") && CrossPlatformInputManager.GetButton("Roll"));
            handler.SetUpState();
            EngineLoop.Step();
            Assert.False(CrossPlatformInputManager.GetButtonDown("Roll") || CrossPlatformInputManager.GetButton("Roll"));
        }
    }
}
