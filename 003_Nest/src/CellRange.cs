using System.Text.RegularExpressions;

namespace Obberio.Nest;

/// <summary>
/// A rectangular range of worksheet cells, such as the "A1:C3" of a merged cell.
/// </summary>
public class CellRange
{
    public CellReference TopLeft { get; private set; }
    public CellReference BottomRight { get; private set; }

    public static CellRange From(string start, string end)
    {
        return new CellRange { TopLeft = CellReference.From(start), BottomRight = CellReference.From(end) };
    }

    public class CellReference
    {
        public string Column { get; private set; }
        public int RowID { get; private set; }

        public static CellReference From(string reference)
        {
            Match match = Regex.Match(reference, "^([A-Z]+)([0-9]+)$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new FormatException($"'{reference}' is not a cell reference");
            }

            return new CellReference { Column = match.Groups[1].Value.ToUpperInvariant(), RowID = int.Parse(match.Groups[2].Value) };
        }
    }
}
