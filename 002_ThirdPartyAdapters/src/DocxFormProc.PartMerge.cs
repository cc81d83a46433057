using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.IO.Packaging;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Dra = DocumentFormat.OpenXml.Drawing;
using Pic = DocumentFormat.OpenXml.Drawing.Pictures;
using Wp = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;
using CustProps = DocumentFormat.OpenXml.CustomProperties;

namespace MeldeRa
{
	public partial class DocxFormProc : DocxBaseFormProc, INotesBroker
	{
		#region Child Methods
		/// <summary>
		/// Merges the source document's fonts, styles, numbering, notes, comments and custom XML
		/// into this document, then copies the source main part's child parts under dstPart. The
		/// merge maps are filled before the final UpdateRefsInText because that pass reads them. It
		/// rewrites references in the source main part's own tree, not in a copy.
		/// </summary>
		private void MergeChildParts(DocxFormProc srcProc, OpenXmlPart dstPart)
		{
			// Change the rIDs of all the child parts of the source part and add them to the destination part
			var srcDoc = srcProc.m_doc;
			var mainPart = srcDoc.MainDocumentPart;

			//-----------------------------------------------------------
			// Check if there are any unused fonts in the first table
			MergeFontTables(mainPart.FontTablePart);
			var mergeMaps = new MergeMaps();
			//-----------------------------------------------------------
			// Check if there are any styles in the first table that are unused in the doc
			Dictionary<string, StyleMerge> styles, stylesWithEffects;
			GetStylesToMerge(srcDoc, out styles, out stylesWithEffects);

			//------------------------------------------------------------
			// Check if there are any numbering definitions in the first table
			MergeNumbering(srcProc, styles, stylesWithEffects, mergeMaps);

			//-------------------------------------------------------
			// Check for any footnotes and update the ids
			MergeNotes(srcProc, mergeMaps);

			//-------------------------------------------------------
			// Check for any comments and update the ids
			MergeComments(srcProc, mergeMaps);

			//-------------------------------------------------------
			// Check for any custom XML and add to the dest file
			MergeCustomXml(srcProc.m_doc.MainDocumentPart);

			//-------------------------------------------------------
			// Merge the character and paragraph styles
			var dstStyles = m_doc.MainDocumentPart.StyleDefinitionsPart.Styles;
			if (styles.Count > 0 && dstStyles != null)
			{
				foreach (var pair in styles)
				{
					dstStyles.AppendChild(pair.Value.Style);
				}
			}
			// The part is queued for saving even when no style was appended.
			m_file.AddPartToSave(m_doc.MainDocumentPart.StyleDefinitionsPart);

			//-------------------------------------------------------
			
			if (stylesWithEffects.Count > 0)
			{
				// Creates the part and its root if missing, so the styles can always be appended.
				var part = m_doc.MainDocumentPart.StylesWithEffectsPart;
				if (part == null)
					part = m_doc.MainDocumentPart.AddNewPart<StylesWithEffectsPart>();

				if (part.Styles == null)
					part.Styles = new W.Styles();

				dstStyles = m_doc.MainDocumentPart.StylesWithEffectsPart.Styles;
				if (dstStyles != null)
				{
					foreach (var pair in stylesWithEffects)
					{
						dstStyles.AppendChild(pair.Value.Style);
					}
				}
				m_file.AddPartToSave(part);
			}

			//-------------------------------------------------------
			var partMap = new Dictionary<string, string>();
			// Relationship ids are scoped to their parent part, so partMap maps source rIds under
			// the source main part to new rIds under dstPart. The comments parts below add to the
			// same map, so one source rId appearing under both the main part and a comments part
			// makes Add throw.
			MergePartChildren(mainPart, dstPart, mergeMaps, partMap);
			if (dstPart is MainDocumentPart)
			{
				var part = (MainDocumentPart)dstPart;
				if (mainPart.WordprocessingCommentsPart != null)
					MergePartChildren(mainPart.WordprocessingCommentsPart, GetValidCommentsPart(part), mergeMaps, partMap);
				if (mainPart.WordprocessingCommentsExPart != null)
					MergePartChildren(mainPart.WordprocessingCommentsExPart, GetValidCommentsExPart(part), mergeMaps, partMap);
			}

			// Fix the rIds in the text
			UpdateRefsInText(mainPart, mergeMaps, partMap);
		}

