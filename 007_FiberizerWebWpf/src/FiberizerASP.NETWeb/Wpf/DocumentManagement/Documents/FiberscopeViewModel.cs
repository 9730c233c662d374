/*
 * Holds the view state for a single fiberscope JPEG. The constructor reads the image's EXIF
 * description and parses it into FiberscopeData. It then cuts the picture into a left half, shown
 * as Analysed, and a right half, shown as Original. The parsed conclusion sets TextInfo, IsPass
 * and ShowResultTable. Caption and tile selection both read the shared FilesPanelViewModel from
 * the IoC container. Choosing a tile that belongs to another index makes that panel open the
 * tile's file instead of raising a change notification.
 */
namespace FiberizerWeb.DocumentManagement.Documents
{
    using System;
    using System.IO;
    using System.Linq.Expressions;
    using System.Runtime.InteropServices;
    using System.Windows.Media.Imaging;

    using AbstractUi.Document;

    using Caliburn.Micro;

    using ExifLib;

    using Fiberizer.Common.Fiberscope;

    using FiberizerWeb.Infrastructure;
    using FiberizerWeb.ViewModels;

    public class FiberscopeViewModel : PropertyChangedBase, ISupportFullSize
    {
        #region Fields

        private readonly string _caption;
        private BitmapSource _original;
        private BitmapSource _analysed;
        private string _textInfo;
        private bool _isPass;
        private FiberscopeData _fiberscopeData;
        private FiberscopeTileViewModel[] _tiles;
        private FiberscopeTileViewModel _selectedTile;

        #endregion

        public string Caption
        {
            get
            {
                // A null or empty Tiles array falls back to the creator's name captured at
                // construction. Otherwise the caption shows the selected collection and this
                // file's index; for example, collection "A" with Index 5 gives "A     #5".
                return Tiles?.Length > 0 ? $"{IoC.Get<FilesPanelViewModel>().SelectedCollection.Name}     #{FiberscopeData.Index}" : _caption;
            }
        }

        public BitmapSource Original
        {
            get => _original;
            set
            {
                if (_original == value)
                {
                    return;
                }
                _original = value;
                NotifyOfPropertyChange(() => Original);
            }
        }

        public BitmapSource Analysed
        {
            get => _analysed;
            set
            {
                if (_analysed == value)
                {
                    return;
                }
                _analysed = value;
                NotifyOfPropertyChange(() => Analysed);
            }
        }

        public string TextInfo
        {
            get => _textInfo;
            set
            {
                if (_textInfo == value)
                {
                    return;
                }
                _textInfo = value;
                NotifyOfPropertyChange(() => TextInfo);
            }
        }

        public bool IsPass
        {
            get => _isPass;
            set
            {
                if (_isPass == value)
                {
                    return;
                }
                _isPass = value;
                NotifyOfPropertyChange(() => IsPass);
            }
        }
        
        public FiberscopeData FiberscopeData
        {
            get { return _fiberscopeData; }
            set
            {
                if (Equals(value, _fiberscopeData))
                {
                    return;
                }
                _fiberscopeData = value;
                NotifyOfPropertyChange(() => FiberscopeData);
            }
        }

        public FiberscopeTileViewModel[] Tiles
        {
            get => _tiles;
            set
            {
                if (value == _tiles)
                {
                    return;
                }
                _tiles = value;
                NotifyOfPropertyChange(() => Tiles);
                // Caption is derived from Tiles, so bindings on it must be told to re-read when
                // the tiles change.
                NotifyOfPropertyChange(() => Caption);
            }
        }

        public FiberscopeTileViewModel SelectedTile
        {
            get => _selectedTile;
            set
            {
                if (value == _selectedTile)
                {
                    return;
                }
                _selectedTile = value;
                // The new tile is stored in both branches. Only a tile whose Index matches this
                // file's data raises a SelectedTile notification; any other tile makes the files
                // panel open that tile's file instead.
                if (_selectedTile.Index == FiberscopeData.Index)
                {
                    NotifyOfPropertyChange(() => SelectedTile);
                }
                else
                {
                    NavigateToFile(_selectedTile.FileId);
                }
            }
        }

        public string Nothing { get; set; }

        /// <summary>
        /// This is true only when the conclusion is Passed or Failed.
        /// </summary>
        public bool ShowResultTable => FiberscopeData.Conclusion != FiberscopeData.AnalyserConclusion.Not_defined && (FiberscopeData.Conclusion == FiberscopeData.AnalyserConclusion.Passed || FiberscopeData.Conclusion == FiberscopeData.AnalyserConclusion.Failed);

        public bool IsMultiMode => FiberscopeData.MultiMode;

        public IFullSizeManager FullSizeManager { get; private set; }

