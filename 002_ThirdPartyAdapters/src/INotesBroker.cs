/*
 * Creates new footnotes or endnotes, returning each through an out parameter along with a success
 * flag.
 */
using W = DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace MeldeRa
{
	public interface INotesBroker
	{
        bool CreateNewFootnote(out FootnoteEndnoteType newNote);
        bool CreateNewEndnote(out FootnoteEndnoteType newNote);
	}
}
