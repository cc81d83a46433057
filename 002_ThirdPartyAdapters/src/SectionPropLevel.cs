/*
 * Marker level positioned on a SectionProperties element. It derives from MkrLevel directly, so it
 * carries no text offsets or run formatting. It finds its bounding node by climbing parents to the
 * nearest SectionProperties.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
	internal class SectionPropLevel : MkrLevel
	{
		public SectionPropLevel(OpenXmlPart part, SectionProperties sectProps) : base(part)
		{
			Level = LevelType.SectProp;
			Node = sectProps;
		}
		internal SectionPropLevel(SectionPropLevel level) : base(level)
		{
		}
		internal override bool AtBoundingNode(OpenXmlElement node)
		{
			return (node is SectionProperties);
		}
		internal override OpenXmlElement GetBoundingNode()
		{
			OpenXmlElement ptr = m_node;
			while (!(ptr is SectionProperties))
			{
				ptr = ptr.Parent;
			}
			return ptr;
		}

		internal override MkrLevel CreateCopy()
		{
			MkrLevel copy = new SectionPropLevel(this);
			return copy;
		}
	}


}
