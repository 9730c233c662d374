// Stands in for FlexCel.Core: the cell format, cell address, cell range, named range and sheet visibility types that
// 005 and the XlsFile stand-in use.
using System;
using System.Linq;

namespace FlexCel.Core
{
    [Flags]
    public enum TFlxFontStyles
    {
        None = 0,
        Bold = 1
    }

    public class TFlxFont
    {
        public TFlxFontStyles Style { get; set; }
    }

    public class TFlxFormat
    {
        public TFlxFont Font { get; } = new TFlxFont();

        public static TFlxFormat CreateStandard2007() => new TFlxFormat();
    }

    public enum TXlsSheetVisible
    {
        Visible,
        Hidden,
        VeryHidden
    }

    public class TCellAddress
    {
        public TCellAddress(int row, int col)
        {
            Row = row;
            Col = col;
        }

        public int Row { get; }
        public int Col { get; }
    }

    // A range such as "A1:B2" or "Sheet1!$A$1:$B$2"; Top and Left are its first cell's row and column.
    public class TXlsCellRange
    {
        public TXlsCellRange(string cellRange)
        {
            var first = cellRange.Substring(cellRange.LastIndexOf('!') + 1).Split(':')[0].Replace("$", "");
            var letters = new string(first.TakeWhile(char.IsLetter).ToArray());
            Left = letters.ToUpperInvariant().Aggregate(0, (col, ch) => col * 26 + ch - 'A' + 1);
            Top = int.Parse(first.Substring(letters.Length));
        }

        public int Top { get; }
        public int Left { get; }
    }

    // A defined name; CellRef is its range without sheet and $ (for example "A1:B2").
    public class TXlsNamedRange
    {
        public TXlsNamedRange(string name, string refersTo)
        {
            Name = name;
            CellRef = refersTo.Substring(refersTo.LastIndexOf('!') + 1).Replace("$", "");
        }

        public string Name { get; }
        public string CellRef { get; }
    }
}
