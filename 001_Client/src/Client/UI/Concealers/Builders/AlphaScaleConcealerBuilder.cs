/*
 * Each BuildConcealer call makes a new AlphaScaleConcealer from TargetObject and IsVisibleAtStart
 * as they are set at call time, and registers it with the single updater given to the constructor,
 * which all of the builder's concealers share.
 */
namespace Client.UI.Concealers.Builders
{
    /// <summary>
    /// Makes AlphaScaleConcealers that the given updater updates.
    /// </summary>
    class AlphaScaleConcealerBuilder : ConcealerBuilder
    {
        readonly IObservable<IUpdatable> updater;

        public AlphaScaleConcealerBuilder(IObservable<IUpdatable> updater)
        {
            this.updater = updater;
        }

        public override IObjectConcealer BuildConcealer()
        {
            var concealer = new AlphaScaleConcealer(TargetObject, IsVisibleAtStart);
            concealer.SetUpdater(updater);
            return concealer;
        }
    }
}
