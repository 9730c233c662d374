/*
 * Holds one text value of a filter; every change rechecks that the text is not empty and then
 * raises FilterInputChanged. In design mode the text starts as a sample; otherwise it starts
 * empty, which sets the empty-value error during construction because the field moves from null to
 * "". Duplicate checks clear the duplicate error with StartUniquenessValidation, then
 * ValidateDifferent flags both items.
 */
using Caliburn.Micro;
using FiberizerWeb.Utils;
using System;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class StringItemViewModel : ValidatableViewModelBase, INotifyFilterInputChanged, IUnique<StringItemViewModel>
    {
        private string _text;

        public StringItemViewModel()
        {
            Text = Execute.InDesignMode ? "Sample" : "";
        }

        public string Text
        {
            get => _text;
            set
            {
                if (_text == value)
                    return;
                _text = value;
                NotifyOfPropertyChange(() => Text);
                ValidateText();
                FilterInputChanged.Raise(this);
            }
        }

        private void ValidateText()
        {
            this.FlagError(() => Text, Languages.Strings.IDS_The_value_cannot_be_empty, string.IsNullOrEmpty(Text));
        }

        public event EventHandler FilterInputChanged;

        public bool SameText(string left, string right)
        {
            // The comparison is ordinal and case-sensitive. Null or empty texts never match, so
            // blank items show only the empty-value error.
            return (!string.IsNullOrEmpty(left) && !string.IsNullOrEmpty(right) && left == right);
        }

        public void ValidateDifferent(StringItemViewModel item)
        {
            if (SameText(Text, item.Text))
            {
                this.AddError(() => Text, Languages.Strings.IDS_The_same_value_already_exists);
                item.AddError(() => Text, Languages.Strings.IDS_The_same_value_already_exists);
            }
        }

        public void StartUniquenessValidation()
        {
            this.RemoveError(() => Text, Languages.Strings.IDS_The_same_value_already_exists);
        }
    }
}
