/*
 * Marker level for positions inside an endnote; the given Endnote element is the starting node,
 * and any Endnote element counts as the boundary.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
    internal class EndnoteLevel : TextMkrLevel
	{
		public EndnoteLevel(Endnote cmt, OpenXmlPart part) : base(part)
		{
			Level = LevelType.Endnote;
            m_node = cmt;
		}

		internal EndnoteLevel(EndnoteLevel level) : base(level)
		{
		}
		internal override bool AtBoundingNode(OpenXmlElement node)
		{
			return (node is Endnote);
		}
		/// <summary>
		/// Climbs parent links to the nearest enclosing Endnote, so the current node has to sit
		/// inside one for the loop to stop.
		/// </summary>
		internal override OpenXmlElement GetBoundingNode()
		{
			OpenXmlElement ptr = m_node;
			while (!(ptr is Endnote))
			{
				ptr = ptr.Parent;
			}
			return ptr;
		}

		internal override MkrLevel CreateCopy()
		{
			MkrLevel copy = new EndnoteLevel(this);
			return copy;
		}
	}
}
