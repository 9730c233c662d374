/*
 * Lets the user split sor files into bidirectional pairs using two trace-name tokens, and rebuilds
 * the pairing whenever either token changes. Unpaired files live in FileNames and matched pairs in
 * BidirPairs. Setting LeftTraceName or RightTraceName runs RefreshTrace, which first returns every
 * pair to FileNames and then regroups from scratch, so results never depend on earlier pairings.
 * BidirNamesProposer guesses the two tokens from the full set of names: either the two names
 * themselves, or two differing prefixes before a digit suffix. OK is set from the pair count after
 * each regrouping done with both tokens present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Caliburn.Micro; 
using FiberizerShared;
using FiberizerWeb.Tasks;
using Fiberizer.Common;
using Languages;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class BidirWizardViewModel : ScreenDialogViewModel
    {
        private BindableCollection<FileNameViewModel> _fileNames;
        private BindableCollection<BidirPairsViewModel> _bidirPairs;
        private string _leftTraceName;
        private string _rightTraceName;
        /// <summary>
        /// Lookup key for files matching neither token; groups under this key are never paired.
        /// </summary>
        private const string NotProcessedKey = "_notprocessed";
        /// <summary>
        /// Names without extension already added through AddFiles; it drops repeats both across
        /// calls and within one selection.
        /// </summary>
        private readonly HashSet<string> _fileNamesSet = new HashSet<string>();
        /// <summary>
        /// Only the upload constructor sets this.
        /// </summary>
        private readonly IMessageBoxService _messageBoxService;
        
        /// <summary>
        /// Create mode: files are given up front and tokens are proposed at once, which may already
        /// pair some of them.
        /// </summary>
        public BidirWizardViewModel(IEnumerable<FileNameViewModel> sorFiles)
        {
            OkButtonText = Strings.IDS_Create;

            _fileNames = new BindableCollection<FileNameViewModel>(sorFiles);
            _bidirPairs = new BindableCollection<BidirPairsViewModel>();

            ProposeNames();

        }

        public bool UploadingMode { get; set; }
        /// <summary>
        /// Upload mode: starts empty, and files arrive through AddFiles, whose validation errors
        /// are shown through the service.
        /// </summary>
        public BidirWizardViewModel(IMessageBoxService messageBoxService)
        {
            OkButtonText = Strings.IDS_Upload;

            _fileNames = new BindableCollection<FileNameViewModel>();
            _bidirPairs = new BindableCollection<BidirPairsViewModel>();
            _messageBoxService = messageBoxService;
            UploadingMode = true;
        }

        /// <summary>
        /// Call back for Browse files button
        /// </summary>
        public void AddFiles()
        {
            IEnumerable<IFileInfo> newFiles = OpenFileDialogsEx.OpenSor();
            // No selection leaves both lists as they are.
            if (newFiles == null)
                return;
            var validatingFiles = newFiles.ToList();
            var validator = new UploadFilesValidator(validatingFiles);
            // A null validation result stops the whole add, so none of the selected files is kept.
            if (validator.ValidateAndShowErrors(_messageBoxService) == null)
            {
                return;
            }

            foreach (IFileInfo file in validatingFiles)
            {
                var fname = Path.GetFileNameWithoutExtension(file.Name);
                // Files are keyed by name without extension, so a second a.sor from another folder
                // counts as a repeat and is skipped.
                if (_fileNamesSet.Contains(fname)) continue; //double sor imposible
                _fileNamesSet.Add(fname);
                FileNames.Add(new FileNameViewModel(fname, file));
            }

            // Tokens are proposed again over all names, so adding files can replace tokens the
            // user typed.
            ProposeNames();
        }
        
        /// <summary>
        /// Text of OK Button. You should set it in corresponding constructor.
        /// </summary>
        public string OkButtonText { get; set; }

        public BindableCollection<FileNameViewModel> FileNames
        {
            get => _fileNames;
            set
            {
                if (Equals(value, _fileNames))
                    return;
                _fileNames = value;
                NotifyOfPropertyChange(() => FileNames);
            }
        }

        /// <summary>
        /// Bidirectional trace pairs
        /// </summary>
        public BindableCollection<BidirPairsViewModel> BidirPairs
        {
            get => _bidirPairs;
            set
            {
                if (Equals(value, _bidirPairs))
                    return;
                _bidirPairs = value;
                NotifyOfPropertyChange(() => BidirPairs);
            }
        }

        public string LeftTraceName
        {
            get => _leftTraceName;

            set
            {
                if (value == _leftTraceName)
                    return;
                SetLeftTraceName(value);
            }
        }

        private void SetLeftTraceName(string value)
        {
            // The field is set before RefreshLeft because RefreshTrace reads LeftTraceName.
            _leftTraceName = value;
            RefreshLeft();
            NotifyOfPropertyChange(() => LeftTraceName);
        }

        public string RightTraceName
        {
            get => _rightTraceName;

            set
            {
                if (value == _rightTraceName)
                    return;
                SetRightTraceName(value);
            }
        }

        private void SetRightTraceName(string value)
        {
            _rightTraceName = value;
            RefreshRight();
            NotifyOfPropertyChange(() => RightTraceName);
        }

        private void RefreshLeft()
        {
            RefreshTrace();
            foreach (var singleTrace in _fileNames)
            {
                // RefreshTrace has already removed paired files, so only unpaired ones are flagged
                // here. The empty check is needed because IsLeft is true for every name when the
                // token is empty.
                singleTrace.IsLeftBidir = !string.IsNullOrEmpty(LeftTraceName) && IsLeft(singleTrace.Name);
            }
        }

        private void RefreshRight()
        {
            RefreshTrace();
            foreach (var singleTrace in _fileNames)
            {
                // Same as RefreshLeft, for the right token.
                singleTrace.IsRightBidir = !string.IsNullOrEmpty(RightTraceName) && IsRight(singleTrace.Name);
            }
        }

        /// <summary>
        /// Undoes any earlier pairing and regroups all files. Example: with tokens "A-B" and "B-A",
        /// the files "A-B 001" and "B-A 001" both get the key "001" and become one pair, with the
        /// left file first.
        /// </summary>
        public void RefreshTrace()
        {
            BackFromBidir();
            // Without both tokens nothing is paired, and CanOk is left as it was.
            if (string.IsNullOrEmpty(LeftTraceName) || string.IsNullOrEmpty(RightTraceName))
            {
                return;
            }

            // The key selector also sets each file's IsLeftBidir and IsRightBidir. ToLookup runs
            // it eagerly, so the flags are final before the grouping loop, and removing files from
            // FileNames below does not disturb this enumeration.
            var subset = _fileNames.OrderBy(x => x.Name).ToLookup(x =>
            {
                // The longer token is tested first, so a name holding both is classed by it. With
                // tokens "AB" and "B", the name "AB 1" counts as left and gets the key "1".
                if (LeftTraceName.Length >= RightTraceName.Length)
                {
                    x.IsLeftBidir = IsLeft(x.Name);
                    if (x.IsLeftBidir)
                    {
                        x.IsRightBidir = false;
                        // The key is the name with every case-insensitive occurrence of the token
                        // removed and outer spaces trimmed: "a-b 001" gives "001".
                        return Regex.Replace(x.Name,
                                Regex.Escape(LeftTraceName),
                                "",
                                RegexOptions.IgnoreCase
                            )
                            .Trim(' ');
                    }

                    x.IsRightBidir = IsRight(x.Name);
                    if (x.IsRightBidir)
                    {
                        x.IsLeftBidir = false;
                        return Regex.Replace(
                                x.Name,
                                Regex.Escape(RightTraceName),
                                "",
                                RegexOptions.IgnoreCase
                            )
                            .Trim(' ');
                    }
                }
                else
                {
                    x.IsRightBidir = IsRight(x.Name);
                    if (x.IsRightBidir)
                    {
                        x.IsLeftBidir = false;
                        return Regex.Replace(
                                x.Name,
                                Regex.Escape(RightTraceName),
                                "",
                                RegexOptions.IgnoreCase
                            )
                            .Trim(' ');
                    }

                    x.IsLeftBidir = IsLeft(x.Name);
                    if (x.IsLeftBidir)
                    {
                        x.IsRightBidir = false;
                        return Regex.Replace(x.Name,
                                Regex.Escape(LeftTraceName),
                                "",
                                RegexOptions.IgnoreCase
                            )
                            .Trim(' ');
                    }
                }

                return NotProcessedKey;
            });

            foreach (var group in subset)
            {
                var pair = group.ToList();
                // Only a group of exactly two files can pair; three files sharing a key all stay
                // unpaired.
                if (group.Key == NotProcessedKey || pair.Count != 2)
                    continue;

                FileNameViewModel fl, fr;
                // The two files must be one left and one right, so two left files sharing a key
                // are skipped; fl is the left file whatever the sort order.
                if (pair[0].IsLeftBidir && pair[1].IsRightBidir)
                {
                    fl = pair[0];
                    fr = pair[1];
                }
                else if (pair[0].IsRightBidir && pair[1].IsLeftBidir)
                {
                    fl = pair[1];
                    fr = pair[0];

                }
                else
                    continue;
                var items = new BidirPairsViewModel()
                {
                    FirstSorName = fl,
                    SecondSorName = fr
                };
                BidirPairs.Add(items);

                // Paired files leave FileNames, and BackFromBidir puts them back on the next
                // refresh.
                FileNames.Remove(fl);
                FileNames.Remove(fr);
            }

            CanOk = BidirPairs.Count > 0;
        }

        /// <summary>
        /// Case-insensitive substring test; an empty token matches any name, so callers guard
        /// against it.
        /// </summary>
        private bool IsLeft(string name)
        {
            return (name.IndexOf(LeftTraceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }
        
        private bool IsRight(string name)
        {
            return (name.IndexOf(RightTraceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Each pair goes back to the front of FileNames with its first file ahead of its second;
        /// pairs handled later end up nearer the top.
        /// </summary>
        private void BackFromBidir()
        {
            foreach (var bidir in _bidirPairs)
            {
                FileNames.Insert(0,bidir.SecondSorName);
                FileNames.Insert(0, bidir.FirstSorName);
            }

            BidirPairs.Clear();
        }

        private void ProposeNames()
        {
            // Paired names are included so the proposal sees every file, not only the unpaired
            // ones.
            var bidir = _bidirPairs.SelectMany(x => new[] {x.FirstSorName.Name, x.SecondSorName.Name});
            var notBidir = _fileNames.Select(x => x.Name);
            var propser = new BidirNamesProposer(bidir.Concat(notBidir));
            if (propser.Check())
            {
                // Setting left regroups with the old right token, and setting right regroups
                // again; since each regroup starts with BackFromBidir, only the final pair of
                // tokens matters.
                SetLeftTraceName(propser.AName);
                SetRightTraceName(propser.BName);
            }
            else
            {
                // Clearing both tokens leaves every file unpaired.
                SetLeftTraceName(string.Empty);
                SetRightTraceName(string.Empty);
            }
        }
    }

    public class BidirNamesProposer
    {
        /// <summary>
        /// Joins two names around their shared ending: "NodeA_1" and "NodeB_1" share "_1" and give
        /// "NodeA-NodeB_1".
        /// </summary>
        public static string ProposeName(string abName, string baName)
        {
            string commonEnd = CommonEnd(abName, baName);
            return $"{RemoveCommonEnd(abName, commonEnd.Length)}-{RemoveCommonEnd(baName, commonEnd.Length)}{commonEnd}";
        }

        /// <summary>
        /// Names are sorted case-insensitively, so Check and the prefix scan see them in a fixed
        /// order.
        /// </summary>
        public BidirNamesProposer(IEnumerable<string> names)
        {
            _names = names.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Two names become the tokens as they stand, and one or three names give no proposal. With
        /// four or more names, "A-B 001", "A-B 002", "B-A 001" and "B-A 002" split "A-B 001" into
        /// "A-B " and "001". The other name ending in "001" gives "B-A ", and the shared trailing
        /// space is cut, so AName is "A-B" and BName is "B-A".
        /// </summary>
        public bool Check()
        {
            if (_names.Count == 2)
            {
                AName = _names[0];
                BName = _names[1];
                return true;
            }

            if (_names.Count < 4) return false;

            ParsedName parsed = null;
            // Only the first half of the sorted names is tried as the A side.
            for (int i = 0; i < _names.Count / 2; i++)
            {
                parsed = ParseNameToPrefixSuffix(_names[i]);
                if (parsed != null)
                    break;
            }

            if (parsed != null)
            {
                var prefixB = GetPrefixB(parsed.StaticPrefix, parsed.DynamicSuffix);
                if (!string.IsNullOrEmpty(prefixB))
                {
                    // A shared ending such as a separator is stripped from both prefixes.
                    var common = CommonEnd(parsed.StaticPrefix, prefixB);
                    AName = RemoveCommonEnd(parsed.StaticPrefix, common.Length);
                    BName = RemoveCommonEnd(prefixB, common.Length);
                    return true;
                }
            }

            return false;
        }

        public string AName { get; private set; }

        public string BName { get; private set; }

        /// <summary>
        /// Walks both strings backward, comparing upper-invariant characters, and returns the
        /// matching tail with left's casing; the result is empty when the last characters differ.
        /// </summary>
        private static string CommonEnd(string left, string rigth)
        {
            int il = left.Length - 1;
            int ir = rigth.Length - 1;

            var result = string.Empty;
            for (; il >= 0 && ir >= 0; il--, ir--)
            {
                if (char.ToUpperInvariant(left[il]) != char.ToUpperInvariant(rigth[ir]))
                    break;

                result = left[il] + result;
            }

            return result;
        }

        /// <summary>
        /// commonEndLength must not exceed str's length, which holds for lengths taken from
        /// CommonEnd on the same string.
        /// </summary>
        private static string RemoveCommonEnd(string str, int commonEndLength)
        {
            return str.Substring(0, str.Length - commonEndLength);   
        }

        private class ParsedName
        {
            public string StaticPrefix;
            public string DynamicSuffix;
        }

        private ParsedName ParseNameToPrefixSuffix(string name)
        {
            // Digit runs are tried from the rightmost leftward, so the shortest suffix is tried
            // first: "X 12 a 3" tries "3" and then "12 a 3".
            for (var match = Regex.Match(name, @"\d+", RegexOptions.IgnoreCase | RegexOptions.RightToLeft | RegexOptions.CultureInvariant); match.Success; match = match.NextMatch())
            {
                var prefix = name.Substring(0, match.Index);
                var suffix = name.Substring(match.Index);
                // The suffix must end exactly two names. Because the name itself always counts, a
                // non-unique prefix means at least one other name starts with it too.
                if (MatchTwoSuffix(suffix) && !IsUniquePrefix(prefix))
                {
                    return new ParsedName(){StaticPrefix = prefix, DynamicSuffix = suffix};
                }
            }

            return null;
        }

        private bool MatchTwoSuffix(string suffix)
        {
            return _names.Count(x => x.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) == 2;
        }

        private bool IsUniquePrefix(string prefix)
        {
            return _names.Count(x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) == 1;
        }

        private string GetPrefixB(string prefixA, string dynamicSuffix)
        {
            // The first name outside prefix A that ends with the same suffix supplies prefix B as
            // its text before the suffix; the result is empty when no such name exists.
            var result = _names.FirstOrDefault( x=> !x.StartsWith(prefixA, StringComparison.OrdinalIgnoreCase) && x.EndsWith(dynamicSuffix, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(result))
                return string.Empty;
            return result.Substring(0, result.Length - dynamicSuffix.Length);
        }

        private readonly List<string> _names;
    }
    //messages
    public class ChildValidationMessage
    {
        public string PropertyName { get; set; }
        public bool IsValid { get; set; }
    }
}
