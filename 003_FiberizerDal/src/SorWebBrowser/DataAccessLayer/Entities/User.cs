/*
 * Maps a user id to a required user name of at most 255 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fiberizer.Dal;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [PlatformAwareTable("Users")]
    public class User
    {
        [Key]
        public Guid UserId { get; set; }

        [Required]
        [MaxLength(255)]
        public string UserName { get; set; }
    }
}
