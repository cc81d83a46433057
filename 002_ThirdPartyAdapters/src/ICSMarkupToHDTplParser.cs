/*
 * Callbacks a markup parser invokes: start and end of parsing, characters, cells, breaks, document
 * variables and table rows.
 */
using System;

namespace MeldeRa
{
    public interface ICSMarkupToHDTplParser
    {
        bool OnBeginParse();
        bool OnChar(char ch, bool inTbl);
        bool OnCell(UInt32 col, UInt32 row);
        bool OnBreak(BreakType type, bool inTbl);
        bool OnEndParse();
        bool OnDocVar(String name, String value);
        void OnTableRow(int nRow);
    }
}
