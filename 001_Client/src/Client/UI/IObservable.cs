/*
 * This generic observer registry is separate from System.IObservable; IUpdatable.SetUpdater
 * receives one that holds IUpdatable items.
 */
using UnityEngine;

namespace Client.UI
{
    interface IObservable<T>
    {
        void AddObserver(T observer);

        void RemoveObserver(T observer);
    }
}
