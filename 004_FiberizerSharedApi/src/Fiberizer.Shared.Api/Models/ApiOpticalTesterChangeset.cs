using System.Collections.Generic;
using FiberizerApi.Shared.Models.OpticalTester;

namespace FiberizerApi.Shared.Models
{
    //Динамические изменения присланные с OpticalTester

    public class ApiOpticalTesterChangeset
    {
        public string JobId { get; set; }

        /// <summary>
        /// Virtual Cable 
        /// </summary>
        public string CableId { get; set; }

        public string FiberId { get; set; }
        
        /// <summary>
        /// Список изменений для одной записи в деве
        /// </summary>
        public List<ApiOpticalTesterTable> Tables { get; set; }
    }
}
