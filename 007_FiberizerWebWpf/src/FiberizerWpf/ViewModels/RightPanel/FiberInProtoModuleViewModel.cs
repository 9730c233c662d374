/*
 * Wraps one Fiber model so that its color, index and prototype fiber type can be edited through
 * bindings. It is built with an event aggregator, and Initialize then attaches the model and the
 * shared list of prototype choices. The color and index getters read Model, so they need that call
 * first. Color and index writes go straight into the model and raise a notification only when the
 * value really changes.
 */
using System;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Utils;
using InventoryProj.Common.PCL.Models.Portable;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerWeb.ViewModels.RightPanel
{
    public class FiberInProtoModuleViewModel : PropertyChangedBase
    {
        readonly IEventAggregator _eventAggregator;
        ObservableCollection<object> _protoFibers;
        object _selectedProtoFiber;
        public Fiber Model { get; private set; }

        public FiberInProtoModuleViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Returns this so construction and initialization can be chained. The selection field is
        /// set directly, so the starting value raises no change notification and publishes no
        /// event.
        /// </summary>
        public FiberInProtoModuleViewModel Initialize(Fiber model, ObservableCollection<object> protoFibers)
        {
            Model = model;
            ProtoFibers = protoFibers;
            _selectedProtoFiber = Model.ProtoFiber;
            return this;
        }

        public PortableColor[] KnownPortableColors => PortableColorExtensions.AllColors;

        public System.Nullable<PortableColor> PortableColor
        {
            get
            {
                return Model.Color.DefaultForNull();
            }
            set
            {
                // An equal value returns here, with no model write and no notification.
                if (PortableColor.Equals(value))
                    return;
                Model.Color = value.Value.ToNullable();
                NotifyOfPropertyChange(() => PortableColor);
            }
        }

        public int Index
        {
            get
            {
                return Model.Id;
            }
            set
            {
                if (Model.Id == value)
                    return;
                Model.Id = value;
                NotifyOfPropertyChange(() => Index);
            }
        }

        public ObservableCollection<object> ProtoFibers
        {
            get
            {
                return _protoFibers;
            }
            set
            {
                if (_protoFibers == value)
                    return;
                _protoFibers = value;
                NotifyOfPropertyChange(() => ProtoFibers);
            }
        }

        public object SelectedProtoFiber
        {
            get
            {
                return _selectedProtoFiber;
            }
            set
            {
                if (_selectedProtoFiber == value)
                    return;
                // Items implementing IHasSender act as commands rather than choices. This view
                // model is stamped as their sender and they are published on the UI thread, while
                // the stored selection and Model.ProtoFiber stay unchanged. The notification below
                // still fires, so bindings re-read the unchanged selection.
                if (value is IHasSender withSender)                
                {
                    withSender.Sender = this;
                    _eventAggregator.BeginPublishOnUIThread(withSender);
                }
                else
                {
                    // Any other value is cast to ApiFiberType, and the cast throws
                    // InvalidCastException if the value is not one.
                    Model.ProtoFiber = (ApiFiberType)value;
                    _selectedProtoFiber = value;
                }
                NotifyOfPropertyChange(() => SelectedProtoFiber);
            }
        }
    }
}
