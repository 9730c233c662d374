/*
 * One RTU port: number, state text and period. It also has nullable times of the last success and
 * failure and an optional base SOR file id.
 */
using System;

namespace FiberizerApi.Shared.Models
{
    public class ApiRtuPort
    {
        public Guid RtuId { get; set; }
        public int PortNumber { get; set; }
        public string State { get; set; }
        public int Period { get; set; }
        public DateTime? LastSucceeded { get; set; }
        public DateTime? LastFailed { get; set; }
        public Guid? BaseSorFileId { get; set; }
    }
}
