using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using Brasazo.FiberizerModel.Utils;
using Brasazo.SharedCommons;
using Brasazo.SharedCommons.Mvvm;
using SorMath = Brasazo.FiberizerModel.Utils.SorMath;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
    /// <summary>
    /// Описанует отрезок волокна, граничащий с выбранными событиями
    /// </summary>
    /// <remarks>
    /// Объект не будет автоматически отслеживать изменения в списке событий. 
    /// Поэтому после добавления, удаления, вставки события нужно вызывать методы SyncBeforeDeleteEvent и SyncAfterInsertEvent.  
    /// </remarks>
    [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
    public class Span : MyPropertyChangedBase
    {
        public Span(SorData sorData)
        {
            _sorData = sorData;
        }
        public int BeginIndex
        {
            get { return _beginIndex; }
            set
            {
                if (_beginIndex == value) return;
                _beginIndex = value;
                NotifyOfPropertyChange(() => BeginIndex);
            }
        }

        public int EndIndex
        {
            get { return _endIndex; }
            set
            {
                if (_endIndex == value) return;
                _endIndex = value;
                NotifyOfPropertyChange(() => EndIndex);
            }
        }

        public bool BeginIncludesEventLoss
        {
            get { return _beginIncludesEventLoss; }
            set
            {
                if (_beginIncludesEventLoss == value) return;
                _beginIncludesEventLoss = value;
                NotifyOfPropertyChange(() => BeginIncludesEventLoss);
            }
        }

        public bool EndIncludesEventLoss
        {
            get { return _endIncludesEventLoss; }
            set
            {
                if (_endIncludesEventLoss == value) return;
                _endIncludesEventLoss = value;
                NotifyOfPropertyChange(() => EndIncludesEventLoss);
            }
        }
        /// <summary>
        /// Возвращает индекс Begin по умолчанию, который используется при загрузке данного SOR на устройстве
        /// </summary>
        public int GetDefaultBeginIndex()
        {
            return 0;
        }
        /// <summary>
        /// Возвращает индекс End по умолчанию, который используется при загрузке данного SOR на устройстве 
        /// </summary>
        public int GetDefaultEndIndex()
        {
            if (_sorData.KeyEvents == null || _sorData.KeyEvents.Count == 0)
                return 0;
            return _sorData.KeyEvents.Count - 1;
        }
        /// <summary>
        /// Пронумеровывает события с конца как в отображении на устройстве. Последнее событие имеет индекс 0.
        /// </summary>
        /// <param name="index">Номер события в списке KeyEvents</param>
        public int ReverseEvent(int index)
        {
            if (_sorData.KeyEvents == null || _sorData.KeyEvents.Count == 0) return 0;
            return ReverseIndex(index, _sorData.KeyEvents.Count);
        }
        /// <summary>
        /// Пронумеровывает элементы с конца
        /// </summary>
        /// <param name="index">Индекс элемента</param>
        /// <param name="count">Количество элементов</param>
        public int ReverseIndex(int index, int count)
        {
            return (count - index - 1);
        }
        /// <summary>
        /// События, попавшие в выбранный отрезок
        /// </summary>
        public IEnumerable<MyEvent> KeyEvents
        {
            get
            {
                for (var eventIndex = 0; eventIndex < _sorData.KeyEvents.Count; ++eventIndex)
                {
                    if (eventIndex < BeginIndex || eventIndex > EndIndex) continue;
                    yield return _sorData.KeyEvents[eventIndex];
                }
            }
        }
        /// <summary>
        /// Проверяет, можно ли получать информацию об отрезке на устройстве
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (_sorData.KeyEvents == null) return false;
                if (BeginIndex < 0 || EndIndex < 0) return false;
                if (BeginIndex > EndIndex) return false;
                if (BeginIndex >= _sorData.KeyEvents.Count) return false;
                if (EndIndex >= _sorData.KeyEvents.Count) return false;
                return true;
            }
        }
        /// <summary>
        /// Выбирает начало отрезка по заданному индексу с пересчетом локации в дистанцию
        /// </summary>
        public void SetBeginIndexWithOffset(int index)
        {
            if (_sorData.KeyEvents == null || _sorData.KeyEvents.Count == 0) return;
            if (index >= _sorData.KeyEvents.Count) return;
            var ept = _sorData.KeyEvents[index].EventPropagationTime.Value;
            _sorData.UserOffsetDistance = (Len)(Brasazo.OtdrDataFormat.OtdrDataFormat.SorMath.OwtToLen(ept, _sorData.RefractionIndex) * 1000.0);
            BeginIndex = index;
        }
        /// <summary>
        /// Проверяет, попадает ли указанный индекс в отрезок.
        /// </summary>
        public bool HasEvent(int index)
        {
            return index >= BeginIndex && index <= EndIndex;
        }
        /// <summary>
        /// Проверяет, попадает ли указанный индекс в отрезок, не равный началу отрезка.
        /// </summary>
        public bool HasSection(int index)
        {
            return index > BeginIndex && index <= EndIndex;
        }
        public Db GetBeginCumulativeLoss()
        {
            return IsValid
                ? _sorData.KeyEvents[BeginIndex].CumulativeLoss
                : (Db)0;
        }
        public double GetBeginOwt()
        {
            if (_sorData.KeyEvents.Count == 0)
                return SorView.GetView(_sorData, _sorData.GetTransform(Space.RawOwt, Space.Owt)).Min;
            return _sorData.KeyEvents[BeginIndex].EventPropagationTime.Value;
        }
        public double GetEndOwt()
        {
            if (_sorData.KeyEvents.Count == 0)
                return SorView.GetView(_sorData, _sorData.GetTransform(Space.RawOwt, Space.Owt)).Max;
            return EndIndex < _sorData.KeyEvents.Count
                ? _sorData.KeyEvents[EndIndex].EventPropagationTime.Value
                : SorView.GetView(_sorData, _sorData.GetTransform(Space.RawOwt, Space.Owt)).Max;
        }
        public double GetBeginLen()
        {
            var begin = GetBeginOwt();
            return SorMath.TransformX(_sorData.GetTransform(Space.Owt, Space.Distance), (Owt)begin).Value;
        }
        public double GetEndLen()
        {
            var end = GetEndOwt();
            return SorMath.TransformX(_sorData.GetTransform(Space.Owt, Space.Distance), (Owt)end).Value;
        }
        public double GetDistance()
        {
            return GetEndLen() - GetBeginLen();
        }
        public double GetLoss()
        {
            if (!IsValid) return 0;
            var endEvent = _sorData.KeyEvents[EndIndex];
            var endEventLoss = endEvent.IsLossCalculable ? endEvent.EventLoss.Value : 0;
            return endEvent.CumulativeLoss.Value + endEventLoss - GetBeginCumulativeLoss().Value;
        }
        public double GetAttenuation()
        {
            var distance = GetDistance();
            return distance == 0 ? 0 : GetLoss() / distance;
        }
        public double GetLatency()
        {
            return GetDistance() * _sorData.RefractionIndex * RefractionIndexDivSpeedOfLightKm;
        }
        /// <summary>
        /// Синхронизирует начало и конец отрезка с изменением списка событий SOR (удалением события)
        /// </summary>
        /// <param name="deletedIndex">Индекс события, которое удалиться из списка событий SOR</param>
        public void SyncBeforeDeleteEvent(int deletedIndex)
        {
            if (deletedIndex == BeginIndex)
            {
                BeginIndex = GetDefaultBeginIndex();
            }
            else if (deletedIndex < BeginIndex)
            {
                --BeginIndex;
            }
            if (deletedIndex == EndIndex)
            {
                EndIndex = GetDefaultEndIndex() - 1;
            }
            else if (deletedIndex < EndIndex)
            {
                --EndIndex;
            }
        }
        /// <summary>
        /// Синхронизирует начало и конец отрезка с изменением списка событий SOR (добавлением события)
        /// </summary>
        /// <param name="insertAtIndex">Индекс, в котором вставится событие в список событий SOR</param>
        public void SyncAfterInsertEvent(int insertAtIndex)
        {
            if (insertAtIndex <= BeginIndex)
            {
                ++BeginIndex;
            }
            if (insertAtIndex <= EndIndex)
            {
                ++EndIndex;
            }
        }
        public void UpdateSpanBegin()
        {
            SetBeginIndexWithOffset(BeginIndex);
        }
        /// <summary>
        /// Расставляет начало и конец отрезка по умолчанию
        /// </summary>
        public void SetSpanDefaults()
        {
            SetBeginIndexWithOffset(GetDefaultBeginIndex());
            EndIndex = GetDefaultEndIndex();
        }

        private const double RefractionIndexDivSpeedOfLightKm = 0.0033356409519815205;

        private readonly SorData _sorData;

        private int _beginIndex;
        private int _endIndex;
        private bool _beginIncludesEventLoss;
        private bool _endIncludesEventLoss;
    }
}
