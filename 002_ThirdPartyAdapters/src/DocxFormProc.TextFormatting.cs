/*
 * Edits a Word document tree at a cursor marker (m_curPos). The edits replace guillemet-delimited
 * field text, insert hidden field text, append paragraphs, build formatted runs, strip bookmarks
 * and document variables with certain name prefixes, and merge pasted paragraphs. Most operations
 * read and move m_curPos, and report insertions to m_mkrRepository so that other markers stay
 * consistent. Touched parts are queued through m_file.AddPartToSave. Public methods turn any
 * exception into a false result, with the message kept in m_error. BeginRun creates the text
 * builder that the formatting calls and EndRun depend on, so it has to come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
    public partial class DocxFormProc : DocxBaseFormProc, INotesBroker
    {
        /// <summary>
        /// Replaces the field at the cursor with text. It reads characters from a copy of the
        /// cursor until it reads 0xbb, the code of the '»' that closes field text built in this
        /// class, or reaches the end of the level. It deletes the span between the two markers and
        /// then inserts text. For example, with the cursor on "«Name» rest", the scan ends after
        /// '»' and only "«Name»" is replaced.
        /// </summary>
        public bool SetFieldText(string text)
        {
            try
            {
                Validate();
                // Only a text level whose node is a Text element can hold field text; anything
                // else fails without changes.
                if (!m_curPos.TopLevel.IsTextLevel())
                    return false;
                if (m_curPos.TopLevel.Node as DocumentFormat.OpenXml.Wordprocessing.Text == null)
                    return false;
                TextMkrLevel l = (TextMkrLevel)m_curPos.TopLevel;
                var e = (DocumentFormat.OpenXml.Wordprocessing.Text)l.Node;
                String s = e.Text;
                // The offset must name an existing character. For "abc", offsets 0 to 2 pass, and
                // 3 (the end of the node) fails.
                if (l.TxtOffset < 0 || l.TxtOffset >= s.Length)
                    return false;
                DocxFormProcMkr mkrDelStart = new DocxFormProcMkr(m_curPos);
                char ch = '\0';
                // The first character is read before the loop, so a field that starts directly on
                // '»' ends the scan after one character.
                if (!ReadNextChar(ref mkrDelStart, out ch))
                    return false;
                DocxFormProcMkr mkrDelEnd = new DocxFormProcMkr(mkrDelStart);
                while (!mkrDelEnd.TopLevel.AtEnd && ch != 0xbb)
                {
                    if (!ReadNextChar(ref mkrDelEnd, out ch))
                        return false;
                }
                if (!Delete(ref mkrDelStart, ref mkrDelEnd))
                    return false;
                return Insert(text);
            }
            catch (Exception e)
            {
                // Exceptions from the marker or tree calls become a false return, with the message
                // kept in m_error for the caller.
                m_error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Inserts "«sField»" as hidden text at the cursor. It first makes sure the cursor rests on
        /// a Text element, then splits the run there. It adds a copy of the current run marked
        /// Vanish that holds the field text, and finally moves the cursor to the text that followed
        /// the split point.
        /// </summary>
        public bool InsertHiddenField(string sField)
        {
            try
            {
                Validate();
                // In contiguous-delete mode the field is queued rather than inserted, and the call
                // still reports success.
                if (m_inContiguousDelMode)
                {
                    m_hiddenFieldQueue.Enqueue(sField);
                    return true;
                }
                if (m_doc == null)
                    return false;
                TextMkrLevel tml = m_curPos.TopLevel as TextMkrLevel;
                if (tml.Node == null)
                    return false;
                DocxFormProcMkr firstInsPos = new DocxFormProcMkr(m_curPos);
                // FindLeafPos moves the cursor onto a leaf. If that leaves it at the end,
                // FindLastInsPos pulls it back to the last place an insertion is allowed.
                FindLeafPos(m_curPos);
                if (m_curPos.AtEnd)
                    FindLastInsPos(m_curPos);
                if (m_curPos.AtEnd || !m_curPos.TopLevel.IsTextLevel() || m_curPos.TopLevel.Node == null)
                    return false;
                TextMkrLevel tml2 = (TextMkrLevel)m_curPos.TopLevel;
                if (!(m_curPos.TopLevel.Node is DocumentFormat.OpenXml.Wordprocessing.Text))
                {
                    // A bare paragraph gets a new run with empty properties, and the next block
                    // gives that run a Text. A paragraph cursor therefore ends on paragraph > run
                    // > text in two steps.
                    if (tml2.Node is DocumentFormat.OpenXml.Wordprocessing.Paragraph)
                    {
                        DocumentFormat.OpenXml.Wordprocessing.Run runNew1 = new DocumentFormat.OpenXml.Wordprocessing.Run();
                        runNew1.RunProperties = new DocumentFormat.OpenXml.Wordprocessing.RunProperties();
                        tml2.Node.Append(runNew1);
                        tml2.Node = runNew1;
                    }
                    if (tml2.Node is DocumentFormat.OpenXml.Wordprocessing.Run)
                    {
                        DocumentFormat.OpenXml.Wordprocessing.Text firstIns = new DocumentFormat.OpenXml.Wordprocessing.Text();
                        tml2.Node.Append(firstIns);
                        tml2.Node = firstIns;
                    }
                    if (!(tml2.Node is DocumentFormat.OpenXml.Wordprocessing.Text))
                            DocxUtil.CreateInsertPos(m_curPos);
                }
                // From here the level node is expected to be a Text, since the split and run
                // lookups below depend on it.
                var txt = (DocumentFormat.OpenXml.Wordprocessing.Text)tml2.Node;
                // SplitAt splits txt into two
                //  nodeBefore = elements up to but not including leaf node at m_curPos
                //  nodeAfter = leaf node at m_curPos and all the following elements
                this.SplitAt(m_curPos, tml2.Node.Parent.Parent);
                // After the split, the run following txt's run starts with the text at the cursor.
                // Its first Text, found after any RunProperties, is where the cursor goes once the
                // hidden run is in place.
                var firstAfterRun = (DocumentFormat.OpenXml.Wordprocessing.Run)txt.Parent.NextSibling();
                DocumentFormat.OpenXml.Wordprocessing.Text firstAfterTxt;
                if (firstAfterRun.FirstChild is DocumentFormat.OpenXml.Wordprocessing.RunProperties)
                    firstAfterTxt = (DocumentFormat.OpenXml.Wordprocessing.Text)firstAfterRun.FirstChild.NextSibling();
                else
                    firstAfterTxt = (DocumentFormat.OpenXml.Wordprocessing.Text)firstAfterRun.FirstChild;
                var currRun = (DocumentFormat.OpenXml.Wordprocessing.Run)m_curPos.TopLevel.Node.Parent;
                // Clone the parent run and insert it after the current run
                DocumentFormat.OpenXml.Wordprocessing.Run b4Run = (DocumentFormat.OpenXml.Wordprocessing.Run)currRun.CloneNode(false);
                if (currRun.RunProperties != null)
                    b4Run.RunProperties = (DocumentFormat.OpenXml.Wordprocessing.RunProperties)currRun.RunProperties.CloneNode(true);
                else
                    b4Run.RunProperties = new DocumentFormat.OpenXml.Wordprocessing.RunProperties();
                b4Run.RunProperties.Vanish = new DocumentFormat.OpenXml.Wordprocessing.Vanish();
                // For example, sField "Name" gives "«Name»", six characters, and that length
                // drives the marker shifts below.
                string fieldText = "«" + sField + "»";
                DocumentFormat.OpenXml.Wordprocessing.Text newTxt = new DocumentFormat.OpenXml.Wordprocessing.Text((String)fieldText);
                b4Run.AppendChild<DocumentFormat.OpenXml.Wordprocessing.Text>(newTxt);
                currRun.InsertAfterSelf<DocumentFormat.OpenXml.Wordprocessing.Run>(b4Run);
                // Shifts the stored markers after the cursor by the inserted length, so they keep
                // pointing at the same text.
                this.m_mkrRepository.InsertionUpdate(m_curPos, fieldText.Length, false);

                // Set level node to segment following the hidden field text that we just inserted.
                tml2.Node = firstAfterTxt;
                // Moves the level's offset past the hidden text. For example, NodeTxtOffset 10,
                // TxtOffset 3 and a six-character field give 19.
                tml2.SetTxtOffset(tml2.NodeTxtOffset + tml2.TxtOffset + fieldText.Length, 0, false);
                m_mkrRepository.UpdateMarkerPos(m_curPos);
                // Validates again after the tree and markers have changed, so an inconsistency is
                // reported here as a failure.
                Validate();
                return true;
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Goes to the last insertion position and ends the paragraph before inserting, so appended
        /// text always starts a new paragraph.
        /// </summary>
        public bool Append(String text)
        {
            GoToLastInsertPos(false);
            InsertEop();
            return Insert(text);
        }

        /// <summary>
        /// Same sequence as the text overload, for a DocxCode value.
        /// </summary>
        public bool Append(DocxCode code)
        {
            GoToLastInsertPos(false);
            InsertEop();
            return Insert(code);
        }

        // Text Run Building Support

        public bool BeginRun()
        {
            try
            {
                // Creates the builder on first use. The formatting Begin methods below use
                // m_txtBldr directly, so BeginRun has to be called first.
                if (m_txtBldr == null)
                    m_txtBldr = new DocxTextBuilder(this);
                return m_txtBldr.BeginRun();
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Inserts the builder's content only when this call actually closed a run: it was in a run
        /// before and is not afterwards. It then clears the builder for the next run. The result is
        /// EndRun's own, whatever Insert returned.
        /// </summary>
        public bool EndRun()
        {
            try
            {
                // Without a prior BeginRun there is no builder, so there is nothing to end.
                if (m_txtBldr == null)
                    return false;
                bool b = m_txtBldr.InRun;
                bool r = m_txtBldr.EndRun();
                if (b && !m_txtBldr.InRun)
                {
                    Insert(m_txtBldr);
                    m_txtBldr.Clear();
                }
                return r;
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Accepted for the caller's sequence but does nothing; both row-text hooks always return
        /// true.
        /// </summary>
        public bool BeginEndOfRowText()
        {
            return true;
        }

        public bool EndEndOfRowText()
        {
            return true;
        }

        public bool BeginBold()
        {
            try
            {
                // The formatting calls only record state in the builder. The text is written to
                // the document when EndRun closes the run.
                return m_txtBldr.BeginBold();
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        public bool BeginItalic()
        {
            try
            {
                return m_txtBldr.BeginItalic();
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        public bool BeginSuper()
        {
            try
            {
                return m_txtBldr.BeginSuper();
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        public bool BeginHidden()
        {
            try
            {
                return m_txtBldr.BeginHidden();
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        public bool BeginFgndColor(byte red, byte green, byte blue)
        {
            try
            {
                return m_txtBldr.BeginFgndColor(red, green, blue);
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        public bool BeginBgndColor(byte red, byte green, byte blue)
        {
            try
            {
                return m_txtBldr.BeginBgndColor(red, green, blue);
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        public bool BeginFootnoteRef(bool bIsEndNote, out int id)
        {
            // id is assigned before the try so the out parameter has a value even when the builder
            // throws.
            id = 0;
            try
            {
                return m_txtBldr.BeginFootnoteRef(bIsEndNote, out id);
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        public bool EndFootnoteRef()
        {
            try
            {
                return m_txtBldr.EndFootnoteRef();
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        public bool BeginFootnote(bool bIsEndNote, int id)
        {
            try
            {
                return m_txtBldr.BeginFootnote(bIsEndNote, id);
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        public bool EndFootnote()
        {
            try
            {
                return m_txtBldr.EndFootnote();
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Works on a copy of the cursor, so m_curPos is left where it was. GetEndOfRowInsPos picks
        /// the spot, and the field is wrapped in guillemets like the other field inserts.
        /// </summary>
        public bool InsertFieldAtEndOfRow(String field)
        {
            try
            {
                DocxFormProcMkr mkrInsPos = new DocxFormProcMkr(m_curPos);
                if (!GetEndOfRowInsPos(mkrInsPos))
                    return false;
                string fieldText = "«" + field + "»";
                return Insert(fieldText, false, null, mkrInsPos);
            }
            catch (Exception e)
            {
                m_error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Walks every part reachable from the document's parts and then the settings' document
        /// variables. The shared purgedParts set makes sure a part that several parents reference
        /// is scanned once. Errors are only recorded in m_error, since there is no return value.
        /// </summary>
        public void PurgeSpanInfo(bool bDelModTextBkmks, bool bDelAnsBkmks)
        {
            try
            {
                HashSet<OpenXmlPart> purgedParts = new HashSet<OpenXmlPart>();
                foreach(var pair in m_doc.Parts)
                    PurgeSpanBkmks(pair.OpenXmlPart, bDelModTextBkmks, bDelAnsBkmks, purgedParts);
                PurgeSpanDocVars();
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
        }
        // overrides DocxBaseFormProc
        protected override bool ParseComment(DocxFormProcMkr mkr, DocumentFormat.OpenXml.Wordprocessing.CommentReference r)
        {
            DocumentFormat.OpenXml.Wordprocessing.Comment comIdNode;
            if (!m_comments.TryGetValue(r.Id.Value, out comIdNode))
                return false;
            CommentLevel cmtLevel = new CommentLevel(comIdNode, mkr.MainDocumentPart.WordprocessingCommentsPart);
            mkr.PushLevel(cmtLevel);
            return true;
        }

        // overrides DocxBaseFormProc
        protected override bool ParseFootnote(DocxFormProcMkr mkr, DocumentFormat.OpenXml.Wordprocessing.FootnoteReference r)
        {
            DocumentFormat.OpenXml.Wordprocessing.Footnote fNodeForId;
            if (!m_footnotes.TryGetValue(r.Id.Value, out fNodeForId))
                return false;
            FootnoteLevel fnLevel = new FootnoteLevel(fNodeForId, mkr.MainDocumentPart.FootnotesPart);
            mkr.PushLevel(fnLevel);
            return true;
        }

        // overrides DocxBaseFormProc
        protected override bool ParseEndnote(DocxFormProcMkr mkr, DocumentFormat.OpenXml.Wordprocessing.EndnoteReference r)
        {
            DocumentFormat.OpenXml.Wordprocessing.Endnote eNodeForId;
            if (!m_endnotes.TryGetValue(r.Id.Value, out eNodeForId))
                return false;
            EndnoteLevel enLevel = new EndnoteLevel(eNodeForId, mkr.MainDocumentPart.EndnotesPart);
            mkr.PushLevel(enLevel);
            return true;
        }

        /// <summary>
        /// Removes every document variable whose name starts with one of the listed prefixes. Only
        /// the first DocumentVariables element in the settings is examined. The settings part is
        /// queued for saving only when at least one variable was removed.
        /// </summary>
        private void PurgeSpanDocVars()
        {
            var s =  m_doc.MainDocumentPart.DocumentSettingsPart.Settings;
            if (s == null)
                return;
            DocumentFormat.OpenXml.Wordprocessing.DocumentVariables dv = null;
            foreach (OpenXmlElement e in s.ChildElements)
            {
                if (e is DocumentFormat.OpenXml.Wordprocessing.DocumentVariables)
                {
                    dv = (DocumentFormat.OpenXml.Wordprocessing.DocumentVariables)e;
                    break;
                }
            }
            if (dv == null)
                return;
            var p = dv.FirstChild;
            {
                bool bUpdated = false;
                OpenXmlElement sibling;
                while (p != null)
                {
                    // The next sibling is taken before any Remove, because a detached element no
                    // longer leads to its former siblings.
                    sibling = p.NextSibling();
                    if(p is DocumentFormat.OpenXml.Wordprocessing.DocumentVariable)
                    {
                        // Each Compare checks a prefix exactly as long as its literal. For
                        // example, "HDSPANS12" matches the first test, while a name shorter than
                        // the prefix does not match.
                        if (String.Compare(((DocumentFormat.OpenXml.Wordprocessing.DocumentVariable)p).Name.Value, 0, "HDSPANS", 0, 7) == 0 ||
                            String.Compare(((DocumentFormat.OpenXml.Wordprocessing.DocumentVariable)p).Name.Value, 0, "HDSTMTS", 0, 7) == 0 ||
                            String.Compare(((DocumentFormat.OpenXml.Wordprocessing.DocumentVariable)p).Name.Value, 0, "HDFMTS", 0, 6) == 0 || 
                            String.Compare(((DocumentFormat.OpenXml.Wordprocessing.DocumentVariable)p).Name.Value, 0, "HDFNMS", 0, 6) == 0 || 
                            String.Compare(((DocumentFormat.OpenXml.Wordprocessing.DocumentVariable)p).Name.Value, 0, "HDLNGS", 0, 6) == 0 || 
                            String.Compare(((DocumentFormat.OpenXml.Wordprocessing.DocumentVariable)p).Name.Value, 0, "HDDLSS", 0, 6) == 0 || 
                            String.Compare(((DocumentFormat.OpenXml.Wordprocessing.DocumentVariable)p).Name.Value, 0, "HDDVV", 0, 5) == 0)
                        {
                            p.Remove();
                            bUpdated = true;
                        }
                    }
                    p = sibling;
                }
                if(bUpdated)
                    m_file.AddPartToSave(m_doc.MainDocumentPart.DocumentSettingsPart);
            }
        }

        /// <summary>
        /// Recursion over child parts; the visited set also stops endless descent when parts refer
        /// back to each other.
        /// </summary>
        private void PurgeSpanBkmks(OpenXmlPart part, bool bDelModTextBkmks, bool bDelAnsBkmks, HashSet<OpenXmlPart> purgedParts)
        {
            if (purgedParts.Contains(part))
                return;
            purgedParts.Add(part);
            bool modified;
            PurgeSpanBkmks(part.RootElement, bDelModTextBkmks, bDelAnsBkmks, out modified);
            if (modified)
                m_file.AddPartToSave(part);
            foreach (var pair in part.Parts)
                PurgeSpanBkmks(pair.OpenXmlPart, bDelModTextBkmks, bDelAnsBkmks, purgedParts);
        }

        /// <summary>
        /// Removes HDST- and HDND-prefixed bookmark starts of the selected kinds, then the ends
        /// that share their ids. Both lists are filled before anything is removed, so removal does
        /// not disturb the Descendants enumeration. It returns false for a null root.
        /// </summary>
        private bool PurgeSpanBkmks(OpenXmlElement root, bool bDelModTextBkmks, bool bDelAnsBkmks, out bool modified)
        {
            modified = false;
            if (root == null)
                return false;
            List<BookmarkStart> l1 = new List<BookmarkStart>();
            foreach (BookmarkStart bks in root.Descendants<BookmarkStart>())
            {
                l1.Add(bks);
            }
            List<BookmarkEnd> l2 = new List<BookmarkEnd>();
            foreach (BookmarkEnd bke in root.Descendants<BookmarkEnd>())
                l2.Add(bke);

            HashSet<string> ids = new HashSet<string>();
            foreach (BookmarkStart bks in l1)
            {
                String s = bks.Name;
                if (string.Compare("HDST", 0, s, 0, 4) == 0 || string.Compare("HDND", 0, s, 0, 4) == 0)
                {
                    // The fifth character decides the kind. For example, "HDSTD7" and "HDNDI2"
                    // count as modified text, while "HDST" alone or "HDSTQ1" counts as the other
                    // kind.
                    bool isModText = s.Length > 4 && (s[4] == 'D' || s[4] == 'I');  // as opposed to being Ques or Ans bkmk
                    if ((isModText && bDelModTextBkmks) || (!isModText && bDelAnsBkmks))
                    {
                        ids.Add(bks.Id);
                        bks.Remove();
                        modified = true;
                    }
                }
            }
            // Only ends whose id belonged to a removed start are deleted, so bookmarks that were
            // kept stay paired.
            foreach (BookmarkEnd bke in l2)
            {
                if (ids.Contains(bke.Id))
                {
                    bke.Remove();
                    modified = true;
                }
            }
            return modified;
        }

        /// <summary>
        /// Moves the marker to the first Text in the row after the current one. strIdx starts past
        /// the current leaf and adds every Text length left in the row. For example, a leaf "ab" at
        /// NodeTxtOffset 5 gives 7, and a later "cd" gives 9. That sum becomes the new node's
        /// offset.
        /// </summary>
        private bool SeekToNextRow(DocxFormProcMkr mkr)
        {
            TextMkrLevel tml = mkr.TopLevel as TextMkrLevel;
            OpenXmlElement currRow = tml.Node;
            while (currRow != null && currRow.LocalName != "tr")
                currRow = currRow.Parent;
            OpenXmlElement leaf = tml.Node;
            int strIdx = tml.NodeTxtOffset + (leaf is DocumentFormat.OpenXml.Wordprocessing.Text ? ((DocumentFormat.OpenXml.Wordprocessing.Text)leaf).Text.Length : tml.TxtOffset); // offset from goto pos at base level past the current leaf
            while (FindNextLeaf(ref leaf) && IsDecendent(currRow, leaf))
            {
                if (leaf.LocalName == "t")
                {
                    var text = leaf as DocumentFormat.OpenXml.Wordprocessing.Text;
                    strIdx += text.Text.Length;
                }
            }
            // A null leaf means the document ran out inside the current row.
            if (leaf == null)
                return false;
            // The next sibling must itself be a row; the last row of a table has none, so the call
            // fails.
            currRow = currRow.NextSibling();
            if (currRow == null || currRow.LocalName != "tr")
                return false;

            // A do-while is used so the first leaf past the old row, already found by the loop
            // above, is tested before advancing.
            do
            {
                if (leaf is DocumentFormat.OpenXml.Wordprocessing.Text)
                {
                    tml.Node = leaf;
                    tml.NodeTxtOffset = strIdx;
                    tml.TxtOffset = 0;
                    tml.AtNodeStart = true;
                    return true;
                }
            } while (FindNextLeaf(ref leaf) && IsDecendent(currRow, leaf));
            return false;
        }

        /// <summary>
        /// Puts the marker at the end of the enclosing table row. It sums the lengths of the
        /// following Text nodes in the row, skipping nodes that the second predicate rejects. The
        /// marker node then becomes the row's last cell, or that cell's last child when it is a
        /// paragraph-level entity.
        /// </summary>
        private bool SeekToEndOfRow(DocxFormProcMkr mkr)
        {
            TextMkrLevel tml = mkr.TopLevel as TextMkrLevel;
            OpenXmlElement leaf = tml.Node;          
            OpenXmlElement root = leaf;
            while (root != null && !(root is DocumentFormat.OpenXml.Wordprocessing.TableRow))
                root = root.Parent;
            // Outside a table row there is no end of row to find.
            if (root == null)
                return false;
            int strIdx = tml.NodeTxtOffset;
            if (leaf is DocumentFormat.OpenXml.Wordprocessing.Text)
                strIdx += ((DocumentFormat.OpenXml.Wordprocessing.Text)leaf).Text.Length;
            while (FindNextMatchingNodeEx(ref leaf, root, (x) => x is DocumentFormat.OpenXml.Wordprocessing.Text || x is DocumentFormat.OpenXml.Wordprocessing.Paragraph,
                                                             (x) => (IsCrossStructureNode(x) || IsChildPropOfParent(x))))
            {
                if (leaf is DocumentFormat.OpenXml.Wordprocessing.Text)
                    strIdx += ((DocumentFormat.OpenXml.Wordprocessing.Text)leaf).Text.Length;
            }
            OpenXmlElement rowNode = root;
            OpenXmlElement last = root.LastChild;
            if (last is DocumentFormat.OpenXml.Wordprocessing.TableCell)
            {
                rowNode = last;
                last = rowNode.LastChild;
                if (IsParaLevelSiblingEntity(last))
                    rowNode = last;
            }
            tml.MovePastStart();
            tml.Node = rowNode;
            int nLeafLen = 0;
            if (leaf is DocumentFormat.OpenXml.Wordprocessing.Text)
                nLeafLen = ((DocumentFormat.OpenXml.Wordprocessing.Text)leaf).Text.Length;
            // Passes the start and length of the last leaf reached. For example, if the texts from
            // the cursor total 5 and the search stops on a final "e", the call is SetTxtOffset(4,
            // 1, false).
            tml.SetTxtOffset(strIdx - nLeafLen, nLeafLen, false);
            tml.AtNodeStart = false;
            return true;
        }

        /// <summary>
        /// Updates a pasted paragraph's section properties. Each header and footer reference is
        /// re-pointed at a fresh copy of its part, so the pasted section does not share parts with
        /// the original. sectBreakCnt makes only the first call replace the properties with the
        /// receiving section's.
        /// </summary>
        private void UpdatePastedSectProps(ParagraphProperties pastedParaProps, ref int sectBreakCnt, SectionProperties receivingSectProps)
        {
            SectionProperties sectProps = pastedParaProps.SectionProperties;
            if (sectBreakCnt == 0)
            {
                // The first pasted section break takes the receiving document's section properties,
                // which restores headers and footers that may have been overwritten.
                pastedParaProps.SectionProperties = sectProps = (SectionProperties)receivingSectProps.CloneNode(true);
            }
            for (OpenXmlElement child = sectProps.FirstChild; child != null; child = child.NextSibling())
            {
                if (child is HeaderFooterReferenceType)
                {
                    HeaderFooterReferenceType hf = (HeaderFooterReferenceType)child;
                    // The relationship id is resolved in the main document part, so the reference
                    // has to be registered there.
                    OpenXmlPart part = m_doc.MainDocumentPart.GetPartById(hf.Id);
                    IdPartPair destPair = new IdPartPair(hf.Id, part);
                    IdPartPair newPair;
                    if (DuplicatePart(destPair, out newPair, m_doc.MainDocumentPart))
                    {
                        // The reference is switched to the duplicate only when DuplicatePart
                        // succeeds; otherwise it keeps pointing at the shared part.
                        hf.Id = newPair.RelationshipId;
                        m_file.AddPartToSave(newPair.OpenXmlPart);
                    }
                }
            }
            ++sectBreakCnt;
        }

        /// <summary>
        /// Merges srcRoot's children into the document at a marker. The first source element's
        /// content joins the paragraph holding the marker. The middle elements go before the
        /// following paragraph, and a final paragraph is merged into the front of that following
        /// paragraph. For example, P1..P4 give: P1 merged, P2 and P3 inserted, P4 merged. srcRoot
        /// is emptied by the moves.
        /// </summary>
        private void InsertParagraphs(DocxFormProcMkr at, OpenXmlElement srcRoot)
        {
            TextMkrLevel tml = at.TopLevel as TextMkrLevel;

            // The receiving section properties are read from m_curPos, not from at, before
            // anything is moved.
            SectionProperties receivingSectProps = FindInsertPosSectProps(m_curPos);

            OpenXmlElement insContainer = tml.Node;
            while (insContainer != null && insContainer.LocalName != "p")
                insContainer = insContainer.Parent;
            // Captured before any move, so it stays the paragraph that originally followed the
            // container; pasted elements are inserted before it.
            OpenXmlElement insertAfter = insContainer.NextSibling();
            int sectBreakCnt = 0; // the case of the first paragraph's section properties is special
            var firstChild = srcRoot.FirstChild;
            ParagraphProperties pPr = null;
            if (firstChild != null)
            {
                for (; ; )
                {
                    // Always takes FirstChild after the previous Remove, which drains the first
                    // source element child by child.
                    OpenXmlElement x = firstChild.FirstChild;
                    if (x == null)
                        break;
                    x.Remove();
                    if (x.LocalName != "pPr")
                    {
                        insContainer.AppendChild<OpenXmlElement>(x);
                    }
                    else
                    {
                        pPr = (ParagraphProperties)x;
                    }
                }
                // The container takes the pasted paragraph's properties. When the source had none,
                // pPr is still null and that null is assigned.
                if (insContainer is Paragraph)
                {
                    ((Paragraph)insContainer).ParagraphProperties = pPr;
                }
            }
            if (firstChild != null)
            {
                OpenXmlElement sibling = firstChild.NextSibling();
                firstChild.Remove();
                firstChild = null;
                if (sibling != null)
                {
                    firstChild = sibling;
                    sibling = firstChild.NextSibling();
                    // The loop stops one element short, so the last source element stays in
                    // firstChild for the special handling below. With only P1 and P2, the loop
                    // does not run and P2 goes straight to that handling.
                    for (; sibling != null; sibling = sibling.NextSibling())
                    {
                        firstChild.Remove();
                        insertAfter.InsertBeforeSelf<OpenXmlElement>(firstChild);
                        if (firstChild is Paragraph)
                        {
                            Paragraph p = (Paragraph)firstChild;
                            if (p.ParagraphProperties != null && p.ParagraphProperties.SectionProperties != null)
                                UpdatePastedSectProps(p.ParagraphProperties, ref sectBreakCnt, receivingSectProps);
                        }
                        firstChild = sibling;
                    }
                }
            }
            if (firstChild != null)
            {
                // special case -- last pasted element is a paragraph, merged into insertAfter
                if (firstChild is Paragraph)
                {
                    OpenXmlElement destChild = insertAfter.FirstChild;
                    OpenXmlElement srcChild = firstChild.FirstChild;
                    ParagraphProperties mainPP = null;
                    // The destination's own properties stay first. Pasted content goes before its
                    // first other child, so it ends up ahead of the paragraph's existing text.
                    if (destChild is ParagraphProperties) // skip it because we don't pull anything from this node
                    {
                        mainPP = (ParagraphProperties)destChild;
                        destChild = destChild.NextSibling();
                    }
                    while (srcChild != null)
                    {
                        srcChild.Remove();
                        if (!(srcChild is ParagraphProperties))
                        {
                            if (destChild != null)
                                destChild.InsertBeforeSelf<OpenXmlElement>(srcChild);
                            else
                                insertAfter.AppendChild<OpenXmlElement>(srcChild); // appends on end if no import at end
                        }
                        srcChild = firstChild.FirstChild;
                    }
                    if (mainPP != null && mainPP.SectionProperties != null && insertAfter is Paragraph
                        && ((Paragraph)insertAfter).ParagraphProperties != null && ((Paragraph)insertAfter).ParagraphProperties.SectionProperties != null)
                    {
                        ((Paragraph)insertAfter).ParagraphProperties.SectionProperties
                            = (SectionProperties)mainPP.SectionProperties.CloneNode(true);
                    }
                    firstChild.Remove(); // remove (original) paragraph whose content has now been moved into insertAfter
                    return; // done with special case
                }
                firstChild.Remove();
                insertAfter.InsertBeforeSelf<OpenXmlElement>(firstChild); // run or some other sibling element of paragraph level
            }
        }

        /// <summary>
        /// Moves all of srcRoot's children in order to just after at. Each one is inserted after
        /// the previous, so A, B give at, A, B. If at has no parent, nothing moves and srcRoot
        /// keeps its children.
        /// </summary>
        private void InsertNodes(OpenXmlElement at, OpenXmlElement srcRoot)
        {
            OpenXmlElement parent = at.Parent;
            if (parent == null)
                return;
            OpenXmlElement x = at;
            for (; ; )
            {
                OpenXmlElement xml = srcRoot.FirstChild;
                if (xml == null)
                    break;
                xml.Remove();
                parent.InsertAfter<OpenXmlElement>(xml, x);
                x = xml;
            }
        }

        /// <summary>
        /// Depth-first pre-order search in which root itself can match. It returns the first
        /// element in document order with that local name, or null.
        /// </summary>
        private OpenXmlElement FindFirstNodeOfKind(OpenXmlElement root, String localName)
        {
            if (root.LocalName == localName)
                return root;
            for (OpenXmlElement child = root.FirstChild; child != null; child = child.NextSibling())
            {
                OpenXmlElement x = FindFirstNodeOfKind(child, localName);
                if (x != null)
                    return x;
            }
            return null;
        }
        /// <summary>
        /// True for the start and end markers of bookmarks, comment ranges and permission ranges,
        /// which come in matching pairs.
        /// </summary>
        private bool IsPairedNode(OpenXmlElement node)
        {        
            return (node is DocumentFormat.OpenXml.Wordprocessing.BookmarkStart
                    || node is DocumentFormat.OpenXml.Wordprocessing.BookmarkEnd
                    || node is DocumentFormat.OpenXml.Wordprocessing.CommentRangeStart
                    || node is DocumentFormat.OpenXml.Wordprocessing.CommentRangeEnd
                    || node is DocumentFormat.OpenXml.Wordprocessing.PermStart
                    || node is DocumentFormat.OpenXml.Wordprocessing.PermEnd);
        }

        /// <summary>
        /// Searches children from last to first, checking each subtree before moving back. It
        /// therefore returns the last Text in document order, or null.
        /// </summary>
        private Text FindLastTextNode(OpenXmlElement root)
        {
            if (root is DocumentFormat.OpenXml.Wordprocessing.Text)
                return (DocumentFormat.OpenXml.Wordprocessing.Text)root;
            for (OpenXmlElement child = root.LastChild; child != null; child = child.PreviousSibling())
            {
                Text x = FindLastTextNode(child);
                if (x != null)
                    return x;
            }
            return null;
        }

        /// <summary>
        /// Advances a local copy, so on a false result the caller's leaf is left unchanged.
        /// </summary>
        private bool FindNextInsLeaf(ref OpenXmlElement leaf)
        {
            OpenXmlElement x = leaf;
            while (FindNextLeaf(ref x))
            {
                Type t = x.GetType();
                if (DocxUtil.IsInsNode(x))
                {
                    leaf = x;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts at child's parent, so an element is never its own descendant. A null parent makes
        /// the result false.
        /// </summary>
        private bool IsDecendent(OpenXmlElement parent, OpenXmlElement child)
        {
            OpenXmlElement tmp = child.Parent;
            while (tmp != null && tmp != parent)
                tmp = tmp.Parent;
            return tmp != null;
        }

        /// <summary>
        /// Returns node itself if it is a Run, otherwise its nearest Run ancestor, or null when
        /// none exists.
        /// </summary>
        protected DocumentFormat.OpenXml.Wordprocessing.Run GetRunNode(OpenXmlElement node)
        {
            while (node != null && !(node is DocumentFormat.OpenXml.Wordprocessing.Run))
                node = node.Parent;
            return node as DocumentFormat.OpenXml.Wordprocessing.Run;

        }
    }

}
