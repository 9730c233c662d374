/*
 * Turns an editor scheme into a linked TraceGen component network rooted at the OTDR. Map first
 * passes the scheme through OtdrExpander, together with the inner fiber length and the connector
 * type. It then indexes the resulting elements and connections in fields and reads the traversal
 * direction from the single OTDR element. Next it walks outward from the OTDR by recursion.
 * BuildComponent selects the builder for each element's runtime type, and each builder creates its
 * component, finds the next element through the connections and links that element's first port to
 * its own output. The fields are overwritten on every Map call and must be set before any
 * BuildComponent call.
 */
namespace FiberizerWeb.Site.Services.Miscellanea
{
	using System.Collections.Generic;
	using System.Linq;

	using global::FiberizerWeb.Site.DataAccessLayer.Context;

	using SchemeEditorShared.V2;
	using SchemeEditorShared.V2.Util;

	using TraceGen;
	using TraceGen.Utils;

	public class SchemeToTraceGenMapper
	{
		/// <summary>
		/// Elements of the expanded scheme keyed by Id; duplicate ids make ToDictionary throw in
		/// Map.
		/// </summary>
		private Dictionary<int, SchemeElement> _elements;

		private List<SchemeConnection> _connections;

		public OxDataContext OxDataContext { get; set; }

		public double Wavelength { get; set; }

		public double InnerFiberLengthMeters { get; set; }

		public string OpticalConnectorType { get; set; }

		/// <summary>
		/// When set, connections are followed backwards: the next element is the FromElement of a
		/// connection whose ToElement is the current element.
		/// </summary>
		private bool _isInverted;

		public TraceGen.Otdr Map(Scheme scheme)
		{
			var transformer = new OtdrExpander(this.OxDataContext, OpticalConnectorType)
			{
				Scheme = scheme,
				OtdrInnerFiberLengthMeters = InnerFiberLengthMeters
			};

			var expandedScheme = transformer.GetResultingScheme();

			_elements = expandedScheme.Elements.ToDictionary(e => e.Id);
			_connections = expandedScheme.Connections;

			// Single throws unless the expanded scheme holds exactly one OTDR element.
			var otdrEl = _elements.Values.OfType<SchemeEditorShared.V2.Otdr>().Single();
			var id = otdrEl.Id;
			_isInverted = otdrEl.IsInvertedDirection;

			return (TraceGen.Otdr)this.BuildComponent(id);
		}

		private IComponent BuildComponent(int id, int? prevId = null)
		{
			var el = _elements[id];
			// The dynamic argument makes overload resolution happen at runtime on the element's
			// actual type; a type with no specific overload falls through to the SchemeElement
			// overload, which throws. prevId tells the next builder which element it was reached
			// from.
			return BuildComponentImpl((dynamic)el, prevId);
		}

		private IComponent BuildComponentImpl(SchemeElement el, int? prevId)
		{
			throw new System.ArgumentException("Unknown scheme element type: " + el?.GetType().Name);
		}

		private IComponent BuildComponentImpl(SchemeEditorShared.V2.Otdr otdr, int? prevId)
		{
			// Only the first matching connection is followed; with none, nextId is null and the
			// OTDR port stays unconnected.
			int? nextId = _isInverted
				? this._connections.FirstOrDefault(c => c.ToElement == otdr.Id)?.FromElement
				: this._connections.FirstOrDefault(c => c.FromElement == otdr.Id)?.ToElement;

			var res = new TraceGen.Otdr();
			if (nextId != null)
				res.Port.ConnectedTo = BuildComponent(nextId.Value, otdr.Id).Ports[0];

			return res;
		}

		private IComponent BuildComponentImpl(SchemeEditorShared.V2.Fiber fiber, int? prevId)
		{
			var param = WavelengthRangeSelector.FindBestParameters(fiber.Parameters, Wavelength);
			if (param == null)
				throw new System.ArgumentException("Scheme fiber does not define parameters for the provided wavelength");

			// Attenuation is per kilometre, like fiber.Length, so 0.35 dB/km becomes 0.00035 dB/m
			// to match the metre length below.
			double attenuationCoeff = param.Attenuation * 0.001; //dB/m

			int? nextId = _isInverted
				? this._connections.FirstOrDefault(c => c.ToElement == fiber.Id)?.FromElement
				: this._connections.FirstOrDefault(c => c.FromElement == fiber.Id)?.ToElement;

			var res = new TraceGen.Fiber
			{
				Length = fiber.Length * 1000,  //m
				RefractiveIndex = param.RefractiveIndex,
				AttenuationCoefficient = attenuationCoeff,
				BackscatterCoefficient = param.BackscatterCoefficient
			};
			if (nextId != null)
				res.End1.ConnectedTo = BuildComponent(nextId.Value, fiber.Id).Ports[0];

			return res;
		}

		private IComponent BuildComponentImpl(SchemeEditorShared.V2.Connector connector, int? prevId)
		{
			var param = WavelengthRangeSelector.FindBestParameters(connector.Parameters, Wavelength);
			if (param == null)
				throw new System.ArgumentException("Scheme connector does not define parameters for the provided wavelength");

			// Port 0 is the input and ports 1..outPortCount are outputs; in inverted mode only one
			// output port is built, because the walk leaves through the connector's input side.
			int outPortCount = _isInverted ? 1 : connector.NumberOfOutputPorts;

			var coupler = new Coupler(outPortCount + 1);

			coupler.TransferRatios[0, 0] = Physics.DecibelsToRatio(-param.ReturnLoss);

			var outConnections = _isInverted
				? this._connections.Where(c => c.ToElement == connector.Id).ToArray()
				: this._connections.Where(c => c.FromElement == connector.Id).ToArray();

			for (int i = 0; i < outPortCount; ++i)
			{
				int ins;

				if (_isInverted)
				{
					// In inverted mode the coupling ratio belongs to the output port that the walk
					// entered through, taken from the connection between this connector and
					// prevId; Single throws unless exactly one such connection exists.
					ins = this._connections
						.Single(c => c.FromElement == connector.Id && c.ToElement == prevId.Value)
						.OutputPort.Value;
				}
				else
					ins = i;

				// Transfer between the input and output i is symmetric: excess loss times the
				// coupling ratio of port ins.
				coupler.TransferRatios[0, i + 1] = coupler.TransferRatios[i + 1, 0] =
					Physics.DecibelsToRatio(-param.ExcessLoss) * param.GetCouplingRatio(ins);
				coupler.TransferRatios[i + 1, i + 1] = Physics.DecibelsToRatio(-param.ReturnLoss);

				// Forward mode follows the connection leaving output port i. Inverted mode follows
				// the one connection entering this connector, and SingleOrDefault throws if there
				// are several.
				var nextId = _isInverted
					? outConnections.SingleOrDefault()?.FromElement
					: outConnections.FirstOrDefault(c => c.OutputPort == i)?.ToElement;


				if (nextId != null)
					coupler.Ports[i + 1].ConnectedTo = BuildComponent(nextId.Value, connector.Id).Ports[0];
			}

			return coupler;
		}
	}
}
