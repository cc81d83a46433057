/*
 * Merges another Word document's body into this one at a marker position. MergeChildDoc first
 * merges fonts and other parts from the source and adjusts drawing ids, so that copied content
 * points at parts that exist here. It then splits the destination paragraph, merges the first
 * source node into it and chains later top-level nodes after it. The text length of what was
 * inserted is added up so that markers can be shifted and the current position set after the
 * insert. Font ids, the next free font part number and the source's default properties are looked
 * up once and then cached in fields.
 */
#region Using directives

using System;

using System.Linq;

using System.Windows.Forms;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

using WX = DocumentFormat.OpenXml.Office2013.Word;

#endregion

namespace MeldeRa
{
	public partial class DocxFormProc : DocxBaseFormProc, INotesBroker
	{
		private DocxClipPad m_clipPad;
		private DocxFile m_file;
		private int m_chunkId;
		/// <summary>
		/// Zero means the destination font parts have not yet been scanned; after
		/// CreateNewFontPartId runs it holds the next free "rId" number.
		/// </summary>
		private int m_nNextFontPartId;
		/// <summary>
		/// Null until DocContainsFontId builds it from the destination font parts; keys are
		/// relationship ids and the values are unused nulls.
		/// </summary>
		private Dictionary<string, object> m_fontIdDict;
		private Dictionary<string, object> m_styleIdDict;
		private Dictionary<int, AbstractNum> m_abstractNumIdDict;
		private Dictionary<string, int> m_abstractNumNsidDict;
		private Dictionary<string, int> m_abstractNumNameDict;
		private Dictionary<int, NumberingInstance> m_numIdDict;
		private Dictionary<int, NumberingPictureBullet> m_bulletIdDict;
		private Dictionary<string, object> m_bookmarkIds;
		private Dictionary<long, Endnote> m_endnotes;
		private Dictionary<long, Footnote> m_footnotes;
		private Dictionary<string, Comment> m_comments;
		private Dictionary<string, Paragraph> m_cmtParagraphs;
		private Dictionary<string, WX.CommentEx> m_commentExs;
		private Dictionary<string, WX.Person> m_persons;
		private Dictionary<uint, OpenXmlElement> m_cNvPrIds;
		private Dictionary<uint, OpenXmlElement> m_docPrIds;
		private string m_emptyHdrId;
		private string m_emptyFtrId;
		private int m_lastGenBkmkId;
		private DocxFormProc.BkmkInfo m_curBkmk;
		private DocxTextBuilder m_txtBldr;
		private long m_lastFootnoteId;
		/// <summary>
		/// Cache for GetDefRunProps; the flag below lets a null result stay cached instead of being
		/// looked up again.
		/// </summary>
		private RunProperties m_defRunProps;
		private bool m_lookedUpDefRunProps;
		private ParagraphProperties m_defParaProps;
		private bool m_lookedUpDefParaProps;