		private void MergeNotes(DocxFormProc srcProc, MergeMaps mergeMaps)
		{
			if (srcProc.m_endnotes != null)
			{
				if (m_doc.MainDocumentPart.EndnotesPart == null)
				{
					var part = m_doc.MainDocumentPart.AddNewPart<EndnotesPart>();
					part.Endnotes = new W.Endnotes();
				}

				if (m_endnotes == null)
					m_endnotes = new Dictionary<long, W.Endnote>();

				var nodes = new List<W.Endnote>();
				foreach (var pair in srcProc.m_endnotes)
				{
					// Takes the first free id at or above the source id. Example: if this document
					// holds notes 0, 1 and 2, source note 1 becomes 3. Only changed ids go into
					// the map, since unchanged references need no rewrite.
					var id = GetUniqueEndnoteId(m_endnotes, pair.Key);
					var node = (W.Endnote)pair.Value.CloneNode(true);
					if (id != pair.Key)
					{
						node.Id.Value = id;
						mergeMaps.EndnoteMap.Add(pair.Key, id);
					}

					// Registering each merged note straight away keeps later source notes from
					// taking the same id.
					m_endnotes.Add(id, node);
					nodes.Add(node);
				}

				// Fix the rIds in the notes
				var partMap = new Dictionary<string, string>();
				// Copies parts the source endnotes part links to, such as images, and records
				// their new rIds for the rewrite of the cloned notes below.
				MergePartChildren(srcProc.Doc.MainDocumentPart.EndnotesPart, m_doc.MainDocumentPart.EndnotesPart, mergeMaps, partMap);

				// Fix the note references
				foreach (var node in nodes)
				{
					UpdateRefsInText(node, mergeMaps, partMap);
				}
			}

			if (srcProc.m_footnotes != null)
			{
				if (m_doc.MainDocumentPart.FootnotesPart == null)
				{
					var part = m_doc.MainDocumentPart.AddNewPart<FootnotesPart>();
					part.Footnotes = new W.Footnotes();
				}

				if (m_footnotes == null)
					m_footnotes = new Dictionary<long, W.Footnote>();

				var nodes = new List<W.Footnote>();
				foreach (var pair in srcProc.m_footnotes)
				{
					var id = GetUniqueFootnoteId(m_footnotes, pair.Key);
					var node = (W.Footnote)pair.Value.CloneNode(true);
					if (id != pair.Key)
					{
						node.Id.Value = id;
						mergeMaps.FootnoteMap.Add(pair.Key, id);
					}

					m_footnotes.Add(id, node);
					nodes.Add(node);
				}

				// Fix the rIds in the notes
				var partMap = new Dictionary<string, string>();
				MergePartChildren(srcProc.Doc.MainDocumentPart.FootnotesPart, m_doc.MainDocumentPart.FootnotesPart, mergeMaps, partMap);

				// Fix the note references
				foreach (var node in nodes)
				{
					UpdateRefsInText(node, mergeMaps, partMap);
				}
			}
		}

		/// <summary>
		/// Returns the lowest id greater than or equal to suggestedId that is not a key in notes.
		/// </summary>
		protected long GetUniqueEndnoteId(Dictionary<long, W.Endnote> notes, long suggestedId)
		{
			if (!notes.ContainsKey(suggestedId))
				return suggestedId;

			long id = suggestedId;
			for (;;)
			{
				if (!notes.ContainsKey(id))
					return id;

				++id;
			}

		}

		protected long GetUniqueFootnoteId(Dictionary<long, W.Footnote> notes, long suggestedId)
		{
			if (!notes.ContainsKey(suggestedId))
				return suggestedId;

			long id = suggestedId;
			for (;;)
			{
				if (!notes.ContainsKey(id))
					return id;

				++id;
			}
		}

		
		private bool IsParsedPartType(OpenXmlPart part)
		{
			return false;
		}

