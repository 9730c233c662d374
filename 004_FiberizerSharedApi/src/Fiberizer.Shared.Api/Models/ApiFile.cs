using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiFile
    {
        public Guid Id { get; set; }

        public string Type { get; set; }

        public string Name { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public string UiParameters { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Все связи с другими файлами, когда текущий файл находится слева. Содержит значения даже если файл находится справа в связи.
        /// </summary>
        public List<ApiRelation> LeftRel { get; set; }

        /// <summary>
        /// Все связи с другими файлами, когда текущий файл находится справа. Содержит значения даже если файл находится слева в связи.
        /// </summary>
        public List<ApiRelation> RightRel { get; set; }

        public ApiCollection Collection { get; set; }
    }
}
