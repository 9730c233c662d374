/*
 * Converts a V2 scheme into a V1 scheme through a single mapper that is configured once, when the
 * class is first used. Convert hands the whole scheme to that mapper. The scheme mapping then maps
 * each element through the element maps, rebuilds the connection graph, and gathers the known
 * wavelengths from the mapped elements. After that it copies the optional measurement settings
 * onto every OTDR. Where V2 stores values per wavelength range and V1 keeps only one value, the
 * helpers reduce them to one value, or to null when the ranges disagree.
 */
using System;
using System.Linq;
using SchemeEditorShared.V1;
using SchemeEditorShared.V2;

namespace SchemeEditorShared.Conversion
{
	static class V2ToV1
	{
		/// <summary>
		/// Shared by every conversion, and filled with all of its maps by the static constructor
		/// before Convert can run.
		/// </summary>
		private static readonly SimpleMapper.Mapper Mapper;

		static V2ToV1()
		{
			Mapper = new SimpleMapper.Mapper();
			CreateMapping();
		}

		public static SchemeEditorShared.V1.Scheme Convert(SchemeEditorShared.V2.Scheme v2)
		{
			// A null scheme is rejected here, before it reaches the mapper.
			if(v2 == null)
			{
				throw new ArgumentNullException();
			}

			return Mapper.MapFrom<SchemeEditorShared.V2.Scheme, SchemeEditorShared.V1.Scheme>(v2);
		}

		private static void CreateMapping()
		{
			// The Fiber, Connector and Otdr maps are declared BasedOn this pair, so it is
			// registered before them and copies the Id for each of them.
			Mapper.CreateMap<SchemeEditorShared.V2.SchemeElement, SchemeEditorShared.V1.SchemeElement>((src, dest, ctx) =>
				{
					dest.Id = src.Id;
				}
			);

			CreateFiberMapping();
			CreateConnectorMapping();
			CreateOtdrMapping();
			CreateMeasurementParametersMapping();
			CreateSchemeMapping();
		}

		private static void CreateFiberMapping()
		{
			Mapper.BasedOn<SchemeEditorShared.V2.SchemeElement, SchemeEditorShared.V1.SchemeElement>()
				.CreateMap<SchemeEditorShared.V2.Fiber, SchemeEditorShared.V1.Fiber>((src, dest, ctx) =>
					{
						// V1 holds one attenuation per fiber as well as a per-wavelength list, so
						// the V2 ranges are reduced to a single value here.
						dest.Attenuation = GetDefaultAttenuation(src);
						dest.FiberWavelengths = ctx.Mapper.MapFrom<System.Collections.Generic.List<SchemeEditorShared.V1.FiberWavelength>>(src.Parameters);
						dest.Length = src.Length;
					}
				);

			// Each range becomes one V1 entry keyed by the lower bound of the range, so the upper
			// bound is dropped.
			Mapper.CreateMap<System.Collections.Generic.Dictionary<SchemeEditorShared.V2.WavelengthRange, SchemeEditorShared.V2.Fiber.WavelengthParameters>, System.Collections.Generic.List<SchemeEditorShared.V1.FiberWavelength>>((src, ctx) => 
				src.Select(keyValue => new SchemeEditorShared.V1.FiberWavelength
				                       	{
				                       		Attenuation = keyValue.Value.Attenuation,
											BackscatterCoefficient = keyValue.Value.BackscatterCoefficient,
											RefractionIndex = keyValue.Value.RefractiveIndex,
				                       		Wavelength = keyValue.Key.Min
				                       	})
					.ToList());
		}

		/// <summary>
		/// An entry under the infinite range wins outright. Otherwise the result is the value
		/// shared by all ranges: {1310: 0.35, 1550: 0.35} gives 0.35, while {1310: 0.35, 1550:
		/// 0.22} gives null. An empty dictionary also gives null.
		/// </summary>
		private static double? GetDefaultAttenuation(SchemeEditorShared.V2.Fiber fiber)
		{
			var infiniteRange = SchemeEditorShared.V2.WavelengthRange.NewInfinite();
			if(fiber.Parameters.ContainsKey(infiniteRange))
			{
				return fiber.Parameters[infiniteRange].Attenuation;
			}
			double? fixedAttenuation = null;
			foreach(var parameters in fiber.Parameters)
			{
				// A null value in the first entry leaves the slot unset, so the next entry
				// supplies it instead.
				if(!fixedAttenuation.HasValue)
				{
					fixedAttenuation = parameters.Value.Attenuation;
				} else if(fixedAttenuation.Value != parameters.Value.Attenuation)
				{
					return null;
				}
			}
			return fixedAttenuation;
		}

