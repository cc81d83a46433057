/*
 * Adds character positions and run formatting to a marker level. A position is a pair: characters
 * in earlier Text nodes under the bounding node, plus an offset inside the current node.
 * Subclasses name the bounding node, CalcNodeOffset walks from it to recompute the first number,
 * and Validate checks the stored pair against that walk. Equality, hashing and ordering are
 * defined over these positions.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
	internal abstract class TextMkrLevel : MkrLevel
	{
		/// <summary>
		/// Character index inside the current node; for a Text node it may run from 0 to the text
		/// length.
		/// </summary>
		protected int m_txtOffset;
		/// <summary>
		/// Total length of Text nodes before the current node in document order, counted from the
		/// bounding node.
		/// </summary>
		protected int m_nodeTxtOffset;
		/// <summary>
		/// Forced run formatting, created on first use; null means nothing has been forced.
		/// </summary>
		protected RunFormatInfo m_runFormatInfo;

        public TextMkrLevel(OpenXmlPart part)
            : base(part)
		{
			m_txtOffset = 0;
			m_nodeTxtOffset = 0;
			m_runFormatInfo = null;
		}

		internal TextMkrLevel(TextMkrLevel level) : base(level)
		{
			Duplicate(level);
		}
		
		/// <summary>
		/// Copies run formatting into this level's own RunFormatInfo, creating one if needed, so
		/// the two levels hold separate objects.
		/// </summary>
		internal void Duplicate(TextMkrLevel level)
		{
			base.Duplicate(level);
			m_txtOffset = level.m_txtOffset;
			m_nodeTxtOffset = level.m_nodeTxtOffset;
			if (level.m_runFormatInfo == null)
			{
				m_runFormatInfo = null;
			}
			else
			{
				if (m_runFormatInfo == null)
				{
					m_runFormatInfo = new RunFormatInfo();
				}
				m_runFormatInfo.Duplicate(level.m_runFormatInfo);
			}
		}

		internal override bool Validate()
		{
			bool ret;
			ret = base.Validate();
			if (ret == false)
			{
				return (false);
			}
			// A level at the start must have both offsets at zero.
			ret = (m_bAtStart == false ||
				(m_txtOffset == 0 && m_nodeTxtOffset == 0));
			if (ret == false)
			{
				return (false);
			}
			// Except at the end, the stored node offset must equal what a fresh walk gives.
			if (AtEnd == false)
			{
				int nOffset = CalcNodeOffset();
				if (nOffset != m_nodeTxtOffset)
				{
					return (false);
				}
			}
			// Non-Text nodes allow only offset 0; for a Text of "abc", offsets 0 to 3 pass and 4
			// fails.
			int maxTxtOffset = 0;
			if (m_node is Text)
			{
				Text textNode = (Text)m_node;
				maxTxtOffset = textNode.Text.Length;
			}
			if (m_txtOffset > maxTxtOffset)
			{
				return (false);
			}
			return (true);
		}

		internal override void SetToBoundary(Boundary boundary)
		{
			m_txtOffset = 0;
			m_nodeTxtOffset = 0;
			base.SetToBoundary(boundary);
		}

		public void SetTxtOffset(int nNodeTxtOffset, int nTxtOffset,
			bool bAtNodeStartDefault)
		{
			m_txtOffset = nTxtOffset;
			m_nodeTxtOffset = nNodeTxtOffset;
			int iTextLen = 0;
			if (m_node is Text)
			{
				Text textNode = (Text)this.m_node;
				iTextLen = textNode.Text.Length;
			}
			// A positive offset is inside the text, offset 0 in non-empty text is its start, and
			// for empty or non-Text nodes the caller's default decides.
			if (nTxtOffset > 0)
			{
				m_bAtNodeStart = false;
			}
			else if (iTextLen > 0)
			{
				m_bAtNodeStart = true;
			}
			else
			{
				m_bAtNodeStart = bAtNodeStartDefault;
			}
			m_bAtStart = false;
		}

		public int TxtOffset
		{
			get
			{
				return (m_txtOffset);
			}

			set
			{
				m_txtOffset = value;
			}
		}

		public int NodeTxtOffset
		{
			get
			{
				return (m_nodeTxtOffset);
			}

			set
			{
                m_nodeTxtOffset = value;
			}
		}

		/// <summary>
		/// For a Text node the offset moves to its length, 5 for "hello"; other nodes only lose the
		/// node-start flag.
		/// </summary>
		public override void SetPosToNodeEnd()
		{
			m_bAtNodeStart = false;
			if (m_node is Text)
			{
				int maxTxtOffset = ((Text)m_node).Text.Length;
				m_txtOffset = maxTxtOffset;
			}
		}

		internal bool BeginCharProp(CharProp prop)
		{
			return (GetRunFormatInfo().BeginCharProp(prop));
		}

		internal bool IsForcedCharPropOn(CharProp prop)
		{
			return (GetRunFormatInfo().IsForcedCharPropOn(prop));
		}

		internal bool EndCharProp(CharProp prop)
		{
			return (GetRunFormatInfo().EndCharProp(prop));
		}

		/// <summary>
		/// Tests only that the holder exists, so this stays true after properties are cleared.
		/// </summary>
		internal bool HasForcedCharProps()
		{
			return (m_runFormatInfo != null);
		}

		internal bool IsForcedCharPropSet(CharProp prop)
		{
			if (m_runFormatInfo == null)
			{
				return (false);
			}
			return (m_runFormatInfo.IsCharPropSet(prop));
		}

		internal void ClearForcedCharProp(CharProp prop)
		{
			if (m_runFormatInfo != null)
			{
				m_runFormatInfo.ClearCharProp(prop);
			}
		}

		internal bool BeginFontZoom(int percent)
		{
			return (GetRunFormatInfo().BeginFontZoom(percent));
		}

		internal bool EndFontZoom()
		{
			return (GetRunFormatInfo().EndFontZoom());
		}

		internal bool IsFontZoomed()
		{
			return (GetRunFormatInfo().IsFontZoomed());
		}

		internal int GetFontZoom()
		{
			return (GetRunFormatInfo().GetFontZoom());
		}

		internal bool IsZoomSet()
		{
			if (m_runFormatInfo == null)
			{
				return (false);
			}
			return (m_runFormatInfo.IsZoomSet());
		}

		internal void ClearZoomSet()
		{
			if (m_runFormatInfo != null)
			{
				m_runFormatInfo.ClearZoomSet();
			}
		}

		/// <summary>
		/// Every begin and end call, along with IsForcedCharPropOn, IsFontZoomed and GetFontZoom,
		/// goes through here, so those queries also create the holder.
		/// </summary>
		private RunFormatInfo GetRunFormatInfo()
		{
			if (m_runFormatInfo == null)
			{
				m_runFormatInfo = new RunFormatInfo();
			}
			return (m_runFormatInfo);
		}

		/// <summary>
		/// Needs the base comparison to pass and the in-node offsets to match.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (base.Equals(obj) == false)
			{
				return (false);
			}
			if (!(obj is TextMkrLevel))
			{
				return (false);
			}
			TextMkrLevel otherLevel = (TextMkrLevel)obj;
			if (m_txtOffset != otherLevel.m_txtOffset)
			{
				return (false);
			}
			return (true);
		}

		public override int GetHashCode()
		{
			if (this == null)
			{
				return 0;
			}
			// The key joins the base identity, node offset, an underscore and in-node offset, so
			// offsets 12 and 3 append "12_3".
			String ident = BuildIdentString() + m_nodeTxtOffset.ToString() + 
				"_" + m_txtOffset.ToString();
			return (ident.GetHashCode());
		}
		
		/// <summary>
		/// Start sorts first and end sorts last, and two end positions are equal; otherwise node
		/// offset, then in-node offset, then node order and the node-start flag decide.
		/// </summary>
		new public static int CompareTo(TextMkrLevel left, TextMkrLevel right)
		{
			if (left.AtStart != right.AtStart)
			{
				if (!right.AtStart)
				{
					return (-1);
				}
				return (1);
			}
			if (left.AtEnd != right.AtEnd)
			{
				if (left.AtEnd==false)
				{
					return (-1);
				}
				return (1);
			}
			if (!left.AtEnd)
			{
				if (left.NodeTxtOffset != right.NodeTxtOffset)
				{
					if (left.NodeTxtOffset <= right.NodeTxtOffset)
					{
						return (-1);
					}
					return (1);
				}
				// Offsets (5,2) against (5,7) tie on node offset and give -1 here.
				if (left.TxtOffset != right.TxtOffset)
				{
					if (left.TxtOffset<=right.TxtOffset)
					{
						return(-1);
					}
					return (1);
				}
				// With an orphaned node, equal offsets compare as 0; on one node, the node-start
				// position comes first.
				if (!left.IsOrphanedNode() && !right.IsOrphanedNode())
				{
					if (left.Node != right.Node)
					{
						return(MkrLevel.CompareNodes(left, right));
					}
					if (left.AtNodeStart != right.AtNodeStart)
					{
						if (!left.AtNodeStart)
						{
							return(1);
						}
						return(-1);
					}
				}
			}
			return (0);
		}

		/// <summary>
		/// For Texts "ab" and "cde" under the bound, standing on "cde" gives 2; the current node's
		/// own text is not counted.
		/// </summary>
		protected int CalcNodeOffset()
		{
			if (m_bAtStart == true)
			{
				return (0);
			}

			// 
			// Find the bounding node first and start the search there.
			// Going in document order will be easier.
			//
			OpenXmlElement boundNode = m_node;
			OpenXmlElement ptr = boundNode;
			// The bound test runs before boundNode moves, so the climb stops at the first
			// ancestor-or-self that is a bound, or at the root.
			while (ptr != null && !AtBoundingNode(boundNode))
			{
				boundNode = ptr;
				ptr = ptr.Parent;
			}

			//
			// Move forward through the document till we get to
			// the node and total up the offsets.
			//
			int nOffset = 0;
			OpenXmlElement at = boundNode;
			bool bAtStart = true;
			while (GetNextLeafOrRootBoundary(ref at,ref bAtStart) == true)
			{
				// A leaf matches on arrival; an element with children matches on entry or exit,
				// whichever agrees with AtNodeStart.
				if (at == m_node && 
					(at.FirstChild == null || AtNodeStart==bAtStart))
				{
					break;
				}
				if (at is Text)
				{
					nOffset += ((Text)at).Text.Length;
				}
			}
			return (nOffset);
		}

		//
		// Returns false if we've reached the top
		//
		protected bool GetNextLeafOrRootBoundary(ref OpenXmlElement at, 
			ref bool atStart)
		{
			// Enters the first child when at an element's start, else moves to the next sibling as
			// an entry, else climbs to the parent as an exit, so leaves are visited once and
			// elements with children twice.
			OpenXmlElement next = null;
			if (atStart == true)
			{
				next = at.FirstChild;
			}
			if (next == null)
			{
				next = at.NextSibling();
				atStart = true;
			}
			if (next == null)
			{
				next = at.Parent;
				atStart = false;
			}
			at = next;
			return (at != null);
		}
	}
}
