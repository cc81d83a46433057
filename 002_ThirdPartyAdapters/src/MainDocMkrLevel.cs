/*
 * Marker level for the main document part: the Document element is the boundary, the part's root
 * is the bounding node, and SectionProperties elements are reported as ghost nodes.
 */
using System.Runtime.Serialization.Formatters.Binary;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
	internal class MainDocMkrLevel : TextMkrLevel
	{
		public MainDocMkrLevel(OpenXmlPart part) : base(part)
		{
			Level = LevelType.MainDoc;
		}
		internal MainDocMkrLevel(MainDocMkrLevel level) : base(level)
		{
		}
		internal override bool AtBoundingNode(OpenXmlElement node)
		{
            return (node is Document);
		}

		internal override OpenXmlElement GetBoundingNode()
		{
			return m_part.RootElement;
		}
		
		internal override MkrLevel CreateCopy()
		{
			MkrLevel copy = new MainDocMkrLevel(this);
			return copy;
		}
		
		/// <summary>
		/// The note, comment and header levels keep the inherited ghost-node test.
		/// </summary>
		internal override bool IsGhostNode(OpenXmlElement node)
		{
			return (node is SectionProperties);
		}


	}
}
