/*
 * One row of optical values for a fiber type, tied to it by FiberTypeId and listed in that type's
 * FiberParams.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fiberizer.Dal;

namespace FiberizerApi.DAL.Entities.UserNetwork2
{
    [PlatformAwareTable("net.FiberParams")]
    public class FiberParam
    {
        [Key]
        public Guid Id { get; set; }

        public Guid FiberTypeId { get; set; }

        public double Wavelength { get; set; }

        public double Attenuation { get; set; }

        public double BackscatterCoeff { get; set; }

        public double RefractiveIndex { get; set; }
    }
}
