using System;

namespace FiberizerApi.Shared.Models
{
    public class ApiSorFile : ApiFile
    {
        public int? NominalWavelenght { get; set; }

        public Guid? CableId { get; set; }

        public Guid? LocationId { get; set; }

        public bool? IsForeign { get; set; }
        
        public ApiGpsLocation Location { get; set; }

        public ApiSorFile OtherEnd { get; set; }

        /// <summary>
        /// Считать что файл трассы Originating-Terminating (AB) или Terminating-Originating (BA)
        /// Определяется при сравнении ID файлов
        /// </summary>
        public bool? isAB { get; set; }
    }
}
