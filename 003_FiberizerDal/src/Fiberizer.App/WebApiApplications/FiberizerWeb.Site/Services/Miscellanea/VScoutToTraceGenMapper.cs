/*
 * Builds a TraceGen OTDR network from a link map as one straight chain. When
 * InnerFiberLengthMeters is above 1e-5, a default fiber and a default connector coupler are
 * inserted after the OTDR. Their parameters are read from the standard fiber and connector tables
 * through OxDataContext, taken from JSON arrays, and chosen by the range midpoint closest to
 * Wavelength. Each link-map node after the first adds a fiber section and a coupler, using the
 * node event whose wavelength is nearest Wavelength. Its merged events add further pairs in order
 * of position. NetworkBuilder.ConnectSequentially joins every list in the order given.
 */
namespace FiberizerWeb.Site.Services.Miscellanea
{
	using System;
	using System.Globalization;
	using System.Linq;

	using FiberizerApi.Shared.Models.LinkMap;

	using FiberizerShared.Utils;

	using FiberizerWeb.Site.DataAccessLayer.Context;

	using Newtonsoft.Json;

	using TraceGen;
	using TraceGen.Utils;

	public class VScoutToTraceGenMapper
	{
		/// <summary>
		/// Section lengths whose magnitude is below this are treated as zero so that the
		/// attenuation never divides by them.
		/// </summary>
		private const double Tolerance = 1e-8;

		public OxDataContext OxDataContext { get; set; }

		public double Wavelength { get; set; }

		public double InnerFiberLengthMeters { get; set; }

		public string OpticalConnectorType { get; set; }

		/// <summary>
		/// Range, fiber and connector shapes used to deserialize the JSON held in the standard
		/// tables' Parameters column.
		/// </summary>
		public class WavelengthRange
		{
			public double Min { get; set; }

			public double Max { get; set; }
		}

		public class FiberParameters : IWavelengthParameters
		{
			public WavelengthRange WavelengthRange { get; set; }

			public double Attenuation { get; set; }

			public double BackscatterCoefficient { get; set; }

			public double RefractiveIndex { get; set; }
		}

		public class ConnectorParameters : IWavelengthParameters
		{
			public WavelengthRange WavelengthRange { get; set; }

			public double ExcessLoss { get; set; }

			public double ReturnLoss { get; set; }
		}

		public Otdr Map(ApiLinkMap linkMap)
		{
			var otdr = new Otdr();
			// At or below 1e-5 m the inner fiber counts as absent, so no default fiber or
			// connector is added and the database is not queried.
			if (this.InnerFiberLengthMeters <= 1e-5)
			{
				var component = BuildComponent(linkMap);

				NetworkBuilder.ConnectSequentially(new IComponent[] { otdr, component });
			}
			else
			{
				var fiber = CreateDefaultFiber();
				var coupler = CreateDefaultCoupler();
				var component = BuildComponent(linkMap);

				NetworkBuilder.ConnectSequentially(new IComponent[] { otdr, fiber, coupler, component });
			}

			return otdr;
		}

		private IComponent BuildComponent(ApiLinkMap linkMap)
		{
			var riBc = this.GetRiBc(linkMap);
			var nodes = linkMap.Nodes;
			var components = new System.Collections.Generic.List<IComponent>(nodes.Count*2);

			// Node 0 is skipped because each later node contributes the section leading up to it.
			// Three nodes give fiber, coupler, fiber, coupler plus any merged pairs.
			for (int i = 1; i < nodes.Count; ++i)
			{
				var node = nodes[i];
				var fwdEvent = this.GetEvent(node);
				components.Add(CreateFiber(fwdEvent, riBc));
				components.Add(CreateCoupler(node.Type, fwdEvent));

				// Merged events are sorted by Position and each adds a fiber and a coupler; the
				// empty node type gives them one output port.
				if (fwdEvent.Merged != null)
				{
					var sortedMergedEvents = fwdEvent.Merged.OrderBy(me => me.Position);
					foreach (var mergedEvent in sortedMergedEvents)
					{
						components.Add(CreateFiber(mergedEvent, riBc));
						components.Add(CreateCoupler(string.Empty, mergedEvent));
					}
				}
			}

			NetworkBuilder.ConnectSequentially(components);

			// With fewer than two nodes the list stays empty, and indexing it throws.
			return components[0];
		}

		private static Fiber CreateFiber(IApiLinkMapEvent fwdEvent, ApiLinkMapParameters riBc)
		{
			// SectionLoss over SectionLength gives dB/km, then *0.001 gives dB/m: 2 dB over 5 km
			// gives 0.4 dB/km, or 0.0004 dB/m. SectionLoss.Value throws if it is null on a
			// non-zero section.
			double attenuationCoeff = Math.Abs(fwdEvent.SectionLength) < Tolerance ? 0 : fwdEvent.SectionLoss.Value / fwdEvent.SectionLength * 0.001; //dB/m

			return new Fiber
			{
				Length = fwdEvent.SectionLength * 1000, //m
				RefractiveIndex = riBc.RefractiveIndex,
				AttenuationCoefficient = attenuationCoeff,
				BackscatterCoefficient = riBc.BackscatteringCoeff
			};
		}

