using System;
using System.Linq;
using AutoMapper;
using FiberizerApi.Shared.Models;
using InventoryProj.Common.PCL.Models;
using InventoryProj.Common.PCL.Models.Types;
using Dal = FiberizerApi.DAL.Entities.UserNetwork;
using Entities = FiberizerWeb.Site.DataAccessLayer.Entities;
using Services = FiberizerWeb.Site.Services;
using Wcf = FiberizerWeb.FiberizerWebDataOperationsService;

namespace FiberizerWeb
{
    // The local database's inventory (the DAL's entities as NotInTheRepository.GetInfrastructure gives them) into the
    // data contracts the cloud's data operations service sends, so the app's inventory views take either; saved filters
    // likewise, and the OTDR and RTU records the app edits back into the DAL's entities.
    public class DalEntitiesToOperationsServiceMappingProfile : Profile
    {
        public DalEntitiesToOperationsServiceMappingProfile()
        {
            CreateMap<Services.Infrastructure, Wcf.Infrastructure>();
            CreateMap<Services.Graph, Wcf.Graph>();
            CreateMap<Dal.Location, Wcf.Location>();
            CreateMap<Dal.Cable, Wcf.Cable>();
            CreateMap<Dal.NetRoute, Wcf.NetRoute>()
                .BeforeMap((s, d) => { if (s.Cables == null) s.BeforeRead(); });
            CreateMap<Dal.ProtoCable, Wcf.ProtoCable>();
            CreateMap<Services.Prototypes, Wcf.Prototypes>()
                .ForMember(d => d.OdfTypes, o => o.MapFrom(s => (s.ApiOdfTypes ?? Enumerable.Empty<ApiOdfType>()).ToDictionary(x => x.Id, ToOdfType)))
                .ForMember(d => d.ModuleTypes, o => o.Ignore())
                .ForMember(d => d.CableTypes, o => o.Ignore());
            CreateMap<Entities.Filter, Wcf.Filter>();
            CreateMap<Wcf.Otdr, Entities.Otdr>();
            CreateMap<Wcf.Rtu, Entities.Rtu>();
            CreateMap<Wcf.RtuPort, Entities.RtuPort>();
            CreateMap<Wcf.RtuRouteConnection, Entities.RtuRouteConnection>();
        }

        private static OdfType ToOdfType(ApiOdfType x)
        {
            var connector = (x.Connector ?? "").Replace("/", "");
            var type = new OdfType
            {
                Id = x.Id,
                Name = x.Name,
                DefaultOpticalConnectorType = Enum.TryParse(connector, true, out OpticalConnectorType c) ? c : default(OpticalConnectorType),
            };
            return type.Initialize(x.PortCount);
        }
    }
}
