// Stand-in for the native host's template maker (IMarkupToHDTplMkr), to which CMarkupToHdTplParserWrapper
// forwards the parser's callbacks. The host builds a HotDocs template from them; this one keeps the template
// text it is handed and gives it back.
using System.Runtime.InteropServices;
using System.Text;

internal struct IMarkupToHDTplMkr
{
    private int m_text; // gcroot<StringBuilder>

    private StringBuilder Text
    {
        get
        {
            if (m_text == 0)
                m_text = (int)(System.IntPtr)GCHandle.Alloc(new StringBuilder());
            return (StringBuilder)((GCHandle)(System.IntPtr)m_text).Target;
        }
    }

    internal bool OnBeginParse() { Text.Clear(); return true; }
    internal bool OnChar(char ch, bool inTbl) { Text.Append(ch); return true; }
    internal bool OnCell(uint col, uint row) { Text.Append("[cell " + row + "," + col + "]"); return true; }
    internal bool OnBreak(MeldeRa.BreakType type, bool inTbl) { Text.Append(type == MeldeRa.BreakType.ParagraphMark ? "¶" : "↵"); return true; }
    internal bool OnEndParse() { return true; }
    internal bool OnDocVar(string name, string value) { Text.Append("{" + name + "=" + value + "}"); return true; }
    internal void OnTableRow(int nRow) { Text.Append("[row " + nRow + "]"); }

    internal string GetText() { return Text.ToString(); }
}