		private void MergePartChildren(OpenXmlPart srcParentPart, OpenXmlPart dstParentPart, MergeMaps mergeMaps, 
			Dictionary<string, string> partMap)
		{
			foreach (IdPartPair pair in srcParentPart.Parts)
			{
				if (!IsSpecialPart(pair.OpenXmlPart))
				{
					string newId = CreateNewChildPartRelId(dstParentPart, pair.RelationshipId);
					var newChildPart = CreateDuplicatePart(pair.OpenXmlPart, dstParentPart, newId);
					if (newChildPart != null)
					{
						string id = dstParentPart.GetIdOfPart(newChildPart);
						partMap.Add(pair.RelationshipId, id);

						// Keep going down the tree
						var childPartMap = new Dictionary<string, string>();
						// Each level gets a fresh map because a child's rIds refer to that child's
						// own relationships, not to its parent's.
						MergePartChildren(pair.OpenXmlPart, newChildPart, mergeMaps, childPartMap);

						// Fix the rIds in the part we are cloning
						UpdateRefsInText(newChildPart, mergeMaps, childPartMap);
					}
				}
			}

			// Do something similar, if not identical, for hyperlinks
			foreach (var pair in srcParentPart.HyperlinkRelationships)
			{
				// Hyperlinks are relationships, not parts. They are recreated from their Uri under
				// a non-colliding id, and the old-to-new id is recorded the same way as for parts.
				string newId = CreateNewChildPartRelId(dstParentPart, pair.Id);
				var rel = dstParentPart.AddHyperlinkRelationship(pair.Uri, pair.IsExternal, newId);
				if (rel != null)
				{
					partMap.Add(pair.Id, rel.Id);
				}
			}
			foreach (var pair in srcParentPart.ExternalRelationships)
			{
				string newId = CreateNewChildPartRelId(dstParentPart, pair.Id);
				var rel = dstParentPart.AddExternalRelationship(pair.RelationshipType, pair.Uri, newId);
				if (rel != null)
				{
					partMap.Add(pair.Id, rel.Id);
				}
			}
		}
		
		private bool DuplicatePart(IdPartPair idPartPair, out IdPartPair newIdPartPair, 
			OpenXmlPart dstParentPart)
		{
			// On failure newIdPartPair stays null and false is returned.
			newIdPartPair = null;
			string newId = CreateNewChildPartRelId(dstParentPart, idPartPair.RelationshipId);
			OpenXmlPart newChildPart = CreateDuplicatePart(idPartPair.OpenXmlPart, dstParentPart, newId);
			if (newChildPart == null)
				return false;
			newIdPartPair = new IdPartPair(newId, newChildPart);
			// Relationship ids are copied unchanged, so rIds inside the duplicated part's content
			// stay valid.
			foreach (HyperlinkRelationship rel in idPartPair.OpenXmlPart.HyperlinkRelationships)
			{
				newIdPartPair.OpenXmlPart.AddHyperlinkRelationship(rel.Uri, rel.IsExternal, rel.Id);
			}
			foreach (ExternalRelationship ExternalRel in idPartPair.OpenXmlPart.ExternalRelationships)
			{
				newIdPartPair.OpenXmlPart.AddExternalRelationship(ExternalRel.RelationshipType, ExternalRel.Uri, ExternalRel.Id);
			}
			return true;

		} // End DuplicatePart method

		private OpenXmlPart CreateDuplicatePart(OpenXmlPart origPart, OpenXmlPart dstParentPart, string sNewId)
		{
			// Currently, this algorithm special-cases EndnotesPart, FooterPart, FootnotesPart, HeaderPart, WordprocessingCommentsPart

			OpenXmlPart newPart = null;
			bool bStandardPart = false;

			if (origPart is EndnotesPart)
			{
				var part = dstParentPart.AddNewPart<EndnotesPart>(sNewId);
				part.Endnotes = new W.Endnotes();

				newPart = part;
				bStandardPart = true;
			}
			else if (origPart is FooterPart)
			{
				var part = dstParentPart.AddNewPart<FooterPart>(sNewId);
				part.Footer = new W.Footer();

				newPart = part;
				bStandardPart = true;
			}
			else if (origPart is FootnotesPart)
			{
				var part = dstParentPart.AddNewPart<FootnotesPart>(sNewId);
				part.Footnotes = new W.Footnotes();

				newPart = part;
				bStandardPart = true;
			}
			else if (origPart is HeaderPart)
			{
				var part = dstParentPart.AddNewPart<HeaderPart>(sNewId);
				part.Header = new W.Header();

				newPart = part;
				bStandardPart = true;
			}
			else if (origPart is WordprocessingCommentsPart)
			{
				var part = dstParentPart.AddNewPart<WordprocessingCommentsPart>(sNewId);
				part.Comments = new W.Comments();

				newPart = part;
				bStandardPart = true;
			}
		
			if (newPart != null)
			{
				// Special part - we can just copy the attributes and child elements
				if (bStandardPart)
				{
					// Namespace declarations are copied first so that prefixes used by the cloned
					// children are declared on the new root.
					foreach (KeyValuePair<string, string> ns in origPart.RootElement.NamespaceDeclarations)
					{
						newPart.RootElement.AddNamespaceDeclaration(ns.Key, ns.Value);
					}

					foreach (OpenXmlElement child in origPart.RootElement.ChildElements)
					{
						var newChild = child.CloneNode(true);
						newPart.RootElement.AppendChild(newChild);
					}
				}
				else
				{
					// Default part - which may have child parts - just copy the data
					newPart.FeedData(origPart.GetStream());
				}
			}
			else
			{
				newPart = dstParentPart.AddPart<OpenXmlPart>(origPart, sNewId);
			}
			// Across packages MergePartChildren copies the child parts
			if (origPart.OpenXmlPackage == dstParentPart.OpenXmlPackage)
			{
				foreach (IdPartPair childpair in origPart.Parts)
				{
					this.CreateDuplicatePart(childpair.OpenXmlPart, newPart, childpair.RelationshipId);
				}
			}
			return newPart;

		} // End CreateDuplicatePart method
		
