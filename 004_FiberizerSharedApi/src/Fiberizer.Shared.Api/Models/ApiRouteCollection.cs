using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    //Внимание, для упрощения парсинга в веб, используется более простой формат для 
    //записи в базу: ApiRouteCollectionRoot  

    public class ApiRouteCollection
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid? ParentId { get; set; }

        public List<ApiRouteCollection> Children { get; set; }

        public List<Guid> Routes { get; set; }
    }

    public class ApiRouteCollectionRoot
    {
        public List<ApiRouteCollection> Children { get; set; }

        public List<Guid> Routes { get; set; }
    }
}
