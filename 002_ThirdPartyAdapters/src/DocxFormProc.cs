/*
 * Loads a Word document into memory from a file, an XML string or a new blank package, moves a
 * current-position marker from field to field, appends whole documents at the end, and manages
 * footnotes and endnotes. Open and OpenXml both run ProcessOpen, which creates the markers,
 * removes proofing state and fills the numbering, bookmark-id, notes and comment caches from the
 * package. Navigation methods move m_curPos with FindNextFieldEx and then report the new position
 * to m_mkrRepository. Flush rebuilds the merged parts from those caches and then saves the main
 * document, headers, footers and comments. Public methods catch exceptions and put the message in
 * m_error, returning false or nothing, so callers must check the result or m_error.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using D = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using A = DocumentFormat.OpenXml.Drawing;
using DP = DocumentFormat.OpenXml.Office2010.Drawing;

namespace MeldeRa
{
    public partial class DocxFormProc : DocxBaseFormProc, INotesBroker
    {
        /// <summary>
        /// Allocates the file wrapper, clip pad and bookmark holder and leaves the lookup
        /// dictionaries null. The note dictionaries are created later by InitializeFootnotes and
        /// InitializeEndnotes. A failure here is only stored in m_error, so a caller should check
        /// it after construction.
        /// </summary>
        public DocxFormProc()
        {
            try
            {
                this.m_file = new DocxFile();

                this.m_clipPad = new DocxClipPad();
                m_chunkId = 0;
                m_bHasEscapedFieldMkr = false;
                this.m_nNextFontPartId = 0;
                this.m_fontIdDict = null;

                this.m_styleIdDict = null;

                this.m_abstractNumIdDict = null;
                this.m_abstractNumNsidDict = null;
                this.m_abstractNumNameDict = null;

                this.m_numIdDict = null;
                this.m_bulletIdDict = null;
                this.m_endnotes = null;
                this.m_footnotes = null;
                this.m_emptyHdrId = "";
                this.m_emptyFtrId = "";

                this.m_curBkmk = new BkmkInfo();

                this.m_txtBldr = null;

                m_lastFootnoteId = 0;

                // The null cache plus the looked-up flag keep two states apart: not yet searched,
                // and searched with nothing found. A null value on its own cannot show which one
                // applies.
                this.m_defRunProps = null;
                this.m_lookedUpDefRunProps = false;

                this.m_defParaProps = null;
                this.m_lookedUpDefParaProps = false;
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
            }
        }

        /// <summary>
        /// Closes the package when the object is collected while a document is still open. Close
        /// sets m_doc to null, so after an explicit Close this does nothing. Exceptions are caught
        /// because none may escape a finalizer.
        /// </summary>
        ~DocxFormProc()
        {
            try
            {
                if (this.m_doc != null)
                    ((OpenXmlPackage)this.m_doc).Close();
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
            }
        }

        #region Open & Close

        /// <summary>
        /// An empty name creates a new document through m_file.New, and any other name opens that
        /// file. A null name throws inside the try, so the method returns false with the message in
        /// m_error. ProcessOpen has to run after m_file holds a package, because it reads
        /// m_file.Doc.
        /// </summary>
        public bool Open(string sFileName)
        {
            try
            {
                if (sFileName.Length > 0)
                {
                    if (!this.m_file.Open(sFileName, true))
                        throw new Exception(this.m_file.Error);
                }
                else
                    this.m_file.New();

                ProcessOpen();
                Validate();
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same sequence as Open, except that the package is built from an XML string instead of a
        /// file.
        /// </summary>
        public bool OpenXml(string xml)
        {
            try
            {
                if (!this.m_file.OpenXml(xml, true))
                    throw new Exception(this.m_file.Error);

                ProcessOpen();
                Validate();
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs after every successful load and rebuilds all per-document state. The current
        /// position starts at the beginning of the main part. Both delete markers are parked at the
        /// end, which is the no-pending-range state that GetNextField tests through AtEnd. The
        /// caches are then refilled in this order: numbering lists, bookmark ids, notes and
        /// comments.
        /// </summary>
        private void ProcessOpen()
        {
            this.m_doc = this.m_file.Doc;

            this.m_curPos = m_mkrRepository.CreateMarker(this.m_doc.MainDocumentPart);
            this.m_curPos.Reset();

            this.m_delStartMkr = m_mkrRepository.CreateMarker(this.m_doc.MainDocumentPart);
            this.m_delEndMkr = m_mkrRepository.CreateMarker(this.m_doc.MainDocumentPart);
            this.m_delStartMkr.SetPosToEnd();
            this.m_delEndMkr.SetPosToEnd();
            m_mkrRepository.Sort();

            this.m_bAtField = false;
            m_bHasEscapedFieldMkr = false;
            this.m_error = "";

            // drop any proofing state so that the document gets checked again
            DocumentFormat.OpenXml.Wordprocessing.Settings settings = this.m_doc.MainDocumentPart.DocumentSettingsPart.Settings;
            bool bRemoved = false;
            OpenXmlElement elt = settings.FirstChild;
            while (elt != null)
            {
                // The next sibling is read before Remove is called. Once an element is detached
                // its NextSibling is null, so reading it afterwards would end the loop after the
                // first ProofState found.
                OpenXmlElement nextElt = elt.NextSibling();
                if (elt is ProofState)
                {
                    elt.Remove();
                    bRemoved = true;
                }
                elt = nextElt;
            }
            // The settings part is queued for saving only when something was removed, which leaves
            // an unchanged settings part alone.
            if (bRemoved)
                this.m_file.AddPartToSave(this.m_doc.MainDocumentPart.DocumentSettingsPart);

            ExtractNumberingLists();
            ExtractIdsFromText();
            ExtractNotes();
            LoadComments(this);
        }

        /// <summary>
        /// Does no work and always reports success.
        /// </summary>
        public bool Unfold()
        {
            return true;
        }

        /// <summary>
        /// Rewinds the position first and then closes the package. Close does not call Flush, so
        /// in-memory changes that were never flushed are not written by this method. A second call
        /// is harmless, because m_doc is null after the first one.
        /// </summary>
        public void Close()
        {
            try
            {
                Reset();
                if (this.m_doc != null)
                {
                    this.m_file.Close();
                    this.m_doc = null;
                    m_chunkId = 0;
                }
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
            }
        }

        /// <summary>
        /// Does nothing when no document is open. ReplaceMergedParts runs first so that numbering,
        /// notes and comments are rebuilt before anything is saved. Footnotes and endnotes are
        /// saved inside their Replace methods, and the remaining parts are saved here.
        /// </summary>
        public void Flush()
        {
            try
            {
                if (this.m_doc != null)
                {
                    ReplaceMergedParts();
                    ProcessLastDelPara();

                    this.m_doc.MainDocumentPart.Document.Save();

                    foreach (HeaderPart partHeader in this.m_doc.MainDocumentPart.HeaderParts)
                    {
                        SavePartDom(partHeader);
                    }
                    foreach (FooterPart partFooter in this.m_doc.MainDocumentPart.FooterParts)
                    {
                        SavePartDom(partFooter);
                    }
                    if (this.m_doc.MainDocumentPart.WordprocessingCommentsPart != null)
                    {
                        SavePartDom(this.m_doc.MainDocumentPart.WordprocessingCommentsPart);
                    }
                }
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
            }
        }

        /// <summary>
        /// Moves the current marker back to the start and records the move in the repository. It
        /// also clears m_bAtField, which FindNextFieldEx receives as its starting state, so the
        /// next search starts fresh from the beginning.
        /// </summary>
        public void Reset()
        {
            try
            {
                this.m_bAtField = false;
                if (this.m_curPos != null)
                {
                    this.m_curPos.Reset();
                    m_mkrRepository.UpdateMarkerPos(this.m_curPos);
                }
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
            }
        }

        #endregion Open & Close

        #region Navigation

        /// <summary>
        /// Searches the whole document (the scope passed is null) for the next field after the
        /// current position and returns whether one was found.
        /// </summary>
        public bool GetNextField()
        {
            try
            {
                Validate();
                if (this.m_doc == null)
                    return false;

                // While contiguous delete mode is on, the position is first moved forward so the
                // search never starts inside the pending range. If the end marker is set and lies
                // ahead, the position jumps to it. If only the start marker is set and lies ahead,
                // the position jumps to that instead. A marker still parked at the end counts as
                // unset.
                if (m_inContiguousDelMode)
                {
                    if (!m_delEndMkr.AtEnd)
                    {
                        if (this.m_curPos.CompareTo(m_delEndMkr) < 0)
                            this.m_curPos.Duplicate(m_delEndMkr);
                    }
                    else if (!m_delStartMkr.AtEnd && this.m_curPos.CompareTo(m_delStartMkr) < 0)
                    {
                        this.m_curPos.Duplicate(m_delStartMkr);
                    }
                }

                this.m_bAtField = FindNextFieldEx(ref this.m_curPos, this.m_bAtField, null);
                m_mkrRepository.UpdateMarkerPos(this.m_curPos);
                Validate();
                return this.m_bAtField;
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// On failure txt stays "", because it is assigned before the try.
        /// </summary>
        public void GetFileName(out string txt)
        {
            txt = "";
            try
            {
                txt = this.m_file.FileName;
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
            }
        }

        /// <summary>
        /// Moves the caller's marker to the document start. Unlike DuplicatePos, it does not report
        /// the change to m_mkrRepository.
        /// </summary>
        public void GetStartPos(DocxFormProcMkr mkr)
        {
            try
            {
                Validate();
                mkr.Reset();
                Validate();
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
            }
        }

        /// <summary>
        /// Copies src's position into dst and then records dst's new position in the repository,
        /// keeping the repository's view of dst in step.
        /// </summary>
        public void DuplicatePos(DocxFormProcMkr dst, DocxFormProcMkr src)
        {
            try
            {
                Validate();
                dst.Duplicate(src);
                m_mkrRepository.UpdateMarkerPos(dst);
                Validate();
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
            }
        }

        /// <summary>
        /// The position is updated, and an end-of-paragraph is inserted, only when FindLastInsPos
        /// reports that it found the last insert position.
        /// </summary>
        public void GoToLastInsertPos(bool goPastEop)
        {
            try
            {
                Validate();
                if (FindLastInsPos(this.m_curPos))
                {
                    m_mkrRepository.UpdateMarkerPos(this.m_curPos);
                    if (goPastEop)
                        InsertEop();
                }
                Validate();
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
            }
        }

        /// <summary>
        /// Like GetNextField, but the search is limited to the table cell around the current
        /// position.
        /// </summary>
        public bool GetNextFieldInCell()
        {
            try
            {
                Validate();
                if (this.m_doc == null)
                    return false;

                // find the table cell that holds the current position
                OpenXmlElement cell = this.m_curPos.TopLevel.Node;
                // Climbs from the current top-level node to the nearest TableCell ancestor. If
                // there is none, the walk ends at null and the method throws, returning false with
                // the message in m_error.
                while (cell != null && !(cell is TableCell))
                {
                    cell = cell.Parent;
                }
                if (cell == null)
                    throw new Exception("An attempt was made to search a table cell that does not exist.");

                this.m_bAtField = FindNextFieldEx(ref this.m_curPos, this.m_bAtField, cell);
                m_mkrRepository.UpdateMarkerPos(this.m_curPos);
                Validate();
                return this.m_bAtField;
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
                return false;
            }
        }

        #endregion Navigation

        #region Appending Documents

        /// <summary>
        /// Appends one document at the end and returns false on failure. If FindLastInsPos fails,
        /// the paragraph set-up is skipped and the merge happens at whatever the current position
        /// is.
        /// </summary>
        public bool AppendFile(string fileName, InsertOptions options)
        {
            try
            {
                Validate();
                if (FindLastInsPos(this.m_curPos))
                {
                    // Sets up a paragraph to merge into and raises the m_delLastEop flag.
                    // ExcludeLastEop raises that flag even when AppendParForAppendFile returns
                    // early without inserting anything.
                    AppendParForAppendFile();
                    ExcludeLastEop();
                    m_mkrRepository.UpdateMarkerPos(this.m_curPos);
                }

                DocxFormProc childDoc = new DocxFormProc();
                childDoc.Open(fileName);
                // The finally block closes the child package even when the merge throws.
                try
                {
                    MergeChildDoc(childDoc, options, this.m_curPos);
                }
                finally
                {
                    childDoc.Close();
                }
                Validate();
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends several documents in order at the end of this one. Count() enumerates fileNames
        /// once and the foreach enumerates it again, so the sequence must give the same items both
        /// times. Failures go only to m_error, because this method returns nothing.
        /// </summary>
        public void AppendFiles(IEnumerable<string> fileNames, InsertOptions options)
        {
            try
            {
                Validate();
                int nCount = fileNames.Count();
                int nIndex = 0;

                if (!FindLastInsPos(this.m_curPos))
                    throw new Exception("Unable to locate the append location after \"" + this.m_file.FileName + "\".");

                foreach (string fileName in fileNames)
                {
                    AppendParForAppendFile();
                    ExcludeLastEop();
                    m_mkrRepository.UpdateMarkerPos(this.m_curPos);

                    DocxFormProc childDoc = new DocxFormProc();
                    childDoc.Open(fileName);
                    try
                    {
                        MergeChildDoc(childDoc, options, this.m_curPos);
                    }
                    finally
                    {
                        childDoc.Close();
                    }

                    // The position is looked up again only between files, never after the last
                    // one. For three files, nCount is 3, so the step runs after indexes 0 and 1
                    // but not after index 2.
                    if (nIndex < nCount - 1)
                    {
                        if (!FindLastInsPos(this.m_curPos))
                            throw new Exception("Unable to locate the append location after inserting \"" + fileName + "\".");
                        m_mkrRepository.UpdateMarkerPos(this.m_curPos);

                        // Reads and clears the flag set by ExcludeLastEop. When the new position
                        // sits in an empty paragraph, the element that follows it is deleted so
                        // the files are not separated by an extra paragraph mark.
                        if (m_delLastEop)
                        {
                            m_delLastEop = false;
                            if (InEmptyPara(this.m_curPos))
                            {
                                OpenXmlElement nextElt = this.m_curPos.TopLevel.Node.NextSibling();
                                if (nextElt != null)
                                    DeleteNode(this.m_curPos, nextElt);
                            }
                        }
                    }
                    nIndex++;
                }
                Validate();
            }
            catch (Exception ex)
            {
                this.m_error = ex.Message;
            }
        }

        /// <summary>
        /// Only raises a flag. AppendFiles reads it and clears it between files.
        /// </summary>
        public void ExcludeLastEop()
        {
            m_delLastEop = true;
        }

        #endregion Appending Documents

        #region Notes Support Related

        /// <summary>
        /// Builds the note dictionaries, keyed by note id, from the endnotes and footnotes parts. A
        /// dictionary stays null when its part is missing. A repeated id makes Dictionary.Add
        /// throw, and a missing Id throws a NullReferenceException. Either one aborts ProcessOpen,
        /// so the open fails.
        /// </summary>
        protected void ExtractNotes()
        {
            EndnotesPart partENotes = this.m_doc.MainDocumentPart.EndnotesPart;
            if (partENotes != null)
            {
                InitializeEndnotes();

                foreach (Endnote elt in partENotes.Endnotes)
                {
                    m_endnotes.Add(elt.Id.Value, elt);
                }
            }

            FootnotesPart partFNotes = this.m_doc.MainDocumentPart.FootnotesPart;
            if (partFNotes != null)
            {
                InitializeFootnotes();

                foreach (Footnote elt in partFNotes.Footnotes)
                {
                    m_footnotes.Add(elt.Id.Value, elt);
                }
            }
        }

        /// <summary>
        /// Normally called only as part of Flush() to write out the in-memory version of the
        /// endnotes part to the ZIP file.
        /// </summary>
        protected void ReplaceEndnotes()
        {
            // With nothing tracked, the existing endnotes part is left exactly as it is.
            if (m_endnotes == null || m_endnotes.Count <= 0)
            {
                // no endnote to restore
                return;
            }

            EndnotesPart partENotes = this.m_doc.MainDocumentPart.EndnotesPart;
            if (partENotes == null)
            {
                // create notes part
                string rId = CreateNewChildPartRelId(this.m_doc.MainDocumentPart, "rId1");
                partENotes = this.m_doc.MainDocumentPart.AddNewPart<EndnotesPart>(rId);
            }
            Endnotes xnlENotes = partENotes.Endnotes;
            if (xnlENotes == null)
            {
                xnlENotes = new Endnotes();
                partENotes.Endnotes = xnlENotes;
            }
            else
            {
                // clear the endnote container so we can insert notes in whatever order
                // we want regardless of what's in the text paragraphs.
                xnlENotes.RemoveAllChildren();
            }

            #region Inline any newly created note content; i.e., place paragraphs in
            // the note container element list.
            if (m_txtBldr != null)
            {
                // Paragraphs built by the text builder are attached to their notes here. A
                // paragraph that already has a parent was attached by an earlier Flush and is
                // skipped, so repeated flushes do not add it twice. Content whose id is not in
                // m_endnotes is ignored.
                IEnumerable<DocxTextBuilder.NoteContent> lstEndnote = m_txtBldr.GetEndnoteList();
                if (lstEndnote != null)
                {
                    foreach (DocxTextBuilder.NoteContent endnoteData in lstEndnote)
                    {
                        Endnote note; // container for endnote paragraphs
                        if (m_endnotes.TryGetValue(endnoteData.Id, out note))
                        {
                            if (note != null)
                            {
                                foreach (Paragraph paraElt in endnoteData.ParaList)
                                {
                                    if (paraElt.Parent == null) // appended at an earlier flush
                                        note.AppendChild<Paragraph>(paraElt);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Copy document endnotes into a new endnote container
            // RemoveAllChildren above detached every tracked note from the container, so each one
            // can be appended again. The notes go in in dictionary enumeration order, not in the
            // order their references appear in the text.
            foreach (var elt in m_endnotes)
            {
                xnlENotes.AppendChild<Endnote>(elt.Value);
            }
            #endregion Copy

            // Saving the root element writes the rebuilt tree into the package. The check covers a
            // part that was added just above.
            if (this.m_doc.MainDocumentPart.EndnotesPart != null && this.m_doc.MainDocumentPart.EndnotesPart.Endnotes != null)
            {
                this.m_doc.MainDocumentPart.EndnotesPart.Endnotes.Save();
            }

        }

        /// <summary>
        /// Normally called only as part of Flush() to write out the in-memory version of the
        /// footnotes part to the ZIP file.
        /// </summary>
        protected void ReplaceFootnotes()
        {
            // Mirrors ReplaceEndnotes for footnotes: with nothing tracked, the part is left
            // untouched.
            if (m_footnotes == null || m_footnotes.Count <= 0)
            {
                // no footnote to restore
                return;
            }

            FootnotesPart partFootnotes = this.m_doc.MainDocumentPart.FootnotesPart;
            if (partFootnotes == null)
            {
                // create notes part
                string rId = CreateNewChildPartRelId(this.m_doc.MainDocumentPart, "rId1");
                partFootnotes = this.m_doc.MainDocumentPart.AddNewPart<FootnotesPart>(rId);
            }
            // A part without a root element gets a new Footnotes element. Otherwise the existing
            // children are cleared and then rebuilt from m_footnotes.
            Footnotes xnlFootnotes = partFootnotes.Footnotes;
            if (xnlFootnotes == null)
            {
                xnlFootnotes = new Footnotes();
                partFootnotes.Footnotes = xnlFootnotes;
            }
            else
            {
                // clear the footnote container so we can insert notes in whatever order
                // we want regardless of what's in the text paragraphs.
                xnlFootnotes.RemoveAllChildren();
            }

            #region Inline any newly created note content; i.e., place paragraphs in
            // the note container element list.
            if (m_txtBldr != null)
            {
                // Attaches only paragraphs that do not yet have a parent, and only for ids found
                // in m_footnotes.
                IEnumerable<DocxTextBuilder.NoteContent> lstFootnote = m_txtBldr.GetFootnoteList();
                if (lstFootnote != null)
                {
                    foreach (DocxTextBuilder.NoteContent footnoteData in lstFootnote)
                    {
                        Footnote note; // container for footnote paragraphs
                        if (m_footnotes.TryGetValue(footnoteData.Id, out note))
                        {
                            if (note != null)
                            {
                                foreach (Paragraph paraElt in footnoteData.ParaList)
                                {
                                    if (paraElt.Parent == null) // appended at an earlier flush
                                        note.AppendChild(paraElt);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Copy document footnotes into a new footnote container
            // Every tracked footnote has been detached by the clear above, so each can be appended
            // again, in dictionary order.
            foreach (var elt in m_footnotes)
            {
                xnlFootnotes.AppendChild<Footnote>(elt.Value);
            }
            #endregion Copy

            if (this.m_doc.MainDocumentPart.FootnotesPart != null && this.m_doc.MainDocumentPart.FootnotesPart.Footnotes != null)
            {
                this.m_doc.MainDocumentPart.FootnotesPart.Footnotes.Save();
            }

        }

        /// <summary>
        /// Creates the dictionary on first use only. ExtractNotes and CreateNewFootnote both call
        /// this method, so later calls keep the existing entries.
        /// </summary>
        private void InitializeFootnotes()
        {
            if (m_footnotes == null)
                m_footnotes = new Dictionary<long, Footnote>();
        }

        private void InitializeEndnotes()
        {
            if (m_endnotes == null)
                m_endnotes = new Dictionary<long, Endnote>();
        }

        /// <summary>
        /// Creates a new footnote and returns it to the caller right away.
        /// </summary>
        public bool CreateNewFootnote(out FootnoteEndnoteType newNote)
        {
            newNote = null; // the new footnote returned here

            try
            {
                InitializeFootnotes();

                // The new id comes from GetUniqueFootnoteId, which is given the existing notes and
                // the last id issued. It is stored as the new last id. The int key converts to
                // long for the dictionary, and registering the note there means the next Flush
                // writes it out. The caller receives the empty note to fill in.
                int i = (int)GetUniqueFootnoteId(m_footnotes, m_lastFootnoteId);
                m_lastFootnoteId = i;

                Footnote newFootnote = new Footnote();
                newFootnote.Id = i;

                m_footnotes.Add(i, newFootnote);

                newNote = newFootnote;
            }
            catch (System.Exception ex)
            {
                m_error = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a new endnote and returns it to the caller right away.
        /// </summary>
        public bool CreateNewEndnote(out FootnoteEndnoteType newNote)
        {
            newNote = null; // the new endnote returned here

            try
            {
                InitializeEndnotes();

                // Endnote ids are also taken from m_lastFootnoteId and stored back into it, so
                // footnote and endnote creation share one running counter.
                int i = (int)GetUniqueEndnoteId(m_endnotes, m_lastFootnoteId);
                m_lastFootnoteId = i;

                Endnote newEndnote = new Endnote();
                newEndnote.Id = i;

                m_endnotes.Add(i, newEndnote);

                newNote = newEndnote;
            }
            catch (System.Exception ex)
            {
                m_error = ex.Message;
                return false;
            }

            return true;
        }

        #endregion Notes Support Related

        #region Private & Protected Methods

        int m_nextCmtId = 1;

        /// <summary>
        /// Builds the smallest main document used here: a body holding one paragraph with one empty
        /// run and text, followed by section properties. The namespace prefixes are declared on the
        /// root, and w14 and wp14 are marked ignorable through markup compatibility.
        /// </summary>
        internal static DocumentFormat.OpenXml.Wordprocessing.Document CreateNewDocument()
        {
            DocumentFormat.OpenXml.Wordprocessing.Document document = new DocumentFormat.OpenXml.Wordprocessing.Document()
            {
                MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "w14 wp14" }
            };
            document.AddNamespaceDeclaration("wpc", "http://schemas.microsoft.com/office/word/2010/wordprocessingCanvas");
            document.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            document.AddNamespaceDeclaration("o", "urn:schemas-microsoft-com:office:office");
            document.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            document.AddNamespaceDeclaration("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
            document.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
            document.AddNamespaceDeclaration("wp14", "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing");
            document.AddNamespaceDeclaration("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
            document.AddNamespaceDeclaration("w10", "urn:schemas-microsoft-com:office:word");
            document.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            document.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
            document.AddNamespaceDeclaration("wpg", "http://schemas.microsoft.com/office/word/2010/wordprocessingGroup");
            document.AddNamespaceDeclaration("wpi", "http://schemas.microsoft.com/office/word/2010/wordprocessingInk");
            document.AddNamespaceDeclaration("wne", "http://schemas.microsoft.com/office/word/2006/wordml");
            document.AddNamespaceDeclaration("wps", "http://schemas.microsoft.com/office/word/2010/wordprocessingShape");

            Body body = new Body();
            Paragraph para = new Paragraph();
            Run run = new Run();
            DocumentFormat.OpenXml.Wordprocessing.Text text = new DocumentFormat.OpenXml.Wordprocessing.Text();
            SectionProperties sectProps = new SectionProperties();

            // The SectionProperties element is appended after the paragraph so it stays the last
            // body child. AppendParForAppendFile depends on this when it steps back over a
            // trailing SectionProperties.
            document.Append(body);
            body.Append(para);
            body.Append(sectProps);
            para.Append(run);
            run.Append(text);

            return document;
        }

        /// <summary>
        /// Builds a settings root with its namespace declarations and a Compatibility element
        /// holding four CompatibilitySetting entries.
        /// </summary>
        internal static DocumentFormat.OpenXml.Wordprocessing.Settings CreateDocSettings()
        {
            DocumentFormat.OpenXml.Wordprocessing.Settings settings = new DocumentFormat.OpenXml.Wordprocessing.Settings()
            {
                MCAttributes = new MarkupCompatibilityAttributes() { Ignorable = "w14" }
            };
            settings.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            settings.AddNamespaceDeclaration("o", "urn:schemas-microsoft-com:office:office");
            settings.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            settings.AddNamespaceDeclaration("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
            settings.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
            settings.AddNamespaceDeclaration("w10", "urn:schemas-microsoft-com:office:word");
            settings.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            settings.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
            settings.AddNamespaceDeclaration("sl", "http://schemas.openxmlformats.org/schemaLibrary/2006/main");

            Compatibility compat = new Compatibility();
            CompatibilitySetting compatMode = new CompatibilitySetting()
            {
                Name = CompatSettingNameValues.CompatibilityMode,
                Uri = "http://schemas.microsoft.com/office/word",
                Val = "14"
            };
            CompatibilitySetting overrideTblStyle = new CompatibilitySetting()
            {
                Name = CompatSettingNameValues.OverrideTableStyleFontSizeAndJustification,
                Uri = "http://schemas.microsoft.com/office/word",
                Val = "1"
            };
            CompatibilitySetting openTypeFeatures = new CompatibilitySetting()
            {
                Name = CompatSettingNameValues.EnableOpenTypeFeatures,
                Uri = "http://schemas.microsoft.com/office/word",
                Val = "1"
            };
            CompatibilitySetting noFlipMirrorIndents = new CompatibilitySetting()
            {
                Name = CompatSettingNameValues.DoNotFlipMirrorIndents,
                Uri = "http://schemas.microsoft.com/office/word",
                Val = "1"
            };

            compat.Append(compatMode);
            compat.Append(overrideTblStyle);
            compat.Append(openTypeFeatures);
            compat.Append(noFlipMirrorIndents);
            settings.Append(compat);

            return settings;
        }

        /// <summary>
        /// Clears the bookmark-id set and the generated-id counter, then walks every part reachable
        /// from the package's top-level relationships.
        /// </summary>
        protected void ExtractIdsFromText()
        {
            m_bookmarkIds = new Dictionary<string, object>();
            m_lastGenBkmkId = 0;

            foreach (IdPartPair pair in this.m_doc.Parts)
            {
                ExtractIdsFromText(pair.OpenXmlPart);
            }
        }

        /// <summary>
        /// Scans this part's root element, then recurses into every part that this part relates to.
        /// A part reachable through more than one relationship is scanned again, and the
        /// ContainsKey check keeps its ids from being added twice.
        /// </summary>
        protected void ExtractIdsFromText(OpenXmlPart part)
        {
            if (part.RootElement != null)
                ExtractIdsFromText(part.RootElement);

            foreach (IdPartPair pair in part.Parts)
            {
                ExtractIdsFromText(pair.OpenXmlPart);
            }
        }

        /// <summary>
        /// Depth-first walk over the element and all its descendants that records the Id of each
        /// BookmarkStart once. The dictionary values are always null, so only the keys are used.
        /// </summary>
        protected void ExtractIdsFromText(OpenXmlElement root)
        {
            BookmarkStart bkmkStart = root as BookmarkStart;
            if (bkmkStart != null)
            {
                if (bkmkStart.Id != null)
                {
                    string id = bkmkStart.Id.Value;
                    if (!m_bookmarkIds.ContainsKey(id))
                        m_bookmarkIds.Add(id, null);
                }
            }

            for (OpenXmlElement child = root.FirstChild; child != null; child = child.NextSibling())
            {
                ExtractIdsFromText(child);
            }
        }

        /// <summary>
        /// Rebuilds numbering, endnotes, footnotes and comments in that order. Flush runs this
        /// before it saves the main document.
        /// </summary>
        private void ReplaceMergedParts()
        {
            ReplaceNumberingLists();
            ReplaceEndnotes();
            ReplaceFootnotes();
            ReplaceComments();
        }

        /// <summary>
        /// Saves the root element only when both the part and its root exist, so a missing header,
        /// footer or comments part is skipped.
        /// </summary>
        private void SavePartDom(OpenXmlPart part)
        {
            if (part != null && part.RootElement != null)
                part.RootElement.Save();
        }

        /// <summary>
        /// Makes sure there is a paragraph at the end of the body for merged content and points the
        /// text-level marker at it. It returns without changes when no body is found or the current
        /// top level is not a text level.
        /// </summary>
        private void AppendParForAppendFile()
        {
            Body body = GetBody();
            if (body == null)
                return;
            if (!this.m_curPos.TopLevel.IsTextLevel())
                return;

            TextMkrLevel txtLevel = (TextMkrLevel)this.m_curPos.TopLevel;

            OpenXmlElement lastElt = body.LastChild;
            if (lastElt is SectionProperties)
                lastElt = lastElt.PreviousSibling();

            // The last block before the section properties may be empty. If the nearest earlier
            // block, after skipping cross-structure nodes, is not a paragraph, no paragraph is
            // added. For example, with the body Table, empty Paragraph, sectPr, the method
            // returns. With the body Paragraph "x", empty Paragraph, sectPr, a new paragraph is
            // still inserted after the empty one.
            if (lastElt != null && lastElt.InnerText.Length == 0)
            {
                OpenXmlElement prevElt = lastElt.PreviousSibling();
                while (IsCrossStructureNode(prevElt))
                {
                    prevElt = prevElt.PreviousSibling();
                }
                if (!(prevElt is Paragraph))
                    return;
            }

            Paragraph newPara = new Paragraph();
            if (lastElt != null)
                lastElt.InsertAfterSelf(newPara);
            else
                body.InsertAt(newPara, 0);

            // Re-targets the existing text-level marker at the new paragraph so the merge that
            // follows lands inside it. The marker's node offset and text offset are summed into
            // SetTxtOffset's first argument, and 0 is passed as its second.
            txtLevel.Node = newPara;
            txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset + txtLevel.TxtOffset, 0, true);
        }

        /// <summary>
        /// Climbs from the current top-level node until it reaches a Body or the root. When the
        /// walk stops at a root whose first child is a Body, for example when the node is the
        /// Document itself, that child is used. Otherwise the result is null.
        /// </summary>
        private Body GetBody()
        {
            OpenXmlElement elt = this.m_curPos.TopLevel.Node;
            OpenXmlElement parent = elt.Parent;
            while (parent != null && !(elt is Body))
            {
                elt = parent;
                parent = parent.Parent;
            }
            if (!(elt is Body) && elt.FirstChild is Body)
                elt = elt.FirstChild;

            return elt as Body;
        }

        /// <summary>
        /// Calls AddUniqueNodeId for every descendant of srcRoot, passing along the id map and the
        /// reference list. Descendants() does not include srcRoot itself, so the root element is
        /// not processed.
        /// </summary>
        private void LoadDrawingElementIds(OpenXmlElement srcRoot,
                                            DocIDInfo dstInfo,
                                            Dictionary<uint, OpenXmlElement> srcCNcPrIDs,
                                            List<D.ConnectionType> drawingIdNodeRefs)
        {
            foreach (OpenXmlElement elt in srcRoot.Descendants())
            {
                AddUniqueNodeId(elt, dstInfo, srcCNcPrIDs, drawingIdNodeRefs);
            }
        }
        #endregion
    }
}
