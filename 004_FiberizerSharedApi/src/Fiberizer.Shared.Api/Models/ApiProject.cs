/*
 * Project with id, name, creation time, default flag and team members.
 */
using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiProject
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public DateTime CreationDate { get; set; }

        public bool IsDefault { get; set; }

        public List<ApiProjectTeamMember> Team { get; set; }
    }
}