		/// <summary>
		/// Copies into the destination font table the source fonts whose names are not already
		/// present, together with the font parts they reference, and renames relationship ids that
		/// would collide.
		/// </summary>
		private void MergeFontTables(FontTablePart src)
		{
			OpenXmlElement node;
			Dictionary<string, Font> newFonts;
			Font font;
			Font fontClone;
			newFonts = new Dictionary<string, Font>(src.GetPartsCountOfType<FontPart>());
			node = src.Fonts.FirstChild;
			for (; node != null; node = node.NextSibling())
			{
				font = node as Font;
				// A font is skipped if the destination already has that name or an earlier source
				// font with the same name was queued, so the first one wins.
				if (!DocContainsFont(font) && !newFonts.ContainsKey(font.Name.ToString()))
				{
					fontClone = font.CloneNode(true) as Font;
					newFonts.Add(font.Name.ToString(), fontClone);
				}
			}
			// Groups every relationship element of the queued fonts by id, so that fonts sharing
			// one font part get their ids rewritten together.
			Dictionary<string, FontRelInfo> relInfos;
			relInfos = new Dictionary<string, FontRelInfo>();
			string relId;
			FontRelInfo relInfo;
			int relIndex;
			foreach (KeyValuePair<string, Font> fontEntry in newFonts)
			{
				node = fontEntry.Value;
				node = node.FirstChild;
				while (node != null)
				{
					if (typeof(FontRelationshipType).IsInstanceOfType(node))
					{
						FontRelationshipType rel;
						rel = node as FontRelationshipType;
						relId = rel.Id.ToString();
						if (!relInfos.ContainsKey(relId))
						{
							FontPart fontPart;
							fontPart = src.GetPartById(relId) as FontPart;
							relInfo = new FontRelInfo(relId, fontPart);
							relInfos.Add(relId, relInfo);
						}
						else
						{
							relInfo = relInfos[relId];
						}
						relInfo.Rels.Add(rel);
					}
					node = node.NextSibling();
				}
			}
			foreach (KeyValuePair<string, FontRelInfo> relEntry in relInfos)
			{
				relId = relEntry.Key;
				// DocContainsFontId also builds m_fontIdDict, which AddFontPartToDoc needs before
				// it can record the new id. On a clash all grouped references get the new id; for
				// example, if the destination holds rId1 to rId3, they become rId4.
				if (DocContainsFontId(relId))
				{
					relInfo = relEntry.Value;
					relInfo.Id = CreateNewFontPartId();
					for (relIndex = 0; relIndex < relInfo.Rels.Count(); relIndex++)
					{
						relInfo.Rels[relIndex].Id = relInfo.Id;
					}
				}
				relInfo = relEntry.Value;
				AddFontPartToDoc(relInfo.Part, relInfo.Id);
			}
			// The cloned fonts are appended only after their parts have been added, so their
			// relationship ids already resolve.
			Fonts docFonts;
			docFonts = m_doc.MainDocumentPart.FontTablePart.Fonts;
			foreach (KeyValuePair<string, Font> fontEntry in newFonts)
			{
				docFonts.AppendChild(fontEntry.Value);
			}
			m_file.AddPartToSave(m_doc.MainDocumentPart.FontTablePart);
		}

		/// <summary>
		/// On the first call, builds the set of relationship ids of the destination's font parts.
		/// AddFontPartToDoc keeps that set up to date afterwards.
		/// </summary>
		private bool DocContainsFontId(string id)
		{
			if (m_fontIdDict == null)
			{
				FontTablePart fontTablePart;
				
				fontTablePart = m_doc.MainDocumentPart.FontTablePart;
				m_fontIdDict = new Dictionary<string, object>(fontTablePart.GetPartsCountOfType<FontPart>());
				IEnumerable<FontPart> fontParts;
				fontParts = fontTablePart.GetPartsOfType<FontPart>();
				foreach (FontPart fontPart in fontParts)
				{
					m_fontIdDict.Add(fontTablePart.GetIdOfPart(fontPart), null);
				}
			}
			return m_fontIdDict.ContainsKey(id);
		}

		private void AddFontPartToDoc(FontPart part, string id)
		{
			FontTablePart fontTablePart;
			fontTablePart = m_doc.MainDocumentPart.FontTablePart;
			fontTablePart.AddPart(part, id);
			// Dictionary.Add throws on a duplicate, so the id must be new; MergeFontTables makes
			// sure of this by renaming clashing ids first.
			m_fontIdDict.Add(id, null);
		}

