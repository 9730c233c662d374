/*
 * Binds a file's name and id together with two independent bidirectional flags, one for the left
 * side and one for the right. Each flag setter also notifies its matching background property.
 * That property is a WPF color name: a highlight while the flag is set and Transparent otherwise.
 * The parameterless constructor leaves FileInfo null and Name unset. The other constructor stores
 * the file info and name but not the id, which must be assigned separately.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using Caliburn.Micro;
using FiberizerShared;

namespace FiberizerWeb.ViewModels
{
    public class FileNameViewModel : PropertyChangedBase
    {
        Guid _id;
        string _name;
        bool _isRightBidir;
        bool _isLeftBidir;

        public FileNameViewModel() {}

        public FileNameViewModel(
            string name,
            IFileInfo fileInfo)
        {
            FileInfo = fileInfo;
            Name = name;
        }

        public IFileInfo FileInfo { get; private set; }

        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id == value)
                    return;
                _id = value;
                NotifyOfPropertyChange(() => Id);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // String equality here is ordinal, so a name that differs only by letter case
                // still counts as a change.
                if (value == _name)
                    return;
                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        public bool IsLeftBidir
        {
            get
            {
                return _isLeftBidir;
            }
            set
            {
                if (_isLeftBidir == value)
                    return;
                _isLeftBidir = value;
                NotifyOfPropertyChange(() => IsLeftBidir);
                // LeftBidirBackground is derived from IsLeftBidir, so without this notification a
                // bound background would keep its old color; the right-side setter follows the
                // same pattern.
                NotifyOfPropertyChange(() => LeftBidirBackground);
            }
        }

        public bool IsRightBidir
        {
            get
            {
                return _isRightBidir;
            }
            set
            {
                if (_isRightBidir == value)
                    return;
                _isRightBidir = value;
                NotifyOfPropertyChange(() => IsRightBidir);
                NotifyOfPropertyChange(() => RightBidirBackground);
            }
        }

        public string LeftBidirBackground
        {
            get { return IsLeftBidir ? "PaleGreen" : "Transparent"; }
        }

        public string RightBidirBackground
        {
            get { return IsRightBidir ? "LightSkyBlue" : "Transparent"; }
        }
    }
}
