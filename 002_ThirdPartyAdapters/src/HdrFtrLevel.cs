/*
 * Marker level for header and footer parts: Header or Footer elements count as the boundary, and
 * the bounding node is always the part's root element rather than the result of a climb from the
 * current node.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
	internal class HdrFtrLevel : TextMkrLevel
	{
		public HdrFtrLevel(OpenXmlPart part) : base(part)
		{
			Level = LevelType.HdrFtr;
		}
		internal HdrFtrLevel(HdrFtrLevel level) : base(level)
		{
		}
		internal override bool AtBoundingNode(OpenXmlElement node)
		{
			return (node is Header || node is Footer);
		}
		internal override OpenXmlElement GetBoundingNode()
		{
			return m_part.RootElement;
		}

		internal override MkrLevel CreateCopy()
		{
			MkrLevel copy = new HdrFtrLevel(this);
			return copy;
		}
		

	}
}
