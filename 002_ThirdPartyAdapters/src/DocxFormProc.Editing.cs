using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa {
	public partial class DocxFormProc : DocxBaseFormProc, INotesBroker {
		#region Abstract Member Overrides
		public DocxCode ReadNextCode(ref char ch) {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				m_bAtField = false;
				DocxCode code = FindNextCodeEx(m_curPos, out ch);
				m_mkrRepository.UpdateMarkerPos(m_curPos);
#if _VALIDATE
				Validate(); // Testing Only
#endif
				return code;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return DocxCode.EndOfFileCode;
			}
		}

		public DocxCode ReadPrevCode(ref char ch) {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				m_bAtField = false;
				DocxCode code = FindPrevCode(ref m_curPos, out ch);
				m_mkrRepository.UpdateMarkerPos(m_curPos);
#if _VALIDATE
				Validate(); // Testing Only
#endif
				return code;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return DocxCode.EndOfFileCode;
			}
		}

		public DocxCode PeekAtNextCode(ref char ch) {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				DocxFormProcMkr mkr = new DocxFormProcMkr(m_curPos);
				DocxCode code = FindNextCode(ref mkr, out ch);
#if _VALIDATE
				Validate(); // Testing Only
#endif
				return code;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return DocxCode.EndOfFileCode;
			}
		}
		#endregion

		#region Base Class Method Overrides
		public void GetErrorTxt(out string error) {
			error = m_error;
		}

		public bool Insert(string txt) {
			try {
				if (null != m_txtBldr  &&  m_txtBldr.InRun) {
					return m_txtBldr.Insert(txt);
				}

				return Insert(txt, false, null);
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		public bool Insert(DocxCode code) {
			try {
				bool fRet = true;

#if _VALIDATE
				Validate(); // Testing Only
#endif
				switch (code) {
					case DocxCode.BeginHdFieldCode:
						fRet = Insert("«");
						break;

					case DocxCode.EndHdFieldCode:
						fRet = Insert("»");
						break;

					case DocxCode.ParagraphMarkCode:
						return InsertEop();
				}

#if _VALIDATE
				Validate(); // Testing Only
#endif
				return fRet;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		public bool IsValidFileInsertPos(DocxFormProcMkr mkr, InsertOptions options, out string error) {
			try {
				// Unsupported is returned if we are not positioned on a run level char.
				error = "Unsupported location for a file insertion.";

				OpenXmlElement node = (null == mkr) ? m_curPos.TopLevel.Node : mkr.TopLevel.Node;
				if (!(node is Text)) {
					return false;
				}

				node = node.Parent;
				if (!(node is Run)) {
					return false;
				}

				node = node.Parent;
				if (!(node is Paragraph)) {
					return false;
				}

				node = node.Parent;

				// Also, support table insertion ONLY if we are inserting an image.
				if ((node is Body)  ||  (node is Header)  ||  (node is Footer)  ||  (node is TableCell && options.HasFlag(InsertOptions.ExtractImage))) {
					error = "";

					return true;
				}

				return false;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				error = m_error;
				return false;
			}
		}

		public bool InsertFile(string sFileName, FileType type, DocxFormProcMkr mkr) {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				// Load the file
				byte[] fileBytes;

				try {
					// Read in the file
					using (FileStream inStrm = File.OpenRead(sFileName)) {
						long lFileLen = inStrm.Length;

						if (0 == lFileLen) {
							// File nil length, no inserts
							return false;
						}

						fileBytes = new byte[lFileLen];
						BinaryReader br = new BinaryReader(inStrm);

						long lLenRead = br.Read(fileBytes, 0, (int)lFileLen);
					}
				} catch {
					m_error = "Unable to open file \"" + sFileName + "\".";
					return false;
				}

				bool fRet = InsertFileBuf(fileBytes, type, mkr);
#if _VALIDATE
				Validate(); // Testing Only
#endif
				return fRet;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		public bool InsertFileBuf(byte[] byteArray, FileType type, DocxFormProcMkr mkr) {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				m_bAtField = false;

				TextMkrLevel txtMkr = (mkr.TopLevel as TextMkrLevel);

				AlternativeFormatImportPartType altChunkType;
				switch (type) {
					case FileType.WordprocessingML: altChunkType = AlternativeFormatImportPartType.WordprocessingML; break;
					case FileType.Rtf:	altChunkType = AlternativeFormatImportPartType.Rtf; break;
					case FileType.Txt:	altChunkType = AlternativeFormatImportPartType.TextPlain; break;
					case FileType.Doc:
					default:
						return false;
				}

				string chunkId = "AltChunkId" + m_chunkId++;
				AlternativeFormatImportPart chunk = m_doc.MainDocumentPart.AddAlternativeFormatImportPart(altChunkType, chunkId);
				using (MemoryStream ms = new MemoryStream()) {
					ms.Write(byteArray, 0, byteArray.Length);
					ms.Seek(0, SeekOrigin.Begin);
					chunk.FeedData(ms);
				}

				AltChunk ac = new AltChunk();
				ac.Id = chunkId;

				// Find the element where to insert the content.
				OpenXmlElement element = txtMkr.Node;

				OpenXmlElement priorElement = null;
				for (; null != element  &&  !IsValidAltChunkParent(element); element = element.Parent) {
					priorElement = element;
				}

				SplitAt(mkr, element);

				if (null != element) {
					element.InsertAfter(ac, priorElement);
				}
#if _VALIDATE
				Validate(); // Testing Only
#endif
				return true;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		public bool InsertFormProc(DocxFormProcMkr mkr, DocxFormProc formProc, InsertOptions options) {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				MergeChildDoc(formProc, options, mkr);
#if _VALIDATE
				Validate(); // Testing Only
#endif
				return !HasError();
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		public bool InsertCode(DocxCode code) {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				m_bAtField = false;

				switch (code) {
					case DocxCode.BeginHdFieldCode:
						return Insert("«");

					case DocxCode.EndHdFieldCode:
						return Insert("»");

					case DocxCode.ParagraphMarkCode:
						return InsertEop();

					case DocxCode.TextCharCode:
					case DocxCode.BeginTableCode:
					case DocxCode.EndTableCode:
					case DocxCode.BeginRowCode:
					case DocxCode.EndRowCode:
					case DocxCode.EndOfFileCode:
						return false;

					default:
						Validate(); // Temp debugging
						return false;
				}
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		public void SetContiguousDeleteMode(bool bOn) {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				bool fWasInDeleteMode = m_inContiguousDelMode;

				m_inContiguousDelMode = bOn;

				if (fWasInDeleteMode && !bOn) {
					if (!m_delStartMkr.AtEnd || !m_delEndMkr.AtEnd) {
						DocxFormProcMkr mkrStart = new DocxFormProcMkr(m_delStartMkr);
						DocxFormProcMkr mkrEnd = new DocxFormProcMkr(m_delEndMkr);

						// Set to no deleted mkr in order to flush out any queued ones.
						m_delStartMkr.SetPosToEnd();
						m_mkrRepository.UpdateMarkerPos(m_delStartMkr);
						m_delEndMkr.SetPosToEnd();
						m_mkrRepository.UpdateMarkerPos(m_delEndMkr);

						// < start in del mode so this doesn't reset it.
						Delete(ref mkrStart, ref mkrEnd);

						// No longer in contiguous and regular delete modes.
						// Process any queued fields
						InsertQueuedHiddenFields();
					}
				}
#if _VALIDATE
				Validate(); // Testing Only
#endif
			}
			catch (Exception exc) {
				m_error = exc.Message;
			}
		}

		void InsertQueuedHiddenFields() {
			while (m_hiddenFieldQueue.Count > 0) {
				string sHiddenFieldName = m_hiddenFieldQueue.Dequeue();
				InsertHiddenField(sHiddenFieldName);
			}
		}

		public bool AppendPara() {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				OpenXmlElement body = m_doc.MainDocumentPart.Document.Body;
				if (null == body) {
					return false;
				}

				OpenXmlElement child = body.LastChild;
				if (null != child  &&  (child.GetType() == typeof(SectionProperties))) {
					child = child.PreviousSibling();
				}

				if (null == child) {
					m_doc.MainDocumentPart.Document.Body.InsertAt(new Paragraph(), 0);
#if _VALIDATE
					Validate(); // Testing Only
#endif
					return true;
				}

				body.InsertAfter(new Paragraph(), child);
#if _VALIDATE
				Validate(); // Testing Only
#endif
				return true;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}
		#endregion

		#region Local Methods
		bool IsValidAltChunkParent(OpenXmlElement node) {
#if _VALIDATE
			Validate(); // Testing Only
#endif
			if (node.GetType() == typeof(Body)) {
				return true;
			}

			return false;
		}
		#endregion

		public bool Save() {
			try {
				Flush();
				bool fResult = m_file.Save();
				Close();

				return fResult;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		public bool SaveAs(string sFileName) {
			try {
				Flush();
				bool fResult = m_file.WriteTo(sFileName);
				Close();

				return fResult;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		public bool AtField {
			get {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				return m_bAtField;
			}
		}

		public bool Copy(DocxFormProcMkr start, DocxFormProcMkr end) {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				bool fRet = m_clipPad.Copy(start, (end == null) ? m_curPos : end);
#if _VALIDATE
				Validate(); // Testing Only
#endif
				return fRet;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		SectionProperties FindInsertPosSectProps(DocxFormProcMkr mkr) {
			OpenXmlElement node = mkr.TopLevel.Node;

			if (node is Document) {
				Document doc = (Document) node;
				node = doc.Body.FirstChild;
			} else if (null != node) {
				for (OpenXmlElement parent; null != node; node = parent) {
					parent = node.Parent;
					if (parent is Body) {
						// Node will be the first paragraph in body.
						break;
					}

					if (node is Paragraph) {
						// Any section props of merge head will follow and will be cloned.
						// Consume it but return null.
						return null;
					}
				}
			}

			if (null == node) {
				return null;
			}

			SectionProperties sectProps;
			if (FindSectionProps(node, out sectProps)) {
				return sectProps;
			}

			return null;
		}

		static internal bool AtStartPara(DocxFormProcMkr mkr) {
			if (!mkr.TopLevel.IsTextLevel()) {
				return false;
			}

			TextMkrLevel txtMkr = (TextMkrLevel)mkr.TopLevel;
			if (txtMkr.TxtOffset > 0) {
				return false;
			}

			// Must be no entity content that precedes us in our para.
			OpenXmlElement node = txtMkr.Node;
			for (; null != node  &&  !(node is Paragraph); node = node.Parent) {
				for (OpenXmlElement sib = node.PreviousSibling(); null != sib; sib = sib.PreviousSibling()) {
					if (ContainsEntityContent(sib)) {
						return false;
					}
				}
			}

			return node is Paragraph;
		}

		public bool Paste() {
#if _VALIDATE
			Validate(); // Testing Only
#endif
			if (m_clipPad.IsEmpty()) {
				return true;
			}

			OpenXmlElement content = m_clipPad.GetContentCopy();

			StripBookmarksFromTree(content);
			AdjustNewTreeDrawingIds(content);
			ReplicateTreeComments(content);

			if (m_curPos.TopLevel.Part is MainDocumentPart) {
				OpenXmlElement firstContentLeaf;
				FindFirstLeaf(content, out firstContentLeaf);

				SectionProperties sectProps = GetSectProps(firstContentLeaf);
				if (null != sectProps) {
					sectProps.RemoveAllChildren();

					SectionProperties insertSectProps = GetSectProps(m_curPos.TopLevel.Node);
					if (null != insertSectProps) {
						foreach (OpenXmlElement childElement in insertSectProps.ChildElements) {
							sectProps.AppendChild(childElement.CloneNode(true));
						}
					}
				}

				foreach (var headerFooterRef in content.Descendants<DocumentFormat.OpenXml.Wordprocessing.HeaderFooterReferenceType>()) {
					headerFooterRef.Id = DuplicateHeaderFooter(headerFooterRef).Id.Value;
				}

				foreach (var noteRef in content.Descendants<DocumentFormat.OpenXml.Wordprocessing.FootnoteEndnoteReferenceType>()) {
					DuplicateRepeatedNote(noteRef, (MainDocumentPart) m_curPos.TopLevel.Part);
				}
			}

			int newTxtLen = GetTreeTextLen(content);

			// There are 2 obvious conditions: at the start of a paragraph or not.
			// We need to distinguish between paragraph level and none paragraph level top level types not in a para.
			OpenXmlElement wrapSibling=null;

			DocxFormProcMkr workMkr = new DocxFormProcMkr(m_curPos);
			TextMkrLevel txtMkr = (TextMkrLevel)workMkr.TopLevel;
			bool mergeFirstPara = false;

			OpenXmlElement node = content.FirstChild;

			if (!IsParaLevelSiblingEntity(node)  ||  (node is Paragraph)  ||  !AtStartPara(m_curPos)) {
				// Break at the rootType node at the top level type of our paste content/clip.
				System.Type rootType = m_clipPad.GetRootType();
				OpenXmlElement emptyliNode;
				for (emptyliNode = m_curPos.TopLevel.Node; null != emptyliNode && emptyliNode.GetType() != rootType; emptyliNode = emptyliNode.Parent) {
					wrapSibling = emptyliNode;
				}

				// Then split at emptyliNode so it remains where it is and all content following is broken off in a following
				// block (for now at least) element.
				SplitAt(m_curPos, emptyliNode);
#if _VALIDATE
				Validate(); // Testing Only
#endif
				// Consume possible wrapped run
				OpenXmlElement nextNode = workMkr.TopLevel.Node;
				FindNextTextLeaf(ref nextNode);
				workMkr.TopLevel.Node = nextNode;

				// Then move workMkr to the first position following the split.
				txtMkr.SetTxtOffset(txtMkr.NodeTxtOffset + txtMkr.TxtOffset, 0, true);
			} else {
				// Find paragraph element we are in.
				wrapSibling = GetParaNode(m_curPos.TopLevel.Node);
				if (null != wrapSibling) {
					OpenXmlElement para = wrapSibling;
					wrapSibling = wrapSibling.PreviousSibling();
					if (null == wrapSibling) {
						// The first block of its container: the first pasted node goes before it.
						wrapSibling = node;
						node = node.NextSibling();
						wrapSibling.Remove();
						para.InsertBeforeSelf(wrapSibling);
					}
					mergeFirstPara = true;
				}
			}

			// Insert all of pasted content first.
			if (node is Paragraph  &&  wrapSibling is Paragraph) {
				ParagraphProperties paraProps = null;
				Paragraph insertInto = (Paragraph)wrapSibling;

				// Strip paragraph properties out of node and retain it.
				for (;;) {
					OpenXmlElement item = node.FirstChild;
					if (null == item) {
						break;
					}

					item.Remove();
					if (item is ParagraphProperties) {
						paraProps = (ParagraphProperties) item;
					} else {
						insertInto.AppendChild(item);
					}
				}

				insertInto.ParagraphProperties = paraProps;

				// Get next sibling
				node = node.NextSibling();
			}

			for (OpenXmlElement next = (null == node) ? null : node.NextSibling(); null != next; next = next.NextSibling()) {
				node.Remove();
				wrapSibling.InsertAfterSelf(node);
				wrapSibling = node;
				node = next;
			}
			wrapSibling = wrapSibling.NextSibling();

			// Now consume last paragraph if parent para is to have paragraph properties put back into it.
			if (node is Paragraph  &&  wrapSibling is Paragraph) {
				OpenXmlElement family = wrapSibling.FirstChild;
				if (family is ParagraphProperties) {
					family = family.NextSibling();
				}

				for (;;) {
					OpenXmlElement item = node.LastChild;
					if (null == item) {
						break;
					}

					item.Remove();
					// Throw away paragraph properties of incoming last paragraph.
					if (!(item is ParagraphProperties)) {
						if (null == family) {
							wrapSibling.AppendChild(item);
						} else {
							family.InsertBeforeSelf(item);
						}
						family = item;
					}
				}
			} else if (null != node) {
				node.Remove();
				wrapSibling.InsertBeforeSelf(node);
			}

			m_mkrRepository.InsertionUpdate(m_curPos, newTxtLen, mergeFirstPara);
			txtMkr.SetTxtOffset(txtMkr.NodeTxtOffset + newTxtLen, 0, true);

			// Move current position to just beyond paste text.
			m_curPos.Duplicate(workMkr);
			m_mkrRepository.UpdateMarkerPos(m_curPos);
			m_bAtField = false;

#if _VALIDATE
			Validate(); // Testing Only
#endif
			return true;
		}

		void DuplicateRepeatedNote(FootnoteEndnoteReferenceType noteRef, MainDocumentPart mainDocPart) {
			if (noteRef is FootnoteReference) {
				FootnotesPart part = mainDocPart.FootnotesPart;
				var noteKvp = m_footnotes.FirstOrDefault(x => x.Value.Id.Value == noteRef.Id.Value);
				Footnote note = noteKvp.Value;
				if (null != note) {
					Footnote newNote = (Footnote)note.CloneNode(true);
					AdjustNewTreeDrawingIds(newNote);
					long newId = GetUniqueFootnoteId(m_footnotes, note.Id + 1);
					newNote.Id.Value = newId;
					noteRef.Id = newId;
					m_footnotes.Add(newId, newNote);
				}
			} else if (noteRef is EndnoteReference) {
				EndnotesPart part = mainDocPart.EndnotesPart;
				var noteKvp = m_endnotes.FirstOrDefault(x => x.Value.Id.Value == noteRef.Id.Value);
				Endnote note = noteKvp.Value;
				if (null != note) {
					Endnote newNote = (Endnote)note.CloneNode(true);
					AdjustNewTreeDrawingIds(newNote);
					long newId = GetUniqueEndnoteId(m_endnotes, note.Id + 1);
					newNote.Id.Value = newId;
					noteRef.Id = newId;
					m_endnotes.Add(newId, newNote);
				}
			}
		}

		void StripBookmarksFromTree(OpenXmlElement root) {
			if (root is BookmarkStart || root is BookmarkEnd) {
				root.Remove();
			} else {
				for (OpenXmlElement child = root.FirstChild, next; null != child; child = next) {
					next = child.NextSibling();
					StripBookmarksFromTree(child);
				}
			}
		}

		public bool CopyTableRow() {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif

				// Search up to find our containing tr
				OpenXmlElement node = m_curPos.TopLevel.Node;
				for (; null != node && node.LocalName != "tr"; node = node.Parent) {
				}

				if (null == node) {
					return false;
				}

				m_clipPad.CopySubTree(node);

				// Move to end of row
				SeekToEndOfRow(m_curPos);
				m_mkrRepository.UpdateMarkerPos(m_curPos);
#if _VALIDATE
				Validate(); // Testing Only
#endif
				return true;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}
		public bool PasteTableRow() {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				// Search up to find our containing tr
				OpenXmlElement node = m_curPos.TopLevel.Node;
				for (; null != node && node.LocalName != "tr"; node = node.Parent) {
				}

				if (null == node) {
					return false;
				}

				OpenXmlElement content = m_clipPad.GetContentCopy();

				StripBookmarksFromTree(content);
				AdjustNewTreeDrawingIds(content);
				ReplicateTreeComments(content);

				if (m_curPos.TopLevel.Part is MainDocumentPart) {
					foreach (var noteRef in content.Descendants<DocumentFormat.OpenXml.Wordprocessing.FootnoteEndnoteReferenceType>()) {
						DuplicateRepeatedNote(noteRef, (MainDocumentPart)m_curPos.TopLevel.Part);
					}
				}

				// Insert cloned row node.
				int newTxtLen = GetTreeTextLen(content);

				node.InsertAfterSelf(content);
				m_mkrRepository.InsertionUpdate(m_curPos, newTxtLen, false);

				// Move to end of next row
				SeekToNextRow(m_curPos);
				SeekToEndOfRow(m_curPos);
				m_mkrRepository.UpdateMarkerPos(m_curPos);
#if _VALIDATE
				Validate(); // Testing Only
#endif
				return true;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		public bool MoveToFieldEnd() {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				if (!m_bAtField) {
					return false;
				}

				// Scan forward for »
				char ch;
				do {
					if (!FindNextChar(ref m_curPos, out ch)) {
						break;
					}
				} while (ch != '»');

				if (ch == '»') {
					TextMkrLevel txtMkr = (TextMkrLevel)m_curPos.TopLevel;
					txtMkr.TxtOffset += 1;
				}

				m_mkrRepository.UpdateMarkerPos(m_curPos);
				m_bAtField = false;

#if _VALIDATE
				Validate(); // Testing Only
#endif
				return true;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		public bool BeginBkmk(string sBkmkName) {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				m_curBkmk.Name = sBkmkName;
				m_curBkmk.Id = CalcNewBookmarkId();

				// Create bookmark start node.
				BookmarkStart bkmkStartNode = new BookmarkStart();

				bkmkStartNode.Name = sBkmkName;
				bkmkStartNode.Id = m_curBkmk.Id;

				// Insert at current mkr pos.
				bool fResult = InsertAtRunLevel(m_curPos, bkmkStartNode);

				// Update our book mark ids
				m_bookmarkIds.Add(bkmkStartNode.Id.Value, null);

				m_mkrRepository.UpdateMarkerPos(m_curPos);
#if _VALIDATE
				Validate(); // Testing Only
#endif
				return fResult;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		public bool EndBkmk() {
			try {
#if _VALIDATE
				Validate(); // Testing Only
#endif
				// Create bookmark end node.
				BookmarkEnd bkmkEndNode = new BookmarkEnd();
				bkmkEndNode.Id = m_curBkmk.Id;
				m_curBkmk.Clear();

				// Insert at current mkr pos.
				bool fResult = InsertAtRunLevel(m_curPos, bkmkEndNode);

				m_mkrRepository.UpdateMarkerPos(m_curPos);

#if _VALIDATE
				Validate(); // Testing Only
#endif
				return fResult;
			}
			catch (Exception exc) {
				m_error = exc.Message;
				return false;
			}
		}

		public bool HasEscapedFieldMkr() {
#if _VALIDATE
			Validate(); // Testing Only
#endif
			return m_bHasEscapedFieldMkr;
		}
	}
}
