/*
 * Edits an open WordprocessingML document at a single text marker, m_curPos. Callers move it with
 * field and entity reads, and insert text, symbols, paragraphs, page and section breaks, images,
 * tables and hyperlinks there. Character properties and font zoom are applied by comparing the
 * forced values on the marker's text level with each run's effective values. Those effective
 * values are resolved through local run properties, styles and document defaults, and runs are
 * split so that changes begin at the marker. An instance either shares the document and note
 * dictionaries of another processor, or owns an in-memory copy of a file; only an owned copy is
 * saved by SaveAs and closed by Close. Tables need BeginTable, BeginRow, BeginCell, EndCell,
 * EndRow and EndTable in that order, and EndLink needs an earlier BeginLink.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocProperties = DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties;

namespace MeldeRa
{
    public class DocxDotCodeFormProc : DocxBaseFormProc
    {
        /// <summary>
        /// Namespace of WordprocessingML main elements; GetCharProp uses it to read the w:val
        /// attribute of run property elements.
        /// </summary>
        private const string _WML = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        /// <summary>
        /// Effective font size of the run last read by ReadNativeCharPropsFromRun. Zoom sizes are
        /// computed as a percentage of it, and it is written back when zoom ends.
        /// </summary>
        private DocxFontSize _nativeSize = new DocxFontSize();                                          // native font size
        /// <summary>
        /// Run whose native formatting is currently cached. Comparing against it avoids re-reading
        /// the same run on every visited text node or property change.
        /// </summary>
        private Run _lastFormattedRun;                                                                  // last formatted run
        private Table _table;                                                                           // current table
        private TableRow _row;                                                                          // current table row
        /// <summary>
        /// Row definition given to BeginRow; BeginCell divides the usable line width by its ColCnt.
        /// </summary>
        private DocxTblRowDef _rowDef;                                                                  // current table row props
        /// <summary>
        /// Non-null between BeginCell and EndCell, which makes a nested BeginCell fail.
        /// </summary>
        private TableCell _cell;                                                                        // current table cell
        private string _hyperlinkAddress;                                                               // current hyperlink
		/// <summary>
		/// Position recorded by BeginLink. It is parked at the document end while no link is
		/// pending, and EndLink tests that through AtEnd.
		/// </summary>
		private DocxFormProcMkr _hyperlinkPos;                                                          // hyperlink start pos
		/// <summary>
		/// Cached result of GetHyperlinkStyle, so the style is looked up or created once per
		/// instance.
		/// </summary>
		private Style _hyperlinkStyle;                                                                  // hyperlink style
        /// <summary>
        /// Bit set of the boolean properties found on the cached run; used to restore a property
        /// when its forced value is switched off.
        /// </summary>
        private CharProp _nativeProps;                                                                  // set by ReadNativeCharPropsFromRun
        private Underline _nativeUnderline;                                                             // native underline
        /// <summary>
        /// The three note dictionaries come from the processor passed to the first constructor;
        /// when one is null, the matching Parse override falls back to the base class.
        /// </summary>
        private Dictionary<string, Comment> m_comments = null;                                          // Comments, if any
        private Dictionary<long, Endnote> m_endnotes = null;                                            // Endnotes, if any
        private Dictionary<long, Footnote> m_footnotes = null;                                          // Footnotes, if any
        /// <summary>
        /// Every drawing element id in the main document. It stays null until the first id request
        /// loads it.
        /// </summary>
        private HashSet<UInt32> _drawingElementIds;                                                     // drawing element ids
        /// <summary>
        /// Highest id seen or handed out; the search for a new id starts just above it.
        /// </summary>
        private UInt32 _lastDrawingElementId;                                                           // last drawing ele id
        /// <summary>
        /// Non-null only when this instance opened a file itself; Close and SaveAs act only in that
        /// case.
        /// </summary>
        private MemoryStream _stream;                                                                   // if we own document

        /// <summary>
        /// Shares the document and the comment, footnote and endnote dictionaries of an existing
        /// processor. _stream stays null, so Close and SaveAs leave that document alone.
        /// </summary>
        public DocxDotCodeFormProc(DocxFormProc fp)
        {
            m_doc = fp.Doc;
            _stream = null;
            m_footnotes = fp.Footnotes;
            m_endnotes = fp.Endnotes;
            m_comments = fp.Comments;
            Init();
        }

        /// <summary>
        /// Loads a file into an owned, writable in-memory package, so edits never reach the file on
        /// disk. Any failure is stored in m_error rather than thrown, so callers check HasError
        /// afterwards.
        /// </summary>
        public DocxDotCodeFormProc(String fileName)
        {
            Byte[] fileBytes = null;

            try
            {
                // load file

                using (FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // FileShare.ReadWrite lets the file be opened while another process holds it
                    // for writing; the whole length is read into one buffer.
                    long fileSize = fs.Length;
                    fileBytes = new byte[fileSize];
                    fs.Read(fileBytes, 0, (int)fileSize);
                }

                // create new owned writable coy of file

                _stream = new MemoryStream();
                // Copying into an expandable MemoryStream gives the package a writable stream that
                // SaveAs can later copy out in full.
                _stream.Write(fileBytes, 0, fileBytes.Length);

                // open doc off our memory stream

                m_doc = WordprocessingDocument.Open(_stream, true);
                Init();
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
            }
        }

        /// <summary>
        /// Resets per-document state. The current marker goes to the document start and the
        /// hyperlink marker to the end, meaning no pending link; both are registered with the
        /// marker repository. Drawing ids are reloaded on first use, with the search floor reset to
        /// 1.
        /// </summary>
        private void Init()
        {
            m_curPos = m_mkrRepository.CreateMarker(m_doc.MainDocumentPart);
            m_curPos.Reset();
            m_mkrRepository.UpdateMarkerPos(m_curPos);
            _lastFormattedRun = null;
            _nativeProps = 0;
            _nativeUnderline = null;
            _drawingElementIds = null;
            _lastDrawingElementId = 1;

            _hyperlinkPos = m_mkrRepository.CreateMarker(m_doc.MainDocumentPart);
            _hyperlinkPos.SetPosToEnd();
            m_mkrRepository.UpdateMarkerPos(_hyperlinkPos);
            _hyperlinkAddress = null;
        }

        /// <summary>
        /// The finalizer closes an owned document; for a shared document Close does nothing.
        /// </summary>
        ~DocxDotCodeFormProc()
        {
            Close();
        }

        /// <summary>
        /// Closes only an owned package and drops both references, storing any error in m_error.
        /// Afterwards m_doc is null, so members that read it can no longer be used on this
        /// instance.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_stream != null)
                {
                    m_doc.Close();
                    m_doc = null;
                    _stream = null;
                }
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
            }
        }

        // this is used for Doc Structure output and to save tracking info for ad hoc parts

        private void SaveAllParts()
        {
            // Writes each part's in-memory element tree back into the package, starting at the
            // main document part; the set records parts already saved.
            HashSet<OpenXmlPart> savedParts = new HashSet<OpenXmlPart>();
            SavePartTree(m_doc.MainDocumentPart, savedParts);
        }

        /// <summary>
        /// Depth-first walk over the part graph. A part reached through several relationships, or
        /// through a cycle, is saved once, because it joins savedParts before its children are
        /// visited.
        /// </summary>
        private void SavePartTree(OpenXmlPart rootPart, HashSet<OpenXmlPart> savedParts)
        {
            if (savedParts.Contains(rootPart))
                return;

            savedParts.Add(rootPart);

            // Parts without an XML root, such as binary image parts, have nothing to save.
            if (rootPart.RootElement != null)
                rootPart.RootElement.Save();

            foreach (IdPartPair child in rootPart.Parts)
            {
                SavePartTree(child.OpenXmlPart, savedParts);
            }
        }

        /// <summary>
        /// Writes the owned in-memory package to fileName, replacing any existing file. For a
        /// shared document nothing is written, yet true is still returned. False means an exception
        /// occurred, and its message is in m_error.
        /// </summary>
        public bool SaveAs(String fileName)
        {
            try
            {
                if (_stream != null)
                {
                    // Element trees are saved into their parts and the package is flushed first;
                    // otherwise the stream would not yet hold the edits made through the DOM.
                    SaveAllParts();
                    m_doc.Package.Flush();
                    
                    // MemoryStream.WriteTo copies the entire buffer regardless of the stream's
                    // current position.
                    using (FileStream fs = new FileStream(fileName, FileMode.Create))
                        _stream.WriteTo(fs);
                }

                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Resolves a comment reference through the shared dictionary. The first time an id is met,
        /// a CommentLevel is pushed so the marker walks into the comment's content. A repeat of the
        /// same id returns true without pushing, and an unknown id returns false.
        /// </summary>
        protected override bool ParseComment(DocxFormProcMkr mkr, CommentReference r)
        {
            if (m_comments == null)
                return base.ParseComment(mkr, r);

            Comment comment = null;

            if (m_comments.TryGetValue(r.Id.Value, out comment))
            {
                if (m_visitedCmts.ContainsKey(r.Id.Value))
                    return true;

                // Marking the id as visited before pushing stops a later reference to the same
                // comment from entering it again.
                m_visitedCmts.Add(r.Id.Value, null);
                CommentLevel level = new CommentLevel(comment, mkr.MainDocumentPart.WordprocessingCommentsPart);
                mkr.PushLevel(level);
            }

            return (comment != null);
        }

        /// <summary>
        /// Same scheme as ParseComment, keyed by the footnote's numeric id and entering the
        /// footnotes part.
        /// </summary>
        protected override bool ParseFootnote(DocxFormProcMkr mkr, FootnoteReference r)
        {
            if (m_footnotes == null)
                return base.ParseFootnote(mkr, r);

            Footnote footnote = null;

            if (m_footnotes.TryGetValue(r.Id.Value, out footnote))
            {
                if (m_visitedFootnotes.ContainsKey(r.Id.Value))
                    return true;

                m_visitedFootnotes.Add(r.Id.Value, null);
                FootnoteLevel level = new FootnoteLevel(footnote, mkr.MainDocumentPart.FootnotesPart);
                mkr.PushLevel(level);
            }

            return (footnote != null);
        }

        /// <summary>
        /// Same scheme as ParseFootnote, for endnotes and the endnotes part.
        /// </summary>
        protected override bool ParseEndnote(DocxFormProcMkr mkr, EndnoteReference r)
        {
            if (m_endnotes == null)
                return base.ParseEndnote(mkr, r);

            Endnote endnote = null;

            if (m_endnotes.TryGetValue(r.Id.Value, out endnote))
            {
                if (m_visitedEndnotes.ContainsKey(r.Id.Value))
                    return true;

                m_visitedEndnotes.Add(r.Id.Value, null);
                EndnoteLevel level = new EndnoteLevel(endnote, mkr.MainDocumentPart.EndnotesPart);
                mkr.PushLevel(level);
            }

            return (endnote != null);
        }

        /// <summary>
        /// Capitalizes each letter that follows whitespace in the current Text node, from the
        /// marker's offset up to end (exclusive). It is installed as the ProcessText callback when
        /// CP_LCAPS is forced. Example: with previous char ' ', "big red dog" becomes "Big Red
        /// Dog"; with no previous char ('\0'), the first letter stays lower case.
        /// </summary>
        private void ProcessLeadingCaps(DocxFormProcMkr mkr, int end)
        {
            TextMkrLevel textLevel = mkr.TopLevel as TextMkrLevel;
            
            // Only plain Text nodes can be rewritten; other node kinds at the text level are left
            // unchanged.
            if ((textLevel == null) || !(textLevel.Node is Text))
                return;

            Text text = textLevel.Node as Text;

            if (text == null)
                return;

            StringBuilder sb = new StringBuilder(text.Text);
            int start = textLevel.TxtOffset;
            char prevChar;
            // FindPrevCode runs on a copy of the marker, so reading the preceding character leaves
            // the caller's position where it was.
            DocxFormProcMkr mkr1 = new DocxFormProcMkr(mkr);

            FindPrevCode(ref mkr1, out prevChar);

            for (int i = start; i < end; i++)
            {
                char curChar = sb[i];

                if ((prevChar != '\0') && Char.IsWhiteSpace(prevChar) && Char.IsLetter(curChar))
                {
                    sb[i] = Char.ToUpper(curChar);
                }

                prevChar = curChar;
            }

            // The node's whole text is replaced at once, because Text.Text is a single string.
            text.Text = sb.ToString();
        }

        /// <summary>
        /// Moves m_curPos to the next field or destination boundary and returns the field's text,
        /// optionally deleting the field. Escaped chevrons met on the way are deleted and skipped.
        /// For a boundary, fldText stays empty: DestStart returns true, and DestEnd returns true
        /// only with AllDest. False means nothing was found or an exception occurred, with its
        /// message in m_error.
        /// </summary>
        public bool GetNextField(out string fldText, bool bDeleteField, DestDepthOption destDepthOption, out BoundaryType boundaryType)
        {
            fldText = "";
            boundaryType = BoundaryType.NoBoundary;

            try
            {
                Validate();

                // look for next begin boundary

                char ch;
                FindFieldInfo parms = new FindFieldInfo();
                // When the marker already sits on a field (m_bAtField), its chevron is skipped so
                // that the same field is not found again.
                parms.skipCurChevron = m_bAtField;
                parms.curDestOnly = (destDepthOption == DestDepthOption.CurDestOnly);
                parms.findBoundaries = true;
                parms.findEscapedChevrons = true;

                TextMkrLevel txtLevel = m_curPos.TopLevel as TextMkrLevel;

                // The callback is installed only when the current text level forces CP_LCAPS, so
                // text passed over while scanning is capitalized at the same time.
                if ((txtLevel != null) && txtLevel.IsForcedCharPropOn(CharProp.CP_LCAPS))
                    parms.ProcessText = ProcessLeadingCaps;
                else
                    parms.ProcessText = null;

                if (!FindNextField(m_curPos, ref parms))
                    return false;

                // if field is an escaped chevron, just delete it and look for next

                while (parms.foundEscapedChevron)
                {
                    // read and delete the escaped opening chevron

                    ReadNextChar(ref m_curPos, out ch);
                    // After the escaped chevron is read and deleted, skipCurChevron is cleared so
                    // the next search does not skip whatever now lies at the marker.
                    DeleteCurChar();
                    parms.skipCurChevron = false;

                    if (!FindNextField(m_curPos, ref parms))
                        return false;
                }

                // is this a boundary marker?

                boundaryType = parms.boundaryType;

                // A boundary carries no field text; the marker stays where FindNextField left it.
                if ((boundaryType == BoundaryType.DestStart) || (boundaryType == BoundaryType.DestEnd))
                    return ((boundaryType == BoundaryType.DestStart) || (destDepthOption == DestDepthOption.AllDest));                    

                // remember char pos of state marker and find next close chevron

                DocxFormProcMkr sm = new DocxFormProcMkr(m_curPos);
                // sm, copied just above, keeps the field's start so that Delete can later remove
                // everything from there to the marker.
                StringBuilder sb = new StringBuilder();

                // Characters are collected until the close chevron » or the end of the document;
                // the » itself is not added to the text.
                while (ReadNextChar(ref m_curPos, out ch) && (ch != '\u00BB'))
                {
                    sb.Append(ch);
                }

                // return field text to caller

                fldText = sb.ToString();

                // position marker after close chevron

                MkrLevel topLevel = m_curPos.TopLevel;

                // Only a text level has an offset to step past the »; for other levels the marker
                // stays where the last read stopped.
                if (topLevel.IsTextLevel())
                {
                    txtLevel = (TextMkrLevel)topLevel;
                    txtLevel.TxtOffset = txtLevel.TxtOffset + 1;
                }

                m_mkrRepository.UpdateMarkerPos(m_curPos);
                Validate();

                // delete field presuming

                if (bDeleteField)
                {
                    // Removes the field from its start sm up to the marker. Both are passed by
                    // ref, so the deletion may move m_curPos.
                    Delete(ref sm, ref m_curPos);
                }
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the single entity at the marker. m2 is advanced past one character, and the span
        /// from m1 to m2 is removed. Returns false when there is nothing left to read.
        /// </summary>
        public bool DeleteCurChar()
        {
            try
            {
                DocxFormProcMkr m1 = new DocxFormProcMkr(m_curPos);
                DocxFormProcMkr m2 = new DocxFormProcMkr(m_curPos);
                char ch = '\0';

                if (!ReadNextChar(ref m2, out ch))
                    return false;

                return Delete(ref m1, ref m2);
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Reports the entity just before the marker without moving it, since the search runs on a
        /// copy. isChar is true only for a plain text character. False means FindPrevCode found
        /// nothing before the marker, or an exception occurred.
        /// </summary>
        public bool GetPrevEntity(out bool isChar, out char ch)
        {
            isChar = false;
            ch = '\0';

            try
            {
                DocxFormProcMkr mkr1 = new DocxFormProcMkr(m_curPos);
                DocxCode c = FindPrevCode(ref mkr1, out ch);
                isChar = (c == DocxCode.TextCharCode);
                return (c != DocxCode.EndOfFileCode);
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Moves the marker to the next entity. With skipSpace it keeps advancing over whitespace
        /// characters and stops on the first other entity or at the end; ch and isChar then
        /// describe where it stopped. Example: at "  x", it returns true with ch 'x' and isChar
        /// true.
        /// </summary>
        public bool GetNextEntity(out bool isChar, out char ch, bool skipSpace)
        {
            isChar = false;
            ch = '\0';

            try
            {
                Validate();
                EntityType et;
                bool bResult;

                if (skipSpace)
                {
                    // loop thru entities until eof or non-space char found

                    do
                    {
                    }
                    while (GetNextEntity(out et, out ch) && ((et == EntityType.ET_CHAR) && Char.IsWhiteSpace(ch)));
                    // When the loop ends at the document end, et is ET_NONE, so both isChar and
                    // the result are false.
                    isChar = (et == EntityType.ET_CHAR);
                    bResult = (et != EntityType.ET_NONE);
                }
                else
                {
                    // return next entity
                
                    bResult = GetNextEntity(out et, out ch);
                    isChar = (et == EntityType.ET_CHAR);
                }

                Validate();
                return bResult;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Entity kinds reported by GetNextEntity: ET_NONE at the document end, ET_PAR for a
        /// paragraph mark, ET_CHAR for text characters and the BeginHdFieldCode/EndHdFieldCode
        /// codes, and ET_OTHER for any other code.
        /// </summary>
        public enum EntityType { ET_NONE, ET_OTHER, ET_CHAR, ET_PAR };

        /// <summary>
        /// Advances m_curPos by one code through FindNextCode and maps that code to an EntityType.
        /// Returns false only at the document end or on an exception.
        /// </summary>
        public bool GetNextEntity(out EntityType entityType, out char ch)
        {
            entityType = EntityType.ET_NONE;
            ch = '\0';

            try
            {
                DocxCode c = FindNextCode(ref m_curPos, out ch);

                if ((c == DocxCode.TextCharCode) || (c == DocxCode.BeginHdFieldCode)  || (c == DocxCode.EndHdFieldCode))
                    entityType = EntityType.ET_CHAR;
                else if (c == DocxCode.EndOfFileCode)
                    entityType = EntityType.ET_NONE;
                else if (c == DocxCode.ParagraphMarkCode)
                    entityType = EntityType.ET_PAR;
                else
                    entityType = EntityType.ET_OTHER;

                return (entityType != EntityType.ET_NONE);
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Classifies the entity at the marker without moving it, using the same character rule as
        /// GetNextEntity. Returns false at the document end.
        /// </summary>
        public bool GetCurEntity(out bool isChar, out char ch)
        {
            isChar = false;
            ch = '\0';

            try
            {
                Validate();
                isChar = false;
                DocxCode code = GetCurCode(m_curPos, out ch);

                if ((code == DocxCode.TextCharCode) || (code == DocxCode.BeginHdFieldCode) || (code == DocxCode.EndHdFieldCode))
                    isChar = true;

                Validate();
                return (code != DocxCode.EndOfFileCode);
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes from the marker to just past the next code; mkrEol is a copy, so m_curPos itself
        /// is only changed by Delete.
        /// </summary>
        public bool DeleteCurEntity()
        {
            try
            {
                DocxFormProcMkr mkrEol = new DocxFormProcMkr(m_curPos);
                char ch;

                FindNextCode(ref mkrEol, out ch);
                return Delete(ref m_curPos, ref mkrEol);
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Overwrites the character at the marker in place, keeping its run and formatting. Fails
        /// when the marker is not in a Text node, or when the offset lies outside 0..length-1. For
        /// example, an offset equal to the text length, just after the last character, fails.
        /// </summary>
        public bool SetEntityChar(char c)
        {
            try
            {
                Validate();

                if (!m_curPos.TopLevel.IsTextLevel())               
                    return false;

                TextMkrLevel txtLevel = (TextMkrLevel)m_curPos.TopLevel;

                if (!(txtLevel.Node is Text))
                    return false;

                Text textNode = (Text)txtLevel.Node;
                StringBuilder sb = new StringBuilder(textNode.Text);

                if ((sb.Length == 0) || (txtLevel.TxtOffset >= sb.Length) || (txtLevel.TxtOffset < 0))
                    return false;

                sb[txtLevel.TxtOffset] = c;
                textNode.Text = sb.ToString();

                Validate();
                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Records a forced character property on the current text level. The document is changed
        /// only when the level reports a change, and then ImplementCharProp formats from the
        /// marker. Returns false only when the marker is not at a text level, or on an exception.
        /// </summary>
        public bool BeginCharProp(CharProp prop)
        {
            try
            {
                if (!(m_curPos.TopLevel is TextMkrLevel))
                    return false;

                TextMkrLevel txtLevel = (TextMkrLevel)m_curPos.TopLevel;

                if (txtLevel.BeginCharProp(prop))
                {
                    ImplementCharProp(prop, txtLevel);
                }

                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Counterpart of BeginCharProp for switching a forced property off; ImplementCharProp then
        /// restores native formatting from the marker when needed.
        /// </summary>
        public bool EndCharProp(CharProp prop)
        {
            try
            {
                if (!(m_curPos.TopLevel is TextMkrLevel))
                    return false;

                TextMkrLevel txtLevel = (TextMkrLevel)m_curPos.TopLevel;

                if (txtLevel.EndCharProp(prop))
                {
                    ImplementCharProp(prop, txtLevel);                                       
                }

                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        public bool BeginFontName(string fontName)
        {
            // don't yet support font name changes

            return true;
        }

        public bool EndFontName()
        {
            // don't yet support font name changes

            return true;
        }

        /// <summary>
        /// Sets a forced font zoom percentage on the text level. When the level reports a change,
        /// ImplementFontZoom resizes from the marker.
        /// </summary>
        public bool BeginFontZoom(int percent)
        {
            try
            {
                if (!(m_curPos.TopLevel is TextMkrLevel))
                    return false;

                TextMkrLevel txtLevel = (TextMkrLevel)m_curPos.TopLevel;

                if (txtLevel.BeginFontZoom(percent))
                {
                    ImplementFontZoom(txtLevel);
                }

                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Ends the zoom; when the level reports a change, ImplementFontZoom restores the native
        /// size from the marker where needed.
        /// </summary>
        public bool EndFontZoom()
        {
            try
            {
                if (!(m_curPos.TopLevel is TextMkrLevel))
                    return false;

                TextMkrLevel txtLevel = (TextMkrLevel)m_curPos.TopLevel;

                if (txtLevel.EndFontZoom())
                {
                    ImplementFontZoom(txtLevel);
                }

                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Stores the link target and copies the current marker into _hyperlinkPos. Nothing is
        /// written until EndLink wraps the text between the two positions.
        /// </summary>
        public bool BeginLink(string target)
        {
            try
            {
                _hyperlinkAddress = target;
                _hyperlinkPos.Duplicate(m_curPos);
                m_mkrRepository.UpdateMarkerPos(_hyperlinkPos);
                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Wraps the text between the BeginLink position and the marker in a hyperlink. Returns
        /// false with no pending link, or when the marker is not at a text level. Afterwards the
        /// pending state is reset, so a second EndLink returns false.
        /// </summary>
        public bool EndLink()
        {
            try
            {
                // A hyperlink marker at the document end, or no stored address, means no BeginLink
                // is pending.
                if (_hyperlinkPos.AtEnd || (_hyperlinkAddress == null))
                    return false;

                if (!(m_curPos.TopLevel is TextMkrLevel))
                    return false;

                ImplementHyperlink(_hyperlinkPos, m_curPos);
                _hyperlinkAddress = null;
                _hyperlinkPos.SetPosToEnd();
                m_mkrRepository.UpdateMarkerPos(_hyperlinkPos);
                Validate();

                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        // not implemented in DocxDotCodeFormProc
    
        public SDotCmdCharProps GetCharProps(DocxFormProcMkr pos)
        {
            SDotCmdCharProps props = new SDotCmdCharProps();
            return props;
        }

        /// <summary>
        /// Inserts plain text at the marker through the base three-argument Insert, passing false
        /// and null for the extra arguments.
        /// </summary>
        public bool Insert(String text)
        {
            try
            {
                return Insert(text, false, null);
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Symbol codes accepted by Insert(SymbolCode). The named aliases at the end reuse SC_
        /// values; for example, LdQuote and SC_LQ are the same code and take the same branch.
        /// </summary>
        public enum SymbolCode 
        { 
            SC_LA, 
            SC_LB, 
            SC_LQ, 
            SC_NH, 
            SC_NS, 
            SC_OH, 
            SC_PB, 
            SC_PC, 
            SC_PM, 
            SC_RA, 
            SC_RQ, 
            SC_SC, 
            SC_TC,
            Unknown,
            Bullet,
            EnDash,
            EmDash,
            Ellipsis,
            LsQuote = SC_LA,
            LdQuote = SC_LQ,
            RsQuote = SC_RA,
            RdQuote = SC_RQ,
            NbSp = SC_NS,
            NbHyphen = SC_NH,
            SgType = SC_SC,
            PgType = SC_PC
        };

        /// <summary>
        /// Inserts one symbol. Quotes, the no-break space and signs become literal characters
        /// through Insert(string). Line breaks, no-break and soft hyphens and tabs become dedicated
        /// run elements. SC_PB and SC_PM go to InsertPageBreak and InsertPara. Unknown, and any
        /// value outside the cases, returns false.
        /// </summary>
        public bool Insert(SymbolCode sc)
        {
            try
            {
                switch (sc)
                {
                    case SymbolCode.SC_LA: { return Insert("‘"); }
                    // A Break with no type set is a text line break in WordprocessingML.
                    case SymbolCode.SC_LB: { return InsertAtTextLevel(m_curPos, new Break()); }
                    case SymbolCode.SC_LQ: { return Insert("“"); }
                    case SymbolCode.SC_NH: { return InsertAtTextLevel(m_curPos, new NoBreakHyphen()); }
                    // U+00A0 is the no-break space.
                    case SymbolCode.SC_NS: { return Insert("\u00A0"); }
                    case SymbolCode.SC_OH: { return InsertAtTextLevel(m_curPos, new SoftHyphen()); }
                    case SymbolCode.SC_PB: { return InsertPageBreak(); }
                    case SymbolCode.SC_PC: { return Insert("¶"); }
                    case SymbolCode.SC_PM: { return InsertPara(); }
                    case SymbolCode.SC_RA: { return Insert("’"); }
                    case SymbolCode.SC_RQ: { return Insert("”"); }
                    case SymbolCode.SC_SC: { return Insert("§"); }
                    case SymbolCode.SC_TC: { return InsertAtTextLevel(m_curPos, new TabChar()); }
                    case SymbolCode.Bullet: { return Insert("•"); }
                    case SymbolCode.EnDash: { return Insert("–"); }
                    case SymbolCode.EmDash: { return Insert("—"); }
                    case SymbolCode.Ellipsis: { return Insert("…"); }
                    default: return false;
                }

            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Starts a new paragraph at the marker. If the marker sits on a non-paragraph block
        /// directly under Body, such as a table placed by BeginTable, an empty paragraph is added
        /// after it and the marker moves into its empty text. Otherwise the enclosing paragraph is
        /// split at the marker. Returns false when the marker is not at a text level, or there is
        /// no enclosing paragraph with a parent.
        /// </summary>
        protected bool InsertPara()
        {
            OpenXmlElement curNode = m_curPos.TopLevel.Node;
            if((curNode == null) || !m_curPos.TopLevel.IsTextLevel())
                return false;

            TextMkrLevel txtLevel = (TextMkrLevel)m_curPos.TopLevel;

            if (!(curNode is Paragraph) && (curNode.Parent is Body))
            {
                Paragraph p = new Paragraph();
                Run r = new Run();
                Text t = new Text();
                r.AppendChild(t);
                p.AppendChild(r);
                curNode.InsertAfterSelf(p);                            

                txtLevel.Node = t;                                   
                // The text level is re-based onto the new empty Text node and then registered
                // again with the repository.
                txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset + txtLevel.TxtOffset, 0, true);
                m_mkrRepository.UpdateMarkerPos(m_curPos);
                return true;
            }

            OpenXmlElement curPara = m_curPos.TopLevel.Node;

            while ((curPara != null) && !(curPara is Paragraph))
            {
                curPara = curPara.Parent;
            }

            if (curPara == null)
                return false;

            OpenXmlElement parent = curPara.Parent;
            if (parent == null)
                return false;

            OpenXmlElement right;
            // Splitting up to the paragraph's parent cuts the paragraph itself in two; right
            // receives a node from the right-hand part.
            SplitAt(m_curPos, parent, out right);

            // Climbs from that node to the right-hand paragraph.
            while ((right != null) && !(right is Paragraph))
            {
                right = right.Parent;
            }

            // A paragraph whose properties hold sectPr ends a section in WordprocessingML, so the
            // right-hand half has its section properties cleared.
            if ((right != null) && (((Paragraph)right).ParagraphProperties != null))
            {
                ((Paragraph)right).ParagraphProperties.SectionProperties = null;
            }

            return true;
        }

        /// <summary>
        /// A Break of type Page pushes the following content onto a new page; it is inserted at the
        /// text level like any other run element.
        /// </summary>
        protected bool InsertPageBreak()
        {
            Break br = new Break();
            br.Type = BreakValues.Page;
            return InsertAtTextLevel(m_curPos, br);
        }

        /// <summary>
        /// Chooses by extension, compared case-insensitively. A .docx file is opened and its first
        /// drawing copied in, and .jpg, .png, .bmp and .gif files are embedded as new image parts.
        /// Any other extension records an error and returns false.
        /// </summary>
        public bool InsertFile(string fileName)
        {
            try
            {
                PathInfo pathInfo = new PathInfo(fileName);
                string ext = pathInfo.Extension;

                if (String.Compare(ext, ".docx", true) == 0)
                {
                    return InsertImageFromFile(fileName);
                }

                if ((String.Compare(ext, ".jpg", true) != 0) && (String.Compare(ext, ".png", true) != 0) && (String.Compare(ext, ".bmp", true) != 0) && (String.Compare(ext, ".gif", true) != 0))
                {
                    m_error = "Unsupported image file type.";
                    return false;
                }

                return InsertImageFile(fileName);
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Opens fileName as a separate owned document and deep-clones its first Drawing. It then
        /// renumbers the clone's ids, copies the image or diagram parts it references into this
        /// document and inserts it at the marker. The source is closed both on success and when it
        /// has no drawing. The result is false whenever any error is recorded on this instance.
        /// </summary>
        internal bool InsertImageFromFile(String fileName)
        {
            DocxDotCodeFormProc sourceDoc = new DocxDotCodeFormProc(fileName);

            if (sourceDoc.HasError())
            {
                this.SetError(sourceDoc.GetError());
                return false;
            }

            Drawing drawingNode = sourceDoc.FindFirstDrawing();

            if (drawingNode == null)
            {
                this.SetError("The inserted file is missing an expected image.");
                sourceDoc.Close();
                return false;
            }

            // The clone is fixed up before insertion, because its relationship ids still name
            // parts of the source package.
            Drawing newDrawingNode = (Drawing)drawingNode.CloneNode(true);
            ProcessDrawingNodesForInsert(newDrawingNode, sourceDoc.Doc);
            InsertDrawing(newDrawingNode);
            sourceDoc.Close();
            return !this.HasError();
        }

        /// <summary>
        /// Searches the main document in order and returns the first Drawing, or null when there is
        /// none.
        /// </summary>
        internal Drawing FindFirstDrawing()
        {
            return (Drawing)FindFirstMatchingNodeEx(m_doc.MainDocumentPart.Document, x => (x is Drawing));
        }

        // copies parts rooted at drawing node to current doc. some drawing nodes
        // have ids pointing to srcDoc parts which are added as child parts in the destination
        // doc. we also adjust element ids to values not yet being used in dstdoc.

        private void ProcessDrawingNodesForInsert(OpenXmlElement root, WordprocessingDocument srcDoc)
        {
            // Copied parts are attached to the part that owns the marker's node, so the rewritten
            // relationship ids resolve from where the drawing is inserted.
            OpenXmlPart dstParent = m_curPos.TopLevel.Part;

            // Drawing object ids must be unique within the destination, so DocProperties and
            // picture non-visual ids get fresh values.
            if (root is DocProperties)
            {
                DocProperties p = (DocProperties)root;
                p.Id = this.GetNextDrawingElementId();
            }
            else if (root is DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties)
            {
                DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties p = (DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties)root;
                p.Id = this.GetNextDrawingElementId();
            }
            else if (root is DocumentFormat.OpenXml.Drawing.Blip)
            {
                // A Blip's Embed id names an image part in the source; that part is copied, and
                // the id is replaced by the one it receives here.
                DocumentFormat.OpenXml.Drawing.Blip p = (DocumentFormat.OpenXml.Drawing.Blip)root;
                p.Embed = CopyPartToTarget(srcDoc.MainDocumentPart, dstParent, p.Embed);
            }
            else if (root is DocumentFormat.OpenXml.Drawing.Diagrams.RelationshipIds)
            {
                // Diagrams reference four parts (data, layout, style and colour), and each is
                // copied the same way.
                DocumentFormat.OpenXml.Drawing.Diagrams.RelationshipIds p = (DocumentFormat.OpenXml.Drawing.Diagrams.RelationshipIds)root;
                p.DataPart = CopyPartToTarget(srcDoc.MainDocumentPart, dstParent, p.DataPart);
                p.LayoutPart = CopyPartToTarget(srcDoc.MainDocumentPart, dstParent, p.LayoutPart);
                p.StylePart = CopyPartToTarget(srcDoc.MainDocumentPart, dstParent, p.StylePart);
                p.ColorPart = CopyPartToTarget(srcDoc.MainDocumentPart, dstParent, p.ColorPart);
            }

            // The recursion visits every descendant, so ids and references at any depth are
            // handled.
            foreach (OpenXmlElement child in root.ChildElements)
            {
                ProcessDrawingNodesForInsert(child, srcDoc);
            }
        }

        /// <summary>
        /// Looks the part up by relationship id under srcParent, adds it under dstParent and
        /// returns the relationship id it has there.
        /// </summary>
        internal string CopyPartToTarget(OpenXmlPart srcParent, OpenXmlPart dstParent, string srcPartId)
        {
            OpenXmlPart srcPart = srcParent.GetPartById(srcPartId);
            OpenXmlPart dstPart = dstParent.AddPart(srcPart);
            string dstId = dstParent.GetIdOfPart(dstPart);
            return dstId;
        }

        /// <summary>
        /// Embeds an image file. It adds an ImagePart to the part holding the marker, streams the
        /// file into it, builds an inline Drawing referring to that part and inserts it at the
        /// marker. Returns false on any failure; exception messages go to m_error.
        /// </summary>
        internal bool InsertImageFile(String fileName)
        {
            try
            {
                OpenXmlPart curPart = m_curPos.TopLevel.Part;
                // The content type comes from the lower-cased extension: ".JPG" gives
                // "image/jpeg", and ".png" gives "image/png".
                string ext = new PathInfo(fileName).Extension.ToLowerInvariant().TrimStart('.');
                // A null id lets the SDK assign the relationship id, which GetIdOfPart reads back
                // below.
                ImagePart ip = curPart.AddNewPart<ImagePart>(ext == "jpg" ? "image/jpeg" : "image/" + ext, null);
                using (FileStream fs = new FileStream(fileName, FileMode.Open))
                {
                    ip.FeedData(fs);
                }

                Drawing drawing = CreateImage(fileName, curPart.GetIdOfPart(ip));
                if (drawing == null)
                    return false;

                if (!InsertDrawing(drawing))
                    return false;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inserts a Drawing next to the Text node at the marker. At offset 0 it goes before the
        /// node, and at the text end after it. Otherwise the text is split at the marker inside its
        /// run, and the drawing goes after the node the marker is left on. Returns false when the
        /// marker is not on a Text node.
        /// </summary>
        internal bool InsertDrawing(Drawing drawing)
        {
            if (!m_curPos.TopLevel.IsTextLevel())
                return false;

            TextMkrLevel txtLevel = (TextMkrLevel)m_curPos.TopLevel;

            if (!(txtLevel.Node is Text))
                return false;

            Text txtNode = (Text)txtLevel.Node;
            bool bIsBefore = false;

            OpenXmlElement drawingInsPos;

            if (txtLevel.TxtOffset == 0)
            {
                bIsBefore = true;
				drawingInsPos = txtNode;
            }
            else if (txtLevel.TxtOffset == txtNode.Text.Length)
            {				
				drawingInsPos = txtNode;
			}
			else
			{
				SplitAt(m_curPos, txtNode.Parent);
				drawingInsPos = m_curPos.TopLevel.Node;
			}

            if (bIsBefore)
            {
                drawingInsPos.Parent.InsertBefore(drawing, drawingInsPos);
            }
            else
            {
                drawingInsPos.Parent.InsertAfter(drawing, drawingInsPos);
            }

            return true;
        }

        /// <summary>
        /// Builds an inline picture for an image part already related under relId. Pixel sizes read
        /// from the file are scaled by 9525 EMU per pixel (96 dpi): a 640 x 480 image becomes
        /// 6,096,000 x 4,572,000 EMU. Returns null, with m_error set, if the file cannot be read as
        /// an image.
        /// </summary>
        internal Drawing CreateImage(String fileName, String relId)
        {
            Int64 width;
            Int64 height;
            try
            {
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(fileName))
                {
                    width = image.Width;
                    height = image.Height;
                }
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return null;
            }

            width = width * 9525;
            height = height * 9525;

            // Two fresh ids are taken: imgId for the picture's own properties and its "Picture N"
            // name, and nvdProp1Id for the drawing's DocProperties.
            var imgId = GetNextDrawingElementId();
            var picName = "Picture " + imgId;
            var nvdProp1Id = GetNextDrawingElementId();
            var filePathInfo = new PathInfo(fileName);

            // The same extent is given to the inline frame and to the picture transform, at offset
            // zero with a rectangle stretched to fill it, so the image shows at its pixel size.
            var element =
                 new Drawing(
                     new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline(
                         new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent() { Cx = width, Cy = height },
                         new DocumentFormat.OpenXml.Drawing.Wordprocessing.EffectExtent()
                         {
                             LeftEdge = 0L,
                             TopEdge = 0L,
                             RightEdge = 0L,
                             BottomEdge = 0L
                         },
                         new DocProperties()
                         {
                             Id = nvdProp1Id,
                             Name = picName
                         },
                         new DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties(
                             new DocumentFormat.OpenXml.Drawing.GraphicFrameLocks() { NoChangeAspect = true }),
                         new DocumentFormat.OpenXml.Drawing.Graphic(
                             new DocumentFormat.OpenXml.Drawing.GraphicData(
                                 new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                                     new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                                         new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties()
                                             { Id = imgId, Name = filePathInfo.Name },
                                         new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties()),
                                     new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill(
                                         new DocumentFormat.OpenXml.Drawing.Blip()
                                             { Embed = relId, CompressionState = DocumentFormat.OpenXml.Drawing.BlipCompressionValues.Print },
                                         new DocumentFormat.OpenXml.Drawing.Stretch(
                                             new DocumentFormat.OpenXml.Drawing.FillRectangle())),
                                     new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(
                                         new DocumentFormat.OpenXml.Drawing.Transform2D(
                                             new DocumentFormat.OpenXml.Drawing.Offset() { X = 0L, Y = 0L },
                                             new DocumentFormat.OpenXml.Drawing.Extents() { Cx = width, Cy = height }),
                                         new DocumentFormat.OpenXml.Drawing.PresetGeometry(
                                             new DocumentFormat.OpenXml.Drawing.AdjustValueList()
                                         ) { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle }))
                             )
                             { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })
                     )
                     {
                         DistanceFromTop = 0U,
                         DistanceFromBottom = 0U,
                         DistanceFromLeft = 0U,
                         DistanceFromRight = 0U
                     });

            return element;
        }

        public bool DeleteField(out string fldText, DestDepthOption destDepthOption, out BoundaryType boundaryType)
        {
            fldText = "";
            boundaryType = BoundaryType.NoBoundary;
            return false;
        }

        public class TblRowDef
        {
            public TblRowDef()
            {
            }
        }

        /// <summary>
        /// Row definition used by BeginCell. ColCnt must hold the row's cell count before the first
        /// cell, since each cell gets the line width divided by it.
        /// </summary>
        public class DocxTblRowDef
        {
            private int _colCnt;
            public int ColCnt { get { return _colCnt; } set { _colCnt = value; } }
            
            public DocxTblRowDef()
            {

            }
        }

        public TblRowDef CreateTblRowDef()
        {
            try
            {
                return new TblRowDef();
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return null;
            }
        }

        public void FreeTblRowDef(TblRowDef tblRowDef)
        {
        }

        /// <summary>
        /// Default table properties: single borders on all four edges and between rows and columns,
        /// automatic colour, and size 4 in eighths of a point (half a point) with no spacing.
        /// </summary>
        internal TableProperties CreateDefTableProps()
        {
            TableProperties props = new TableProperties();
            TableBorders borders = new TableBorders();

            TopBorder top = new TopBorder() { Val = BorderValues.Single, Color = "auto", Size = 4U, Space = 0U };
            LeftBorder left = new LeftBorder() { Val = BorderValues.Single, Color = "auto", Size = 4U, Space = 0U };
            BottomBorder bottom = new BottomBorder() { Val = BorderValues.Single, Color = "auto", Size = 4U, Space = 0U };
            RightBorder right = new RightBorder() { Val = BorderValues.Single, Color = "auto", Size = 4U, Space = 0U };
            InsideHorizontalBorder horz = new InsideHorizontalBorder() { Val = BorderValues.Single, Color = "auto", Size = 4U, Space = 0U };
            InsideVerticalBorder vert = new InsideVerticalBorder() { Val = BorderValues.Single, Color = "auto", Size = 4U, Space = 0U };

            borders.Append(top);
            borders.Append(left);
            borders.Append(bottom);
            borders.Append(right);
            borders.Append(horz);
            borders.Append(vert);

            props.Append(borders);
            return props;
        }

        /// <summary>
        /// Starts a table after the Body-level block that holds the marker, and moves the marker
        /// onto the table. Only one table can be open, so a second BeginTable before EndTable
        /// returns false. A marker at the document end is first moved to the last insertion
        /// position.
        /// </summary>
        public bool BeginTable()
        {
            try
            {
                if (_table != null)
                    return false;

                if (m_curPos.AtEnd)
                {
                    FindLastInsPos(m_curPos);
                    m_mkrRepository.UpdateMarkerPos(m_curPos);
                }

                OpenXmlElement node = m_curPos.TopLevel.Node;
                OpenXmlElement parent = node.Parent;

                // Climbs to the ancestor whose parent is Body, so the table goes after the whole
                // block rather than inside it.
                while ((parent != null) && !(parent is Body))
                {
                    node = parent;
                    parent = parent.Parent;
                }

                // A null parent means the marker's node is not under a Body, for example in a part
                // that has none.
                if ((node == null) || (parent == null))
                    return false;

                _table = new Table();
                _table.AppendChild(CreateDefTableProps());
                parent.InsertAfter(_table, node);

                if (m_curPos.TopLevel.IsTextLevel())
                {                   
                    TextMkrLevel txtLevel = (TextMkrLevel)m_curPos.TopLevel;
                    // The marker now sits on the table itself; BeginCell later moves it into each
                    // cell's text.
                    txtLevel.Node = _table;
                    txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset + txtLevel.TxtOffset, 0, true);
                }

                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Appends a new row to the open table and remembers rowDef for the row's cells. Returns
        /// false when no table is open.
        /// </summary>
        public bool BeginRow(DocxTblRowDef rowDef)
        {
            try
            {
                if (_table == null)
                    return false;

                _rowDef = rowDef;
                _row = new TableRow();
                // Rows are always appended, so they follow the order of the BeginRow calls.
                _table.AppendChild(_row);
                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Adds a cell holding one empty paragraph to the current row and moves the marker into its
        /// empty text. Fails when no table or row is open, or a cell is already open. A ColCnt of 0
        /// throws on the division; the exception is caught and recorded.
        /// </summary>
        public bool BeginCell()
        {
            try
            {   
                if ((_table == null) || (_cell != null) || (_row == null))
                    return false;

                Int32 lineWidth;
                GetLineWidth(m_curPos, out lineWidth);
                // Integer division drops the remainder: 9360 twips over 3 columns gives 3120, and
                // over 7 columns gives 1337, leaving 1 twip unused.
                int cellWidth = lineWidth / _rowDef.ColCnt;

                Text t = new Text();
                Run r = new Run();
                Paragraph p = new Paragraph();
                r.AppendChild(t);
                p.AppendChild(r);

                _cell = new TableCell();
                TableCellProperties cellProperties = new TableCellProperties();
                cellProperties.TableCellWidth = new TableCellWidth();
                cellProperties.TableCellWidth.Width = cellWidth.ToString();

                // NOTE: Must set units to make width attribute significant.
                cellProperties.TableCellWidth.Type = TableWidthUnitValues.Dxa;
                _cell.TableCellProperties = cellProperties;

                _cell.AppendChild(p);
                _row.AppendChild(_cell);

                if (m_curPos.TopLevel.IsTextLevel())
                {
                    TextMkrLevel txtLevel = (TextMkrLevel)m_curPos.TopLevel;
                    txtLevel.Node = t;
                    txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset + txtLevel.TxtOffset, 0, true);
                }

                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Puts the marker on the finished cell with AtNodeStart cleared, so it no longer points
        /// into the cell's text. _cell is cleared, so another BeginCell may follow.
        /// </summary>
        public bool EndCell()
        {
            try
            {
                if ((_table == null) || (_cell == null) || (_row == null))
                    return false;

                m_curPos.TopLevel.Node = _cell;
                m_curPos.TopLevel.AtNodeStart = false;
                _cell = null;
                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Same pattern for the row. The marker moves onto it and _row is cleared, so BeginCell
        /// fails until the next BeginRow.
        /// </summary>
        public bool EndRow()
        {
            try
            {
                if ((_table == null) || (_row == null))
                    return false;

                m_curPos.TopLevel.Node = _row;
                m_curPos.TopLevel.AtNodeStart = false;
                _row = null;
                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Closes the table and leaves the marker on it; _table is cleared, so BeginTable may start
        /// another table.
        /// </summary>
        public bool EndTable()
        {
            try
            {
                if (_table == null)
                    return false;

                m_curPos.TopLevel.Node = _table;
                m_curPos.TopLevel.AtNodeStart = false;
                _table = null;
                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Usable text width in twips for the marker's section: page width minus the left and right
        /// margins. Without section properties, or without their PageSize or PageMargin children,
        /// US Letter with 1-inch margins is assumed: 12240 - 1440 - 1440 = 9360.
        /// </summary>
        private void GetLineWidth(DocxFormProcMkr pos, out int width)
        {
            OpenXmlElement node = pos.TopLevel.Node;

            // Climbs to the block directly under Body, which is where FindSectionProps starts its
            // search.
            while (node != null)
            {
                OpenXmlElement nextParent = node.Parent;
                if (nextParent is Body)
                    break;
                node = nextParent;
            }

            // Twips are twentieths of a point, 1440 per inch.
            UInt32 pageWidth = 12240;
            UInt32 leftPad = 1440;
            UInt32 rightPad = 1440;

            SectionProperties sp;
            if (FindSectionProps(node, out sp) && (sp != null))
            {
                for (OpenXmlElement child = sp.FirstChild; child != null; child = child.NextSibling())
                {
                    if (child is PageSize)
                    {
                        pageWidth = (UInt32)((PageSize)child).Width;
                    }
                    else if (child is PageMargin)
                    {
                        leftPad = (UInt32)((PageMargin)child).Left;
                        rightPad = (UInt32)((PageMargin)child).Right;
                    }
                }
            }

            width = (int)pageWidth - (int)leftPad - (int)rightPad;
        }

        /// <summary>
        /// Appends a section break carrying the given text at the end of the document. It moves to
        /// the last insertion position, adds two paragraph marks and the text, splits the paragraph
        /// at the marker and moves the marker to the right-hand part. The paragraph of that part
        /// gets a copy of the following section properties, typed NextPage. Returns the result of
        /// inserting the text, or false when no paragraph is found.
        /// </summary>
        public bool AppendDefaultBreak(string text)
        {
            try
            {
                Validate();
                DocxUtil.FindLastInsPos(m_curPos, m_doc.MainDocumentPart.Document);
                if (!(m_curPos.TopLevel.Node is Text))
                {
                    // The end position might not be inside a Text node, so CreateInsertPos
                    // provides one before anything is inserted.
                    DocxUtil.CreateInsertPos(m_curPos);
                }

                m_mkrRepository.UpdateMarkerPos(m_curPos);

                OpenXmlElement para = m_curPos.TopLevel.Node;

                while ((para != null) && !(para is Paragraph))
                {
                    para = para.Parent;
                }

                TextMkrLevel txtLevel = null;

                if ((para != null) && (para.Parent != null) && m_curPos.TopLevel.IsTextLevel())
                {
                    txtLevel = (TextMkrLevel)m_curPos.TopLevel;

                    InsertEop();
                    InsertEop();

                    OpenXmlElement right;
                    bool result = Insert(text);

                    SplitAt(m_curPos, para.Parent, out right);

                    txtLevel.Node = right;
                    txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset + txtLevel.TxtOffset, 0, true);
                    m_mkrRepository.UpdateMarkerPos(m_curPos);

                    Paragraph p = GetParaNode(right);

                    SectionProperties sp;
                    // The section properties found from the next sibling describe the following
                    // section. Cloning them lets the new section carry the same page setup without
                    // sharing elements.
                    if (FindSectionProps(p.NextSibling(), out sp))
                    {
                        if (p.ParagraphProperties == null)
                            p.ParagraphProperties = new ParagraphProperties();

                        SectionProperties sp2 = (SectionProperties)sp.CloneNode(true);

                        OpenXmlElement node = sp2.FirstChild;
                        // Any existing SectionType is removed before NextPage is appended, so the
                        // cloned sectPr holds a single type.
                        while ((node != null) && !(node is SectionType))
                        {
                            node = node.NextSibling();
                        }

                        if (node != null)
                        {
                            node.Remove();
                        }

                        SectionType st = new SectionType();
                        st.Val = SectionMarkValues.NextPage;
                        sp2.AppendChild(st);

                        p.ParagraphProperties.SectionProperties = sp2;
                    }

                    return result;
                }

                return false;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }

        public bool AddDocVar(string name, string val)
        {
            return false;
        }

        // called by VisitText for each text node as node tree being traversed
        // only called when there are active entries on the insert stack

        internal override void OnVisitTextNode(Text txtNode)
        {
            // Formatting is applied once per run. When the visit reaches a run other than the
            // cached one, its native properties are cached, and every forced property and any zoom
            // on the marker's level are applied to it.
            if (m_curPos.TopLevel.IsTextLevel())
            {
                TextMkrLevel txtLevel = (TextMkrLevel)m_curPos.TopLevel;

                if (txtLevel.HasForcedCharProps())
                {
                    if (txtNode.Parent is Run)
                    {
                        Run run = (Run)txtNode.Parent;

                        if (run != _lastFormattedRun)
                        {
                            ReadNativeCharPropsFromRun(run);
                            ProcessCharPropChanges(run, txtLevel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks for a child of runProps with the given local name. An element with no val means
        /// on. A val of "off", "0" or "false" (the words compared case-insensitively) means off,
        /// and any other val means on. The return value says whether the element exists, so callers
        /// know whether to look further along the style chain.
        /// </summary>
        internal bool GetCharProp(OpenXmlElement runProps, string charPropLocalName, out bool propVal)
        {
            propVal = false;

            for (OpenXmlElement child = runProps.FirstChild; child != null; child = child.NextSibling())
            {
                if (child.LocalName == charPropLocalName)
                {
                    propVal = true;

                    // if there are attributes, read the value

                    if (child.HasAttributes)
                    {
                        // If reading the attribute throws, propVal stays true and the property
                        // counts as on.
                        try
                        {
                            OpenXmlAttribute attribute = child.GetAttribute("val", _WML);
                            string val = attribute.Value;

                            if (val != null)
                            {
                                if ((String.Compare(val, "off", true) == 0) || (String.Compare(val, "0") == 0) || (String.Compare(val, "false", true) == 0))
                                {
                                    propVal = false;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves a boolean run property in order: the run's own properties, then its character
        /// style or the default character style, then document defaults. Example: a run with no w:b
        /// whose style sets w:b is bold. A run with no RunProperties at all skips the styles and
        /// reads only document defaults.
        /// </summary>
        internal bool IsRunCharBoolPropOn(Run run, string charPropLocalName)
        {
            RunProperties localProps = run.RunProperties;
            bool propVal = false;
            bool propFound = false;

            if (localProps != null)
            {
                propFound = GetCharProp(localProps, charPropLocalName, out propVal);

                if (!propFound)
                {
                    Style runStyle = null;

                    if (localProps.RunStyle != null)
                    {
                        runStyle = FindStyle(localProps.RunStyle.Val);
                    }

                    if (runStyle == null)
                    {
                        runStyle = GetDefaultStyle(StyleValues.Character);
                    }

                    if ((runStyle != null) && (runStyle.StyleRunProperties != null))
                    {
                        propFound = GetCharProp(runStyle.StyleRunProperties, charPropLocalName, out propVal);                        
                    }
                }
            }

            if (!propFound)
            {
                DocDefaults docDefaults = GetDocDefaults();

                if ((docDefaults != null) && (docDefaults.RunPropertiesDefault != null) && (docDefaults.RunPropertiesDefault.RunPropertiesBaseStyle != null))
                {
                    GetCharProp(docDefaults.RunPropertiesDefault.RunPropertiesBaseStyle, charPropLocalName, out propVal);
                }
            }

            return (propVal);
        }

        /// <summary>
        /// Finds the underline setting through the same chain as IsRunCharBoolPropOn and returns a
        /// clone. Callers can store or attach it without detaching the original element.
        /// </summary>
        internal Underline GetUnderlineProp(Run run)
        {
            RunProperties localProps = run.RunProperties;
            Underline underline = null;

            if (localProps != null)
            {
                underline = localProps.Underline;

                if (underline == null)
                {
                    Style runStyle = null;

                    if (localProps.RunStyle != null)
                    {
                        runStyle = FindStyle(localProps.RunStyle.Val);
                    }

                    if (runStyle == null)
                    {
                        runStyle = GetDefaultStyle(StyleValues.Character);
                    }

                    if ((runStyle != null) && (runStyle.StyleRunProperties != null))
                    {
                        underline = runStyle.StyleRunProperties.Underline;
                    }
                }
            }

            if (underline == null)
            {
                DocDefaults docDefaults = GetDocDefaults();

                if ((docDefaults != null) && (docDefaults.RunPropertiesDefault != null) && (docDefaults.RunPropertiesDefault.RunPropertiesBaseStyle != null))
                {
                    underline = docDefaults.RunPropertiesDefault.RunPropertiesBaseStyle.Underline;
                }
            }

            return ((underline != null) ? (Underline)underline.CloneNode(true) : null);
        }

        /// <summary>
        /// Maps a CharProp to its WordprocessingML element name (caps, b, vanish, i, smallCaps,
        /// strike) and resolves it. Underline counts as on for any value other than none. CP_LCAPS,
        /// CP_TCAPS and any other value report false.
        /// </summary>
        internal bool IsRunCharPropOn(Run run, CharProp prop)
        {
            switch(prop)
            {
                case CharProp.CP_CAPS:
                {
                    return IsRunCharBoolPropOn(run, "caps");                    
                }

                case CharProp.CP_BOLD:
                {
                    return IsRunCharBoolPropOn(run, "b");                    
                }

                case CharProp.CP_HIDDEN:
                {
                    return IsRunCharBoolPropOn(run, "vanish");                    
                }

                case CharProp.CP_ITALICS:
                {
                    return IsRunCharBoolPropOn(run, "i");                    
                }

                case CharProp.CP_SMALL_CAPS:
                {
                    return IsRunCharBoolPropOn(run, "smallCaps");                    
                }

                case CharProp.CP_UNDERLINE:
                {
                    Underline underline = GetUnderlineProp(run);
                    return (IsUnderlineOn(underline));
                }

                case CharProp.CP_STRIKE:
                {
                    return IsRunCharBoolPropOn(run, "strike");                    
                }

                case CharProp.CP_LCAPS:
                case CharProp.CP_TCAPS:
                default:
                {
                    return false;
                }
            }

        }       
 
        /// <summary>
        /// Brings the run at the marker in line with a forced property that has just changed.
        /// Nothing happens at the run end, or when the run already shows the forced value. At the
        /// run start, the whole run is reformatted. In the middle, the run is split at the marker
        /// and the run after the split is given the native properties read from the original run.
        /// </summary>
        internal void ImplementCharProp(CharProp prop, TextMkrLevel txtLvl)
        {
            // CP_LCAPS and CP_TCAPS are not written as run properties here; CP_LCAPS takes effect
            // through ProcessLeadingCaps while fields are scanned.
            if ((prop == CharProp.CP_LCAPS) || (prop == CharProp.CP_TCAPS))
                return;

            OpenXmlElement node = txtLvl.Node;

            if (node == null)
                return;

            if (node.Parent is Run)
            {
                Run run = (Run)node.Parent;
                bool bForcedPropOn = txtLvl.IsForcedCharPropOn(prop);
                bool bRunPropOn = IsRunCharPropOn(run, prop);

                // The native values are read before anything is changed, so they can be restored
                // later from _nativeProps and _nativeUnderline.
                if (run != _lastFormattedRun)
                {
                    ReadNativeCharPropsFromRun(run);
                }

                if ((bForcedPropOn != bRunPropOn) && !AtRunEnd(txtLvl))
                {
                    if (AtRunStart(txtLvl))
                    {
                        ProcessCharPropChange(run, prop, txtLvl);
                    }
                    else
                    {
                        SplitAt(m_curPos, run.Parent);
                        Run next = (Run)run.NextSibling();
                        WriteNativeCharPropsToRun(next);
                    }                   
                }
            }
        }

        /// <summary>
        /// Same approach as ImplementCharProp, for size. The target is the native size, raised by
        /// the zoom percentage while zoom is on. The run is changed or split only when its current
        /// size differs and the marker is not at its end.
        /// </summary>
        internal void ImplementFontZoom(TextMkrLevel txtLvl)
        {
            OpenXmlElement node = txtLvl.Node;

            if (node == null)
                return;

            if (node.Parent is Run)
            {
                Run run = (Run)node.Parent;
                DocxFontSize runFontSize = GetRunFontSize(run);

                if (run != _lastFormattedRun)
                {
                    ReadNativeCharPropsFromRun(run);
                }

                DocxFontSize newFontSize = _nativeSize.Duplicate();

                if (txtLvl.IsFontZoomed())
                {
                    int zoom = txtLvl.GetFontZoom();              
                    newFontSize.IncreasePercent(zoom);
                }

                if ((DocxFontSize.CompareTo(newFontSize, runFontSize) != 0) && (!AtRunEnd(txtLvl)))
                {
                    if (AtRunStart(txtLvl))
                    {
                        ProcessZoomChange(run, txtLvl);
                    }
                    else
                    {
                        SplitAt(m_curPos, run.Parent);
                        Run next = (Run)run.NextSibling();
                        WriteNativeCharPropsToRun(next);
                    }                 
                }
            }
        }

        /// <summary>
        /// Splits every ancestor from right's parent up to, but not including, root. right and
        /// everything after it stay in the original elements, while the content before it moves
        /// into shallow clones inserted in front. Example: p &gt; r &gt; [t1, t2] with
        /// SplitBefore(t2, p) gives p &gt; [r'(t1), r(t2)].
        /// </summary>
        internal void SplitBefore(OpenXmlElement right, OpenXmlElement root)
        {
            OpenXmlElement curNode = right.Parent;
            OpenXmlElement nextKid = right;

            while ((curNode != null) && (curNode != root))
            {
                OpenXmlElement leftNode = (OpenXmlElement)curNode.CloneNode(false);
                OpenXmlElement child = curNode.FirstChild;

                while (child != nextKid)
                {
                    OpenXmlElement next = child.NextSibling();
                    child.Remove();
                    leftNode.AppendChild(child);
                    child = next;
                }

                // A shallow clone carries no child elements, so the original's properties are
                // brought over by DuplicateProperties before the clone is placed in front.
                MeldeRa.DocxBaseFormProc.DuplicateProperties(curNode, leftNode);
                curNode.InsertBeforeSelf(leftNode);

                // The original element becomes the boundary child for its parent, so the next
                // level up splits just before it.
                nextKid = curNode;
                curNode = curNode.Parent;
            }
        }

        // routine to find or create the Hyperlink - like style

        internal Style GetHyperlinkStyle()
        {
            // Returns the cached style, or finds a style named Hyperlink in the style definitions
            // part, or creates one. A created style is a character style with id hyperlink, blue
            // text using the Hyperlink theme colour and a single underline, based on the default
            // character style when there is one. Returns null when the document has no style
            // definitions part.
            if (_hyperlinkStyle != null)
                return _hyperlinkStyle;
            
            if (m_doc.MainDocumentPart.StyleDefinitionsPart == null)
                return null;

            if (m_doc.MainDocumentPart.StyleDefinitionsPart.Styles == null)
                m_doc.MainDocumentPart.StyleDefinitionsPart.Styles = new Styles();

            Styles styles = m_doc.MainDocumentPart.StyleDefinitionsPart.Styles;
            Style styleHl = null;
            Style defaultParaStyle = null;

            OpenXmlElement child = styles.FirstChild;
            // The scan stops at the first style named Hyperlink, so a default character style is
            // noted only if it appears before that match.
            while ((child != null) && (styleHl == null))
            {
                if (child is Style)
                {
                    Style style = (Style)child;

                    if ((string)style.StyleName.Val == "Hyperlink")
                    {
                        styleHl = style;
                    }
                    else if ((style.Type == StyleValues.Character) && style.Default != null && (bool)style.Default)
                    {
                        // This variable holds the default character style, which becomes the
                        // BasedOn of a newly created style.
                        defaultParaStyle = style;
                    }
                }

                child = child.NextSibling();
            }

            // create a new hyperlink-like style
 
            if (styleHl == null)
            {
                styleHl = new Style();

                if (styleHl.StyleName == null)
                    styleHl.StyleName = new StyleName(); 
                
                styleHl.StyleName.Val = "Hyperlink";
                styleHl.StyleId = new StringValue("hyperlink");
                styleHl.Type = StyleValues.Character;

                if (defaultParaStyle != null)
                {
                    if (styleHl.BasedOn == null)
                        styleHl.BasedOn = new BasedOn();

                    styleHl.BasedOn.Val = defaultParaStyle.StyleId;
                }

                if (styleHl.UIPriority == null)
                    styleHl.UIPriority = new UIPriority();
                
                styleHl.UIPriority.Val = 99;

                if (styleHl.UnhideWhenUsed == null)
                    styleHl.UnhideWhenUsed = new UnhideWhenUsed();

                styleHl.UnhideWhenUsed.Val = OnOffOnlyValues.On;

                styleHl.StyleRunProperties = new StyleRunProperties();
                styleHl.StyleRunProperties.Color = new Color();
                styleHl.StyleRunProperties.Color.Val = "0000ff";
                styleHl.StyleRunProperties.Color.ThemeColor = ThemeColorValues.Hyperlink;
                styleHl.StyleRunProperties.Underline = new Underline();
                styleHl.StyleRunProperties.Underline.Val = UnderlineValues.Single;
                styles.AppendChild(styleHl);
            }

            _hyperlinkStyle = styleHl;
            return styleHl;
        }

        /// <summary>
        /// Containers whose run children may be wrapped in a Hyperlink; ImplementHyperlink requires
        /// both ends of a link to sit directly in the same one.
        /// </summary>
        internal bool IsHyperlinkParent(OpenXmlElement node)
        {
            return ((node is Paragraph) || (node is CustomXmlElement) || (node is Hyperlink) || (node is SdtContentBlock) || (node is BidirectionalOverride));
        }

        private bool IsNonEmptyText(OpenXmlElement node)
        {
            return ((node is Text) && (((Text)node).Text.Length > 0));
        }

        /// <summary>
        /// Wraps the runs from startPos to endPos in a w:hyperlink. The start is turned into a run
        /// boundary, giving hyR0, the first run in the link. The end gives hyR9, the first node
        /// after the link, or null at the container's end. Both ends must lie in Text nodes inside
        /// runs of the same container, and the address must be a well-formed absolute URI;
        /// otherwise no link is made.
        /// </summary>
        internal void ImplementHyperlink(DocxFormProcMkr startPos, DocxFormProcMkr endPos)
        {
            OpenXmlElement curPara;

            Validate();

            if (!startPos.TopLevel.IsTextLevel())                
                return;

            TextMkrLevel txtLevel = (TextMkrLevel)startPos.TopLevel;

            if (!(txtLevel.Node is Text))            
                return;

            Text txtNode = (Text)txtLevel.Node;

            if (!(txtNode.Parent is Run))
                return;

            Run run = (Run)txtNode.Parent;

            if (!IsHyperlinkParent(run.Parent))
                return;

            curPara = run.Parent;

            if (!Uri.IsWellFormedUriString(_hyperlinkAddress, UriKind.Absolute))
                return;

            Uri url = new Uri(_hyperlinkAddress);

            OpenXmlElement hyR0;

            // The start is at the beginning of a text node. The run is split only if something
            // precedes that node in it, so the link begins with a run that starts at this text.
            if (txtLevel.AtNodeStart || ((txtLevel.TxtOffset == 0) && (txtNode.Text.Length > 0)))
            {
                if (txtNode.PreviousSibling() != null)
                {
                    SplitBefore(txtNode, curPara);
                }

                hyR0 = txtNode.Parent;
            }
            else if (txtLevel.TxtOffset >= txtNode.Text.Length)
            {
                // The start is at the end of a text node. The link begins at the next non-empty
                // text in the container; if there is none, no link is made.
                hyR0 = txtNode;

                if (!FindNextMatchingNodeEx(ref hyR0, curPara, IsNonEmptyText, null))
                    return;

                if (hyR0.PreviousSibling() != null)
                {
                    SplitBefore(hyR0, curPara);
                }

                hyR0 = hyR0.Parent;
            }
            else
            {
                // The start is inside a text. The tree is split up to the container, and the
                // link's first run is the sibling after the run the marker is left in.
                Validate();
                SplitAt(startPos, curPara);
                Validate();
                hyR0 = startPos.TopLevel.Node.Parent.NextSibling();
            }

            if (!endPos.TopLevel.IsTextLevel()) 
                return;

            TextMkrLevel txtLevel2 = (TextMkrLevel)endPos.TopLevel;

            if (!(endPos.TopLevel is TextMkrLevel))
                return;

            if (!(txtLevel2.Node is Text))
                return;

            Text txtNode2 = (Text)txtLevel2.Node;

            if (!(txtNode2.Parent is Run))
                return;

            Run run2 = (Run)txtNode2.Parent;

            if (!IsHyperlinkParent(run2.Parent))
                return;

            OpenXmlElement curParent2 = run2.Parent;

            // Both ends must be in the same container, so a link is never made across paragraphs.
            if (curPara != curParent2)
                return;

            // If both ends are in one run, splitting that run for the end moves its leading
            // content into a new run before it. hyR0 then steps back to that new run, which holds
            // the link's start.
            bool isSameRun = (hyR0 == run2);

            OpenXmlElement hyR9;

            if (txtLevel2.AtNodeStart || ((txtLevel2.TxtOffset == 0) && (txtNode2.Text.Length > 0)))
            {
                if (txtNode2.PreviousSibling() != null)
                {
                    SplitBefore(txtNode2, curParent2);

                    if (isSameRun)
                    {
                        hyR0 = hyR0.PreviousSibling();
                    }                   
                }

                hyR9 = txtNode2.Parent;
            }
            else if (txtLevel2.TxtOffset >= txtNode2.Text.Length)
            {
                // The end is at the end of a text node. The run is split before any following
                // sibling inside it; with none, the link runs to the end of this run.
                OpenXmlElement nextSib = txtNode2.NextSibling();

                if (nextSib != null)
                {
                    SplitBefore(nextSib, curParent2);

                    if (isSameRun)
                    {
                        hyR0 = hyR0.PreviousSibling();
                    }
                   
                    hyR9 = nextSib.Parent;
                }
                else
                {
                    hyR9 = run2.NextSibling();
                }                
            }
            else
            {
                // The end is inside a text. The run is split at the marker, and the link stops
                // before the run that follows the one holding txtNode2.
                SplitAt(endPos, curParent2);
                hyR9 = (txtNode2.Parent).NextSibling();
            }

            // The neighbours are recorded before any run is moved, so the hyperlink can be put
            // back in the same place.
            OpenXmlElement prevSibling = hyR0.PreviousSibling();
            OpenXmlElement nextSibling = hyR9;

            // get hyperlink relationship

            HyperlinkRelationship hyperlinkRel = null;

            // An existing hyperlink relationship with the same absolute URI is reused. Otherwise a
            // new external relationship is added to the part holding the start.
            foreach (HyperlinkRelationship curHyperlinkRel in startPos.TopLevel.Part.HyperlinkRelationships)
            {
                if (Uri.Compare(url, curHyperlinkRel.Uri, UriComponents.AbsoluteUri, UriFormat.UriEscaped, StringComparison.InvariantCulture) == 0)
                {
                    hyperlinkRel = curHyperlinkRel;
                    break;
                }
            }

            if (hyperlinkRel == null)
            {
                hyperlinkRel = startPos.TopLevel.Part.AddHyperlinkRelationship(new Uri(_hyperlinkAddress), true);
            }

            // get style

            Style linkStyle = GetHyperlinkStyle();

            // create a new Hyperlink element

            Hyperlink newHyperlink = new Hyperlink();
            newHyperlink.Id = hyperlinkRel.Id;
            newHyperlink.History = true;            

            // move nodes from hyR0 through hyR9 into hyperlink node

            OpenXmlElement nextNode;

            // Moves each node from hyR0 up to, but not including, nextSibling into the hyperlink.
            // Runs get the hyperlink style as their run style, with RunProperties created where
            // missing; other nodes are moved unchanged.
            for (OpenXmlElement curNode = hyR0; curNode != nextSibling; curNode = nextNode)
            {
                nextNode = curNode.NextSibling();
                curNode.Remove();

                if (curNode is Run)
                {
                    Run hlRun = (Run)curNode;

                    if (hlRun.RunProperties == null)
                        hlRun.RunProperties = new RunProperties();

                    if (linkStyle != null)
                    {
                        if (hlRun.RunProperties.RunStyle == null)
                            hlRun.RunProperties.RunStyle = new RunStyle();

                        hlRun.RunProperties.RunStyle.Val = linkStyle.StyleId;
                    }
                }
                
                newHyperlink.AppendChild(curNode);
            }

            // add hyperlink to doc at proper place

            if (prevSibling != null)
            {
                // The hyperlink goes after the node that preceded the link, else before the node
                // that follows it, else into the otherwise empty container.
                prevSibling.InsertAfterSelf(newHyperlink);
            }
            else if (nextSibling != null)
            {
                nextSibling.InsertBeforeSelf(newHyperlink);
            }
            else
            {
                curPara.AppendChild(newHyperlink);
            }

            Validate();
        }

        /// <summary>
        /// Applies one forced property to a whole run. On sets the property; off restores the
        /// native value cached in _nativeProps or _nativeUnderline. The forced entry is then
        /// cleared from the level, so an off state is applied only once.
        /// </summary>
        internal void ProcessCharPropChange(Run run, CharProp prop, TextMkrLevel txtLvl)
        {
            if ((prop == CharProp.CP_LCAPS) || (prop == CharProp.CP_TCAPS))
                return;

            bool bOn;

            bOn = txtLvl.IsForcedCharPropOn(prop);

            if (prop == CharProp.CP_UNDERLINE)
            {
                Underline underline = GetUnderlineProp(run);

                if (bOn != IsUnderlineOn(underline))
                {
                    if (bOn)
                    {
                        Underline newUline = new Underline();
                        newUline.Val = UnderlineValues.Single;                
                        SetRunUnderline(run, newUline);
                    }
                    else
                    {
                        SetRunUnderline(run, (_nativeUnderline != null) ? (Underline)_nativeUnderline.CloneNode(true) : null);
                    }
                }
            }
            else
            {
                // When the forced value is off, the native bit decides: a natively bold run stays
                // bold after forced bold ends.
                SetRunCharProp(run, prop, bOn ? bOn : ((_nativeProps & prop) == prop));
            }

            if (!bOn)
            {
                txtLvl.ClearForcedCharProp(prop);
            }
        }

        /// <summary>
        /// Sets the run's size to the native size, raised by the zoom percentage while zoom is on.
        /// When zoom is off, the native size is restored and the level's zoom setting cleared.
        /// </summary>
        internal void ProcessZoomChange(Run run, TextMkrLevel txtLvl)
        {
            bool bOn = txtLvl.IsFontZoomed();
            DocxFontSize newSize = _nativeSize.Duplicate();
            DocxFontSize oldSize;

            if (bOn)
            {
                oldSize = GetRunFontSize(run);
                int zoom = txtLvl.GetFontZoom();
                newSize.IncreasePercent(zoom);
            }

            SetRunFontSize(run, newSize);

            if (!bOn)
            {
                txtLvl.ClearZoomSet();
            }
        }

        /// <summary>
        /// Replaces the run's underline element, creating RunProperties first if absent. A null
        /// argument removes the local underline, so the inherited value applies again.
        /// </summary>
        internal void SetRunUnderline(Run run, Underline underline)
        {
            RunProperties localProps = run.RunProperties;

            // if no local props, create them

            if (localProps == null)
            {
                localProps = new RunProperties();
                run.RunProperties = localProps;
            }

            localProps.Underline = underline;
        }

        /// <summary>
        /// Sets a boolean property on the run's own properties. A missing element is created only
        /// when turning the property on; turning it off when absent adds nothing and leaves the
        /// inherited value in force. An existing element has its value set to on or off.
        /// </summary>
        internal void SetRunCharProp(Run run, CharProp prop, bool bOn)
        {
            RunProperties localProps = run.RunProperties;

            // if no local props, create them

            if (localProps == null)
            {
                localProps = new RunProperties();
                run.RunProperties = localProps;
            }

            switch (prop)
            {
                case CharProp.CP_CAPS:
                {
                    if (localProps.Caps == null)
                    {
                        if (bOn)
                            localProps.Caps = new Caps();
                    }

                    if (localProps.Caps != null)
                    {
                        localProps.Caps.Val = bOn;
                    }

                    break;
                }

                case CharProp.CP_BOLD:
                {
                    if (localProps.Bold == null)
                    {
                        if (bOn)
                            localProps.Bold = new Bold();
                    }

                    if (localProps.Bold != null)
                    {
                        localProps.Bold.Val = bOn;
                    }

                    break;
                }

                case CharProp.CP_HIDDEN:
                {
                    if (localProps.Vanish == null)
                    {
                        if (bOn)
                            localProps.Vanish = new Vanish();
                    }

                    if (localProps.Vanish != null)
                    {
                        localProps.Vanish.Val = bOn;
                    }

                    break;
                }

                case CharProp.CP_ITALICS:
                {
                    if (localProps.Italic == null)
                    {
                        if (bOn)
                            localProps.Italic = new Italic();
                    }

                    if (localProps.Italic != null)
                    {
                        localProps.Italic.Val = bOn;
                    }

                    break;
                }

                case CharProp.CP_SMALL_CAPS:
                {
                    if (localProps.SmallCaps == null)
                    {
                        if (bOn)
                            localProps.SmallCaps = new SmallCaps();
                    }

                    if (localProps.SmallCaps != null)
                    {
                        localProps.SmallCaps.Val = bOn;
                    }

                    break;
                }

                case CharProp.CP_UNDERLINE:
                {
                    if (localProps.Underline == null)
                    {
                        if (bOn)
                            localProps.Underline = new Underline();
                    }

                    if (localProps.Underline != null)
                    {
                        // Underline off is written as the none value instead of removing the
                        // element.
                        localProps.Underline.Val = bOn ? UnderlineValues.Single : UnderlineValues.None;
                    }

                    break;
                }

                case CharProp.CP_STRIKE:
                {
                    if (localProps.Strike == null)
                    {
                        if (bOn)
                            localProps.Strike = new Strike();
                    }

                    if (localProps.Strike != null)
                    {
                        localProps.Strike.Val = bOn;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Caches the run's effective boolean properties, underline and font size as its native
        /// formatting, and records the run as _lastFormattedRun. Later restores use these values.
        /// </summary>
        internal void ReadNativeCharPropsFromRun(Run run)
        {
            _nativeProps = 0;

            if (IsRunCharPropOn(run, CharProp.CP_CAPS))
            {
                _nativeProps |= CharProp.CP_CAPS;
            }

            if (IsRunCharPropOn(run, CharProp.CP_BOLD))
            {
                _nativeProps |= CharProp.CP_BOLD;
            }

            if (IsRunCharPropOn(run, CharProp.CP_HIDDEN))
            {
                _nativeProps |= CharProp.CP_HIDDEN;
            }

            if (IsRunCharPropOn(run, CharProp.CP_ITALICS))
            {
                _nativeProps |= CharProp.CP_ITALICS;
            }

            if (IsRunCharPropOn(run, CharProp.CP_SMALL_CAPS))
            {
                _nativeProps |= CharProp.CP_SMALL_CAPS;
            }

            _nativeUnderline = GetUnderlineProp(run);

            if (IsRunCharPropOn(run, CharProp.CP_STRIKE))
            {
                _nativeProps |= CharProp.CP_STRIKE;
            }

            _nativeSize = GetRunFontSize(run);
            _nativeUnderline = GetUnderlineProp(run);
            _lastFormattedRun = run;
        }

        /// <summary>
        /// Makes the run's effective formatting match the cached native formatting, writing local
        /// values only where the current effective value differs, so inherited values stay
        /// inherited. Underline is compared as on or off and restored from a clone of the native
        /// element. The size is written when the two sizes compare unequal.
        /// </summary>
        internal void WriteNativeCharPropsToRun(Run run)
        {            
            bool bCurVal;
            bool bNewVal;
            CharProp startProp = _nativeProps;

            bCurVal = IsRunCharPropOn(run, CharProp.CP_CAPS);
            bNewVal = ((startProp & CharProp.CP_CAPS) != 0);

            if (bCurVal != bNewVal)
            {
                SetRunCharProp(run, CharProp.CP_CAPS, bNewVal);
            }

            startProp = startProp & ~(CharProp.CP_CAPS);
            bCurVal = IsRunCharPropOn(run, CharProp.CP_BOLD);
            bNewVal = ((startProp & CharProp.CP_BOLD) != 0);

            if (bCurVal != bNewVal)
            {
                SetRunCharProp(run, CharProp.CP_BOLD, bNewVal);
            }

            startProp = startProp & ~(CharProp.CP_BOLD);
            bCurVal = IsRunCharPropOn(run, CharProp.CP_HIDDEN);
            bNewVal = ((startProp & CharProp.CP_HIDDEN) != 0);

            if (bCurVal != bNewVal)
            {
                SetRunCharProp(run, CharProp.CP_HIDDEN, bNewVal);
            }

            startProp = startProp & ~(CharProp.CP_HIDDEN);
            bCurVal = IsRunCharPropOn(run, CharProp.CP_ITALICS);
            bNewVal = ((startProp & CharProp.CP_ITALICS) != 0);

            if (bCurVal != bNewVal)
            {
                SetRunCharProp(run, CharProp.CP_ITALICS, bNewVal);
            }

            startProp = startProp & ~(CharProp.CP_ITALICS);
            bCurVal = IsRunCharPropOn(run, CharProp.CP_SMALL_CAPS);
            bNewVal = ((startProp & CharProp.CP_SMALL_CAPS) != 0);

            if (bCurVal != bNewVal)
            {
                SetRunCharProp(run, CharProp.CP_SMALL_CAPS, bNewVal);
            }

            startProp = startProp & ~(CharProp.CP_SMALL_CAPS);

            Underline underline = GetUnderlineProp(run);
            bCurVal = IsUnderlineOn(underline);
            bNewVal = IsUnderlineOn(_nativeUnderline);

            if (bCurVal != bNewVal)
            {
                SetRunUnderline(run, (_nativeUnderline != null) ? (Underline)(_nativeUnderline.CloneNode(true)) : null);
            }

            startProp = startProp & ~(CharProp.CP_UNDERLINE);
            bCurVal = IsRunCharPropOn(run, CharProp.CP_STRIKE);
            bNewVal = ((startProp & CharProp.CP_STRIKE) != 0);

            if (bCurVal != bNewVal)
            {
                SetRunCharProp(run, CharProp.CP_STRIKE, bNewVal);
            }

            startProp = startProp & ~(CharProp.CP_STRIKE);

            // size

            DocxFontSize fontSize = GetRunFontSize(run);

            if (DocxFontSize.CompareTo(fontSize, _nativeSize) != 0)
            {
                SetRunFontSize(run, _nativeSize);
            }
        }

        /// <summary>
        /// Underline counts as on only when the element exists and has a value other than none.
        /// </summary>
        internal bool IsUnderlineOn(Underline underline)
        {
            return ((underline != null) && (underline.Val != null) && (underline.Val != UnderlineValues.None));
        }

        /// <summary>
        /// Resolves the effective font size in order: run properties, the run style or default
        /// character style (only if the run has properties), the paragraph style or default
        /// paragraph style, the table style or default table style, then document defaults. IsSet
        /// is true only when the size came from the run itself. Values are w:sz half-points, so 24
        /// means 12 pt.
        /// </summary>
        internal DocxFontSize GetRunFontSize(Run run)
        {
            FontSize fontSize = null;
            RunProperties localProps = run.RunProperties;
            bool localValSet = false;

            if (localProps != null)
            {
                fontSize = localProps.FontSize;

                if (fontSize != null)
                {
                    localValSet = true;
                }

                if (fontSize == null)
                {
                    Style curStyle = null;

                    if (localProps.RunStyle != null)
                    {
                        curStyle = FindStyle(localProps.RunStyle.Val);
                    }

                    if (curStyle == null)
                    {
                        curStyle = GetDefaultStyle(StyleValues.Character);
                    }

                    if ((curStyle != null) && (curStyle.StyleRunProperties != null))
                    {
                        fontSize = curStyle.StyleRunProperties.FontSize;
                    }
                }
            }

            if (fontSize == null)
            {
                OpenXmlElement startNode = run.Parent;
                while (!(startNode is Paragraph) && (startNode != null))
                {
                    startNode = startNode.Parent;
                }

                if (startNode != null)
                {
                    Paragraph p = (Paragraph)startNode;
                    Style curStyle = null;

                    // if local props. get from style directly.

                    if ((p.ParagraphProperties != null) && (p.ParagraphProperties.ParagraphStyleId != null))
                    {
                        curStyle = FindStyle(p.ParagraphProperties.ParagraphStyleId.Val);
                    }

                    if (curStyle == null)
                    {
                        curStyle = GetDefaultStyle(StyleValues.Paragraph);
                    }

                    if ((curStyle != null) && (curStyle.StyleRunProperties != null))
                    {
                        fontSize = curStyle.StyleRunProperties.FontSize;
                    }
                }
            }

            if (fontSize == null)
            {
                OpenXmlElement startNode = run.Parent;
                while (!(startNode is Table) && (startNode != null))
                {
                    startNode = startNode.Parent;
                }

                if (startNode != null)
                {
                    Table table = (Table)startNode;

                    // find table properties

                    TableProperties tblProps = null;

                    foreach (OpenXmlElement child in table.ChildElements)
                    {
                        if (child is TableProperties)
                        {
                            tblProps = (TableProperties)child;
                            break;
                        }
                    }

                    Style curStyle = null;

                    if ((tblProps != null) && (tblProps.TableStyle != null) && (tblProps.TableStyle.Val != null))
                    {
                        curStyle = FindStyle(tblProps.TableStyle.Val);
                    }

                    if (curStyle == null)
                    {
                        curStyle = GetDefaultStyle(StyleValues.Table);
                    }

                    if ((curStyle != null) && (curStyle.StyleRunProperties != null))
                    {
                        fontSize = curStyle.StyleRunProperties.FontSize;
                    }
                }
            }

            if (fontSize == null)
            {
                DocDefaults docDefaults = GetDocDefaults();

                if ((docDefaults != null) && (docDefaults.RunPropertiesDefault != null) && (docDefaults.RunPropertiesDefault.RunPropertiesBaseStyle != null))
                {
                    fontSize = docDefaults.RunPropertiesDefault.RunPropertiesBaseStyle.FontSize;
                }
            }

            DocxFontSize docxFontSize = new DocxFontSize();

            if (fontSize != null)
            {
                docxFontSize.Size = Int32.Parse(fontSize.Val);
                if (localValSet)
                    docxFontSize.IsSet = true;
            }

            return docxFontSize;
        }

        /// <summary>
        /// Writes the size as a local w:sz on the run, creating RunProperties and FontSize as
        /// needed. The value is always stored locally, even when it equals the inherited size.
        /// </summary>
        internal void SetRunFontSize(Run run, DocxFontSize size)
        {
            RunProperties localProps = run.RunProperties;

            if (localProps == null)
            {
                localProps = new RunProperties();
                run.RunProperties = localProps;
            }

            if (localProps.FontSize == null)
            {
                localProps.FontSize = new FontSize();
            }

            localProps.FontSize.Val = size.Size.ToString();
        }

        /// <summary>
        /// Looks a style up by id, first in the stylesWithEffects part and then in the normal style
        /// definitions; returns null if neither has it.
        /// </summary>
        internal Style FindStyle(string styleId)
        {
            Style s = FindStyle(m_doc.MainDocumentPart.StylesWithEffectsPart, styleId);

            if (s == null)
            {
                s = FindStyle(m_doc.MainDocumentPart.StyleDefinitionsPart, styleId);
            }

            return s;
        }

        /// <summary>
        /// Linear scan of the part's Style children, comparing StyleId exactly; a null part gives
        /// null.
        /// </summary>
        internal Style FindStyle(StylesPart stylesPart, string styleId)
        {
            if (stylesPart == null)
                return null;

            for (OpenXmlElement child = stylesPart.Styles.FirstChild; child != null; child = child.NextSibling())
            {
                if (child is Style)
                {
                    Style s = (Style)child;

                    if (s.StyleId.Value == styleId)
                        return s;
                }
            }

            return null;
        }

        internal Style GetDefaultStyle(StyleValues styleType)
        {
            // Default styles are read only from the style definitions part, unlike FindStyle,
            // which also checks stylesWithEffects.
            Style s = GetDefaultStyle(m_doc.MainDocumentPart.StyleDefinitionsPart, styleType);
            return s;
        }

        /// <summary>
        /// Returns the first style of the requested type whose default flag is on; null when there
        /// is none, or when the part is missing.
        /// </summary>
        internal Style GetDefaultStyle(StylesPart stylesPart, StyleValues styleType)
        {
            if (stylesPart == null)
                return null;

            for (OpenXmlElement child = stylesPart.Styles.FirstChild; child != null; child = child.NextSibling())
            {
                if (child is Style)
                {
                    Style s = (Style)child;

                    if ((s.Type == styleType) && (s.Default != null) && s.Default.Value)
                        return s;
                }
            }

            return null;
        }

        /// <summary>
        /// Document-wide defaults, or null when there is no styles part or no Styles root.
        /// </summary>
        internal DocDefaults GetDocDefaults()
        {
            if ((m_doc.MainDocumentPart.StyleDefinitionsPart != null) && (m_doc.MainDocumentPart.StyleDefinitionsPart.Styles != null))
            {
                return m_doc.MainDocumentPart.StyleDefinitionsPart.Styles.DocDefaults;
            }

            return null;
        }

        /// <summary>
        /// True when the marker is at the start of its node and no earlier sibling in the same
        /// parent holds entity content. Reformatting the whole run then affects nothing before the
        /// marker.
        /// </summary>
        internal bool AtRunStart(TextMkrLevel txtLvl)
        {
            if (!txtLvl.AtNodeStart)
                return false;

            // if there are any non-empty text elements to the left, we're not at run start

            OpenXmlElement curNode = txtLvl.Node;
            curNode = curNode.PreviousSibling();

            while (curNode != null)
            {
                if (ContainsEntityContent(curNode))
                    return false;

                curNode = curNode.PreviousSibling();
            }

            return true;
        }

        /// <summary>
        /// True when the marker is past all content of its run. It must not be at a node start,
        /// must be at or beyond the end of its text (or not on a Text node), and no later sibling
        /// may hold entity content. Callers skip formatting changes in that case, since nothing
        /// would follow the marker in this run.
        /// </summary>
        internal bool AtRunEnd(TextMkrLevel txtLvl)
        {
            if (txtLvl.AtNodeStart)
                return false;

            OpenXmlElement curNode = txtLvl.Node;

            if ((curNode is Text) && (txtLvl.TxtOffset < ((Text)curNode).Text.Length))
                return false;

            curNode = curNode.NextSibling();

            while (curNode != null)
            {
                if (ContainsEntityContent(curNode))
                    return false;

                curNode = curNode.NextSibling();
            }

            return true;
        }

        /// <summary>
        /// Applies each forced property the level has set, in a fixed order, and then the zoom.
        /// Used for runs reached while text is visited.
        /// </summary>
        private void ProcessCharPropChanges(Run run, TextMkrLevel txtLvl)
        {
            txtLvl.IsForcedCharPropSet(CharProp.CP_LCAPS);
            txtLvl.IsForcedCharPropSet(CharProp.CP_TCAPS);
            if (txtLvl.IsForcedCharPropSet(CharProp.CP_CAPS))
                ProcessCharPropChange(run, CharProp.CP_CAPS, txtLvl);
            if (txtLvl.IsForcedCharPropSet(CharProp.CP_BOLD))
                ProcessCharPropChange(run, CharProp.CP_BOLD, txtLvl);
            if (txtLvl.IsForcedCharPropSet(CharProp.CP_HIDDEN))
                ProcessCharPropChange(run, CharProp.CP_HIDDEN, txtLvl);
            if (txtLvl.IsForcedCharPropSet(CharProp.CP_ITALICS))
                ProcessCharPropChange(run, CharProp.CP_ITALICS, txtLvl);
            if (txtLvl.IsForcedCharPropSet(CharProp.CP_SMALL_CAPS))
                ProcessCharPropChange(run, CharProp.CP_SMALL_CAPS, txtLvl);
            if (txtLvl.IsForcedCharPropSet(CharProp.CP_UNDERLINE))
                ProcessCharPropChange(run, CharProp.CP_UNDERLINE, txtLvl);
            if (txtLvl.IsForcedCharPropSet(CharProp.CP_STRIKE))
                ProcessCharPropChange(run, CharProp.CP_STRIKE, txtLvl);
            if (txtLvl.IsZoomSet())
                ProcessZoomChange(run, txtLvl);
        }

        /// <summary>
        /// Returns a drawing element id not yet used in the main document, searching from one above
        /// the highest id seen or issued. Ids {1, 2, 5} give 6, then 7; with no ids at all, 1 is
        /// returned. Each issued id joins the set, so it is never given out twice by this instance.
        /// </summary>
        private UInt32 GetNextDrawingElementId()
        {
            LoadDrawingElementIds();
            UInt32 nextId;

            if (!_drawingElementIds.Any())
            {
                nextId = 1;
            }
            else
            {
                nextId = _lastDrawingElementId + 1;
                while (_drawingElementIds.Contains(nextId))
                {
                    nextId++;
                }
            }

            _drawingElementIds.Add(nextId);
            _lastDrawingElementId = nextId;
            return _lastDrawingElementId;
        }

        /// <summary>
        /// Fills the id set once, on first use, from every drawing id element in the main document
        /// (general, picture, chart drawing and DocProperties kinds). It raises
        /// _lastDrawingElementId to the highest id found. Headers, footers and other parts are not
        /// scanned.
        /// </summary>
        private void LoadDrawingElementIds()
        {
            if (_drawingElementIds != null)
                return;

            _drawingElementIds = new HashSet<UInt32>();

            var drawingElements = m_doc.MainDocumentPart.Document.Descendants<OpenXmlCompositeElement>();
            UInt32 id = 0;

            foreach (var element in drawingElements)
            {
                if (element is DocumentFormat.OpenXml.Drawing.NonVisualDrawingProperties)
                {
                    var non = (DocumentFormat.OpenXml.Drawing.NonVisualDrawingProperties)element;
                    id = (UInt32)non.Id;
                    _drawingElementIds.Add(id);
                }
                else if (element is DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties)
                {
                    var pict = (DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties)element;
                    id = (UInt32)pict.Id;
                    _drawingElementIds.Add(id);
                }
                else if (element is DocumentFormat.OpenXml.Drawing.ChartDrawing.NonVisualDrawingProperties)
                {
                    var ext = (DocumentFormat.OpenXml.Drawing.ChartDrawing.NonVisualDrawingProperties)element;
                    id = (UInt32)ext.Id;
                    _drawingElementIds.Add(id);
                }
                else if (element is DocProperties)
                {
                    var doc = (DocProperties)element;
                    id = (UInt32)doc.Id;
                    _drawingElementIds.Add(id);
                }

                if (id > _lastDrawingElementId)
                {
                    _lastDrawingElementId = id;
                }
            }
        }
    }
}
