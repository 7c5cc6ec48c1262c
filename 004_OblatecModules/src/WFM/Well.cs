using System.Text.RegularExpressions;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Modules.WFM
{
    /// <summary>
    /// Reads and writes plate well names such as "B7" or "B07": the row letter (A = 1) and the
    /// column number, both 1-based, so 0 stays free for "no position".
    /// </summary>
    public static class Well
    {
        static readonly Regex WellName = new Regex(@"^\s*([A-Za-z])0*(\d{1,2})\s*$");

        public static int ExtractRow(string well)
        {
            return char.ToUpperInvariant(Match(well).Groups[1].Value[0]) - 'A' + 1;
        }

        public static int ExtractCol(string well)
        {
            return int.Parse(Match(well).Groups[2].Value);
        }

        /// <summary>
        /// Row 2, column 7 gives "B07".
        /// </summary>
        public static string Format(int row, int col)
        {
            return (char)('A' + row - 1) + col.ToString("00");
        }

        static Match Match(string well)
        {
            var match = WellName.Match(well ?? "");
            if (!match.Success)
                throw new UserMessageException(ErrorCode.InvalidInputFormat, "Invalid well: " + well);
            return match;
        }
    }
}
