/*
 * Rebuilds the scheme editor's standard fibre list from the prototype fibre types of the
 * infrastructure found through IoC. Each call replaces the whole list with new Fiber objects.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.FiberizerWebDataOperationsService;
using SchemeEditor.Infrastucture;
using SchemeEditorShared.V2;
using Fiber = SchemeEditorShared.V2.Fiber;

namespace FiberizerWeb.Utils
{
    public static class StandardFibersHelper
    {
        // The scheme editor's standard fibres: the project's fibre types (proto fibres) with their parameters by wavelength.
        public static void UpdateStandardFiberTypesFromProtoFibers()
        {
            var fiberTypes = IoC.Get<InfrastructureProvider>().Infrastructure?.Prototypes.FiberTypes.Values;
            // With no infrastructure loaded nothing changes, and the previous list stays.
            if (fiberTypes == null)
                return;
            // Each fibre parameter becomes an entry keyed by an exact-wavelength range. A type
            // with null Parameters gets an empty parameter set instead of failing.
            SchemeViewModelProvider.StandardFibers = fiberTypes
                .Select(type => new Fiber { SelectedType = type.Name }
                    .AddParameters((type.Parameters ?? new List<ApiFiberParam>())
                        .ToDictionary(p => WavelengthRange.NewExact(p.Wavelength),
                            p => new Fiber.WavelengthParameters { Attenuation = p.Attenuation, BackscatterCoefficient = p.BackscatterCoeff, RefractiveIndex = p.RefractiveIndex })))
                .ToList();
        }
    }
}
