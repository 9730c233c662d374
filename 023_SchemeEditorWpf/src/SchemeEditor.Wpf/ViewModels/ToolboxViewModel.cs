/*
 * Exposes the selectable toolbox items and the single item that is currently chosen.
 */
using SchemeEditor.Infrastucture;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;

namespace SchemeEditor.ViewModels
{
    public class ToolboxViewModel : PropertyChangedBase
    {
        public IEnumerable<ToolboxItem> Items
        {
            // Rebuilds the list by reflection on every read, one item for each public static field
            // of ToolboxItem. If such a field held another type, the cast would throw.
            get { return typeof(ToolboxItem).GetFields(BindingFlags.Public | BindingFlags.Static).Select(x => (ToolboxItem)x.GetValue(null)); }
        }

        private ToolboxItem _selectedItem;
        public ToolboxItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem == value)
                {
                    return;
                }
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
            }
        }
    }
}
