using System;
using FiberizerWeb.Abstract;

namespace FiberizerWeb.ScreenExtensions
{
    // While a connection editor changes its own targets, its rows must not react to the change (restored on dispose).
    public sealed class SuspendReactOnTargetChange : IDisposable
    {
        private readonly ICanReactOnTargetChange _target;
        private readonly bool _previous;

        private SuspendReactOnTargetChange(ICanReactOnTargetChange target)
        {
            _target = target;
            _previous = target.CanReactOnTargetChange;
            target.CanReactOnTargetChange = false;
        }

        public static IDisposable Set(ICanReactOnTargetChange target)
        {
            return new SuspendReactOnTargetChange(target);
        }

        public void Dispose()
        {
            _target.CanReactOnTargetChange = _previous;
        }
    }
}
