using System;
using System.Collections.Generic;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
	/// <summary>
	/// Holds one copied fragment of a Word document as a detached element tree. Copy builds it from
	/// two markers, CopySubTree from one whole element. GetContentCopy hands out clones, so the
	/// stored tree is never shared with a document.
	/// </summary>
	internal class DocxClipPad
	{
        #region  Data:


		//////////////////////////////////////////////////////////////////////////////
		/// 
		/// If _root is not null, the copy of the content between startMkr and endMkr
		/// that Copy assembled is stored here.
		/// 
		DocumentFormat.OpenXml.OpenXmlElement _root;


		#endregion


		#region  Methods:


		//////////////////////////////////////////////////////////////////////////////
		/// 
		///  Clipboard
		///  &&&&&&&&&
		/// 
		/// Copies the content between startMkr and endMkr into this clip pad.
		/// 
		public bool Copy(DocxFormProcMkr startMkr, DocxFormProcMkr endMkr)
		{
			//  Clean the current stored copy.
			//
			_root = null;


			// Both markers must be in the same part and under the same hard context, such as the
			// body or a header. Otherwise nothing is copied and the pad stays empty.
			if (!IsCopyRangeValid(startMkr, endMkr))
			{
				return false;
			}


			TextMkrLevel startTextMkr = startMkr.TopLevel as TextMkrLevel;
			TextMkrLevel endTextMkr = endMkr.TopLevel as TextMkrLevel;

			//  If the arguments are the same text node, we must have
			//  different text offsets.
			//
			if (startMkr.TopLevel.Node == endMkr.TopLevel.Node)
			{
				if (!startMkr.TopLevel.IsTextLevel() || !endMkr.TopLevel.IsTextLevel())
				{
					return false;
				}
				// Equal offsets in one text node give an empty range. This counts as success while
				// the pad stays empty, so callers must check IsEmpty.
				if (startTextMkr.TxtOffset == endTextMkr.TxtOffset)
				{
					return true;
				}
			}

			//  If the end mark is at the start of a para that does not follow
			//  another para, end the copy range at the start of that para.
			//
			DocxFormProcMkr endMkrStart = new DocxFormProcMkr(endMkr);
			if (DocxFormProc.AtStartPara(endMkrStart) &&
				DocxBaseFormProc.GetPara(startMkr) != DocxBaseFormProc.GetPara(endMkrStart))
			{
				DocumentFormat.OpenXml.Wordprocessing.Paragraph para =
					DocxBaseFormProc.GetPara(endMkrStart);
				if (!(para.PreviousSibling() is DocumentFormat.OpenXml.Wordprocessing.Paragraph))
				{
					// Pointing the end at the paragraph element itself, with AtNodeStart, makes
					// DownCopyToEnd return null for that paragraph, so none of it is cloned.
					endMkrStart.TopLevel.Node = para;
					endMkrStart.TopLevel.AtNodeStart = true;
				}
			}


			//  Cut forward the copy range start to first text node if
			//  start mark is at start of para.
			//
			DocxFormProcMkr startMkrStart = new DocxFormProcMkr(startMkr);
			if (startMkrStart.TopLevel.Node is DocumentFormat.OpenXml.Wordprocessing.Paragraph &&
				startMkrStart.TopLevel.AtNodeStart)
			{
				DocumentFormat.OpenXml.OpenXmlElement node0 =
					startMkrStart.TopLevel.Node.FirstChild;
				if (node0 is ParagraphProperties)
				{
					node0 = node0.NextSibling();
				}
				// If the first content child is not a run, that child becomes the start node. A
				// paragraph holding only properties, or whose first run holds only run properties,
				// keeps the paragraph as start.
				if (node0 is DocumentFormat.OpenXml.Wordprocessing.Run)
				{
					node0 = node0.FirstChild;
					if (node0 is DocumentFormat.OpenXml.Wordprocessing.RunProperties)
					{
						node0 = node0.NextSibling();
					}
				}
				if (node0 != null)
				{
					startMkrStart.TopLevel.Node = node0;
				}
			}

			_root = null;

			bool endFound = false;
			DocumentFormat.OpenXml.OpenXmlElement node =
				startMkrStart.TopLevel.Node;
			DocumentFormat.OpenXml.OpenXmlElement child = null;
			DocumentFormat.OpenXml.OpenXmlElement parent = node.Parent;
			// A shallow clone carries the parent's attributes but none of its children. A run's
			// properties are children, so they are brought over separately.
			DocumentFormat.OpenXml.OpenXmlElement parentCopy = parent.CloneNode(false);

			if (parent is DocumentFormat.OpenXml.Wordprocessing.Run)
			{
				DocxBaseFormProc.DuplicateProperties(parent, parentCopy);
			}
		


			//  Copy the trailing text from the start node.
			//
			if (startMkrStart.TopLevel.AtNodeStart)
			{
				child = DownCopyToEnd(node, endMkrStart, ref endFound);
				if (child == null)
				{
					//  We're all done anyway.
					return true;
				}
			}
			else
			{
				DocumentFormat.OpenXml.Wordprocessing.Text textNode = node as DocumentFormat.OpenXml.Wordprocessing.Text;
				// A start offset at or past the end of the text copies nothing from this node, and
				// the parent copy starts empty.
				if (startMkrStart.TopLevel.IsTextLevel() && textNode != null &&
					((TextMkrLevel)startMkrStart.TopLevel).TxtOffset < textNode.Text.Length)
				{
					TextMkrLevel textMkrLevel = (TextMkrLevel)startMkrStart.TopLevel;
					DocumentFormat.OpenXml.Wordprocessing.Text textClone =
						(DocumentFormat.OpenXml.Wordprocessing.Text)node.CloneNode(false);
					string nodeTxt = textClone.Text;
					// Example: text "abcdefgh" with start offset 3. An end in the same node at
					// offset 6 gives "def"; otherwise the copy runs to the end, "defgh". An end
					// offset before the start clamps to an empty string.
					int txtOffset0 = Math.Min(nodeTxt.Length, textMkrLevel.TxtOffset);
					int txtOffset1 = (textMkrLevel.Node == endMkrStart.TopLevel.Node ?
						((TextMkrLevel)endMkrStart.TopLevel).TxtOffset : nodeTxt.Length)
						- txtOffset0;
					if (txtOffset1 < 0) txtOffset1 = 0;
					DocxUtil.SetNodeText(textClone, nodeTxt.Substring(txtOffset0, txtOffset1));
					child = textClone;
				}
			}

			if (child != null)
			{
				//  Put the copied child into the parent copy.
				//
				parentCopy.AppendChild(child);
			}
			_root = parentCopy;


			// Nothing after the start node is needed when the end lay inside it.
			if (endFound || endMkrStart.TopLevel.Node == node)
			{
				//  We're all done copying.
				return true;
			}
			else
			{
				node = node.NextSibling();
			}

			//  Copy the following siblings; at the end of the current subtree,
			//  if the end node has not been reached yet, we must rebase
			//  the tree copy.
			//
			while (!endFound)
			{
				for (; node != null && !endFound; )
				{
					//  Do the down-copy for the next node of the current subtree.
					//
					child = DownCopyToEnd(node, endMkrStart, ref endFound);
					if (child == null)
					{
						endFound = true;
					}
					else
					{
						parentCopy.AppendChild(child);
					}

					if (!endFound)
					{
						//  Advance to the next child to down-copy into the root copy.
						node = node.NextSibling();
					}
				}


				// Climbing one level: the copy so far becomes a child of a shallow clone of the
				// grandparent, which also gets the grandparent's leading property children. The
				// root copy grows outward this way until it reaches an ancestor that contains the
				// end.
				if (!endFound)
				{
					//  Next child is null so we're at the end of this subtree;
					//  promote the entire subtree into the new root.
					node = parent;
					child = parentCopy;
					if (node.Parent == null)
					{
						//  Past the root: the end lies before the start.
						return false;
					}

					if (parent != null)
					{
						parent = node.Parent;
						parentCopy = parent.CloneNode(false);
						CopyNodeProperties(parent, parentCopy);

						parentCopy.AppendChild(child);
						_root = parentCopy;

						//  Continue with the node after the subtree from which
						//  we rebased.
						//
						node = node.NextSibling();
					}
				}
			}

			// The final root may begin with a property child brought in by CopyNodeProperties.
			// Only the first child is checked and removed.
			if (_root != null && _root.FirstChild != null &&
				DocxBaseFormProc.IsChildPropOfParent(_root.FirstChild))
			{
				_root.FirstChild.Remove();
			}


			return true;
		}

		/// <summary>
		/// Returns a copy of root cut off at the end marker, and sets endFound once the end is met.
		/// A marker at the start of a node yields null for that node, so the end node is left out.
		/// A marker inside a text node keeps only the text before its offset. Subtrees that lie
		/// wholly before the end are copied whole.
		/// </summary>
		DocumentFormat.OpenXml.OpenXmlElement DownCopyToEnd(
			DocumentFormat.OpenXml.OpenXmlElement root, DocxFormProcMkr end, ref bool endFound)
		{
			if (root == null)
			{
				return null;
			}
			else if (root == end.TopLevel.Node && end.TopLevel.AtNodeStart)
			{
				endFound = true;
				return null;
			}

			DocumentFormat.OpenXml.OpenXmlElement copy = root.CloneNode(false);

			if (root == end.TopLevel.Node)
			{
				endFound = true;
				TextMkrLevel textMkrLevel = end.TopLevel as TextMkrLevel;
				DocumentFormat.OpenXml.Wordprocessing.Text textNode = textMkrLevel != null ?
					textMkrLevel.Node as DocumentFormat.OpenXml.Wordprocessing.Text : null;
				if (textMkrLevel != null && textNode != null)
				{
					//  The end node is a text node, copy only its lead-in text.
					DocxUtil.SetNodeText(copy as DocumentFormat.OpenXml.Wordprocessing.Text,
						textNode.Text.Substring(0, textMkrLevel.TxtOffset));
				}

				return copy;
			}

			for (DocumentFormat.OpenXml.OpenXmlElement child = root.FirstChild;
				child != null && !endFound; )
			{
				DocumentFormat.OpenXml.OpenXmlElement childCopy = DownCopyToEnd(child, end, ref endFound);
				if (childCopy != null)
				{
					copy.AppendChild(childCopy);
				}
				// Children after the one holding the end are skipped, because the loop condition
				// checks endFound.
				child = child.NextSibling();
			}

			if (!endFound && root == end.TopLevel.Node)
			{
				endFound = true;
			}

			return copy;
		}


		/// <summary>
		/// Clones of the leading property children go in at positions 0, 1, 2 and so on. They keep
		/// their order and stay ahead of children already in nodeCopy. The scan stops at the first
		/// child that is not a property.
		/// </summary>
		void CopyNodeProperties(
			DocumentFormat.OpenXml.OpenXmlElement node,
			DocumentFormat.OpenXml.OpenXmlElement nodeCopy)
		{
			//  First, copy all the (leading) property type children:
			//
			DocumentFormat.OpenXml.OpenXmlElement child = node.FirstChild;
			int i = 0;
			for (; child != null && DocxBaseFormProc.IsChildPropOfParent(child);
				child = child.NextSibling())
			{
				nodeCopy.InsertAt(child.CloneNode(true), i);
				++i;
			}
		}


		public bool CopySubTree(DocumentFormat.OpenXml.OpenXmlElement root)
		{
			// Deep clone, so later edits to the document do not reach the pad.
			_root = root.CloneNode(true);
			return _root != null;
		}


		public bool IsEmpty()
		{
			return _root == null;
		}

		internal Type GetRootType()
		{
			// Throws when the pad is empty; check IsEmpty first.
			return _root.GetType();
		}


		public DocumentFormat.OpenXml.OpenXmlElement GetContentCopy()
		{
			if (_root == null)
			{
				return null;
			}
			// Each call returns a new clone, so the same content can be inserted more than once
			// without moving the stored nodes.
			return _root.CloneNode(true);
		}


		public bool IsCopyRangeValid(DocxFormProcMkr startMkr, DocxFormProcMkr endMkr)
		{
			if (startMkr.TopLevel.Part != endMkr.TopLevel.Part)
			{
				return false;
			}

			TextMkrLevel startMkrTextMkr = startMkr.TopLevel as TextMkrLevel;
			TextMkrLevel endMkrTextMkr = endMkr.TopLevel as TextMkrLevel;

			if (startMkr.TopLevel.Node == endMkr.TopLevel.Node)
			{
				// Within one node, order is judged by NodeTxtOffset + TxtOffset, and equal
				// positions are valid. Markers that are not both text levels always pass here.
				if (startMkrTextMkr != null && endMkrTextMkr != null &&
					startMkrTextMkr.NodeTxtOffset + startMkrTextMkr.TxtOffset >
					endMkrTextMkr.NodeTxtOffset + endMkrTextMkr.TxtOffset)
				{
					return false;
				}
				return true;
			}

			//  Find the hard context nodes that contain the start and end nodes.
			//
			DocumentFormat.OpenXml.OpenXmlElement startParentContext =
				GetHardContextNode(startMkr.TopLevel.Node);
			DocumentFormat.OpenXml.OpenXmlElement endParentContext =
				GetHardContextNode(endMkr.TopLevel.Node);
			// For different nodes only containment is checked. A reversed order shows up later,
			// when Copy climbs past the top of the tree.
			if (startParentContext == null || endParentContext == null ||
				startParentContext != endParentContext)
			{
				return false;
			}


			return true;
		}


		DocumentFormat.OpenXml.OpenXmlElement GetHardContextNode(
			DocumentFormat.OpenXml.OpenXmlElement node)
		{
			if (node == null)
			{
				return null;
			}
			// The search starts at the parent, so a node that is itself a hard context returns the
			// one enclosing it.
			DocumentFormat.OpenXml.OpenXmlElement parent = node.Parent;
			for (; parent != null && !IsHardContext(parent);
				parent = parent.Parent)
			{ }
			return parent;
		}

		DocumentFormat.OpenXml.OpenXmlElement GetSoftContextNode(
			DocumentFormat.OpenXml.OpenXmlElement node)
		{
			if (node == null)
			{
				return null;
			}
			DocumentFormat.OpenXml.OpenXmlElement parent = node.Parent;
			for (; parent != null && !IsSoftContext(parent);
				parent = parent.Parent)
			{ }
			return parent;
		}


		bool IsSoftContext(DocumentFormat.OpenXml.OpenXmlElement node)
		{
			return (node is DocumentFormat.OpenXml.Wordprocessing.TableRow ||
				node is DocumentFormat.OpenXml.Wordprocessing.TableCell);
		}

		/// <summary>
		/// A copy range may not cross one of these containers.
		/// </summary>
		bool IsHardContext(DocumentFormat.OpenXml.OpenXmlElement node)
		{
			return (node is DocumentFormat.OpenXml.Wordprocessing.Body ||
				node is DocumentFormat.OpenXml.Wordprocessing.Comment ||
				node is DocumentFormat.OpenXml.Wordprocessing.CustomXmlBlock ||
				node is DocumentFormat.OpenXml.Wordprocessing.DocPartBody ||
				node is DocumentFormat.OpenXml.Wordprocessing.Endnote ||
				node is DocumentFormat.OpenXml.Wordprocessing.Footnote ||
				node is DocumentFormat.OpenXml.Wordprocessing.Footer ||
				node is DocumentFormat.OpenXml.Wordprocessing.Header ||
				node is DocumentFormat.OpenXml.Wordprocessing.SdtContentBlock ||
				node is DocumentFormat.OpenXml.Wordprocessing.TextBoxContent);
		}


		#endregion
	}
}