		private bool PartHasChildPart(OpenXmlPart parent, string childId)
		{
			foreach (IdPartPair pair in parent.Parts)
			{
				if (pair.RelationshipId == childId)
					return true;
			}
			// Do the same test for hyperlink relationships
			foreach (var pair in parent.HyperlinkRelationships)
			{
				if (pair.Id == childId)
					return true;
			}
			foreach (var pair in parent.ExternalRelationships)
			{
				if (pair.Id == childId)
					return true;
			}
			return false;

		} // End PartHasChildPart method

		/// <summary>
		/// Keeps the suggested id if it is free. Otherwise it takes the first free "rIdN" counting
		/// from 1. Parts, hyperlinks and external relationships share one id space per part, so all
		/// three are checked. Example: with rId1, rId2 and rId5 taken, a suggested rId2 becomes
		/// rId3.
		/// </summary>
		private string CreateNewChildPartRelId(OpenXmlPart parentPart, string sSuggestedChildId)
		{
			string sNewChildId = sSuggestedChildId;

			if (this.PartHasChildPart(parentPart, sNewChildId))
			{
				// Keep adding a different number until we succeed
				int iSuggestedChildId = 1;
				sNewChildId = "rId" + iSuggestedChildId.ToString();
				while (this.PartHasChildPart(parentPart, sNewChildId))
				{
					iSuggestedChildId++;
					sNewChildId = "rId" + iSuggestedChildId.ToString();
				}
			}
			return sNewChildId;
		} // End CreateNewChildPartRelId method

		private void UpdateRefsInText(OpenXmlPart part, MergeMaps mergeMaps, Dictionary<string, string> partMap)
		{
			var root = part.RootElement;
			if (root != null)
				UpdateRefsInText(root, mergeMaps, partMap);
		}

		/// <summary>
		/// Depth-first, each node is handled before its children. Recursion depth equals the
		/// element tree depth.
		/// </summary>
		private void UpdateRefsInText(OpenXmlElement root, MergeMaps mergeMaps, Dictionary<string, string> partMap)
		{
			UpdateRefsInNode(root, mergeMaps, partMap);

			for (var child = root.FirstChild; child != null; child = child.NextSibling())
			{
				UpdateRefsInText(child, mergeMaps, partMap);
			}
		}

		// Point one node of a merged tree at the merged parts, numbering, comments, notes and bookmarks.
		private void UpdateRefsInNode(OpenXmlElement node, MergeMaps mergeMaps, Dictionary<string, string> partMap)
		{
			// Only attributes in the relationships namespace whose value is in partMap are
			// rewritten. Other attributes are left as they are.
			foreach (OpenXmlAttribute attr in node.GetAttributes())
			{
				string newId;
				if (attr.NamespaceUri == "http://schemas.openxmlformats.org/officeDocument/2006/relationships"
					&& partMap.TryGetValue(attr.Value, out newId))
					node.SetAttribute(new OpenXmlAttribute(attr.Prefix, attr.LocalName, attr.NamespaceUri, newId));
			}

			string newRef;
			long newNoteId;
			// Reaching the document root applies the numbering map to the whole package once. The
			// other branches rewrite ids on single elements, and only ids present in the maps.
			if (node is W.Document)
				UpdateNumIdRefs(mergeMaps.NumMap, (WordprocessingDocument)((W.Document)node).MainDocumentPart.OpenXmlPackage);
			else if ((node is W.CommentReference || node is W.CommentRangeStart || node is W.CommentRangeEnd)
				&& mergeMaps.CommentMap.TryGetValue(GetCmtID(node), out newRef))
				SetCmtID(node, newRef);
			else if (node is W.FootnoteReference && mergeMaps.FootnoteMap.TryGetValue(((W.FootnoteReference)node).Id.Value, out newNoteId))
				((W.FootnoteReference)node).Id.Value = newNoteId;
			else if (node is W.EndnoteReference && mergeMaps.EndnoteMap.TryGetValue(((W.EndnoteReference)node).Id.Value, out newNoteId))
				((W.EndnoteReference)node).Id.Value = newNoteId;
			else if (node is W.BookmarkStart && mergeMaps.BookmarkMap.TryGetValue(((W.BookmarkStart)node).Id.Value, out newRef))
				((W.BookmarkStart)node).Id.Value = newRef;
			else if (node is W.BookmarkEnd && mergeMaps.BookmarkMap.TryGetValue(((W.BookmarkEnd)node).Id.Value, out newRef))
				((W.BookmarkEnd)node).Id.Value = newRef;
		}