		/// <summary>
		/// Linear scan of the destination font table that compares names as exact, case-sensitive
		/// strings.
		/// </summary>
		private bool DocContainsFont(Font font)
		{
			FontTablePart fontTablePart;
			Fonts fonts;
			fontTablePart = m_doc.MainDocumentPart.FontTablePart;
			fonts = fontTablePart.Fonts;
			for (OpenXmlElement node = fonts.FirstChild; node != null; node = node.NextSibling())
			{
				Font docFont;
				docFont = node as Font;
				string docFontName, fontName;
				docFontName = docFont.Name.ToString();
				fontName = font.Name.ToString();
				if (docFontName == fontName)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The first call finds one past the highest numeric "rId" of the existing font parts. For
		/// example, rId2 and rId7 give "rId8", and the next call gives "rId9". Ids in other forms
		/// are ignored.
		/// </summary>
		private string CreateNewFontPartId()
		{
			if (m_nNextFontPartId == 0)
			{
				m_nNextFontPartId = 1;
				FontTablePart fontTablePart;
				fontTablePart = m_doc.MainDocumentPart.FontTablePart;
				IEnumerable<FontPart> fontParts;
				fontParts = fontTablePart.GetPartsOfType<FontPart>();
				foreach (FontPart fontPart in fontParts)
				{
					string partId;
					partId = fontTablePart.GetIdOfPart(fontPart);
					int idNumber;
					if (ExtractRelId(partId, out idNumber))
					{
						if (m_nNextFontPartId <= idNumber)
						{
							m_nNextFontPartId = idNumber + 1;
						}
					}
				}
			}
			string prefix;
			prefix = "rId";
			return prefix + Convert.ToString(m_nNextFontPartId++);
		}

		/// <summary>
		/// Accepts ids that start with "rId" followed only by digits, so "rId12" gives 12 and
		/// "rIdX" returns false with nId 0.
		/// </summary>
		private bool ExtractRelId(string sId, out int nId)
		{
			string digits;
			nId = 0;
			if (string.Compare("rId", 0, sId, 0, 3) == 0)
			{
				digits = sId.Substring(3, sId.Length - 3);
				for (int i = 0; i < digits.Length; i++)
				{
					if (!Char.IsDigit(digits[i]))
					{
						return false;
					}
				}
				nId = Convert.ToInt32(digits);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Inserts srcProc's body at dstPos, merges its parts, then sets m_curPos after the
		/// inserted content. Bookmarks and structure are validated before and after.
		/// </summary>
		public void MergeChildDoc(DocxFormProc srcProc, DocxFormProc.InsertOptions options, DocxFormProcMkr dstPos)
		{
			Validate();
			ValidateBkmks();
			MailMerge mailMerge;
			TextMkrLevel dstLevel;
			OpenXmlElement bodyNode;
			HdrFtrInfo hdrFtrInfo;
			WordprocessingDocument srcDoc;
			Body srcBody;
			bool atParaEnd;
			SectionProperties dstSectProps;
			int sectBreakCount, insSize;
			OpenXmlElement srcNode, lastInsNode;
			bool firstNode;
			DocxFormProcMkr endPos;

			mailMerge = srcProc.m_doc.MainDocumentPart.DocumentSettingsPart.Settings.GetFirstChild<MailMerge>();
			// A source that has mail merge settings is rejected through SetError and nothing is
			// changed.
			if (mailMerge != null)
			{
				SetError("Mail merge is not currently allowed in an inserted template.");
				return;
			}
			dstLevel = dstPos.TopLevel as TextMkrLevel;
			bodyNode = dstLevel.Node;
			// bodyNode stays null when the insertion node is not under a Body element, and then
			// section and header/footer properties are left alone.
			while (bodyNode != null && bodyNode.GetType() != typeof(W.Body))
			{
				bodyNode = bodyNode.Parent;
			}
			//If the insertion point is at body level, then we may overwrite header/footer properties 
			//as part of the insertion.
			hdrFtrInfo = null;
			if (bodyNode != null)
			{
				GetHdrFtrPropsAtPos(dstPos, out hdrFtrInfo);
			}

			srcDoc = srcProc.m_doc;
			srcBody = srcDoc.MainDocumentPart.Document.Body;
			// Ids and parts are merged before any node is cloned, so the cloned content refers to
			// ids and parts that are valid in this document.
			AdjustDrawingIds(srcProc);
			MergeChildParts(srcProc, dstPos.TopLevel.Part);
			// before the insert, double check the bookmarks in both parent and source
			HashSet<string> bkmkNames;

			if (DocxUtil.IsDocxValidationEnabled())
			{
				bkmkNames = new HashSet<string>();
				// One name set is shared by both calls, so bookmark names are checked across
				// parent and source together.
				ValidateBkmks(m_doc.MainDocumentPart.Document, bkmkNames);
				ValidateBkmks(srcDoc.MainDocumentPart.Document, bkmkNames);
			}
			// Whether the position was at the end of a paragraph is captured before the split
			// changes the tree.
			atParaEnd = AtEndPara(dstPos);
			SplitParaForInsert(dstPos);
			dstSectProps = GetSectProps(dstPos.TopLevel.Node);

			sectBreakCount = 0;
			insSize = 0;
			srcNode = srcBody.FirstChild;
			lastInsNode = null;
			firstNode = true;

			// The body-level SectionProperties that ends the source body stops the loop; it is
			// applied to the parent section after the loop.
			for (; srcNode != null && !(srcNode is SectionProperties); srcNode = srcNode.NextSibling())
			{
				if (firstNode)
				{
					lastInsNode = MergeFirstNode(srcNode, dstPos, ref insSize, srcProc);
					firstNode = false;
				}
				else
				{
					lastInsNode = MergeNode(srcNode, lastInsNode, ref insSize, srcProc);
				}
				// Only the first section break of the source gets the destination's header/footer
				// settings. The count also tells the later step whether the source had any breaks.
				if (IsSectBreakPara(srcNode))
				{
					if (sectBreakCount == 0 && hdrFtrInfo != null)
					{
						UpdateFirstChildSectBreak((Paragraph)lastInsNode, hdrFtrInfo, dstSectProps, options);
					}
					sectBreakCount++;
				}
			}
			// Shifts the markers after dstPos by the total length of inserted text.
			m_mkrRepository.InsertionUpdate(dstPos, insSize, false);
			if (bodyNode != null && srcNode is SectionProperties)
			{
				UpdateParentSectionFromChildSectProps((SectionProperties)srcNode, lastInsNode, sectBreakCount == 0, options);
			}

			endPos = null;
			if (srcProc.m_delLastEop)
			{
				DeleteLastInsEop(dstPos, insSize, lastInsNode, out endPos, ref atParaEnd);
			}
			// If no end position came from deleting the last paragraph mark, the end is taken
			// inside the last inserted node when the insert was at a paragraph end, or else at the
			// start of the following node's text.
			if (endPos == null)
			{
				if (atParaEnd)
				{
					GetInsLastPos(dstPos, insSize, lastInsNode, out endPos);
				}
				else
				{
					GetInsEndPos(dstPos, insSize, lastInsNode, out endPos);
				}
			}
			// When no end position could be found, m_curPos keeps its old place.
			if (endPos != null)
			{
				m_curPos.Duplicate(endPos);
				m_mkrRepository.UpdateMarkerPos(m_curPos);
			}
			m_bAtField = false;
		
			Validate();
			ValidateBkmks();
		}

		/// <summary>
		/// Puts endPos at the start of the last Text in the last inserted top-level node, found by
		/// walking backward depth-first. If there is none, an empty run and text are appended. With
		/// insertion offset 100, insSize 30 and last text "abc", the offset is 100 + 30 - 3 = 127
		/// and the length is 3.
		/// </summary>
		private bool GetInsLastPos(DocxFormProcMkr insPos, int insSize, OpenXmlElement lastTopInsNode, out DocxFormProcMkr endPos)
		{
			endPos = null;
			OpenXmlElement topNode;
			topNode = lastTopInsNode;
			if (topNode == null)
			{
				return false;
			}
			OpenXmlElement leaf;
			FindLastLeaf(topNode, out leaf);
			do
			{
			} while (leaf != null && (!typeof(W.Text).IsInstanceOfType(leaf) && FindDepthFirstPrevNode(ref leaf, topNode)));
			if (!typeof(W.Text).IsInstanceOfType(leaf))
			{
				Run run;
				run = new Run();
				Text newText;
				newText = new Text();
				run.InsertAt(newText, 0);
				OpenXmlElement lastChild;
				lastChild = topNode.LastChild;
				if (lastChild == null)
				{
					topNode.InsertAt(run, 0);
				}
				else
				{
					topNode.InsertAfter(run, lastChild);
				}
				leaf = newText;
			}
			Text endText;
			endText = leaf as Text;
			int textLen;
			textLen = endText.Text.Length;
			endPos = new DocxFormProcMkr(insPos);
			TextMkrLevel endLevel;
			endLevel = endPos.TopLevel as TextMkrLevel;
			endLevel.Node = leaf;
			TextMkrLevel insLevel;
			insLevel = insPos.TopLevel as TextMkrLevel;
			endLevel.SetTxtOffset(insLevel.NodeTxtOffset + insLevel.TxtOffset + insSize - textLen, textLen, true);
			return true;
		}

		/// <summary>
		/// Puts endPos on the first Text of the node after the inserted content, at offset
		/// insertion + insSize with zero length. It returns false, leaving endPos null, when there
		/// is no following node or it holds no Text.
		/// </summary>
		private bool GetInsEndPos(DocxFormProcMkr insPos, int insSize, OpenXmlElement lastTopInsNode, out DocxFormProcMkr endPos)
		{
			OpenXmlElement nextNode;
			TextMkrLevel endLevel;
			TextMkrLevel insLevel;
			endPos = null;
			nextNode = lastTopInsNode?.NextSibling();
			if (nextNode == null)
			{
				return false;
			}
			OpenXmlElement leaf;
			DocxBaseFormProc.FindFirstLeaf(nextNode, out leaf);
			do
			{
			} while (leaf != null && (!typeof(W.Text).IsInstanceOfType(leaf) && DocxBaseFormProc.FindDepthFirstNextNode(ref leaf, nextNode)));
			if (!typeof(W.Text).IsInstanceOfType(leaf))
			{
				return false;
			}
			endPos = new DocxFormProcMkr(insPos);
			endLevel = endPos.TopLevel as TextMkrLevel;
			endLevel.Node = leaf;
			insLevel = insPos.TopLevel as TextMkrLevel;
			endLevel.SetTxtOffset(insLevel.NodeTxtOffset + insLevel.TxtOffset + insSize, 0, true);
			return true;

		}

		/// <summary>
		/// Finds the last paragraph-level node of the insert and removes its paragraph end through
		/// DeleteEop. It returns false without deleting anything when that node is not a Paragraph.
		/// </summary>
		private bool DeleteLastInsEop(DocxFormProcMkr insPos, int insSize, OpenXmlElement lastTopInsNode, out DocxFormProcMkr endPos, ref bool atParaEnd)
		{
			Paragraph lastPara;
			OpenXmlElement node, nextNode;
			TextMkrLevel insLevel;
			endPos = null;
			node = lastTopInsNode;
			for (; IsParaLevelSiblingEntity(node) == false; node = node.PreviousSibling())
			{
			}
			if (typeof(Paragraph).IsInstanceOfType(node) == false)
			{
				return false;
			}
			lastPara = node as Paragraph;
			Text endText;
			endText = GetParaEndTextNode(lastPara);
			insLevel = insPos.TopLevel as TextMkrLevel;
			
			{
				DocxFormProcMkr eopPos=null;
				eopPos = new DocxFormProcMkr(insPos);
				TextMkrLevel eopLevel;
				eopLevel = eopPos.TopLevel as TextMkrLevel;
				eopLevel.Node = endText;
				int len;
				len = endText.Text.Length;
				// The marker covers the paragraph's end text, ending exactly where the inserted
				// text ends.
				eopLevel.SetTxtOffset(
					insLevel.NodeTxtOffset + insLevel.TxtOffset + insSize - len,
					len,
					false);

				nextNode = lastTopInsNode.NextSibling();
				// When a non-empty paragraph follows, the insert no longer ends at a paragraph
				// end, so the caller falls back to GetInsEndPos.
				if (atParaEnd && typeof(Paragraph).IsInstanceOfType(nextNode) && IsEmptyPara(nextNode as Paragraph) == false)
				{
					atParaEnd = false;
				}
				DeleteEop(eopPos, false, out endPos);
			}
			return true;
		}

		/// <summary>
		/// Merges the first source node into the split destination paragraph and returns the last
		/// top-level node it touched, which MergeNode then chains after. It returns null when
		/// dstPos has no paragraph.
		/// </summary>
		public OpenXmlElement MergeFirstNode(OpenXmlElement srcNode,
			DocxFormProcMkr dstPos, ref int nInsSize, DocxFormProc srcProc)
		{
			Paragraph dstPara;
			Paragraph srcPara;
			ParagraphProperties srcParaProps;

			if (!GetParaNode(dstPos, out dstPara))
			{
				return null;
			}
			nInsSize += GetTreeTextLen(srcNode);
			
			// A source paragraph's properties replace the destination paragraph's, and its content
			// goes after the marker node, so dstPara stays the last top-level node.
			if (typeof(W.Paragraph).IsInstanceOfType(srcNode))
			{
				srcPara = srcNode as Paragraph;
				srcParaProps = srcPara.ParagraphProperties;
				if (srcParaProps != null)
				{
					dstPara.ParagraphProperties = srcParaProps.CloneNode(true) as ParagraphProperties;
				}
				InsertParaContentAfter(srcPara, dstPos.TopLevel.Node, srcProc);
				return dstPara;
			}
			OpenXmlElement srcClone;
			srcClone = srcNode.CloneNode(true);
			
			dstPara.InsertAfterSelf(srcClone);
			// An empty destination paragraph left before a non-paragraph node is removed, and the
			// markers on it are moved to the inserted clone.
			if (IsEmptyPara(dstPara))
			{
				
				dstPara.Remove();
				m_mkrRepository.NodeDeletionUpdate(dstPara, srcClone, true);
			}
			return srcClone;
		}

		/// <summary>
		/// Reads the run defaults of this instance's own styles part; callers call it on srcProc to
		/// get the source's defaults. It only builds properties when the first child of rPrDefault
		/// is a RunPropertiesBaseStyle.
		/// </summary>
		private RunProperties GetDefRunProps()
		{
			StyleDefinitionsPart stylesPart = null;
			if (m_lookedUpDefRunProps)
			{
				return m_defRunProps;
			}
			m_lookedUpDefRunProps = true;
			stylesPart = m_doc.MainDocumentPart.StyleDefinitionsPart;
			if (stylesPart != null && stylesPart.Styles != null && stylesPart.Styles.DocDefaults != null)
			{
				DocDefaults docDefaults = stylesPart.Styles.DocDefaults;
				if (docDefaults.RunPropertiesDefault != null)
				{
					RunPropertiesDefault rDefaultNode = docDefaults.RunPropertiesDefault;
					OpenXmlElement rDefaultsElement = rDefaultNode.FirstChild;
					if (rDefaultsElement != null && rDefaultsElement is RunPropertiesBaseStyle)
					{
						m_defRunProps = new RunProperties();
						int i = 0;
						foreach (OpenXmlElement child in rDefaultsElement.ChildElements)
						{
							m_defRunProps.InsertAt(child.CloneNode(true), i++);
						}
					}
				}
			}
			return m_defRunProps;
		}

		/// <summary>
		/// Unlike GetDefRunProps, this returns empty ParagraphProperties as soon as pPrDefault
		/// exists, even when it has no children, and it does not check the child's type.
		/// </summary>
		private ParagraphProperties GetDefParaProps()
		{
			StyleDefinitionsPart stylesPart = null;
			if (m_lookedUpDefParaProps)
			{
				return m_defParaProps;
			}
			m_lookedUpDefParaProps = true;
			stylesPart = m_doc.MainDocumentPart.StyleDefinitionsPart;
			if (stylesPart != null && stylesPart.Styles != null && stylesPart.Styles.DocDefaults != null)
			{
				DocDefaults docDefaults = stylesPart.Styles.DocDefaults;
				if (docDefaults.ParagraphPropertiesDefault != null)
				{
					ParagraphPropertiesDefault pDefaultNode = docDefaults.ParagraphPropertiesDefault;
					OpenXmlElement pDefaultsElement = pDefaultNode.FirstChild;
					m_defParaProps = new ParagraphProperties();
					if (pDefaultsElement != null)
					{
						int i = 0;
						foreach (OpenXmlElement child in pDefaultsElement.ChildElements)
						{
							m_defParaProps.InsertAt(child.CloneNode(true), i++);
						}
					}
				}
			}
			return m_defParaProps;
		}

		/// <summary>
		/// Fills in run properties that are missing, taken from the source defaults, matched by
		/// element type. For example, a run with Bold and defaults of Bold and FontSize gets only
		/// FontSize, appended at the end. Missing elements are collected first so that runProps is
		/// not changed while it is being enumerated.
		/// </summary>
		private void UpdateProperties(Run run, DocxFormProc srcProc)
		{
			RunProperties defRunProps;
			defRunProps = srcProc.GetDefRunProps() ?? new RunProperties();
			if (run.RunProperties == null)
			{
				run.RunProperties = defRunProps.CloneNode(true) as RunProperties;
			}
			else
			{
				List<OpenXmlElement> missing;
				missing = new List<OpenXmlElement>();
				RunProperties runProps;
				runProps = run.RunProperties;
				foreach (OpenXmlElement child in defRunProps.ChildElements)
				{
					OpenXmlElement cloneNode = null;
					foreach (OpenXmlElement child2 in runProps.ChildElements)
					{
						if (child2.GetType() == child.GetType())
						{
							cloneNode = child2;
							break;
						}
					}
					if (cloneNode == null)
					{
						missing.Add(child);
					}
				}
				foreach (OpenXmlElement child in missing)
				{
					runProps.AppendChild(child.CloneNode(true));
				}
			}
		}

		/// <summary>
		/// Does the same filling for paragraph properties. It then applies the run version to the
		/// direct child runs only; runs nested deeper, such as inside hyperlinks, are not visited.
		/// </summary>
		private void UpdateProperties(Paragraph para, DocxFormProc srcProc)
		{
			ParagraphProperties defParaProps;
			defParaProps = srcProc.GetDefParaProps() ?? new ParagraphProperties();
			if (para.ParagraphProperties == null)
			{
				para.ParagraphProperties = defParaProps.CloneNode(true) as ParagraphProperties;
			}
			else
			{
				List<OpenXmlElement> missing;
				missing = new List<OpenXmlElement>();
				ParagraphProperties paraProps;
				paraProps = para.ParagraphProperties;
				foreach (OpenXmlElement child in defParaProps.ChildElements)
				{
					OpenXmlElement cloneNode = null;
					foreach (OpenXmlElement child2 in paraProps.ChildElements)
					{
						if (child2.GetType() == child.GetType())
						{
							cloneNode = child2;
							break;
						}
					}
					if (cloneNode == null)
					{
						missing.Add(child);
					}
				}
				foreach (OpenXmlElement child in missing)
				{
					paraProps.AppendChild(child.CloneNode(true));
				}
			}
			foreach (OpenXmlElement child in para.ChildElements)
			{
				if (child is Run)
				{
					UpdateProperties(child as Run, srcProc);
				}
			}
		}

		/// <summary>
		/// Clones srcNode after dstNode and adds its text length to nInsSize. It returns the clone
		/// so the next node can be chained after it.
		/// </summary>
		public OpenXmlElement MergeNode(OpenXmlElement srcNode,
			OpenXmlElement dstNode, ref int nInsSize, DocxFormProc srcProc)
		{
			OpenXmlElement srcClone;
			srcClone = srcNode.CloneNode(true);
			nInsSize += GetTreeTextLen(srcClone);
			dstNode.InsertAfterSelf(srcClone);
			return srcClone;
		}

		/// <summary>
		/// Climbs to the body-level ancestor of the insertion node, splits there, and then removes
		/// any section break from the pPr of the paragraph object that held the position.
		/// </summary>
		private void SplitParaForInsert(DocxFormProcMkr dstPos)
		{
			OpenXmlElement node;
			node = dstPos.TopLevel.Node;
			OpenXmlElement topChild;
			topChild = null;
			OpenXmlElement parent;
			parent = node.Parent;
			for (; node != null && (!(node is Body) && parent != null); node = parent, parent = parent.Parent)
			{
				topChild = node;
			}

			if (node == null)
			{
				return;
			}
			SplitAt(dstPos, node);
			if (topChild is Paragraph)
			{
				Paragraph para;
				para = topChild as Paragraph;
				if (para.ParagraphProperties != null && para.ParagraphProperties.SectionProperties != null)
				{
					OpenXmlElement sectProps;
					sectProps = para.ParagraphProperties.SectionProperties;
					sectProps.Remove();
				}
			}
		}
	}
}
