using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The weapon's recoil: each shot adds to it, up to the weapon's max error, and it returns to 0 over time.
    /// </summary>
    internal class RecoilController
    {
        float returnSpeed;
        float maxError;

        public float Recoil { get; private set; }

        public void Reset()
        {
            Recoil = 0f;
        }

        public void SetRecoilParams(float returnSpeed, float maxError)
        {
            this.returnSpeed = returnSpeed;
            this.maxError = maxError;
        }

        public void AddRecoil(float recoil)
        {
            Recoil = Mathf.Min(Recoil + recoil, maxError);
        }

        public void Update()
        {
            Recoil = Mathf.Max(Recoil - returnSpeed * Time.deltaTime, 0f);
        }
    }
}