		private static Coupler CreateCoupler(string nodeType, IApiLinkMapEvent fwdEvent)
		{
			// Splitter node types get two output ports, but only port 1 receives a transfer ratio
			// here.
			int outputPortCount = nodeType.IsOneOf("OfficeSplitter", "SubscriberSplitter") ? 2 : 1;
			// Reflectance is negated into a return loss. Events marked without reflectance use an
			// infinite return loss.
			double returnLoss = fwdEvent.ReflectanceType != ApiLinkMapReflectanceType.NoReflectance ? -fwdEvent.Reflectance : double.PositiveInfinity;
			// A missing Loss counts as 0 dB.
			double transmittedPower = Physics.DecibelsToRatio(-fwdEvent.Loss.GetValueOrDefault());

			var coupler = new Coupler(outputPortCount + 1);
			coupler.TransferRatios[0, 0] = Physics.DecibelsToRatio(-returnLoss);
			coupler.TransferRatios[0, 1] =
			coupler.TransferRatios[1, 0] = transmittedPower;

			return coupler;
		}

		private Fiber CreateDefaultFiber()
		{
			var db = this.OxDataContext;
			var fiberEntity = db.StandardFibers.Find("Corning® SMF-28e+");
			// The entity's Parameters column holds a JSON array of wavelength-ranged fiber
			// parameters; a missing row makes fiberEntity null.
			var capableParameters = JsonConvert.DeserializeObject<FiberParameters[]>(fiberEntity.Parameters);
			var param = this.FindBestParameters(capableParameters);
			double attenuationCoeff = param.Attenuation * 0.001;

			return new Fiber
			{
				Length = InnerFiberLengthMeters,
				RefractiveIndex = param.RefractiveIndex,
				AttenuationCoefficient = attenuationCoeff,
				BackscatterCoefficient = param.BackscatterCoefficient
			};
		}

		private Coupler CreateDefaultCoupler()
		{
			var db = this.OxDataContext;
			// The last three characters of the connector type, lowercased, choose the entry: "apc"
			// selects APC SM, anything else UPC SM. A type shorter than three characters makes
			// Substring throw.
			var connectorStyle = OpticalConnectorType.Substring(OpticalConnectorType.Length - 3, 3).ToLower(CultureInfo.InvariantCulture);
			var connectorEntity = db.StandardConnectors.Find(connectorStyle == "apc" ? "APC SM" : "UPC SM");
			var capableParameters = JsonConvert.DeserializeObject<ConnectorParameters[]>(connectorEntity.Parameters);
			var param = this.FindBestParameters(capableParameters);
			double transmittedPower = Physics.DecibelsToRatio(-param.ExcessLoss);

			var coupler = new Coupler(2);
			coupler.TransferRatios[0, 0] = Physics.DecibelsToRatio(-param.ReturnLoss);
			coupler.TransferRatios[0, 1] =
			coupler.TransferRatios[1, 0] = transmittedPower;

			return coupler;
		}

		private ApiLinkMapParameters GetRiBc(ApiLinkMap linkMap)
		{
			// Keeps the entry nearest to Wavelength; since the test is strict, ties keep the
			// earlier entry. An empty Parameters list throws at index 0.
			var riBc = linkMap.Parameters[0];
			double misWlen = Math.Abs(riBc.Wavelength - Wavelength);
			for (int i = 1; i < linkMap.Parameters.Count; ++i)
			{
				var current = linkMap.Parameters[i];
				double curWlenDif = Math.Abs(current.Wavelength - Wavelength);
				if (curWlenDif < misWlen)
				{
					misWlen = curWlenDif;
					riBc = current;
				}
			}

			return riBc;
		}

		private ApiLinkMapEvent GetEvent(ApiLinkMapNode node)
		{
			var fwdEvent = node.Events[0];
			// An event's Wavelength is used when set, otherwise its PreciseWavelength; ties keep
			// the earlier event.
			double misWlen = Math.Abs((fwdEvent.Wavelength ?? fwdEvent.PreciseWavelength) - Wavelength);
			for (int j = 1; j < node.Events.Count; ++j)
			{
				var current = node.Events[j];
				double curWlenDif = Math.Abs((current.Wavelength ?? current.PreciseWavelength) - Wavelength);
				if (curWlenDif < misWlen)
				{
					misWlen = curWlenDif;
					fwdEvent = current;
				}
			}

			return fwdEvent;
		}

		private T FindBestParameters<T>(T[] parameters)
			where T : IWavelengthParameters
		{
			if (parameters == null || parameters.Length == 0)
				throw new ArgumentException($"No parameters for {Wavelength} wavelength");

			var param = parameters[0];
			// Ranges are compared by midpoint: for 1260–1360 (mid 1310) and 1500–1600 (mid 1550)
			// at Wavelength 1490, the differences are 180 and 60, so the second range wins.
			double misWlen = Math.Abs(
				(param.WavelengthRange.Min + param.WavelengthRange.Max) * 0.5 - Wavelength);
			for (int i = 1; i < parameters.Length; ++i)
			{
				var current = parameters[i];
				double curWlenDif = Math.Abs((current.WavelengthRange.Min + current.WavelengthRange.Max) * 0.5 - Wavelength);
				if (curWlenDif < misWlen)
				{
					misWlen = curWlenDif;
					param = current;
				}
			}

			return param;
		}

		/// <summary>
		/// Lets FindBestParameters read the range of both fiber and connector parameter types.
		/// </summary>
		public interface IWavelengthParameters
		{
			WavelengthRange WavelengthRange { get; set; }
		}

	}
}
