/*
 * Marker level for positions inside a Word comment; the given Comment element is the starting
 * node, and any Comment element counts as the boundary.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
    internal class CommentLevel : TextMkrLevel
	{
		public CommentLevel(Comment cmt, OpenXmlPart part) : base(part)
		{
			Level = LevelType.Comment;
            m_node = cmt;
		}
		
		internal CommentLevel(CommentLevel level) : base(level)
		{
		}
		internal override bool AtBoundingNode(OpenXmlElement node)
		{
			return (node is Comment);
		}
		/// <summary>
		/// Climbs parent links to the nearest enclosing Comment, so the current node has to sit
		/// inside one for the loop to stop.
		/// </summary>
		internal override OpenXmlElement GetBoundingNode()
		{
			OpenXmlElement ptr = m_node;
			while (!(ptr is Comment))
			{
				ptr = ptr.Parent;
			}
			return ptr;
		}


		internal override MkrLevel CreateCopy()
		{
			MkrLevel copy = new CommentLevel(this);
			return copy;
		}
	}
}
