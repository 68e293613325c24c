/*
 * Turns a flat list of bracket code-point pairs into a lookup built once, mapping each code point
 * to its partner and a type of 1 for opening or 2 for closing. GetBracketType gives 0, and
 * GetPairedBracket returns the input unchanged, for any code point not in the list.
 */
using System;

namespace Adapters;

internal static class BracketTable
{
    // Open/close bracket pairs: each even index is an opening bracket, the following entry its closing partner.
    private static readonly int[] PairedBracketTable =
    {
        40, 41, 91, 93, 123, 125, 3898, 3899, 3900, 3901, 5787, 5788, 8261, 8262, 8317, 8318,
        8333, 8334, 8968, 8969, 8970, 8971, 9001, 9002, 10088, 10089, 10090, 10091, 10092, 10093, 10094, 10095,
        10096, 10097, 10098, 10099, 10100, 10101, 10181, 10182, 10214, 10215, 10216, 10217, 10218, 10219, 10220, 10221,
        10222, 10223, 10627, 10628, 10629, 10630, 10631, 10632, 10633, 10634, 10635, 10636, 10637, 10640, 10639, 10638,
        10641, 10642, 10643, 10644, 10645, 10646, 10647, 10648, 10712, 10713, 10714, 10715, 10748, 10749, 11810, 11811,
        11812, 11813, 11814, 11815, 11816, 11817, 11861, 11862, 11863, 11864, 11865, 11866, 11867, 11868, 12296, 12297,
        12298, 12299, 12300, 12301, 12302, 12303, 12304, 12305, 12308, 12309, 12310, 12311, 12312, 12313, 12314, 12315,
        65113, 65114, 65115, 65116, 65117, 65118, 65288, 65289, 65339, 65341, 65371, 65373, 65375, 65376, 65378, 65379,
    };

    private static System.Collections.Generic.Dictionary<int, (int PairedBracket, int Type)> Build()
    {
        var map = new System.Collections.Generic.Dictionary<int, (int, int)>();

        // Steps over the list two at a time, so it must hold an even count; an odd count would
        // read past the end at i + 1.
        for (int i = 0; i < PairedBracketTable.Length; i += 2)
        {
            map[PairedBracketTable[i]] = (PairedBracketTable[i + 1], 1); // OPEN
            // A code point listed twice keeps whichever entry is written last, because the indexer
            // overwrites.
            map[PairedBracketTable[i + 1]] = (PairedBracketTable[i], 2); // CLOSE
        }

        return map;
    }

    /// <summary>
    /// Static initializers run in textual order, so this must stay below PairedBracketTable; placed
    /// above it, Build would read a null array.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<int, (int PairedBracket, int Type)> Table = Build();

    public static int GetBracketType(int c) =>
        Table.TryGetValue(c, out var entry) ? entry.Type : 0;

    public static int GetPairedBracket(int c) =>
        Table.TryGetValue(c, out var entry) ? entry.PairedBracket : c;
}
