/*
 * Castle DynamicProxy interceptor that rewrites property getter results for distance display. A
 * getter whose name ends in "Unit" returns unit text for the current DistanceUnit and the mode set
 * by RespectDistanceUnitAttribute on the matching property. Any other getter returns its sibling
 * "<Name>Km" property converted from kilometres and rounded, or null when that property is absent
 * or null. Non-getter calls pass through unchanged.
 */
using System;
using Castle.DynamicProxy;
using FiberizerWeb.Shared.MarkupExt;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerReport.Interception
{
    [AttributeUsage(AttributeTargets.Property)]
    public class RespectDistanceUnitAttribute : Attribute
    {
        public DistanceUnitSettings.DistanceUnitMode DistanceUnitMode { get; set; }
    }

    public class PropertyGetterInterceptor : IInterceptor
    {
        private readonly UnitOfDistance _distanceUnit;

        /// <summary>
        /// Read on every access, so switching IgnoreDistanceUnits takes effect immediately and
        /// forces kilometres.
        /// </summary>
        public UnitOfDistance DistanceUnit => IgnoreDistanceUnits ? UnitOfDistance.Kilometer : _distanceUnit;
        public bool IgnoreDistanceUnits { get; set; }

        public PropertyGetterInterceptor(UnitOfDistance distanceUnit)
        {
            _distanceUnit = distanceUnit;
        }

        public void Intercept(IInvocation invocation)
        {
            if (invocation.Method.Name.StartsWith("get_", StringComparison.InvariantCultureIgnoreCase))
            {
                var propertyName = invocation.Method.Name.Remove(0, "get_".Length);
                invocation.Proceed();
                // The target's own result from Proceed is replaced by the computed value.
                invocation.ReturnValue = GetReturnValue(invocation, propertyName);
                return;
            }
            invocation.Proceed();
        }

        private object GetReturnValue(IInvocation invocation, string propertyName)
        {
            var targetType = invocation.TargetType;
            if (propertyName.EndsWith("Unit"))
            {
                // Only the last "Unit" is removed, e.g. "LengthUnit" becomes "Length", whose
                // attribute supplies the mode.
                var unitMarkerPropertyName = propertyName.Remove(propertyName.LastIndexOf("Unit"), "Unit".Length);
                var unitMarkerMode = GetDistanceUnitMode(targetType, unitMarkerPropertyName);
                return DistanceUnitSettings.GetText(DistanceUnit, unitMarkerMode);
            }

            var kmPropName = propertyName + "Km";
            var kmValue = targetType.GetProperty(kmPropName)
                ?.GetValue(invocation.Proxy);
            if (kmValue == null)
                return null;

            var distanceUnitMode = GetDistanceUnitMode(targetType, propertyName);
            var kmCoeff = DistanceUnitSettings.GetFromKmCoeff(DistanceUnit, distanceUnitMode);
            var accuracy = DistanceUnitSettings.GetAccuracy(DistanceUnit, distanceUnitMode);
            // The Km value is unboxed with a direct cast, so it must hold a double.
            return Math.Round((double)kmValue * kmCoeff, accuracy);
        }

        private DistanceUnitSettings.DistanceUnitMode GetDistanceUnitMode(Type targeType, string propertyName)
        {
            if (IgnoreDistanceUnits)
            {
                return DistanceUnitSettings.DistanceUnitMode.TENTH;
            }
            // The named property must carry RespectDistanceUnitAttribute, because the first
            // attribute found is read without a check.
            return ((RespectDistanceUnitAttribute)targeType
                .GetProperty(propertyName)
                ?.GetCustomAttributes(typeof(RespectDistanceUnitAttribute), false)[0]).DistanceUnitMode;
        }
    }
}
