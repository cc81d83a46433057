/*
 * Tracks a position inside a Word document as a stack of nested levels, with the main document
 * level at the bottom and the innermost place being read on top. Callers push and pop levels as
 * they go into and leave nested content. The marker reports whether it is at the start, at the
 * end, in section properties or in a header or footer. Markers can be deep-copied, compared for
 * equality and hashed from the levels' identity strings. They are ordered by walking matching
 * levels from the main document toward the top. A separate flag marks the document start;
 * MovePastStart and SetPosToEnd clear it and Reset sets it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
	public class DocxFormProcMkr : MarshalByRefObject, IComparable<DocxFormProcMkr>
	{
		/// <summary>
		/// Enumeration, ElementAt and ToArray yield the top level first, so GetLevel(0) is the
		/// innermost level and index LevelCount - 1 is the main document level.
		/// </summary>
		private Stack<MkrLevel> m_stack;
		/// <summary>
		/// Validate requires that, when this is set, the stack holds only the main document level
		/// and that level is at its start.
		/// </summary>
		private bool m_atStart = true;

		/// <summary>
		/// Starts with the single main document level, which Reset and SetPosToEnd keep when they
		/// pop down to it.
		/// </summary>
		public DocxFormProcMkr(MainDocumentPart mainDoc)
		{
			m_stack = new Stack<MkrLevel>(6);
			MainDocMkrLevel topLevel = new MainDocMkrLevel(mainDoc);
			this.PushLevel(topLevel);
			m_atStart = true;
		}

		/// <summary>
		/// Deep-copies another marker; the capacity matches its depth and Duplicate fills the
		/// stack.
		/// </summary>
		public DocxFormProcMkr(DocxFormProcMkr mkr)
		{
			m_stack = new Stack<MkrLevel>(mkr.m_stack.Count());
			this.Duplicate(mkr);
		}

		internal bool Validate()
		{
			bool ret;
			ret = (m_stack.Count > 0);
			if (ret == false)
			{
				return (false);
			}
			if (m_stack.Count == 1)
			{
				ret = ((m_stack.Peek() as MainDocMkrLevel) != null);
				if (ret == false)
				{
					return false;
				}
			}
			foreach (MkrLevel level in m_stack)
			{
				ret = level.Validate();
				if (ret == false)
				{
					return (false);
				}
			}
			if (m_atStart == true)
			{
				ret = (this.TopLevel.AtStart == true);
				if (ret == false)
				{
					return (false);
				}
				ret = (m_stack.Count == 1);
				if (ret == false)
				{
					return (false);
				}
			}
			return (true);
		}

		public void Reset()
		{
			while (m_stack.Count > 1)
			{
				m_stack.Pop();
			}
			// The cast assumes the bottom level is a MainDocMkrLevel; Validate checks this only
			// when the stack has one level.
			MainDocMkrLevel level = this.TopLevel as MainDocMkrLevel;
			level.SetPosToStart();
			m_atStart = true;
		}

		public void Duplicate(DocxFormProcMkr mkr)
		{
			m_stack.Clear();
			// ToArray lists the top level first, so walking it backwards pushes the main document
			// level first and rebuilds the same order; CreateCopy gives this marker its own
			// levels.
			MkrLevel[] origLevels = mkr.m_stack.ToArray();
			for (int i = origLevels.Count() - 1; i >= 0; i--)
			{
				PushLevel(origLevels[i].CreateCopy());
			}
			m_atStart = mkr.m_atStart;
		}

		public void SetPosToEnd()
		{
			while (m_stack.Count > 1)
			{
				m_stack.Pop();
			}
			TopLevel.SetPosToEnd();
			m_atStart = false;
		}

		public bool AtSectProps
		{
			get
			{
				return (this.TopLevel.Level == MkrLevel.LevelType.SectProp);
			}
		}

		public bool AtStart
		{
			get
			{
				return (m_atStart);
			}
		}

		public void MovePastStart()
		{
			m_atStart = false;
		}

		public bool AtEnd
		{
			get
			{
				// Only the main document level can report the document end; a nested level at its
				// own end only makes AtLevelEnd true.
				return (this.TopLevel.Level == MkrLevel.LevelType.MainDoc &&
					this.TopLevel.AtEnd);
			}
		}

		public bool AtLevelStart
		{
			get
			{
				return (this.TopLevel.AtStart);
			}
		}

		public bool AtLevelEnd
		{
			get
			{
				return (this.TopLevel.AtEnd);
			}
		}

		public bool AtHdrFtr
		{
			get
			{
				return (this.TopLevel.Level == MkrLevel.LevelType.HdrFtr);
			}
		}

		public MainDocumentPart MainDocumentPart
		{
			get
			{
				if (m_stack.Count == 0)
				{
					return null;
				}
				// Last() of the stack enumeration is the bottom level, the one the constructor
				// pushed.
				return (m_stack.Last().Part as MainDocumentPart);
			}
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return (this == null);
			}
			DocxFormProcMkr mkr = obj as DocxFormProcMkr;
			if (mkr == null)
			{
				return false;
			}
			if (m_atStart != mkr.m_atStart)
			{
				return false;
			}
			if (m_stack.Count() != mkr.m_stack.Count())
			{
				return (false);
			}
			// Both stacks enumerate top first and have equal counts here, so levels are compared
			// pairwise at the same depth.
			IEnumerator<MkrLevel> it1 = m_stack.GetEnumerator();
			IEnumerator<MkrLevel> it2 = mkr.m_stack.GetEnumerator();
			while (it1.MoveNext() && it2.MoveNext())
			{
				if (!it1.Current.Equals(it2.Current))
				{
					return (false);
				}
			}
			return (true);
		}

		public override int GetHashCode()
		{
			if (this == null)
			{
				return 0;
			}

			// Example: two levels with ident strings A and B, top first, and the flag set give
			// "A/B/True", whose string hash is returned.
			String ident = "";
			foreach (MkrLevel level in m_stack)
			{
				ident += level.BuildIdentString() + "/";
			}
			ident += m_atStart.ToString();
			return ident.GetHashCode();
		}

		/// <summary>
		/// Reference-equal parts, including two nulls, are equal; a null part sorts first; other
		/// parts are ordered by ordinal comparison of their unescaped URI paths.
		/// </summary>
		private static int CompareParts(OpenXmlPart left, OpenXmlPart right)
		{
			if (left == right)
			{
				return (0);
			}
			if (left == null)
			{
				return (-1);
			}
			if (right == null)
			{
				return (1);
			}
			return (Uri.Compare(left.Uri,right.Uri,UriComponents.Path,UriFormat.Unescaped,StringComparison.Ordinal));
		}


		/// <summary>
		/// Returns GetLevel indices of the last level pair shared when walking up from the main
		/// document. Example: left has 3 levels, right has 2, their top levels differ and the lower
		/// ones match: the walk matches (2,1) and (1,0), then right runs out, giving leftIndex 1
		/// and rightIndex 0. A mismatch at the bottom pair does not stop the walk.
		/// </summary>
		private static bool FindHighestCommonLevel(DocxFormProcMkr left, DocxFormProcMkr right, out int leftIndex, out int rightIndex)
		{
			int leftCount = left.LevelCount;
			int rightCount = right.LevelCount;

			if ((left.TopLevel.Level == right.TopLevel.Level) &&
				(CompareParts(left.TopLevel.Part,right.TopLevel.Part) == 0))
			{
				leftIndex = left.LevelCount - 1;
				rightIndex = right.LevelCount - 1;
				return (true);
			}

			leftIndex = -1;
			rightIndex = -1;
			int n1 = leftCount - 1;
			int n2 = rightCount - 1;
			while (n1 >= 0 && n2 >= 0)
			{
				MkrLevel llvl = left.GetLevel(n1);
				MkrLevel rlvl = right.GetLevel(n2);
				if ((llvl.Level != rlvl.Level) ||
					(CompareParts(llvl.Part,rlvl.Part) != 0))
				{
					if (n1 < (leftCount - 1) && n2 < (rightCount - 1))
					{
						leftIndex = n1 + 1;
						rightIndex = n2 + 1;
						return (true);
					}
				}
				n1--;
				n2--;
			}
			if (n1 < 0 || n2 < 0)
			{
				leftIndex = n1 + 1;
				rightIndex = n2 + 1;
				return (true);
			}
			return (false);
		}


		/// <summary>
		/// A level not at its end sorts before one at its end, and a level at its start sorts
		/// before one that is not. Two text levels not at their end compare by node text offset,
		/// then by text offset. Anything else falls to MkrLevel.CompareNodes.
		/// </summary>
		public static int CompareLevels(MkrLevel lvl1, MkrLevel lvl2)
		{
			if (lvl1.AtEnd != lvl2.AtEnd)
			{
				if (lvl1.AtEnd == false)
				{
					return (-1);
				}
				return (1);
			}
			if (lvl1.AtStart != lvl2.AtStart)
			{
				if (lvl1.AtStart == false)
				{
					return (1);
				}
				return (-1);
			}
			if (lvl1.AtEnd == false && lvl1.IsTextLevel() == true &&
				lvl2.IsTextLevel() == true)
			{
				TextMkrLevel textLvl1 = (TextMkrLevel)lvl1;
				TextMkrLevel textLvl2 = (TextMkrLevel)lvl2;
				if (textLvl1.NodeTxtOffset != textLvl2.NodeTxtOffset)
				{
					if (textLvl1.NodeTxtOffset <= textLvl2.NodeTxtOffset)
					{
						return (-1);
					}
					return (1);
				}
				if (textLvl1.TxtOffset != textLvl2.TxtOffset)
				{
					if (textLvl1.TxtOffset <= textLvl2.TxtOffset)
					{
						return (-1);
					}
					return (1);
				}
			}
			int nRet = MkrLevel.CompareNodes(lvl1, lvl2);
			if (nRet != 0)
			{
				return (nRet);
			}
			return (0);
		}


		/// <summary>
		/// Two markers both at the document start, or both at the document end, are equal;
		/// otherwise a marker at the end sorts last. Other cases compare level pairs from the
		/// common index toward index 0, and the first non-zero result decides. If one marker runs
		/// out of levels first, it sorts before the other.
		/// </summary>
		public static int CompareTo(DocxFormProcMkr left, DocxFormProcMkr right)
		{
			if (left.m_atStart == true && right.m_atStart == true)
			{
				return (0);
			}
			if (left.AtEnd == true && right.AtEnd == true)
			{
				return (0);
			}
			if (left.AtEnd != right.AtEnd)
			{
				return ((left.AtEnd == false) ? -1 : 1);
			}

			int n1;
            int n2;
			FindHighestCommonLevel(left, right, out n1, out n2);
			int leftCount = left.LevelCount;
			int rightCount = right.LevelCount;

			int i = n1;
			int j = n2;
			while (i >= 0 && j >= 0)
			{
				MkrLevel llvl = left.GetLevel(i);
				MkrLevel rlvl = right.GetLevel(j);
				int nRet = CompareLevels(llvl, rlvl);
				if (nRet != 0)
				{
					return (nRet);
				}
				i--;
				j--;
			}
			if (i >= 0 || j >= 0)
			{
				if (i < 0 && j >= 0)
				{
					return (-1);
				}
				if (j < 0 && i >= 0)
				{
					return (1);
				}
				MkrLevel llvl = left.GetLevel(leftCount - 1);
				MkrLevel rlvl = right.GetLevel(rightCount - 1);
				int nRet = CompareParts(llvl.Part,rlvl.Part);
				if (nRet != 0)
				{
					return (nRet);
				}
				if (llvl.Level < rlvl.Level)
				{
					return (-1);
				}
				if (llvl.Level > rlvl.Level)
				{
					return (1);
				}
			}
			return (0);
		}

		public int CompareTo(DocxFormProcMkr other)
		{
			return (CompareTo(this, other));
		}

		/// <summary>
		/// Sets Owner so each pushed level refers back to this marker, including the initial level
		/// and the levels copied by Duplicate.
		/// </summary>
		internal void PushLevel(MkrLevel level)
		{
			m_stack.Push(level);
			level.Owner = this;
		}

		internal MkrLevel PopLevel()
		{
			return (m_stack.Pop());
		}

		/// <summary>
		/// Peek throws InvalidOperationException on an empty stack, so the position properties need
		/// at least the main document level.
		/// </summary>
		internal MkrLevel TopLevel
		{
			get
			{
				return (m_stack.Peek());
			}
		}

		/// <summary>
		/// Searches from the top and returns the innermost level with the same type and part, or
		/// null if none matches; parts are compared with == here, not by URI path as in
		/// CompareParts.
		/// </summary>
		internal MkrLevel FindMatchingLevel(MkrLevel lvl)
		{
			foreach (MkrLevel level in m_stack)
			{
				if (level.Level == lvl.Level && level.Part == lvl.Part)
				{
					return (level);
				}
			}
			return (null);
		}

		internal int LevelCount
		{
			get
			{
				return (m_stack.Count());
			}
		}

		internal MkrLevel GetLevel(int i)
		{
			return (m_stack.ElementAt(i));
		}
	}
}
