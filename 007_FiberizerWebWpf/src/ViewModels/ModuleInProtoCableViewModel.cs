/*
 * Exposes one module of a proto cable for editing. It reads and writes its color, index and module
 * type directly on the wrapped Module, so the model always holds the current values. It also
 * offers the available module types and a flag telling whether any exist. Choosing a module type
 * resets the module's color to that type's proto module color and notifies both properties so the
 * color picker follows.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Caliburn.Micro;
using FiberizerWeb.FiberizerWebDataOperationsService;
using InventoryProj.Common.PCL.Models.Portable;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerWeb.ViewModels
{
    public class ModuleInProtoCableViewModel : PropertyChangedBase
    {
        private ObservableCollection<ModuleType> _moduleTypes;

        public Module Model { get; }

        public PortableColor[] KnownPortableColors => PortableColorExtensions.AllColors;

        /// <summary>
        /// The getter passes the model's nullable color through DefaultForNull. The setter compares
        /// the new value against that shown value rather than the raw field.
        /// </summary>
        public PortableColor? PortableColor
        {
            get { return Model.Color.DefaultForNull(); }
            set
            {
                if (PortableColor.Equals(value))
                {
                    return;
                }
                Model.Color = value.Value.ToNullable();
                NotifyOfPropertyChange(() => PortableColor);
            }
        }

        /// <summary>
        /// Index is the model's Id under another name; writing it changes Model.Id directly.
        /// </summary>
        public int Index
        {
            get { return Model.Id; }
            set
            {
                if (Model.Id == value)
                {
                    return;
                }
                Model.Id = value;
                NotifyOfPropertyChange(() => Index);
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public ObservableCollection<ModuleType> ModuleTypes
        {
            get { return _moduleTypes; }
            set
            {
                if (_moduleTypes == value)
                {
                    return;
                }
                _moduleTypes = value;
                NotifyOfPropertyChange(() => ModuleTypes);
                NotifyOfPropertyChange(() => HasAvailableModuleTypes);
            }
        }
        /// <summary>
        /// False both for a null collection and for an empty one.
        /// </summary>
        public bool HasAvailableModuleTypes => ModuleTypes != null && ModuleTypes.Any();

        public ModuleType SelectedModuleType
        {
            get { return Model.ModuleType; }
            set
            {
                if (Model.ModuleType == value)
                {
                    return;
                }
                // The type's proto module color overwrites any color chosen earlier, and
                // PortableColor is notified because its value changed through the model.
                Model.ModuleType = value;
                Model.Color = value.ProtoModule.Color;
                NotifyOfPropertyChange(() => SelectedModuleType);
                NotifyOfPropertyChange(() => PortableColor);
            }
        }

        /// <summary>
        /// Model is assigned only here and cannot be replaced afterwards.
        /// </summary>
        public ModuleInProtoCableViewModel(Module model, ObservableCollection<ModuleType> moduleTypes)
        {
            Model = model;
            ModuleTypes = moduleTypes;
        }
    }
}
