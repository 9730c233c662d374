/*
 * File model that adds a ProtoCableId to ApiFile.
 */
using System;

namespace FiberizerApi.Shared.Models
{
    public class ApiCableInstanceFile : ApiFile
    {
        public Guid ProtoCableId { get; set; }
    }
}