		/// <summary>
		/// Scans upward from the last generated id for a string id not in m_bookmarkIds. It
		/// remembers where it stopped so the next search resumes there. The id is not added to
		/// m_bookmarkIds here, so until the caller adds it, the next call returns the same value.
		/// </summary>
		private string CalcNewBookmarkId()
		{
			string id;
			int bkmkId = m_lastGenBkmkId;
			for (;;)
			{
				id = bkmkId.ToString();
				if (!m_bookmarkIds.ContainsKey(id))
				{
					m_lastGenBkmkId = bkmkId;
					break;
				}
				++bkmkId;
			}
			return id;
		}

		#endregion

		#region Insertion (Paste) Methods
		/// <summary>
		/// True when no text follows the cursor anywhere up to the body. TopLevel must be a
		/// TextMkrLevel, or txtMkr is null and the access throws.
		/// </summary>
		private bool AtDocTextEnd(DocxFormProcMkr pos)
		{
			var txtMkr = pos.TopLevel as TextMkrLevel;

			//-----------------------------------------------------
			// See if we're at the end of a node that contains text
			//
			if (txtMkr.Node is W.Text)
			{
				var wT = (W.Text)txtMkr.Node;
				int len = wT.Text.Length;
				if (txtMkr.TxtOffset < len)
					return false;
			}

			//-----------------------------------------------
			// If we aren't directly in a text node or are at the end of the text,
			// we need to check for text nodes after the cursor level

			for (var node = pos.TopLevel.Node; node != null && !(node is W.Body); node = node.Parent)
			{
				if (NextSiblingsContainText(node))
					return false;
			}
			return true;
		}

		private bool NextSiblingsContainText(OpenXmlElement root)
		{
			for (var node = root.NextSibling(); node != null; node = node.NextSibling())
			{
				if (TreeContainsText(node))
					return true;
			}
			return false;
		}
		
		private bool TreeContainsText(OpenXmlElement root)
		{
			if (root is W.Text)
			{
				var prgTxt = (W.Text)root;
				return prgTxt.Text.Length > 0;
			}

			// A paragraph counts as text even when empty, so an empty paragraph after the cursor
			// means the cursor is not at the end.
			if (root is W.Paragraph)
				return true;

			for (var node = root.FirstChild; node != null; node = node.NextSibling())
			{
				if (TreeContainsText(node))
					return true;
			}
			return false;

		}
		
