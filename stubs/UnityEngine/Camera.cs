// Stand-in for Unity's engine (Camera): a pixel-perfect camera whose screen origin is its own position; nothing is drawn.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + position;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position - transform.position;
        }
    }
}
