// Stand-in for Unity's engine (UnityEngine.AI): an agent walks in a straight line to its destination; there is no navigation mesh.
namespace UnityEngine.AI
{
    /// <summary>Unity's NavMeshAgent is a Behaviour; the stand-in is a MonoBehaviour so that the frame loop moves it.</summary>
    public class NavMeshAgent : MonoBehaviour
    {
        Vector3 simulated;
        bool hasPath;

        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public bool isStopped { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public Vector3 velocity { get; private set; }
        public Vector3 pathEndPosition { get; private set; }

        public bool SetDestination(Vector3 target)
        {
            pathEndPosition = target;
            hasPath = true;
            return true;
        }

        void OnEnable()
        {
            simulated = transform.position;
            velocity = Vector3.zero;
        }

        void Update()
        {
            var from = updatePosition ? transform.position : simulated;
            if (isStopped || !hasPath || Time.deltaTime <= 0)
            {
                velocity = Vector3.zero;
                return;
            }
            float step = Mathf.MoveTowards(velocity.magnitude, speed, acceleration * Time.deltaTime) * Time.deltaTime;
            var way = pathEndPosition - from;
            simulated = way.magnitude <= step ? pathEndPosition : from + way.normalized * step;
            velocity = (simulated - from) / Time.deltaTime;
            if (updatePosition) transform.position = simulated;
            var flat = new Vector3(velocity.x, 0, velocity.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }
}