		private bool AtEndPara(DocxFormProcMkr pos)
		{
			// Unless we're at the end of the paragraph, there won't
			// be an empty text node at the TextProcLevel and we'll
			// just return false

			var txtMkr = pos.TopLevel as TextMkrLevel;
			var node = txtMkr.Node;
			if (node == null)
				return true;

			if (node is W.Paragraph)
			{
				if (txtMkr.AtEnd)
					return true;
				return false;
			}

			if (!(node is W.Text))
				return true;

			if (txtMkr.TxtOffset < ((W.Text)node).Text.Length)
				return false;

			// At this point, we've verified that this is the last
			// text node in this paragraph and it is empty.  Now we
			// have to verify that no text comes after it - if there
			// is more text in the paragraph, we return false

			var paraNode = GetParaNode(node);
			if (paraNode == null)
				return true;

			// Scans the rest of the paragraph. The loop ends on a paragraph node or when no next
			// node is found.
			while (DocxBaseFormProc.FindDepthFirstNextNode(ref node, paraNode) && !(node is W.Paragraph))
			{
				// If this is a non-empty text node, return false
				if (node is W.Text && ((W.Text)node).Text.Length > 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Climbs to the direct child of the enclosing paragraph and inserts clones of src's
		/// children before it, in source order. Only a leading ParagraphProperties is skipped.
		/// Without a paragraph ancestor, the content goes before pos's topmost ancestor.
		/// </summary>
		private void InsertParaContentBefore(W.Paragraph src, OpenXmlElement pos)
		{
			if (src == null)
				return;
			if (pos == null)
				return;

			// Find the paragraph node that contains the cursor position
			var cursor = pos;
			OpenXmlElement parent;
			for (parent = cursor.Parent; parent != null && 
				!parent.GetType().Equals(typeof(W.Paragraph)); parent = parent.Parent)
			{
				cursor = parent;
			}
			var child = src.FirstChild;
			// Skip the paragraph properties
			if (child != null && child.GetType().Equals(typeof(W.ParagraphProperties)))
				child = child.NextSibling();

			while (child != null)
			{
				var newChild = child.CloneNode(true);
				cursor.InsertBeforeSelf(newChild);
				child = child.NextSibling();
			}
		}
		
		/// <summary>
		/// The cursor moves to each inserted clone so the source order is kept. If pos is itself a
		/// paragraph, the cursor stays null and the content is appended to that paragraph. Returns
		/// null when src has nothing but properties.
		/// </summary>
		private OpenXmlElement InsertParaContentAfter(W.Paragraph src, OpenXmlElement pos, DocxFormProc srcProc)
		{
			if (src == null)
				return null;
			if (pos == null)
				return null;

			OpenXmlElement cursor = null;

			// Find the first paragraph
			var parent = pos;
			W.Paragraph firstPara = null;
			for (; parent != null && !parent.GetType().Equals(typeof(W.Paragraph)); parent = parent.Parent)
			{
				cursor = parent;
			}
			if (parent != null)
				firstPara = (W.Paragraph)parent;

			// Keep track of the last element we insert
			OpenXmlElement lastInsertedElement = null;

			var child = src.FirstChild;
			
			// Skip the paragraph properties
			if (child != null && child.GetType().Equals(typeof(W.ParagraphProperties)))
				child = child.NextSibling();

			while (child != null)
			{
				var newChild = child.CloneNode(true);
				if (cursor != null)
				{
					cursor.InsertAfterSelf(newChild);
				}
				else
					firstPara.AppendChild(newChild);

				lastInsertedElement = newChild;
				child = child.NextSibling();
				cursor = newChild;
			}

			return lastInsertedElement;
		}

		/// <summary>
		/// A deep clone is assigned because an element can have only one parent. A null props
		/// removes the paragraph's properties.
		/// </summary>
		private void SetParaProps(W.ParagraphProperties props, OpenXmlElement pos)
		{
			// Find the first paragraph
			var parent = pos;
			for (; parent != null && !(parent.GetType().Equals(typeof(W.Paragraph))); parent = parent.Parent)
			{
			}

			if (parent == null)
				return;

			var para = parent as W.Paragraph;
			if (props != null)
				para.ParagraphProperties = ((DocumentFormat.OpenXml.OpenXmlElement)props).CloneNode(true) as W.ParagraphProperties;
			else
				para.ParagraphProperties = null;
		}

		/// <summary>
		/// Section properties govern the content before them. So starting at pos's body-level
		/// ancestor, the first paragraph-level or body-level sectPr found going forward is the one
		/// that applies to pos.
		/// </summary>
		private W.SectionProperties GetSectProps(OpenXmlElement pos)
		{
			if (pos == null)
				return null;

			for (var parent = pos; parent != null; parent = parent.Parent)
			{
				if (parent.Parent is W.Body)
				{
					for (var child = parent; child != null; child = child.NextSibling())
					{
						if (child is W.Paragraph)
						{
							var sectProps = GetParaSectProps((W.Paragraph)child);
							if (sectProps != null)
								return sectProps;
						}
						else if (child is W.SectionProperties)
						{
							return (W.SectionProperties)child;
						}
					}
				}
			}
			return null;
		}

		private W.SectionProperties GetParaSectProps(W.Paragraph para)
		{
			if (para == null)
				return null;

			var props = para.ParagraphProperties;
			if (props == null)
				return null;

			return props.SectionProperties;
		}
		#endregion
	}
}
