/*
 * A bindable tree node for one folder. It holds the folder's name, its selection, expansion, check
 * and visibility state, its own and total file counts and byte sizes, and a list of child nodes of
 * the same type. Each setter returns early when the value is unchanged, so only real changes raise
 * PropertyChanged. Two read-only properties are computed on every read from the total fields: the
 * has-files flag and the formatted size. Their notifications are raised from the setters of the
 * fields they depend on, because they have no setter of their own.
 */
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using JetBrains.Annotations;
using Languages;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class FileSystemFolderViewModel : PropertyChangedBase
    {
        #region private bool _isExpanded = true;

        /// <summary>
        /// Starts as true, so a new node is shown expanded until a binding or caller collapses it.
        /// </summary>
        private bool _isExpanded = true;

        #endregion (private bool _isExpanded = true;)

        #region public Guid? CollectionId { get; set; }

        /// <summary>
        /// A plain auto-property with no change notification, so bindings do not see later changes
        /// to it.
        /// </summary>
        public System.Guid? CollectionId { get; set; }

        #endregion (public Guid? CollectionId { get; set; })

        #region private string _name;

        private string _name;

        #endregion (private string _name;)

        #region public string Name

        public string Name
        {
            get { return _name; }
            set
            {
                // The equality check keeps a binding that writes the same value back from firing a
                // redundant PropertyChanged.
                if (_name == value)
                {
                    return;
                }
                _name = value;
                // Explicitly raise the PropertyChanged Event
                NotifyOfPropertyChange(() => Name);
            }
        }

        #endregion (public string Name)

        #region private bool _isSelected;

        private bool _isSelected;

        #endregion (private bool _isSelected;)

        #region public bool IsSelected

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                // Explicitly raise the PropertyChanged Event
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        #endregion (public bool IsSelected)

        #region public bool IsExpanded

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }
                _isExpanded = value;
                // Explicitly raise the PropertyChanged Event
                NotifyOfPropertyChange(() => IsExpanded);
            }
        }

        #endregion (public bool IsExpanded)

        #region private bool _isChecked;

        private bool _isChecked;

        #endregion (private bool _isChecked;)

        #region public bool IsChecked

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                // Explicitly raise the PropertyChanged Event
                NotifyOfPropertyChange(() => IsChecked);
            }
        }

        #endregion (public bool IsChecked)

        #region private bool _isOpaque;

        private bool _isOpaque;

        #endregion (private bool _isOpaque;)

        #region public bool IsOpaque

        public bool IsOpaque
        {
            get { return _isOpaque; }
            set
            {
                if (_isOpaque == value)
                {
                    return;
                }
                _isOpaque = value;
                // Explicitly raise the PropertyChanged Event
                NotifyOfPropertyChange(() => IsOpaque);
            }
        }

        #endregion (public bool IsOpaque)

        #region private Visibility _startupVisibility;

        private Visibility _startupVisibility;

        #endregion (private Visibility _startupVisibility;)

        #region public Visibility StartupVisibility

        public Visibility StartupVisibility
        {
            get { return _startupVisibility; }
            set
            {
                if (_startupVisibility == value)
                {
                    return;
                }
                _startupVisibility = value;
                // Explicitly raise the PropertyChanged Event
                NotifyOfPropertyChange(() => StartupVisibility);
            }
        }

        #endregion (public Visibility StartupVisibility)

        #region public bool HasFilesItSelfOrInDescendants

        /// <summary>
        /// Computed from TotalFilesCount on every read. Any non-zero count, including a negative
        /// one, counts as having files.
        /// </summary>
        public bool HasFilesItSelfOrInDescendants => TotalFilesCount != 0;

        #endregion (public bool HasFilesItSelfOrInDescendants)

        #region private int _filesCount;

        private int _filesCount;

        #endregion (private int _filesCount;)

        #region public int FilesCount

        public int FilesCount
        {
            get { return _filesCount; }
            set
            {
                if (_filesCount == value) return;
                _filesCount = value;
                NotifyOfPropertyChange(() => FilesCount);
                NotifyOfPropertyChange(() => HasFilesItSelfOrInDescendants);
            }
        }

        #endregion (public int FilesCount)

        #region private int _totalFilesCount;

        private int _totalFilesCount;

        #endregion (private int _totalFilesCount;)

        #region public int TotalFilesCount

        public int TotalFilesCount
        {
            get { return _totalFilesCount; }
            set
            {
                if (_totalFilesCount == value) return;
                _totalFilesCount = value;
                NotifyOfPropertyChange(() => TotalFilesCount);
            }
        }

        #endregion (public int TotalFilesCount)

        #region private long _filesSize;

        private long _filesSize;

        #endregion (private long _filesSize;)

        #region public string TotalFilesSizeFormatted

        /// <summary>
        /// Formats the private total on every read. The TotalFilesSize setter announces changes to
        /// this property, so a binding to the formatted text refreshes with the number.
        /// </summary>
        public string TotalFilesSizeFormatted => FormatSize(_totalFilesSize);

        #endregion (public string TotalFilesSizeFormatted)

        #region public long FilesSize

        public long FilesSize
        {
            get { return _filesSize; }
            set
            {
                if (_filesSize == value) return;
                _filesSize = value;
                NotifyOfPropertyChange(() => FilesSize);
            }
        }

        #endregion (public long FilesSize)

        #region private long _totalFilesSize;

        private long _totalFilesSize;

        #endregion (private long _totalFilesSize;)

        #region public long TotalFilesSize

        public long TotalFilesSize
        {
            get { return _totalFilesSize; }
            set
            {
                if (_totalFilesSize == value) return;
                _totalFilesSize = value;
                NotifyOfPropertyChange(() => TotalFilesSize);
                // TotalFilesSizeFormatted has no setter, so this is the only place where its
                // binding learns that the text changed.
                NotifyOfPropertyChange(() => TotalFilesSizeFormatted);
            }
        }

        #endregion (public long TotalFilesSize)

        #region public List<FileSystemFolderViewModel> Children { get; set; }

        /// <summary>
        /// A plain list with no notification. It is null until assigned, and adding or removing
        /// items does not update a bound tree.
        /// </summary>
        public List<FileSystemFolderViewModel> Children { get; set; }

        #endregion (public List<FileSystemFolderViewModel> Children { get; set; })

        #region public static string FormatSize(long sizeInBytes)

        /// <summary>
        /// Picks the largest unit among bytes, kilobytes and megabytes that gives a whole number of
        /// at least one, using integer division. The fraction is dropped, not rounded. For example,
        /// 1536 gives "1" KB, and 5,000,000 gives 5,000,000 / 1,048,576 = 4.77, shown as "4" MB.
        /// There is no gigabyte step, so 3 GiB prints as 3072 MB. Negative sizes are below 1024, so
        /// they print as bytes. Unit labels come from the localized Strings resources.
        /// </summary>
        public static string FormatSize(long sizeInBytes)
        {
            if (sizeInBytes < 1024) // Bytes
            {
                return $"{sizeInBytes} {Strings.IDS_Bytes}";
            }

            if (sizeInBytes < 1024 * 1024) // KBytes
            {
                return $"{sizeInBytes / 1024} {Strings.IDS_KB}";
            }

            return $"{sizeInBytes / (1024 * 1024)} {Strings.IDS_MB}";
        }

        #endregion (public static string FormatSize(long sizeInBytes))
    }
}
