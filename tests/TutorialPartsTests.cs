/*
 * Checks that a WagonsChecker sees a wagon from the TutorialObjects collection only while the
 * wagon is active and near the checker.
 */
using Client.MonoBehaviours.Tutorial;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TutorialPartsTests : EngineTest
    {
        [Fact]
        public void ACheckerFindsTheTrainsActiveWagonsInItsBox()
        {
            var collection = new GameObject("TutorialObjects").AddComponent<TutorialObjectCollection>();
            var wagon = new GameObject("Wagon");
            collection.trainWagons = new[] { wagon };
            var checker = new GameObject("Crossing").AddComponent<WagonsChecker>();
            checker.transform.position = new Vector3(1, 0, 0);
            // The wagon sits 1 along x and 2 along z from the checker, close enough to count;
            // later it is moved 40 along z, which is too far.
            wagon.transform.position = new Vector3(2, 0, 2);
            EngineLoop.Step();
            Assert.False(checker.WagonsNotFound);

            wagon.SetActive(false);
            EngineLoop.Step();
            Assert.True(checker.WagonsNotFound);
            wagon.SetActive(true);
            wagon.transform.position = new Vector3(1, 0, 40);
            EngineLoop.Step();
            Assert.True(checker.WagonsNotFound);
        }
    }
}