		private static void CreateConnectorMapping()
		{
			Mapper.BasedOn<SchemeEditorShared.V2.SchemeElement, SchemeEditorShared.V1.SchemeElement>()
				.CreateMap<SchemeEditorShared.V2.Connector, SchemeEditorShared.V1.Connector>((src, dest, ctx) =>
						 {
						 	// The excess loss becomes the V1 loss, and the return loss is turned
						 	// into a reflectance; both are reduced across ranges in the same way
						 	// as fiber attenuation.
						 	dest.LossInDb = GetDefaultExcessLoss(src);
						 	dest.Name = src.Name;
						 	dest.NumberOfPorts = src.NumberOfOutputPorts;
						 	// Port losses come only from a parameter set that covers every
						 	// wavelength, or from the only set there is; see GetDefaultParameters.
						 	dest.PortParameters = ctx.Mapper.MapFrom<SchemeEditorShared.V1.PortParametersCollection>(GetDefaultParameters(src));
						 	dest.Reflectance = ReturnLossToReflectance(GetDefaultReturnLoss(src));
						 }
				);

			// There is one port entry per coupling ratio, in the same order. The decibel value is
			// negated so the loss is stated as a positive number, and a missing ratio stays null.
			Mapper.CreateMap<SchemeEditorShared.V2.Connector.WavelengthParameters, SchemeEditorShared.V1.PortParametersCollection>((src, ctx) => new SchemeEditorShared.V1.PortParametersCollection
				{
					Items = src.CouplingRatios.Select((ratio, i) => new SchemeEditorShared.V1.PortParameter
					                                                {
																		LossInDb = ratio.HasValue ? (double?)-Physics.RatioToDecibels(ratio.Value) : null
					                                                }).ToList()
				});
		}

		private static double? GetDefaultReturnLoss(SchemeEditorShared.V2.Connector connector)
		{
			var infiniteRange = SchemeEditorShared.V2.WavelengthRange.NewInfinite();
			if (connector.Parameters.ContainsKey(infiniteRange))
			{
				return connector.Parameters[infiniteRange].ReturnLoss;
			}
			double? fixedReturnLoss = null;
			foreach (var parameters in connector.Parameters)
			{
				if (!fixedReturnLoss.HasValue)
				{
					fixedReturnLoss = parameters.Value.ReturnLoss;
				}
				else if (fixedReturnLoss.Value != parameters.Value.ReturnLoss)
				{
					return null;
				}
			}
			return fixedReturnLoss;
		}

		private static double? GetDefaultExcessLoss(SchemeEditorShared.V2.Connector connector)
		{
			var infiniteRange = SchemeEditorShared.V2.WavelengthRange.NewInfinite();
			if (connector.Parameters.ContainsKey(infiniteRange))
			{
				return connector.Parameters[infiniteRange].ExcessLoss;
			}
			double? fixedExcessLoss = null;
			foreach (var parameters in connector.Parameters)
			{
				if (!fixedExcessLoss.HasValue)
				{
					fixedExcessLoss = parameters.Value.ExcessLoss;
				}
				else if (fixedExcessLoss.Value != parameters.Value.ExcessLoss)
				{
					return null;
				}
			}
			return fixedExcessLoss;
		}

		/// <summary>
		/// Unlike the scalar helpers, this does not compare values across ranges. With two or more
		/// ranges and no infinite entry it gives null, even if the ranges are identical.
		/// </summary>
		private static SchemeEditorShared.V2.Connector.WavelengthParameters GetDefaultParameters(SchemeEditorShared.V2.Connector connector)
		{
			var infiniteRange = SchemeEditorShared.V2.WavelengthRange.NewInfinite();
			if (connector.Parameters.ContainsKey(infiniteRange))
			{
				return connector.Parameters[infiniteRange];
			}
			if (connector.Parameters.Count == 1)
			{
				return connector.Parameters.First().Value;
			}
			return null;
		}

		/// <summary>
		/// A return loss of 45 gives a reflectance of -45. An infinite return loss, meaning no
		/// reflection, maps to null just as a missing value does.
		/// </summary>
		private static double? ReturnLossToReflectance(double? returnLoss)
		{
			if (!returnLoss.HasValue || double.IsPositiveInfinity(returnLoss.Value))
			{
				return null;
			}
			return -returnLoss;
		}

		private static void CreateOtdrMapping()
		{
			Mapper.BasedOn<SchemeEditorShared.V2.SchemeElement, SchemeEditorShared.V1.SchemeElement>()
				.CreateMap<SchemeEditorShared.V2.Otdr, SchemeEditorShared.V1.Otdr>((src, dest, ctx) =>
				{
					// OTDR wavelengths are not carried over from V2, so every mapped OTDR starts
					// with an empty list.
					dest.OtdrWavelengths = new System.Collections.Generic.List<SchemeEditorShared.V1.OtdrWavelength>();
				}
			);
		}