        public UserCloudSettings UserCloudSettings => IoC.Get<UserCloudSettings>();

        /// <summary>
        /// The bytes must be a JPEG whose EXIF description holds the fiberscope data.
        /// FiberscopeData is set before TextInfo and IsPass because both read its Conclusion.
        /// </summary>
        public FiberscopeViewModel(IHaveName creator, IFullSizeManager fullSizeManager, byte[] fscope)
        {
            FullSizeManager = fullSizeManager;
            Nothing = "-";
            _caption = creator.Name;
            var jpegInfo = ExifReader.ReadJpeg(fscope, string.Empty);
            // The EXIF Description text carries the serialised analysis result that is parsed
            // here.
            FiberscopeData = FiberscopeDataHelpers.ParseFiberscopeData(jpegInfo.Description);
            var bitmapSources = LoadImages(fscope);
            Analysed = bitmapSources.Analysed;
            Original = bitmapSources.Original;
            // The enum name becomes display text; for example, Not_defined becomes "NOT DEFINED".
            TextInfo = FiberscopeData.Conclusion.ToString().Replace('_', ' ').ToUpper();
            IsPass = FiberscopeData.Conclusion == FiberscopeData.AnalyserConclusion.Passed;
        }

        /// <summary>
        /// Carries the two image halves produced by LoadImages back to the caller.
        /// </summary>
        public struct BitmapSources
        {
            public BitmapSource Original { get; set; }
            public BitmapSource Analysed { get; set; }
        }

        /// <summary>
        /// Decodes the full image and splits it vertically into two halves of equal width: the left
        /// goes to Analysed and the right to Original. With an odd width the last column is
        /// dropped; for example, width 1001 gives halfWidth 500, copying columns 0–499 and 500–999
        /// and ignoring column 1000.
        /// </summary>
        public static BitmapSources LoadImages(byte[] imageBytes)
        {
            using (var stream = new MemoryStream(imageBytes, 0, imageBytes.Length))
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
                // The decoded image is copied into a writable bitmap inside the using block, so
                // its pixels are read while the stream is still open.
                var bitmap = new WriteableBitmap(bitmapImage);
                var halfWidth = bitmap.PixelWidth / 2;
                var analysedWriteableBitmap = new WriteableBitmap(halfWidth, bitmap.PixelHeight,
                                                                  bitmapImage.DpiX, bitmapImage.DpiY,
                                                                  bitmapImage.Format, bitmapImage.Palette);
                var originalWriteableBitmap = new WriteableBitmap(halfWidth, bitmap.PixelHeight,
                                                                  bitmapImage.DpiX, bitmapImage.DpiY,
                                                                  bitmapImage.Format, bitmapImage.Palette);
                // The context exposes the pixels as a flat row-major array, so pixel (row, column)
                // sits at row * Width + column; for example, width 1000, row 2, column 10 gives
                // index 2010.
                using (var bmpContext = bitmap.GetBitmapContext())
                {
                    for (var row = 0; row < bitmap.PixelHeight; row++)
                    {
                        using (var bmpContext2 = analysedWriteableBitmap.GetBitmapContext())
                        {
                            var offset = row * bmpContext.Width;
                            // The target is only halfWidth wide, so its row offset uses its own
                            // width, not the source width.
                            var offset2 = row * bmpContext2.Width;
                            for (var column = 0; column < halfWidth; column++)
                            {
                                var pixel = bmpContext.Pixels[offset + column];
                                bmpContext2.Pixels[offset2 + column] = pixel;
                            }
                        }
                    }
                    for (var row = 0; row < bitmap.PixelHeight; row++)
                    {
                        using (var bmpContext2 = originalWriteableBitmap.GetBitmapContext())
                        {
                            var offset = row * bmpContext.Width;
                            var offset2 = row * bmpContext2.Width;
                            // Right-half columns are shifted left by halfWidth; with halfWidth
                            // 500, source column 500 lands in target column 0.
                            for (var column = halfWidth; column < halfWidth * 2; column++)
                            {
                                var pixel = bmpContext.Pixels[offset + column];
                                bmpContext2.Pixels[offset2 + column - halfWidth] = pixel;
                            }
                        }
                    }
                }
                return new BitmapSources {Analysed = analysedWriteableBitmap, Original = originalWriteableBitmap};
            }
        }

        private void NavigateToFile(Guid fileId)
        {
            var filesPanelViewModel = IoC.Get<FilesPanelViewModel>();
            // The returned task is not awaited, so the SelectedTile setter returns before the
            // selection finishes.
            filesPanelViewModel.SelectFileAsync(filesPanelViewModel.SelectedCollection, fileId);
        }
    }
}
