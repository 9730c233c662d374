/*
 * Log entry with id, message and stack text.
 */
using System;

namespace FiberizerApi.Shared.Models
{
    public class ApiLog
    {
        public Guid Id { get; set; }
        public string Message { get; set; }
        public string Stack { get; set; }
    }
}
