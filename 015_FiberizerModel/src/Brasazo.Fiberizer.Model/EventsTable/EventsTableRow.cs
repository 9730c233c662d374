using System.ComponentModel;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace Brasazo.SorExaminer.EventsTable
{
	/// <summary>
	/// Строка в представлении событий
	/// </summary>
	public interface IEventsTableRow : INotifyPropertyChanged
	{
		/// <summary>
		/// Событие в таблице.
		/// </summary>
		MyEvent Evnt { get; }
		/// <summary>
		/// В каком столбце закодировано это событие.
		/// </summary>
		IKeyEventsProvider Owner { get; }
		/// <summary>
		/// Порядковый индекс события в таблице.
		/// </summary>
		int? Index { get; }
		/// <summary>
		/// Символьное обозначение позиции, в которой расположено это событие.
		/// </summary>
		string Code { get; }
		/// <summary>
		/// Оценка потери в сварке.
		/// </summary>
		Db? SpliceLoss { get; }
		/// <summary>
		/// Коэффициент отражения.
		/// </summary>
		Db? Reflectance { get; }
		/// <summary>
		/// Общая потеря в линии, начиная от любого 
		/// настраиваемого или фиксированного опорного уровня.
		/// </summary>
		Db? CumulativeLoss { get; }
		/// <summary>
		/// Положение события на линии.
		/// </summary>
		Len Distance { get; }
		/// <summary>
		/// Коэффициент потери волоконно-оптической линии сильно зависит 
		/// от длины волны и плохо совместим с коэффициентами потерь Сэнтр.
		/// </summary>
		DbByKm? FiberLoss { get; }
	}
}
