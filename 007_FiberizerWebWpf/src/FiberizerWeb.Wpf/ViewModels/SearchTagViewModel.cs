/*
 * Lets the user type or pick a tag name, starting from the tag with a given id, and turns the
 * typed text back into a tag id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace FiberizerWeb.ViewModels
{
    public class SearchTagViewModel : PropertyChangedBase
    {
        #region Fields

        private List<TagViewModel> _allTags;

        #endregion

        #region ListControl

        /// <summary>
        /// Rebuilt on each read from the tags loaded in the constructor.
        /// </summary>
        public List<string> AllTags => _allTags.Select(x => x.Name).ToList();

        #endregion

        #region TagEditControl

        private string _tagName = string.Empty;

        #endregion

        public SearchTagViewModel(Guid tagId)
        {
            var collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
            _allTags = collectionsPanel.GetAllTags();
            var tag = _allTags.SingleOrDefault(x => x.Id == tagId);
            if (tag != null)
            {
                _tagName = tag.Name;
            }
        }

        public string TagName
        {
            get => _tagName;
            set
            {
                if (value == _tagName)
                    return;
                _tagName = value;
                NotifyOfPropertyChange(() => TagName);
            }
        }

        /// <summary>
        /// Only spaces are trimmed, not tabs or line breaks.
        /// </summary>
        public string NormalizedTagName => TagName.Trim(' ');

        public Guid? GetSelectedTagId()
        {
            if (NormalizedTagName.Length == 0)
                return null;

            // Returns null for blank input, Guid.Empty for a name that matches no loaded tag, and
            // the tag's id otherwise; matching ignores case, and two names equal except for case
            // make SingleOrDefault throw.
            var tag = _allTags.SingleOrDefault(x => x.Name.ToLower() == NormalizedTagName.ToLower());
            return tag == null ? Guid.Empty : tag.Id;
        }
    }
}
