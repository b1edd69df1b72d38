/*
 * Shakes whatever object carries it. The static Shake sets a duration and strength shared by every
 * instance. While time is left, each Update moves the object by a random x and y offset, up to
 * that strength, around the position saved when the shake began.
 */
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Camera shake: moves its object by random offsets up to power while the shake lasts.
    /// </summary>
    public class CameraShake : MonoBehaviour
    {
        static float timeLeft;
        static float power;

        Vector3 origin;
        bool shaking;

        public static void Shake(float time, float power)
        {
            timeLeft = time;
            CameraShake.power = power;
        }

        void Update()
        {
            // When time runs out, the saved position is restored once, so the object ends where it
            // started.
            if (timeLeft <= 0)
            {
                if (shaking)
                    transform.localPosition = origin;
                shaking = false;
                return;
            }
            // The origin is captured only when a shake starts, so a Shake call during a shake
            // keeps the same origin and only extends the shake or changes its strength.
            if (!shaking)
                origin = transform.localPosition;
            shaking = true;
            timeLeft -= Time.deltaTime;
            transform.localPosition = origin + new Vector3(Random.Range(-power, power), Random.Range(-power, power), 0);
        }
    }
}
