// The data contracts of the FiberizerWebDataOperationsService WCF client (Reference.cs): the network inventory (locations,
// cables, routes), the prototypes (proto cables and modules, fibre and ODF types), instruments and saved filters; with
// the client's helpers that resolve prototypes into cable, module and fibre layouts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FiberizerApi.Shared.Models;
using InventoryProj.Common.PCL.Models.Portable;
using InventoryProj.Common.PCL.Models.Types;
using Newtonsoft.Json;
using Closure = InventoryProj.Common.PCL.Models.v2.Closure;
using Odf = InventoryProj.Common.PCL.Models.v2.Odf;

namespace FiberizerWeb.FiberizerWebDataOperationsService
{
    /// <summary>
    /// The whole network and the prototypes it uses, sent in one message.
    /// </summary>
    [DataContract]
    public class Infrastructure
    {
        [DataMember]
        public Graph Graph { get; set; }

        [DataMember]
        public Prototypes Prototypes { get; set; }
    }

    // The network: locations, the cables between them and the routes.
    [DataContract]
    public class Graph
    {
        /// <summary>
        /// The initializers run only when code constructs a Graph; the data contract serializer
        /// does not run constructors, so a member missing from a message stays null after
        /// deserialization.
        /// </summary>
        [DataMember]
        public Dictionary<Guid, Location> Locations { get; set; } = new Dictionary<Guid, Location>();

        [DataMember]
        public Dictionary<Guid, Cable> Cables { get; set; } = new Dictionary<Guid, Cable>();

        [DataMember]
        public List<NetRoute> NetRoutes { get; set; } = new List<NetRoute>();

        /// <summary>
        /// Gives the location a new random id and registers it under that id, so it appears in
        /// Locations at once.
        /// </summary>
        public Location CreateLocation()
        {
            var location = new Location { Id = Guid.NewGuid() };
            Locations[location.Id] = location;
            return location;
        }

        /// <summary>
        /// The cable copies the module layout of cableType, so a type whose Initialize has not run
        /// has an empty module list and gives the cable no modules.
        /// </summary>
        public Cable CreateCable(CableType cableType)
        {
            var cable = new Cable { Id = Guid.NewGuid() };
            cable.Initialize(cableType);
            Cables[cable.Id] = cable;
            return cable;
        }
    }

    [DataContract]
    public class Location
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string StreetAddress { get; set; }

        [DataMember]
        public PortablePoint? GeoPoint { get; set; }

        // Its name, or its address when it has none.
        public string DisplayName => !string.IsNullOrEmpty(Name) ? Name : string.Join(", ", new[] { City, StreetAddress }.Where(x => !string.IsNullOrEmpty(x)));

        // The cables that end here.
        [DataMember]
        public List<Guid> Cables { get; set; } = new List<Guid>();

        /// <summary>
        /// Not a data member itself; it travels through ClosuresJson under the name Closures.
        /// Deserialization runs no initializers, so after deserialization it is set only by that
        /// setter, or it stays null.
        /// </summary>
        public Dictionary<int, Closure> Closures { get; set; } = new Dictionary<int, Closure>();

        public Dictionary<int, Odf> Odfs { get; set; } = new Dictionary<int, Odf>();

        // Closures and ODFs go as JSON: the data contract serializer leaves out their cables and connections (private setters).
        [DataMember(Name = "Closures")]
        private string ClosuresJson { get => JsonConvert.SerializeObject(Closures); set => Closures = JsonConvert.DeserializeObject<Dictionary<int, Closure>>(value); }

