using C1.WPF.Extended;
using FiberizerWeb.Shared.Infrastructure;
using System;

namespace FiberizerWeb.Infrastructure
{
    /// <summary>
    /// DisplayAttribute с переводом имени поля
    /// </summary>
    class LocalizedDisplayAttribute : DisplayAttribute
    {
        /// <summary>
        /// Локализованное имя поля
        /// </summary>
        public new string Name
        {

            get { return base.Name; }
            set { base.Name = StringsExtentions.Translate(value); }
        }

        /// <summary>
        /// Порядок поля 
        /// </summary>
        public new int Order
        {
            get { return base.Order; }
            set { base.Order = value; }
        }

        /// <summary>
        /// Тип ресурсов
        /// </summary>
        public Type ResourceType { get; set; }
    }
}