		private static void CreateMeasurementParametersMapping()
		{
			// This map targets an existing Otdr and is applied by FillMeasurementParameters, not
			// through Convert. Missing V2 values fall back to 40 for distance range, 1 for pulse
			// width and 1.0 for sampling resolution, and to the shared default for averaging time.
			Mapper.CreateMap<SchemeEditorShared.V2.MeasurementParameters, SchemeEditorShared.V1.Otdr>((src, dest, ctx) =>
				{
					dest.ActiveWavelength = src.Wavelength;
					dest.AveragingTime = new SchemeEditorShared.V1.SerializableTimeSpan
						                     {
						                     	Value = src.AveragingTime ?? DefaultValues.MeasurementAveragingTime
						                     };
					dest.DistanceRange = src.DistanceRange ?? 40;
					dest.MeasurementParametersAreEnabled = true;
					dest.PulseWidth = src.PulseWidth ?? 1;
					dest.SamplingResolution = src.SamplingResolution ?? 1.0;
				}
			);
		}

		private static void CreateSchemeMapping()
		{
			Mapper.CreateMap<SchemeEditorShared.V2.Scheme, SchemeEditorShared.V1.Scheme>((src, dest, ctx) =>
				{
					// Elements are mapped first because FillKnownWavelengths and
					// FillMeasurementParameters below both read dest.Elements.
					dest.Elements = src.Elements.Select(e => ctx.Mapper.MapFrom<SchemeEditorShared.V1.SchemeElement>(e)).ToList();
					dest.GraphTopology = ctx.Mapper.MapFrom<SchemeEditorShared.V1.SerializableDictionary<int, System.Collections.Generic.List<SchemeEditorShared.V1.ElementOnPort>>>(src.Connections);
					dest.SchemeDescription = src.Description;
					dest.SchemeName = src.Name;
					FillKnownWavelengths(dest);
					// Without measurement parameters, the OTDRs keep only what the Otdr element
					// map set.
					if(src.MeasurementParameters != null)
					{
						FillMeasurementParameters(dest, src.MeasurementParameters);
					}
				}
			);

			// Connections are grouped by source element into an adjacency list. Output ports are
			// shifted up by one, so a connection on OutputPort 0 is stored as Port 1.
			Mapper.CreateMap<System.Collections.Generic.List<SchemeEditorShared.V2.SchemeConnection>, SchemeEditorShared.V1.SerializableDictionary<int, System.Collections.Generic.List<SchemeEditorShared.V1.ElementOnPort>>>((src, ctx) =>
				ToSerializable(
					src.GroupBy(c => c.FromElement).ToDictionary(gr => gr.Key, gr =>
						gr.Select(i => new SchemeEditorShared.V1.ElementOnPort
						               	{
						               		Id = i.ToElement,
						               		Port = i.OutputPort + 1
						               	}).ToList())
				)
			);
		}

		private static void FillMeasurementParameters(SchemeEditorShared.V1.Scheme scheme, SchemeEditorShared.V2.MeasurementParameters measurementParameters)
		{
			if(measurementParameters == null)
			{
				return;
			}
			// The same measurement parameters are written onto each OTDR in the scheme.
			var otdrs = scheme.Elements.OfType<SchemeEditorShared.V1.Otdr>();
			foreach(var otdr in otdrs)
			{
				Mapper.Map(measurementParameters, otdr);
			}
		}

		/// <summary>
		/// Builds the list of distinct wavelengths from the mapped elements, sorted ascending and
		/// all marked active. For example, fibers at 1550, 1310 and 1550 give [1310, 1550]. Because
		/// the Otdr map leaves OtdrWavelengths empty, converted schemes get their values from
		/// fibers.
		/// </summary>
		private static void FillKnownWavelengths(SchemeEditorShared.V1.Scheme scheme)
		{
			var usedWavelengths = new System.Collections.Generic.HashSet<double>();
			foreach(var element in scheme.Elements)
			{
				var fiber = element as SchemeEditorShared.V1.Fiber;
				if (fiber != null)
				{
					foreach (var wavelength in fiber.FiberWavelengths)
					{
						if (wavelength.Wavelength.HasValue)
						{
							usedWavelengths.Add(wavelength.Wavelength.Value);
						}
					}
				}

				var otdr = element as SchemeEditorShared.V1.Otdr;
				if (otdr != null)
				{
					foreach (var wavelength in otdr.OtdrWavelengths)
					{
						if (wavelength.Wavelength.HasValue)
						{
							usedWavelengths.Add(wavelength.Wavelength.Value);
						}
					}
				}
			}

			scheme.KnownWavelengths = usedWavelengths.OrderBy(i => i).Select(i => new SchemeEditorShared.V1.KnownWavelength
			                                                                      {
																					  IsActive = true,
			                                                                      	Wavelength = i
			                                                                      }).ToList();
		}

		private static SchemeEditorShared.V1.SerializableDictionary<int, System.Collections.Generic.List<SchemeEditorShared.V1.ElementOnPort>> ToSerializable(
			System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<SchemeEditorShared.V1.ElementOnPort>> dict)
		{
			var serializable = new SchemeEditorShared.V1.SerializableDictionary<int, System.Collections.Generic.List<SchemeEditorShared.V1.ElementOnPort>>();
			foreach(var keyValue in dict)
			{
				// The keys are unique because they come from ToDictionary, so the indexer only
				// adds entries here.
				serializable[keyValue.Key] = keyValue.Value;
			}
			return serializable;
		}
	}
}
