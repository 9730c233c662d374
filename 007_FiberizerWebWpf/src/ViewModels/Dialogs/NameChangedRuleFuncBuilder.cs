/*
 * Declares the two rule contracts used by the name dialogs, plus a rule that rejects characters
 * invalid in Windows file names or paths.
 */
using System.Linq;
using Languages;

namespace FiberizerWeb.ViewModels.Dialogs
{
  public interface INameValidationRule
  {
    string ErrorMessage { get; set; }
    bool IsTrueFor(string name);
  }

  public interface INameChangedRule
  {
    bool IsTrueFor(string name);
  }

  public class NameProhibitedSymbolRule : INameValidationRule
  {
    public string ErrorMessage { get; set; }
    public static readonly char[] ProhibitedSymbols = System.IO.Path.GetInvalidFileNameChars()
        .Concat(System.IO.Path.GetInvalidPathChars()).Distinct().ToArray();

    public bool IsTrueFor(string name)
    {
      // Only the first offending character is reported, e.g. "a:b" fails on ':' at index 1.
      var prohibitedSymbolIndex = name.IndexOfAny(ProhibitedSymbols);

      if (prohibitedSymbolIndex != -1)
      {
        ErrorMessage = string.Format(Strings.IDS_X_is_invalid_on_Win,
          name[prohibitedSymbolIndex]);
        return false;
      }

      return true;
    }
  }
}
