/*
 * Strips optional metadata and markup from an open Word package, and can either apply those
 * removals or only report which kinds are present. Both public entry points run ProcessContent. It
 * stores the options, filters the core and extended properties, web settings, comments, styles and
 * settings, then returns the inherited Read result. VisitTree accepts tracked changes, drops rsids
 * and the selected marks, and collects the ids of referenced headers, footers, comments and notes.
 * The _analyzeOnly flag switches the filters here between removing content and setting flags in
 * _analyzeResults. The orphan steps run after the content pass, because they rely on the id sets
 * it fills.
 */
namespace MeldeRa {
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Windows.Forms;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;

    /// <summary>
    /// Relies on m_doc and Read from DocxReader, which this class uses but does not declare, and
    /// overrides VisitTree to do its per-node filtering.
    /// </summary>
    public class DocxCondenser : DocxReader {

        public DocxCondenser() {
        }
        
        #region DocxCondenser

        /// <summary>
        /// Options of the current pass, stored by ProcessContent. They must be set before
        /// FilterStyles calls VisitTree, because VisitTree reads them on every node.
        /// </summary>
        private CondenserOptions _opts;
        /// <summary>
        /// When true, each filter only sets flags in _analyzeResults and returns, leaving the
        /// document tree and its parts as they were.
        /// </summary>
        private bool _analyzeOnly;

        // Compress a Word document. Return true if changes were made.
        public bool CondenseDocument(CondenserOptions opts) {
            // Cleared before the pass so that every filter removes content instead of only
            // recording it.
            _analyzeOnly = false;
            bool changed = ProcessContent(opts);
            // Runs after ProcessContent because the header, footer, comment and note id sets are
            // filled while the content is visited. Anything not recorded there is deleted.
            if (opts.removeUnusedHdrFtr) {
                RemoveOrphanedParts(_usedHeaderIds, m_doc.MainDocumentPart.HeaderParts);
                RemoveOrphanedParts(_usedFooterIds, m_doc.MainDocumentPart.FooterParts);
                // Separator notes and notes named in the settings have no reference in the body.
                // Marking them here keeps the note removal below from deleting them.
                MarkSpecialNotes();
                if (m_doc.MainDocumentPart.WordprocessingCommentsPart != null
                    && m_doc.MainDocumentPart.WordprocessingCommentsPart.Comments != null)
                    RemoveOrphanedElements(_usedCommentIds,
                        m_doc.MainDocumentPart.WordprocessingCommentsPart.Comments, typeof(Comment));
                if (m_doc.MainDocumentPart.FootnotesPart != null
                    && m_doc.MainDocumentPart.FootnotesPart.Footnotes != null)
                    RemoveOrphanedElements(_usedFootnoteIds,
                        m_doc.MainDocumentPart.FootnotesPart.Footnotes, typeof(Footnote));
                if (m_doc.MainDocumentPart.EndnotesPart != null
                    && m_doc.MainDocumentPart.EndnotesPart.Endnotes != null)
                    RemoveOrphanedElements(_usedEndnoteIds,
                        m_doc.MainDocumentPart.EndnotesPart.Endnotes, typeof(Endnote));
            }
            // Only the content pass decides the result, so removing orphaned parts or entries
            // never changes the returned value.
            return changed;
        }

        /// <summary>
        /// Adds the ids of separator and continuation-separator notes to usedNotes. Notes without a
        /// Type are skipped. A separator note with Id 3 adds the text "3", the same form VisitTree
        /// records for references.
        /// </summary>
        private void MarkSeparatorsAsUsed(IEnumerable<FootnoteEndnoteType> notes,
            HashSet<string> usedNotes) {
            foreach (FootnoteEndnoteType n in notes) {
                if (n.Type != null &&
                    ((FootnoteEndnoteValues)n.Type == FootnoteEndnoteValues.Separator ||
                    (FootnoteEndnoteValues)n.Type == FootnoteEndnoteValues.ContinuationSeparator)) {
                    usedNotes.Add(n.Id.ToString());
                }
            }
        }

