/*
 * Objects that another object updates through a registry they receive by SetUpdater.
 */
namespace Client.UI
{
    interface IUpdatable
    {
        void Update();
        void SetUpdater(IObservable<IUpdatable> updater);
    }
}
