/*
 * Marker level for positions inside a footnote; the given Footnote element is the starting node,
 * and any Footnote element counts as the boundary.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
    internal class FootnoteLevel : TextMkrLevel
	{
		public FootnoteLevel(Footnote note, OpenXmlPart part) : base(part)
		{
			Level = LevelType.Footnote;
            m_node = note;
		}
		
		internal FootnoteLevel(FootnoteLevel level) : base(level)
		{
		}
		internal override bool AtBoundingNode(OpenXmlElement node)
		{
			return (node is Footnote);
		}
		/// <summary>
		/// Climbs parent links to the nearest enclosing Footnote, so the current node has to sit
		/// inside one for the loop to stop.
		/// </summary>
		internal override OpenXmlElement GetBoundingNode()
		{
			OpenXmlElement ptr = m_node;
			while (!(ptr is Footnote))
			{
				ptr = ptr.Parent;
			}
			return ptr;
		}


		internal override MkrLevel CreateCopy()
		{
			MkrLevel copy = new FootnoteLevel(this);
			return copy;
		}
	}
}