        private void MarkSpecialNotes() {
            if (m_doc.MainDocumentPart.FootnotesPart != null && m_doc.MainDocumentPart.FootnotesPart.Footnotes != null)
                MarkSeparatorsAsUsed(m_doc.MainDocumentPart.FootnotesPart.Footnotes.Elements<Footnote>(), _usedFootnoteIds);
            if (m_doc.MainDocumentPart.EndnotesPart != null && m_doc.MainDocumentPart.EndnotesPart.Endnotes != null)
                MarkSeparatorsAsUsed(m_doc.MainDocumentPart.EndnotesPart.Endnotes.Elements<Endnote>(), _usedEndnoteIds);
            // With no settings part, an empty Settings is iterated, so the loop finds nothing.
            var docSettings = m_doc.MainDocumentPart.DocumentSettingsPart?.Settings ?? new Settings();
            // Only top-level footnotePr and endnotePr children are examined. Each
            // special-reference child inside them adds its id to the matching used set.
            foreach (var element in docSettings) {
                if (element is FootnoteDocumentWideProperties) {
                    foreach (var prop in element) {
                        if (prop is FootnoteSpecialReference) {
                            var fprop = (FootnoteSpecialReference)prop;
                            _usedFootnoteIds.Add(fprop.Id.ToString());
                        }
                    }
                }
                else if (element is EndnoteDocumentWideProperties) {
                    foreach (var prop in element) {
                        if (prop is EndnoteSpecialReference) {
                            var eprop = (EndnoteSpecialReference)prop;
                            _usedEndnoteIds.Add(eprop.Id.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every header or footer part whose relationship id from the main part is absent
        /// from usedIds. For example, a header part with id rId7 that no HeaderReference named is
        /// removed. Parts are collected first and deleted afterwards so the collection being
        /// enumerated does not change during the loop.
        /// </summary>
        private void RemoveOrphanedParts(HashSet<string> usedIds, System.Collections.IEnumerable parts) {
            List<IdPartPair> orphans = new List<IdPartPair>();
            foreach (OpenXmlPart p in parts) {
                string id = m_doc.MainDocumentPart.GetIdOfPart(p);
                if (!usedIds.Contains(id))
                    orphans.Add(new IdPartPair(id, p));
            }
            foreach (IdPartPair o in orphans) {
                m_doc.MainDocumentPart.DeletePart(o.OpenXmlPart);
            }
        }

        /// <summary>
        /// Removes direct children of root whose exact runtime type is elementType and whose w:id
        /// value is not in usedIds. Elements with no attributes, an empty id, or an attribute read
        /// that throws are kept.
        /// </summary>
        private void RemoveOrphanedElements(HashSet<string> usedIds,
            DocumentFormat.OpenXml.OpenXmlPartRootElement root, Type elementType) {
            List<DocumentFormat.OpenXml.OpenXmlElement> orphans = new
                List<DocumentFormat.OpenXml.OpenXmlElement>();
            foreach (OpenXmlElement e in root.ChildElements) {
                if (e.GetType() == elementType) // Requires Open XML SDK 2.5
                    if (e.HasAttributes) {
                        try {
                            DocumentFormat.OpenXml.OpenXmlAttribute attr = e.GetAttribute("id", _WML);
                            if (attr.Value != null
                                && attr.Value.Length > 0
                                && !usedIds.Contains(attr.Value)) {
                                orphans.Add(e);
                            }
                        }
                        catch (Exception) {
                        }
                    }
            }
            // Removal is deferred until enumeration of ChildElements has finished.
            foreach (OpenXmlElement o in orphans)
                o.Remove();
            // Writes the changed tree back into its part.
            root.Save();
        }

        // Analyze a Word document for compressable content, returning it in results
        public bool AnalyzeDocument(CondenserOptions opts, out CondensableContent results) {
            // Analysis mode: each flag is reset so that only what this pass finds is reported.
            _analyzeOnly = true;
            _analyzeResults.hasRsids = false;
            _analyzeResults.hasDocProps = false;
            _analyzeResults.hasTrackedChanges = false;
            _analyzeResults.hasComments = false;
            _analyzeResults.hasGoBackBkmk = false;
            _analyzeResults.hasProofErrors = false;
            _analyzeResults.hasHtmlCodes = false;
            _analyzeResults.hasUnusedHeadersAndFooters = false;
            // In this mode ProcessContent and everything it calls only raise flags and change no
            // content.
            bool changed = ProcessContent(opts);
            if (opts.removeUnusedHdrFtr) {
                MarkSpecialNotes();
                RecordOrphanedParts(_usedHeaderIds, m_doc.MainDocumentPart.HeaderParts);
                RecordOrphanedParts(_usedFooterIds, m_doc.MainDocumentPart.FooterParts);
                if (m_doc.MainDocumentPart.WordprocessingCommentsPart != null)
                    RecordOrphanedElements(_usedCommentIds,
                        m_doc.MainDocumentPart.WordprocessingCommentsPart.Comments, typeof(Comment));
                if (m_doc.MainDocumentPart.FootnotesPart != null)
                    RecordOrphanedElements(_usedFootnoteIds,
                        m_doc.MainDocumentPart.FootnotesPart.Footnotes, typeof(Footnote));
                if (m_doc.MainDocumentPart.EndnotesPart != null)
                    RecordOrphanedElements(_usedEndnoteIds,
                        m_doc.MainDocumentPart.EndnotesPart.Endnotes, typeof(Endnote));
            }
            results = _analyzeResults;
            return changed;
        }

        /// <summary>
        /// Sets hasUnusedHeadersAndFooters when at least one part's relationship id is unused, then
        /// stops at that first orphan.
        /// </summary>
        private void RecordOrphanedParts(HashSet<string> usedIds, System.Collections.IEnumerable parts) {
            foreach (OpenXmlPart p in parts) {
                string id = m_doc.MainDocumentPart.GetIdOfPart(p);
                if (!usedIds.Contains(id)) {
                    _analyzeResults.hasUnusedHeadersAndFooters = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Mirrors RemoveOrphanedElements but removes nothing. An orphaned comment, footnote or
        /// endnote is reported through the same hasUnusedHeadersAndFooters flag, and the loop
        /// breaks at the first one.
        /// </summary>
        private void RecordOrphanedElements(HashSet<string> usedIds,
            DocumentFormat.OpenXml.OpenXmlPartRootElement root, Type elementType) {
            List<DocumentFormat.OpenXml.OpenXmlElement> orphans = new
                List<DocumentFormat.OpenXml.OpenXmlElement>();
            foreach (OpenXmlElement e in root.ChildElements) {
                if (e.GetType() == elementType) // Requires Open XML SDK 2.5
                    if (e.HasAttributes) {
                        try {
                            DocumentFormat.OpenXml.OpenXmlAttribute attr = e.GetAttribute("id", _WML);
                            if (attr.Value != null
                                && attr.Value.Length > 0
                                && !usedIds.Contains(attr.Value)) {
                                _analyzeResults.hasUnusedHeadersAndFooters = true;
                                break;
                            }
                        }
                        catch (Exception) {
                        }
                    }
            }
        }

        // Filter a Word document for compressable (named) content
        private bool ProcessContent(CondenserOptions opts) {
            // _opts is stored first because every filter below reads it. The _GoBack id is reset
            // so a BookmarkEnd is matched only against a start found in this pass.
            _opts = opts;
            _goBackBkmkId = "";
            FilterCore(m_doc.CoreFilePropertiesPart);
            FilterExtProps(m_doc.ExtendedFilePropertiesPart);
            FilterWebPart();
            FilterComments();
            // FilterStyles passes the styles tree through VisitTree, so rsid and mark filtering
            // also apply inside style definitions.
            FilterStyles();
            FilterDocSettings();
            return Read();
        }

        // Visit one node of the content: accept its tracked changes, filter its rsids and the marks that
        // the options name, and record the headers, footers, comments and notes that the content uses.
        protected override bool VisitTree(OpenXmlElement root, ref OpenXmlElement afterRoot) {
            // AcceptChanges may delete or unwrap the node and set root to null. In that case
            // nothing further is done with it.
            if (_opts.acceptChanges) {
                AcceptChanges(ref root, ref afterRoot);
                if (root == null)
                    return true;
            }
            FilterRsids(root);
            bool remove = false;
            // The start's id is remembered so the BookmarkEnd with the same id, visited later, is
            // removed too. This relies on the start being seen before its end.
            if (root is BookmarkStart && ((BookmarkStart)root).Name == "_GoBack" && _opts.removeGoBackBkmk) {
                _analyzeResults.hasGoBackBkmk = true;
                _goBackBkmkId = ((BookmarkStart)root).Id;
                remove = true;
            }
            else if (root is BookmarkEnd && ((BookmarkEnd)root).Id == _goBackBkmkId)
                remove = true;
            else if (root is ProofError && _opts.removeProofing) {
                _analyzeResults.hasProofErrors = true;
                remove = true;
            }
            else if (root is LastRenderedPageBreak && _opts.removeLastRenderedBreaks)
                remove = true;
            else if (root is CommentRangeStart || root is CommentRangeEnd || root is CommentReference) {
                if (_opts.removeComments) {
                    _analyzeResults.hasComments = true;
                    remove = true;
                }
                else
                    _usedCommentIds.Add(root.GetAttribute("id", _WML).Value);
            }
            else if (root is HeaderReference)
                _usedHeaderIds.Add(((HeaderReference)root).Id);
            else if (root is FooterReference)
                _usedFooterIds.Add(((FooterReference)root).Id);
            else if (root is FootnoteReference)
                _usedFootnoteIds.Add(((FootnoteReference)root).Id.ToString());
            else if (root is EndnoteReference)
                _usedEndnoteIds.Add(((EndnoteReference)root).Id.ToString());
            // In analysis the node is kept and only flags were set. After a removal the base class
            // is not asked to visit the node.
            if (remove && !_analyzeOnly) {
                root.Remove();
                return true;
            }
            return base.VisitTree(root, ref afterRoot);
        }

        // An empty run has no text elements, drawings, pict, etc. It may have run properties.
        private bool IsEmptyRun(Run run) {
            for (OpenXmlElement c = run.FirstChild; c != null; c = c.NextSibling()) {
                if (!(c is RunProperties))
                    return false; // non-empty
            }
            return true;
        }

        /// <summary>
        /// Removing the change element keeps the current properties and drops the recorded earlier
        /// ones, which accepts the change.
        /// </summary>
        private void AcceptPropChanges(OpenXmlElement propChanges) {
            if (_analyzeOnly) {
                _analyzeResults.hasTrackedChanges = true;
                return;
            }
            propChanges.Remove();
        }

        /// <summary>
        /// Setting the caller's reference to null tells VisitTree that the node is gone. In
        /// analysis both the node and the reference stay unchanged.
        /// </summary>
        private void AcceptNodeDeletion(ref OpenXmlElement node) {
            if (_analyzeOnly) {
                _analyzeResults.hasTrackedChanges = true;
                return;
            }
            node.Remove();
            node = null;
        }

        // Prior to merging overlapping text (accepting changes) here are branches:
        // 1) Start element is not tracked as changed. Mark it as changed to trigger rsid filtering, return it untouched.
        // 2) Start element is deleted als made part of a move+del. Delete it, do not return it as changed.
        // 3) Start element has PPC or RPC. Accept the props change only, return it as changed.
        // 4) Start element represents text insertion. Move it down, return it as changed.
        // the changed flag informs the reader which handler to apply (plain or comparing)
        private void AcceptChanges(ref OpenXmlElement root, ref OpenXmlElement afterRoot) {
            // Tests are ordered by the node's type, and at most one branch runs. Branches that
            // return stop further change handling for this node.
            OpenXmlElement changes;
            if (root is Run) {
                if (RunHasPropChanges((Run)root, out changes)) {
                    AcceptPropChanges(changes);
                    return;
                }
            }
            else if (root is Paragraph) {
                Paragraph para = (Paragraph)root;
                if (ParaHasPropChanges(para, out changes)) {
                    AcceptPropChanges(changes);
                }
                // For a paragraph, property changes in pPr and in a section inside pPr are both
                // accepted before the deleted-mark test, and neither one returns.
                ParagraphProperties pProp = para.ParagraphProperties;
                if (pProp != null) {
                    SectionProperties sProp = pProp.SectionProperties;
                    if (sProp != null && SectionHasPropChanges(sProp, out changes))
                        AcceptPropChanges(changes);
                }
                Deleted delNode;
                // A deleted paragraph mark is accepted by moving the next paragraph's content into
                // this one and dropping the del marker. afterRoot then points at whatever now
                // follows the merged paragraph.
                if (IsDeletedPara(para, out delNode)) {
                    if (_analyzeOnly) {
                        _analyzeResults.hasTrackedChanges = true;
                        return;
                    }
                    AcceptDeleteParaMark(para);
                    delNode.Remove();
                    afterRoot = para.NextSibling(); // dbetween paras deleted: re-check again
                    return;
                }
            }
            else if (root is TableRow) {
                TableRow row = (TableRow)root;
                Deleted delNode;
                // afterRoot is set before the analysis check, so it moves past the row in both
                // modes.
                if (IsDeletedTableRow(row, out delNode)) {
                    afterRoot = row.NextSibling(); // dbl check row at root (assumiung no dbls in a row)
                    if (_analyzeOnly) {
                        _analyzeResults.hasTrackedChanges = true;
                        return;
                    }
                    row.Remove();
                    return;
                }
                // A row's own property change and its table-exception change are each accepted.
                // Only the second one ends the method.
                if (TableRowHasPropChanges(row, out changes))
                    AcceptPropChanges(changes);
                if (TableRowHasTblPropChanges(row, out changes)) {
                    AcceptPropChanges(changes);
                    return;
                }
            }
            else if (root is TableGrid) {
                if (TableGridHasPropChanges((TableGrid)root, out changes)) {
                    AcceptPropChanges(changes);
                    return;
                }
            }
            else if (root is SectionProperties) {
                if (SectionHasPropChanges((SectionProperties)root, out changes)) {
                    AcceptPropChanges(changes);
                    return;
                }
            }
            else if (root is Table) {
                if (TableHasPropChanges((Table)root, out changes)) {
                    AcceptPropChanges(changes);
                    return;
                }
            }
            else if (root is TableCell) {
                CellDeletion delNode;
                if (IsDeletedTableCell((TableCell)root, out delNode)) {
                    AcceptNodeDeletion(ref root); // currently MS refuses to merge deleted cells
                    return;
                }
                if (TableCellHasPropChanges((TableCell)root, out changes)) {
                    AcceptPropChanges(changes);
                    return;
                }
            }
            else if (root is DeletedRun) {
                AcceptNodeDeletion(ref root);
                return;
            }
            else if (root is Inserted) {
                AcceptNodeDeletion(ref root);
                return;
            }
            else if (root is CellInsertion) {
                AcceptNodeDeletion(ref root);
                return;
            }
            else if (root is InsertedRun) {
                AcceptInsertedRun(ref root, ref afterRoot);
                return;
            }
            else if (root is MoveFromRangeStart) {
                if (_analyzeOnly) {
                    _analyzeResults.hasTrackedChanges = true;
                    return;
                }
                _moveDelInfo.SetRangeStart((MoveFromRangeStart)root);
                return;
            }
            else if (root is MoveFromRangeEnd) {
                if (_analyzeOnly) {
                    _analyzeResults.hasTrackedChanges = true;
                    return;
                }
                // This requires a MoveFromRangeStart to have been visited earlier. An end with a
                // different id returns false, and the node falls through untouched.
                if (_moveDelInfo.ProcessRangeEnd((MoveFromRangeEnd)root)) {
                    root = null; // providing this as changed node will trigger filtering rsids
                    return;
                }
            }
            else if (root is MoveToRangeStart || root is MoveToRangeEnd) {
                AcceptNodeDeletion(ref root); // currently not MS handled
                return;
            }
            else if (root is MoveFrom || root is MoveFromRun) {
                AcceptNodeDeletion(ref root);
                return;
            }
            else if (root is MoveTo || root is MoveToRun) {
                AcceptInsertedTree(ref root, ref afterRoot);
                return;
            }
        }

        private bool RunHasPropChanges(Run run, out OpenXmlElement changes) {
            changes = null;
            RunProperties rProp = run.RunProperties;
            if (rProp != null)
                changes = rProp.RunPropertiesChange;
            return changes != null;
        }

        private bool ParaHasPropChanges(Paragraph para, out OpenXmlElement changes) {
            changes = null;
            ParagraphProperties pProp = para.ParagraphProperties;
            if (pProp != null)
                changes = pProp.ParagraphPropertiesChange;
            return changes != null;
        }

        private bool TableCellHasPropChanges(TableCell cell, out OpenXmlElement changes) {
            changes = null;
            TableCellProperties tcProp = cell.TableCellProperties;
            if (tcProp != null) {
                foreach (OpenXmlElement e in tcProp.ChildElements) {
                    if (e is TableCellPropertiesChange) {
                        changes = e;
                        return true;
                    }
                }
            }
            return false;
        }

        private bool TableRowHasPropChanges(TableRow row, out OpenXmlElement changes) {
            changes = null;
            TableRowProperties trProp = row.TableRowProperties;
            if (trProp != null) {
                foreach (OpenXmlElement e in trProp.ChildElements) {
                    if (e is TableRowPropertiesChange) {
                        changes = e;
                        return true;
                    }
                }
            }
            return false;
        }

        private bool TableRowHasTblPropChanges(TableRow row, out OpenXmlElement changes) {
            changes = null;
            TablePropertyExceptions tpe = row.TablePropertyExceptions;
            if (tpe != null)
                changes = tpe.TablePropertyExceptionsChange;
            return changes != null;
        }

        /// <summary>
        /// Only the first TableProperties child is searched. Once it is found, the method returns
        /// false if it holds no TablePropertiesChange.
        /// </summary>
        private bool TableHasPropChanges(Table tbl, out OpenXmlElement changes) {
            changes = null;
            foreach (OpenXmlElement e in tbl.ChildElements) {
                if (e is TableProperties) {
                    foreach (OpenXmlElement f in e.ChildElements) {
                        if (f is TablePropertiesChange) {
                            changes = f;
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }

        private bool TableGridHasPropChanges(TableGrid grid, out OpenXmlElement changes) {
            changes = null;
            foreach (OpenXmlElement e in grid.ChildElements) {
                if (e is TableGridChange) {
                    changes = e;
                    break;
                }
            }
            return changes != null;
        }

        private bool SectionHasPropChanges(SectionProperties props, out OpenXmlElement changes) {
            changes = null;
            foreach (OpenXmlElement e in props.ChildElements) {
                if (e is SectionPropertiesChange) {
                    changes = e;
                    break;
                }
            }
            return changes != null;
        }

        // returns true if deleted
        private bool IsDeletedPara(Paragraph para, out Deleted del) {
            del = null;
            ParagraphProperties pProp = para.ParagraphProperties;
            if (pProp == null)
                return false;
            foreach (OpenXmlElement e in pProp.ChildElements) {
                if (e is ParagraphMarkRunProperties) {
                    foreach (OpenXmlElement f in e.ChildElements) {
                        if (f is Deleted) {
                            del = (Deleted)f;
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// A row counts as deleted when its trPr holds a Deleted element directly.
        /// </summary>
        private bool IsDeletedTableRow(TableRow row, out Deleted del) {
            del = null;
            TableRowProperties pr = row.TableRowProperties;
            if (pr == null)
                return false;
            foreach (OpenXmlElement e in pr.ChildElements) {
                if (e is Deleted) {
                    del = (Deleted)e;
                    return true;
                }
            }
            return false;
        }

        private bool IsDeletedTableCell(TableCell cell, out CellDeletion del) {
            del = null;
            TableCellProperties pr = cell.TableCellProperties;
            if (pr == null)
                return false;
            foreach (OpenXmlElement e in pr.ChildElements) {
                if (e is CellDeletion) {
                    del = (CellDeletion)e;
                    return true;
                }
            }
            return false;
        }

        private void AcceptInsertedRun(ref OpenXmlElement root, ref OpenXmlElement afterRoot) {
            AcceptInsertedTree(ref root, ref afterRoot);
        }

        /// <summary>
        /// Moves each child in front of the wrapper, then removes the wrapper. For example, ins
        /// holding A, B, C becomes A, B, C in the wrapper's old position. afterRoot points at A so
        /// the traversal continues with the unwrapped content. root becomes null.
        /// </summary>
        private void AcceptInsertedTree(ref OpenXmlElement root, ref OpenXmlElement afterRoot) {
            if (_analyzeOnly) {
                _analyzeResults.hasTrackedChanges = true;
                return;
            }
            OpenXmlElement runTree = root.FirstChild, next;
            if (runTree != null) {
                afterRoot = runTree; // is dbl checked for more inserted content at current root
            }
            while (runTree != null) {
                // The next sibling is read before Remove, because a detached node no longer has
                // siblings.
                next = runTree.NextSibling();
                runTree.Remove();
                root.InsertBeforeSelf(runTree);
                runTree = next;
            }
            root.Remove();
            root = null;
        }

        private void AcceptDeleteParaMark(Paragraph para) {
            if (_analyzeOnly) {
                _analyzeResults.hasTrackedChanges = true;
                return;
            }
            DeleteParaMark(para);
        }

        /// <summary>
        /// Static so that MoveDelInfo can use it as well. The paragraph keeps its own pPr, and the
        /// next paragraph's pPr is discarded. For example, P1[pPr, r1] followed by P2[pPr2, r2, r3]
        /// becomes P1[pPr, r1, r2, r3].
        /// </summary>
        private static void DeleteParaMark(Paragraph para) {
            // The deletion will be accepted by moving content of the following para 
            OpenXmlElement next = para.NextSibling();
            if (!(next is Paragraph))
                return; // could be a table 
            OpenXmlElement nc = next.FirstChild, nextNC;
            while (nc != null) {
                nextNC = nc.NextSibling();
                if (!(nc is ParagraphProperties)) {
                    nc.Remove();
                    para.AppendChild(nc);
                }
                nc = nextNC;
            }
            next.Remove();
        }

        /// <summary>
        /// Case-sensitive test of the first four characters of each attribute's local name.
        /// "rsidRPr" matches, while a name such as "val" does not.
        /// </summary>
        private bool HasRsids(OpenXmlElement node) {
            foreach (DocumentFormat.OpenXml.OpenXmlAttribute a in node.GetAttributes()) {
                if (string.Compare(a.LocalName, 0, "rsid", 0, 4) == 0)
                    return true;
            }
            return false;
        }

        // Handle removal of attribute at current node, count as changed is fine
        private void FilterRsids(OpenXmlElement node) {
            // Only paragraphs, runs, table rows and section properties are handled, each with its
            // own set of rsid attribute names.
            if (!_opts.removeRsids)
                return;
            if (node is Paragraph) {
                // In analysis the removals below run only when the node has no rsid attribute, so
                // they change nothing.
                if (_analyzeOnly && HasRsids(node)) {
                    _analyzeResults.hasRsids = true;
                    return;
                }
                node.RemoveAttribute("rsidDel", _WML);
                node.RemoveAttribute("rsidP", _WML);
                node.RemoveAttribute("rsidR", _WML);
                node.RemoveAttribute("rsidRDefault", _WML);
                node.RemoveAttribute("rsidRPr", _WML);
            }
            else if (node is Run) {
                if (_analyzeOnly && HasRsids(node)) {
                    _analyzeResults.hasRsids = true;
                    return;
                }
                node.RemoveAttribute("rsidDel", _WML);
                node.RemoveAttribute("rsidR", _WML);
                node.RemoveAttribute("rsidRPr", _WML);
            }
            else if (node is TableRow) {
                if (_analyzeOnly && HasRsids(node)) {
                    _analyzeResults.hasRsids = true;
                    return;
                }
                node.RemoveAttribute("rsidDel", _WML);
                node.RemoveAttribute("rsidR", _WML);
                node.RemoveAttribute("rsidRPr", _WML);
                node.RemoveAttribute("rsidTr", _WML);
            }
            else if (node is SectionProperties) {
                if (_analyzeOnly && HasRsids(node)) {
                    _analyzeResults.hasRsids = true;
                    return;
                }
                node.RemoveAttribute("rsidDel", _WML);
                node.RemoveAttribute("rsidR", _WML);
                node.RemoveAttribute("rsidRPr", _WML);
                node.RemoveAttribute("rsidSect", _WML);
            }
        }

        /// <summary>
        /// Loads the core properties part as XML and finds the top-level coreProperties element by
        /// local name, ignoring case. It then removes the children named by the options, matching
        /// on local name alone. For example, removeAuthor drops both creator and lastModifiedBy.
        /// </summary>
        private void FilterCore(CoreFilePropertiesPart corePart) {
            if (corePart == null)
                return;
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(corePart.GetStream());
            XmlNode nd = xDoc.FirstChild;
            while (nd != null && string.Compare(nd.LocalName, "coreProperties", true) != 0)
                nd = nd.NextSibling;
            if (nd != null) {
                XmlNode ch = nd.FirstChild, chNext;
                while (ch != null) {
                    // The next sibling is taken before RemoveChild detaches the current node.
                    chNext = ch.NextSibling;
                    if ((_opts.removeTitle && string.Compare(ch.LocalName, "title", true) == 0)
                        || (_opts.removeAuthor && string.Compare(ch.LocalName, "creator", true) == 0)
                        || (_opts.removeAuthor && string.Compare(ch.LocalName, "lastModifiedBy", true) == 0)
                        || (_opts.removeId && string.Compare(ch.LocalName, "id", true) == 0)
                        || (_opts.removeVersion && string.Compare(ch.LocalName, "version", true) == 0)
                        || (_opts.removeSubject && string.Compare(ch.LocalName, "subject", true) == 0)
                        || (_opts.removeVersion && string.Compare(ch.LocalName, "version", true) == 0)
                        || (_opts.removeCategory && string.Compare(ch.LocalName, "category", true) == 0)
                        || (_opts.removeKeywords && string.Compare(ch.LocalName, "keywords", true) == 0)
                        || (_opts.removeCreationTime && string.Compare(ch.LocalName, "created", true) == 0)
                        || (_opts.removeRevisionTime && string.Compare(ch.LocalName, "modified", true) == 0)
                        || (_opts.removeLastPrintTime && string.Compare(ch.LocalName, "lastPrinted", true) == 0)
                        || (_opts.removeInternalVersion && string.Compare(ch.LocalName, "revision", true) == 0)
                        || (_opts.removeVersion && string.Compare(ch.LocalName, "version", true) == 0)) {
                        // One match is enough to raise the flag, so analysis stops here without
                        // writing the part back.
                        if (_analyzeOnly) {
                            _analyzeResults.hasDocProps = true;
                            return;
                        }
                        nd.RemoveChild(ch);
                    }
                    ch = chNext;
                }
            }
            // The stream is truncated before saving so that shorter XML leaves none of the old
            // bytes behind it.
            var stream = corePart.GetStream();
            stream.SetLength(0);
            xDoc.Save(stream);
        }

        /// <summary>
        /// Works like FilterCore on the top-level Properties element of the extended properties
        /// part. For example, removeTitle drops TitlesOfParts, and the two character counts have
        /// separate options.
        /// </summary>
        private void FilterExtProps(ExtendedFilePropertiesPart propsPart) {
            if (propsPart == null)
                return;
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(propsPart.GetStream());
            XmlNode nd = xDoc.FirstChild;
            while (nd != null && string.Compare(nd.LocalName, "Properties", true) != 0)
                nd = nd.NextSibling;
            if (nd != null) {
                XmlNode ch = nd.FirstChild, chNext;
                while (ch != null) {
                    chNext = ch.NextSibling;
                    if ((_opts.removeCharCount && string.Compare(ch.LocalName, "CharactersWithSpaces", true) == 0)
                        || (_opts.removeTitle && string.Compare(ch.LocalName, "TitlesOfParts", true) == 0) // affects editor
                        || (_opts.removeNonSpaceCharCount && string.Compare(ch.LocalName, "Characters", true) == 0)
                        || (_opts.removeCompany && string.Compare(ch.LocalName, "Company", true) == 0)
                        || (_opts.removeManager && string.Compare(ch.LocalName, "Manager", true) == 0)
                        || (_opts.removeHLinkBase && string.Compare(ch.LocalName, "HyperlinkBase", true) == 0)
                        || (_opts.removeTotalEditingTime && string.Compare(ch.LocalName, "TotalTime", true) == 0)
                        || (_opts.removeWordCount && string.Compare(ch.LocalName, "Words", true) == 0)
                        || (_opts.removeLineCount && string.Compare(ch.LocalName, "Lines", true) == 0)
                        || (_opts.removeParaCount && string.Compare(ch.LocalName, "Paragraphs", true) == 0)
                        || (_opts.removePageCount && string.Compare(ch.LocalName, "Pages", true) == 0)
                        ) {
                        if (_analyzeOnly) {
                            _analyzeResults.hasDocProps = true;
                            return;
                        }
                        nd.RemoveChild(ch);
                    }
                    ch = chNext;
                }
            }
            var stream = propsPart.GetStream();
            stream.SetLength(0);
            xDoc.Save(stream);
        }

        /// <summary>
        /// Empties the web settings element but keeps its part.
        /// </summary>
        private void FilterWebPart() {
            if (!_opts.removeHtmlInfo)
                return;
            if (m_doc.MainDocumentPart.WebSettingsPart != null
                && m_doc.MainDocumentPart.WebSettingsPart.WebSettings != null) {
                if (_analyzeOnly) {
                    _analyzeResults.hasHtmlCodes = true;
                    return;
                }
                WebSettings web = m_doc.MainDocumentPart.WebSettingsPart.WebSettings;
                web.RemoveAllChildren();
                web.Save();
            }
        }

        /// <summary>
        /// Clears every comment entry. The range marks and references in the body are removed
        /// separately by VisitTree.
        /// </summary>
        private void FilterComments() {
            if (!_opts.removeComments || m_doc.MainDocumentPart.WordprocessingCommentsPart == null)
                return;
            Comments comments = m_doc.MainDocumentPart.WordprocessingCommentsPart.Comments;
            if (comments != null && comments.HasChildren) {
                if (_analyzeOnly) {
                    _analyzeResults.hasComments = true;
                    return;
                }
                comments.RemoveAllChildren();
                comments.Save();
            }
        }

        private void FilterStyles() {
            if (m_doc.MainDocumentPart.StyleDefinitionsPart != null
                && m_doc.MainDocumentPart.StyleDefinitionsPart.Styles != null) {
                Styles styles = m_doc.MainDocumentPart.StyleDefinitionsPart.Styles;
                OpenXmlElement changed = null;
                // changed is a placeholder for the afterRoot argument and is not read afterwards.
                VisitTree(styles, ref changed);
                if (_analyzeOnly)
                    return;
                styles.Save();
            }
        }

        /// <summary>
        /// Runs only when removeChangeTracking is set. Under that option it also removes the Rsids
        /// list, independent of removeRsids.
        /// </summary>
        protected void FilterDocSettings() {
            if (_opts.removeChangeTracking
                && m_doc.MainDocumentPart.DocumentSettingsPart != null
                && m_doc.MainDocumentPart.DocumentSettingsPart.Settings != null) {
                Settings settings = m_doc.MainDocumentPart.DocumentSettingsPart.Settings;
                OpenXmlElement node = settings.FirstChild, nodeNext;
                TrackRevisions tr = null;
                DocumentProtection dp = null;
                while (node != null) {
                    nodeNext = node.NextSibling();
                    if (node is TrackRevisions)
                        tr = (TrackRevisions)node;
                    else if (node is DocumentProtection)
                        dp = (DocumentProtection)node;
                    if (node is Rsids) {
                        if (_analyzeOnly)
                            _analyzeResults.hasRsids = true;
                        else
                            node.Remove();
                    }
                    node = nodeNext;
                }
                if (tr != null) {
                    // The trackRevisions setting is kept when document protection restricts
                    // editing to tracked changes. Otherwise it is removed, or flagged in analysis.
                    if (dp == null || dp.Edit.Value != DocumentProtectionValues.TrackedChanges) {
                        if (_analyzeOnly) {
                            _analyzeResults.hasTrackedChanges = true;
                            return;
                        }
                        tr.Remove();
                    }
                }
                settings.Save();
            }
        }

        /// <summary>
        /// Namespace of the WordprocessingML main schema, used when reading and removing w:
        /// attributes.
        /// </summary>
        private string _WML = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        /// <summary>
        /// Id of the _GoBack bookmark start found in the current pass, used to match its
        /// BookmarkEnd.
        /// </summary>
        private string _goBackBkmkId = "";

        // Controlling info for handling moves implemented as deletion + insertion:
        // Deleted content preceding or inside the move+del should actually be moved down
        private class MoveDelInfo {

            /// <summary>
            /// A new start replaces the previous one and discards any pending nodes queued for it.
            /// </summary>
            public void SetRangeStart(MoveFromRangeStart rangeStart) {
                _rangeStart = rangeStart;
                _moveDelList.Clear();
            }

            // Skips nodes that contain the range start
            public void AddToDeletion(OpenXmlElement node) {
                // Skips nodes that contain the range start, since removing one of them would also
                // remove the start.
                if (IsNodeInRangeStartLine(node))
                    return;
                _moveDelList.Add(node);
            }

            /// <summary>
            /// Ends belonging to another move are ignored. Only the end whose id equals the stored
            /// start's id triggers the deletion.
            /// </summary>
            public bool ProcessRangeEnd(MoveFromRangeEnd rangeEnd) {
                if (string.Compare(rangeEnd.Id, _rangeStart.Id) != 0)
                    return false;
                ExecDeletion(rangeEnd);
                return true;
            }

            /// <summary>
            /// First removes the queued nodes. If start and end sit in different paragraphs, the
            /// start paragraph is dropped when ContainsEntityContent reports nothing in it. If it
            /// does hold content and the end paragraph directly follows it, the two are merged.
            /// Both markers are then removed and the start is cleared.
            /// </summary>
            private void ExecDeletion(MoveFromRangeEnd rangeEnd) {
                foreach (OpenXmlElement elem in _moveDelList) {
                    elem.Remove();
                }
                _moveDelList.Clear();
                OpenXmlElement startParent = _rangeStart.Parent,
                    endParent = rangeEnd.Parent;
                if (startParent is Paragraph && startParent != endParent) {
                    // Deal with leftovers
                    if (DocxBaseFormProc.ContainsEntityContent(startParent)) {
                        if (endParent is Paragraph && startParent.NextSibling() == endParent)
                            DocxCondenser.DeleteParaMark((Paragraph)startParent);
                    }
                    else
                        startParent.Remove();
                }
                _rangeStart.Remove();
                _rangeStart = null;
                rangeEnd.Remove();
            }

            /// <summary>
            /// Walks up from the range start. It returns true when node is the start itself or one
            /// of its ancestors, such as the paragraph and body holding it.
            /// </summary>
            private bool IsNodeInRangeStartLine(OpenXmlElement node) {
                OpenXmlElement e = _rangeStart;
                while (e != null && e != node)
                    e = e.Parent;
                return e != null;
            }

            /// <summary>
            /// True from SetRangeStart until the matching end has been processed.
            /// </summary>
            public bool InMoveFromRange {
                get { return _rangeStart != null; }
            }

            private MoveFromRangeStart _rangeStart;
            private List<OpenXmlElement> _moveDelList = new List<OpenXmlElement>();
        }
        /// <summary>
        /// A single instance per condenser, so range state carries across the nodes of a pass.
        /// </summary>
        private MoveDelInfo _moveDelInfo = new MoveDelInfo();

        /// <summary>
        /// Shared by both entry points. VisitTree sets some flags, such as hasGoBackBkmk, in either
        /// mode, but only AnalyzeDocument resets them.
        /// </summary>
        private CondensableContent _analyzeResults = new CondensableContent();
        /// <summary>
        /// Id sets filled during the content pass. Header and footer sets hold relationship ids,
        /// and the comment and note sets hold w:id values as text, matching what the orphan steps
        /// compare.
        /// </summary>
        private HashSet<string> _usedHeaderIds = new HashSet<string>();
        private HashSet<string> _usedFooterIds = new HashSet<string>();
        private HashSet<string> _usedCommentIds = new HashSet<string>();
        private HashSet<string> _usedFootnoteIds = new HashSet<string>();
        private HashSet<string> _usedEndnoteIds = new HashSet<string>();

        #endregion DocxCondenser
    }
}
