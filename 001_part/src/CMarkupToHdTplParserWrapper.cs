/*
 * Every callback is passed unchanged through the raw maker pointer and its result is returned, so
 * the wrapper adds no state or checks of its own. The pointer is dereferenced on each call, so the
 * maker it points to must stay alive for as long as the wrapper is used.
 */
using System;
using MeldeRa;

// Hands DocxModelToHdTplFormProc the host's template maker: each parser callback goes on to the maker.
internal unsafe class CMarkupToHdTplParserWrapper : ICSMarkupToHDTplParser
{
	private IMarkupToHDTplMkr* m_pMkr;

	internal CMarkupToHdTplParserWrapper(IMarkupToHDTplMkr* pMkr)
	{
		m_pMkr = pMkr;
	}

	public bool OnBeginParse()
	{
		return m_pMkr->OnBeginParse();
	}

	public bool OnChar(char ch, bool inTbl)
	{
		return m_pMkr->OnChar(ch, inTbl);
	}

	public bool OnCell(uint col, uint row)
	{
		return m_pMkr->OnCell(col, row);
	}

	public bool OnBreak(BreakType type, bool inTbl)
	{
		return m_pMkr->OnBreak(type, inTbl);
	}

	public bool OnEndParse()
	{
		return m_pMkr->OnEndParse();
	}

	public bool OnDocVar(string name, string value)
	{
		return m_pMkr->OnDocVar(name, value);
	}

	/// <summary>
	/// Unlike the other callbacks, this one returns nothing, so a row notice cannot stop the parse.
	/// </summary>
	public void OnTableRow(int nRow)
	{
		m_pMkr->OnTableRow(nRow);
	}
}
