/*
 * Base share link holding an id and a link type.
 */
using System;

namespace FiberizerApi.Shared.Models
{
    public class ApiShareLink
    {
        public Guid Id { get; set; }

        public ApiLinkToShareType Type { get; set; }
    }
}