        /// <summary>
        /// The serializer calls the getter when writing, so the JSON is made fresh from Odfs each
        /// time; it calls the setter when reading, which replaces the whole dictionary.
        /// </summary>
        [DataMember(Name = "Odfs")]
        private string OdfsJson { get => JsonConvert.SerializeObject(Odfs); set => Odfs = JsonConvert.DeserializeObject<Dictionary<int, Odf>>(value); }
    }

    // A cable of the network, of a proto cable's type, with its own module and fibre layout.
    [DataContract]
    public class Cable
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid ProtoCableId { get; set; }

        [DataMember]
        public List<Module> Modules { get; set; } = new List<Module>();

        public Guid CableTypeId => ProtoCableId;

        /// <summary>
        /// Set only by Initialize and not a data member, so a deserialized cable has ProtoCableId
        /// but no CableType until Initialize is called.
        /// </summary>
        public CableType CableType { get; private set; }

        public void Initialize(CableType cableType)
        {
            CableType = cableType;
            ProtoCableId = cableType.Id;
            // Deep copies of the type's modules and their fibres, so editing this cable's layout
            // leaves the type untouched; ModuleType and ProtoFiber stay shared references. Any
            // existing modules are replaced.
            Modules = cableType.Modules.Select(Module.Copy).ToList();
        }
    }

    // A proto cable (IsCable: its children are proto module ids) or a proto module (its children are fibre type ids,
    // with a colour each).
    [DataContract]
    public class ProtoCable
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IsCable { get; set; }

        [DataMember]
        public string Make { get; set; }

        [DataMember]
        public string AdditionalInformation { get; set; }

        [DataMember]
        public PortableColor? Color { get; set; }

        /// <summary>
        /// Children and ChildColors are parallel lists: the colour at position i belongs to the
        /// child at position i, and both Child overloads append to the two lists together to keep
        /// them aligned.
        /// </summary>
        [DataMember]
        public List<Guid> Children { get; set; } = new List<Guid>();

        [DataMember]
        public List<PortableColor?> ChildColors { get; set; } = new List<PortableColor?>();

        /// <summary>
        /// Appends a proto module with its own colour, which may be null, and returns this so calls
        /// can be chained.
        /// </summary>
        public ProtoCable Child(ProtoCable protoModule)
        {
            Children.Add(protoModule.Id);
            ChildColors.Add(protoModule.Color);
            return this;
        }

        /// <summary>
        /// Appends a fibre type together with the colour it has at this position in the module.
        /// </summary>
        public ProtoCable Child(ApiFiberType fiberType, PortableColor color)
        {
            Children.Add(fiberType.Id);
            ChildColors.Add(color);
            return this;
        }
    }

    // A proto cable resolved: its modules.
    [DataContract]
    public class CableType
    {
        [DataMember]
        public ProtoCable ProtoCable { get; set; }

        /// <summary>
        /// Throws NullReferenceException while ProtoCable is null.
        /// </summary>
        public Guid Id => ProtoCable.Id;

        public string DisplayName => ProtoCable.Name;

        public List<Module> Modules { get; private set; } = new List<Module>();

        /// <summary>
        /// Builds one module per child id, numbered by position from 0, each with its own copies of
        /// the module type's fibres; every child id must be in moduleTypes, or the lookup throws
        /// KeyNotFoundException. A colour entry at the same position wins even when it is null, and
        /// the proto module's colour is used only past the end of ChildColors. For example,
        /// children [A, B, A] with colours [red] give module 0 (A, red), module 1 (B, B's colour)
        /// and module 2 (A, A's colour), with modules 0 and 2 sharing ModuleType A.
        /// </summary>
        public CableType Initialize(Dictionary<Guid, ModuleType> moduleTypes)
        {
            Modules = ProtoCable.Children
                .Select((id, i) => new Module
                {
                    Id = i,
                    ModuleType = moduleTypes[id],
                    Color = i < ProtoCable.ChildColors.Count ? ProtoCable.ChildColors[i] : moduleTypes[id].ProtoModule.Color,
                    Fibers = moduleTypes[id].Fibers.Select(Fiber.Copy).ToList()
                })
                .ToList();
            return this;
        }
    }

    // A proto module resolved: its fibres.
    [DataContract]
    public class ModuleType
    {
        [DataMember]
        public ProtoCable ProtoModule { get; set; }

        public Guid Id => ProtoModule.Id;

        public List<Fiber> Fibers { get; private set; } = new List<Fiber>();

        /// <summary>
        /// One fibre per child id, numbered by position from 0; a fibre past the end of ChildColors
        /// gets no colour, and an id missing from fiberTypes throws KeyNotFoundException.
        /// </summary>
        public ModuleType Initialize(Dictionary<Guid, ApiFiberType> fiberTypes)
        {
            Fibers = ProtoModule.Children
                .Select((id, i) => new Fiber
                {
                    Id = i,
                    ProtoFiber = fiberTypes[id],
                    Color = i < ProtoModule.ChildColors.Count ? ProtoModule.ChildColors[i] : null
                })
                .ToList();
            return this;
        }
    }

    [DataContract]
    public class Module
    {
        /// <summary>
        /// The module's position among its cable type's children, as set by CableType.Initialize.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public PortableColor? Color { get; set; }

        [DataMember]
        public ModuleType ModuleType { get; set; }

        [DataMember]
        public List<Fiber> Fibers { get; set; } = new List<Fiber>();

        /// <summary>
        /// Makes a new module and a new fibre list with copied fibres; the ModuleType reference is
        /// shared, not copied.
        /// </summary>
        public static Module Copy(Module module)
        {
            return new Module { Id = module.Id, Color = module.Color, ModuleType = module.ModuleType, Fibers = module.Fibers.Select(Fiber.Copy).ToList() };
        }
    }

    [DataContract]
    public class Fiber
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public PortableColor? Color { get; set; }

        [DataMember]
        public ApiFiberType ProtoFiber { get; set; }

        /// <summary>
        /// The ProtoFiber reference is shared; only the fibre's own fields are copied.
        /// </summary>
        public static Fiber Copy(Fiber fiber)
        {
            return new Fiber { Id = fiber.Id, Color = fiber.Color, ProtoFiber = fiber.ProtoFiber };
        }
    }

    [DataContract]
    public class Prototypes
    {
        [DataMember]
        public Dictionary<Guid, ProtoCable> ProtoCables { get; set; } = new Dictionary<Guid, ProtoCable>();

        /// <summary>
        /// Proto modules use the same ProtoCable type as proto cables.
        /// </summary>
        [DataMember]
        public Dictionary<Guid, ProtoCable> ProtoModules { get; set; } = new Dictionary<Guid, ProtoCable>();

        [DataMember]
        public Dictionary<Guid, ApiFiberType> FiberTypes { get; set; } = new Dictionary<Guid, ApiFiberType>();

        [DataMember]
        public Dictionary<Guid, OdfType> OdfTypes { get; set; } = new Dictionary<Guid, OdfType>();

        /// <summary>
        /// Not data members, so these are never sent, and deserialization leaves them null because
        /// no initializer runs there.
        /// </summary>
        public Dictionary<Guid, ModuleType> ModuleTypes { get; set; } = new Dictionary<Guid, ModuleType>();

        public Dictionary<Guid, CableType> CableTypes { get; set; } = new Dictionary<Guid, CableType>();
    }

    // A route of the network: its cables (ids as text) and its two end locations.
    [DataContract]
    public class NetRoute
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Cable ids are kept as strings; ToString joins them with semicolons.
        /// </summary>
        [DataMember]
        public List<string> Cables { get; set; } = new List<string>();

        [DataMember]
        public List<Guid> EndLocations { get; set; } = new List<Guid>();

        /// <summary>
        /// Replaces the list with a copy of the array and returns this for chaining.
        /// </summary>
        public NetRoute Cable(string[] cables)
        {
            Cables = cables.ToList();
            return this;
        }

        public NetRoute EndLocation(Guid[] endLocations)
        {
            EndLocations = endLocations.ToList();
            return this;
        }

        public override string ToString()
        {
            return ToString(Cables.ToArray());
        }

        public static string ToString(string[] cables)
        {
            // Cables [x, y] give "x;y"; a single cable gives its id unchanged.
            return string.Join(";", cables);
        }
    }

    [DataContract]
    public class Filter
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        // The filter's FilterParameters as XML.
        [DataMember]
        public string Body { get; set; }
    }

    [DataContract]
    public class Otdr : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps unknown elements of a received instrument so they are sent back unchanged.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string SupplierName { get; set; }

        [DataMember]
        public string OpticalModuleSerialNumber { get; set; }

        [DataMember]
        public string MainframeId { get; set; }

        [DataMember]
        public int? MaxNumberOfSamplingPoints { get; set; }

        [DataMember]
        public string Parameters { get; set; }

        [DataMember]
        public string Lmaxs { get; set; }

        [DataMember]
        public string Lress { get; set; }

        [DataMember]
        public string Tps { get; set; }

        [DataMember]
        public DateTime? DateOfPurchase { get; set; }

        [DataMember]
        public bool IsReal { get; set; }

        [DataMember]
        public string RealOtdrTl1ServiceParameters { get; set; }

        /// <summary>
        /// A byte, so the period can only range from 0 to 255 months.
        /// </summary>
        [DataMember]
        public byte CheckPeriodInMonths { get; set; }

        [DataMember]
        public string SoftwareVersion { get; set; }

        [DataMember]
        public double InnerFiberLengthInMeters { get; set; }
    }

    [DataContract]
    public class Rtu
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public int? PortsCount { get; set; }

        [DataMember]
        public bool IsMonitoringEnabled { get; set; }

        [DataMember]
        public string MeasurementParameters { get; set; }

        [DataMember]
        public string OpticalModuleSerialNumber { get; set; }

        [DataMember]
        public string MainframeId { get; set; }

        /// <summary>
        /// These lists have no initializers, unlike Graph's lists, so an RTU built in code has null
        /// Connections and Ports until they are set.
        /// </summary>
        [DataMember]
        public List<RtuRouteConnection> Connections { get; set; }

        [DataMember]
        public List<RtuPort> Ports { get; set; }
    }

    [DataContract]
    public class RtuPort
    {
        [DataMember]
        public Guid RtuId { get; set; }

        [DataMember]
        public int PortNumber { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public int Period { get; set; }

        [DataMember]
        public DateTime? LastSucceeded { get; set; }

        [DataMember]
        public DateTime? LastFailed { get; set; }

        [DataMember]
        public Guid? BaseSorFileId { get; set; }
    }

    [DataContract]
    public class RtuRouteConnection
    {
        [DataMember]
        public Guid RtuId { get; set; }

        [DataMember]
        public Guid RouteId { get; set; }

        [DataMember]
        public int PortNumber { get; set; }

        /// <summary>
        /// Nullable, so a connection can name no fibre.
        /// </summary>
        [DataMember]
        public int? FiberNumber { get; set; }

        [DataMember]
        public bool InverseDirection { get; set; }
    }
}
