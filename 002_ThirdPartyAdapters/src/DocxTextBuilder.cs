/*
 * Builds Open XML WordprocessingML paragraphs from a stream of formatting and text calls, keeping
 * separate trees for the body, footnote text, endnote text and end-of-row text. Callers bracket
 * formatting with BeginRun/EndRun, which push and pop a stack of run properties. The Begin*
 * formatting calls change the top entry, and Insert appends text to the current Text element,
 * starting a new Run whenever the top properties differ from those the last run was built with.
 * _curData selects which tree receives output: BeginFootnote/EndFootnote and
 * BeginEndOfRowText/EndEndOfRowText point it at another tree and then back at the body. Finished
 * notes are collected as NoteContent entries and read back through GetFootnoteList and
 * GetEndnoteList.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;

namespace MeldeRa
{
    public class DocxTextBuilder
    {
        /// <summary>
        /// All four part data objects must exist before Clear runs, because Clear calls Clear on
        /// each and then points _curData at the body tree.
        /// </summary>
        public DocxTextBuilder(INotesBroker notesBroker)
        {
            _notesBroker = notesBroker;

            _docData = new PartBuilderData();
            _footnotesData = new PartBuilderData();
            _endnotesData = new PartBuilderData();
            _endOfRowData = new PartBuilderData();

            _footnoteList = null;
            _endnoteList = null;

            Clear();
        }

        /// <summary>
        /// Resets every tree to one empty paragraph with an empty property stack and makes the body
        /// the target again. The collected footnote and endnote lists are left as they are.
        /// </summary>
        public void Clear()
        {
            _docData.Clear();
            _footnotesData.Clear();
            _endnotesData.Clear();
            _endOfRowData.Clear();

            _curData = _docData;
        }

        public bool Insert(string text)
        {
            // Check if the props have changed since the last insertion and create a new run if they have
            TextBuilderRunProps props = GetTopProps();
            // The comparison uses the overloaded value equality, so a nested BeginRun whose copied
            // properties are unchanged keeps writing into the same Run. For example, BeginRun,
            // Insert("a"), BeginRun, Insert("b") yields one Text "ab", while a BeginBold before
            // the second Insert starts a new Run. With no run open, props is null and every Insert
            // creates its own unformatted Run.
            if (props == null || _curData._curProps == null || props != _curData._curProps)
            {
                InsertNewDocxRun();
            }

            if (_curData._curTxt == null)
            {
                return false;
            }

            // The existing text is concatenated with the new text and written back, so repeated
            // inserts accumulate in one Text element until the properties change.
            DocxUtil.SetNodeText(_curData._curTxt, _curData._curTxt.Text + text);

            return true;
        }

        /// <summary>
        /// Only pushes properties; the Run element is created lazily by the next Insert. Copying
        /// the outer entry makes nested runs inherit bold, colors and note references unless the
        /// caller changes them.
        /// </summary>
        public bool BeginRun()
        {
            TextBuilderRunProps props;

            if (_curData._runPropStack.Any())
            {
                // If not top-level then copy from above
                props = new TextBuilderRunProps(_curData._runPropStack.Peek());
            }
            else
            {
                // top-level then create new
                props = new TextBuilderRunProps();
            }

            _curData._runPropStack.Push(props);
            return true;
        }

        /// <summary>
        /// Returns false on an unbalanced call. After popping, the outer properties are on top
        /// again, so the next Insert starts a new Run if they differ from the popped ones.
        /// </summary>
        public bool EndRun()
        {
            if (!_curData._runPropStack.Any())
            {
                return false;
            }

            _curData._runPropStack.Pop();
            return true;
        }

        public bool InRun
        {
            get { return _curData._runPropStack.Any(); }
        }

        /// <summary>
        /// The end-of-row tree is cleared on every call, so only the text from the latest begin/end
        /// pair is kept. The body's property stack is untouched and formatting there resumes after
        /// EndEndOfRowText.
        /// </summary>
        public bool BeginEndOfRowText()
        {
            // Point the builder to the end of row text tree
            _curData = _endOfRowData;
            _curData.Clear();

            // create a default run prop
            BeginRun();

            return true;
        }

        public bool EndEndOfRowText()
        {
            // End the run that was started in BeginEndOfRowText
            EndRun();

            // Point the builder back to the document tree
            _curData = _docData;

            return true;
        }

        /// <summary>
        /// Each formatting call mutates the top entry in place and fails with false when the
        /// current tree has no open run. The change lasts until the EndRun that pops that entry.
        /// </summary>
        public bool BeginBold()
        {
            TextBuilderRunProps props = GetTopProps();
            if (props == null)
            {
                return false;
            }

            props.Bold = true;
            return true;
        }

        public bool BeginItalic()
        {
            TextBuilderRunProps props = GetTopProps();
            if (props == null)
            {
                return false;
            }

            props.Italic = true;
            return true;
        }

        public bool BeginHidden()
        {
            TextBuilderRunProps props = GetTopProps();
            if (props == null)
            {
                return false;
            }

            props.Hidden = true;
            return true;
        }

        public bool BeginSuper()
        {
            TextBuilderRunProps props = GetTopProps();
            if (props == null)
            {
                return false;
            }

            props.Super = true;
            return true;
        }

        /// <summary>
        /// The bytes are stored as given and written out as a six-digit hex color by
        /// CreateDocxRunProps.
        /// </summary>
        public bool BeginFgndColor(byte red, byte green, byte blue)
        {
            TextBuilderRunProps props = GetTopProps();
            if (props == null)
            {
                return false;
            }

            props.SetFgndColor(red, green, blue);

            return true;
        }

        /// <summary>
        /// Background color becomes a shading fill rather than a highlight.
        /// </summary>
        public bool BeginBgndColor(byte red, byte green, byte blue)
        {
            TextBuilderRunProps props = GetTopProps();
            if (props == null)
            {
                return false;
            }

            props.SetBgndColor(red, green, blue);

            return true;
        }

        /// <summary>
        /// Creates the note through the broker and pushes a run marked as its reference. The next
        /// Insert emits a Run holding the reference element followed by the inserted text as its
        /// mark; for id 3 and Insert("*"), the Run carries reference id 3 and Text "*". The caller
        /// then calls EndFootnoteRef and fills the note with BeginFootnote using the returned id.
        /// </summary>
        public bool BeginFootnoteRef(bool bIsEndnote, out int id)
        {
            id = 0;

            // We don't allow new notes inside a note
            if ((_curData == _footnotesData) || (_curData == _endnotesData))
            {
                return false;
            }

            FootnoteEndnoteType note;

            if (bIsEndnote)
            {
                _notesBroker.CreateNewEndnote(out note);
            }
            else
            {
                _notesBroker.CreateNewFootnote(out note);
            }

            // A broker that yields no note makes the call fail before any run is pushed, so no
            // EndFootnoteRef is needed.
            if (note == null)
            {
                return false;
            }

            // The note's id value is narrowed to int; the same id is later passed to BeginFootnote
            // and stored with the note content.
            id = (int)note.Id.Value;

            // Begin a run here, it will be filled in with the footnote reference properties
            BeginRun();

            TextBuilderRunProps props = GetTopProps();
            if (bIsEndnote)
            {
                props.SetEndnoteRef(id);
            }
            else
            {
                props.SetFootnoteRef(id);
            }

            return true;
        }

        /// <summary>
        /// Pops the reference run pushed by BeginFootnoteRef. Inside a note tree it returns false
        /// without popping, matching the refusal in BeginFootnoteRef.
        /// </summary>
        public bool EndFootnoteRef()
        {
            // We don't allow new notes inside a note
            if ((_curData == _footnotesData) || (_curData == _endnotesData))
            {
                return false;
            }

            return EndRun();
        }

        /// <summary>
        /// Switches output to the footnote or endnote tree, wipes that tree and records the id that
        /// EndFootnote pairs with the collected paragraphs.
        /// </summary>
        public bool BeginFootnote(bool bIsEndNote, int id)
        {
            if (bIsEndNote)
            {
                _curData = _endnotesData;
            }
            else
            {
                _curData = _footnotesData;
            }

            _curData.Clear();
            _curData._id = id;

            // Begin a run here, it will be filled in with the footnote reference properties
            BeginRun();

            return true;
        }

        /// <summary>
        /// Must follow a BeginFootnote; whether the note is an endnote is decided by which tree
        /// _curData points at before it is reset to the body.
        /// </summary>
        public bool EndFootnote()
        {
            // Remove the run that was started in BeginFootnote
            EndRun();

            // Save off the current notes data.
            bool bIsEndnote = _curData == _endnotesData;

            // Reset the builder back to the document tree
            _curData = _docData;

            if (bIsEndnote)
            {
                // The note lists are created on the first finished note of each kind, so the
                // getters return null until then.
                if (_endnoteList == null)
                {
                    _endnoteList = new List<NoteContent>();
                }

                _endnoteList.Add(new NoteContent(_endnotesData._id, _endnotesData._paraList));

                // The tree gets a fresh list before Clear, because Clear empties its list in place
                // and would otherwise erase the paragraphs just handed to NoteContent.
                _endnotesData._paraList = new List<Paragraph>();
                _endnotesData.Clear();
            }
            else
            {
                if (_footnoteList == null)
                {
                    _footnoteList = new List<NoteContent>();
                }

                _footnoteList.Add(new NoteContent(_footnotesData._id, _footnotesData._paraList));

                _footnotesData._paraList = new List<Paragraph>();
                _footnotesData.Clear();
            }

            return true;
        }

        public bool InsertAutoFootnoteChar()
        {
            return false;
        }

        /// <summary>
        /// Returns the live body list, which a later Clear empties in place.
        /// </summary>
        public IEnumerable<Paragraph> GetParagraphs()
        {
            return _docData._paraList;
        }

        public IEnumerable<Paragraph> EndOfRowText()
        {
            return _endOfRowData._paraList;
        }

        /// <summary>
        /// True when there is more than one paragraph or the single paragraph has text. A
        /// BeginEndOfRowText with nothing inserted, or with only an empty string inserted, leaves
        /// one paragraph whose InnerText is empty, so the result is false.
        /// </summary>
        public bool HasEndOfRowText
        {
            get
            {
                if (_endOfRowData == null)
                {
                    return false;
                }

                if (_endOfRowData._paraList.Count > 1)
                {
                    return true;
                }

                return (_endOfRowData._paraList[0].InnerText.Length > 0);
            }
        }

        /// <summary>
        /// Returns null if no footnote has been ended since construction.
        /// </summary>
        public IEnumerable<NoteContent> GetFootnoteList()
        {
            return _footnoteList;
        }

        public IEnumerable<NoteContent> GetEndnoteList()
        {
            return _endnoteList;
        }

        /// <summary>
        /// Returns null when the current tree has no open run; callers treat that as failure or as
        /// an unformatted run.
        /// </summary>
        private TextBuilderRunProps GetTopProps()
        {
            if (!_curData._runPropStack.Any())
            {
                return null;
            }

            return _curData._runPropStack.Peek();
        }

        /// <summary>
        /// Maps each set property to its WordprocessingML element; null properties give an empty
        /// RunProperties.
        /// </summary>
        private RunProperties CreateDocxRunProps(TextBuilderRunProps props)
        {
            RunProperties rpropOut = new RunProperties();

            if (props == null)
            {
                return rpropOut;
            }

            if (props.Bold)
            {
                rpropOut.Bold = new Bold() { Val = true };
            }

            if (props.Italic)
            {
                rpropOut.Italic = new Italic() { Val = true };
            }

            if (props.Hidden)
            {
                rpropOut.Vanish = new Vanish() { Val = true };
            }

            if (props.Super)
            {
                rpropOut.VerticalTextAlignment = new VerticalTextAlignment();
                rpropOut.VerticalTextAlignment.Val = VerticalPositionValues.Superscript;
            }

            if (props.HasFgndColor)
            {
                DocumentFormat.OpenXml.Wordprocessing.Color color = new DocumentFormat.OpenXml.Wordprocessing.Color();
                byte r;
                byte g;
                byte b;
                props.GetFgndColor(out r, out g, out b);
                // Each channel becomes two uppercase hex digits using invariant formatting; red
                // 255, green 0, blue 128 gives "FF0080".
                color.Val = String.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0:X2}{1:X2}{2:X2}", r, g, b);
                rpropOut.Color = color;
            }

            if (props.HasBgndColor)
            {
                Shading shading = new Shading();
                // Set shading element attribs, see: http://officeopenxml.com/WPtextShading.php
                shading.Val = ShadingPatternValues.Clear;
                // A clear pattern with an automatic pattern color means only the fill shows as the
                // background.
                shading.Color = "auto";
                byte r;
                byte g;
                byte b;
                props.GetBgndColor(out r, out g, out b);
                shading.Fill = String.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0:X2}{1:X2}{2:X2}", r, g, b);
                rpropOut.Shading = shading;
            }

            return rpropOut;
        }

        /// <summary>
        /// Appends the Run to the last paragraph of the current tree; that list is never empty
        /// because every Clear adds one paragraph.
        /// </summary>
        private void InsertNewDocxRun()
        {
            Paragraph para = _curData._paraList.Last();

            var runD = new Run();
            para.AppendChild(runD);

            TextBuilderRunProps props = GetTopProps();
            var rprop = CreateDocxRunProps(props);
            // A copy is stored because the formatting calls mutate the top entry in place; keeping
            // the same reference would make Insert see no change and skip the new Run.
            _curData._curProps = props == null ? null : new TextBuilderRunProps(props);

            runD.AppendChild(rprop);

            // Add a footnote/endnote reference?
            FootnoteEndnoteReferenceType footRef = null;
            if (props != null && props.HasFootnoteRef)
            {
                footRef = new FootnoteReference();
            }
            else if (props != null && props.HasEndnoteRef)
            {
                footRef = new EndnoteReference();
            }

            if (footRef != null)
            {
                footRef.Id = props.FootnoteEndnoteId;

                // Create an attribute to specify the custom footnote mark, see:
                // http://officeopenxml.com/WPsdtFootnoteEndnote.php
                OpenXmlAttribute attrib = new OpenXmlAttribute("customMarkFollows", "http://schemas.openxmlformats.org/wordprocessingml/2006/main", "1");
                // The reference is marked as followed by a custom mark, so the Text appended below
                // holds the visible mark instead of an automatic number.
                footRef.SetAttribute(attrib);
                runD.AppendChild(footRef);
            }

            // This new Text becomes the element every following Insert appends to until the
            // properties change again.
            _curData._curTxt = new Text();
            runD.AppendChild(_curData._curTxt);
        }

        /// <summary>
        /// Per-tree state: paragraphs, the property stack, the current Text target and a note id.
        /// </summary>
        private class PartBuilderData
        {
            /// <summary>
            /// Null until the first Insert in this tree creates a Run.
            /// </summary>
            public Text _curTxt;
            /// <summary>
            /// Snapshot of the properties the current Run was built with, compared by Insert.
            /// </summary>
            public TextBuilderRunProps _curProps;
            public Stack<TextBuilderRunProps> _runPropStack;

            // One paragraph is added by default, new paragraphs can be inserted after this point
            public List<Paragraph> _paraList;

            /// <summary>
            /// Note id for the footnote and endnote trees; zero elsewhere.
            /// </summary>
            public int _id;

            public PartBuilderData()
            {
                _paraList = new List<Paragraph>();
                _runPropStack = new Stack<TextBuilderRunProps>();
                Clear();
            }

            /// <summary>
            /// Empties the list in place and adds one fresh paragraph, so anyone holding the
            /// previous list sees it reset.
            /// </summary>
            public void Clear()
            {
                _paraList.Clear();
                Paragraph para = new Paragraph();
                _paraList.Add(para);

                _curTxt = null;
                _curProps = null;
                _runPropStack.Clear();

                _id = 0;
            }
        }

        /// <summary>
        /// Pairs a note id with the paragraphs collected for that note between BeginFootnote and
        /// EndFootnote.
        /// </summary>
        public class NoteContent
        {
            private List<Paragraph> _paraList;
            private int _id;

            public NoteContent(int id, List<Paragraph> paraList)
            {
                _id = id;
                _paraList = paraList;
            }

            public int Id
            {
                get { return _id; }
                set { _id = value; }
            }

            public List<Paragraph> ParaList
            {
                get { return _paraList; }
                set { _paraList = value; }
            }
        }

        // TRICKY: It's important that PartBuilderData is a member variable, since we want the
        // parts be decomposed in a certain order.
        private PartBuilderData _docData;
        private PartBuilderData _footnotesData;
        private PartBuilderData _endnotesData;
        private PartBuilderData _endOfRowData;

        /// <summary>
        /// Always points at one of the four part data objects and decides which tree each builder
        /// call writes to.
        /// </summary>
        private PartBuilderData _curData;

        // List of footnotes/endnotes that are being assembled in this builder
        private List<NoteContent> _footnoteList;
        private List<NoteContent> _endnoteList;

        /// <summary>
        /// Supplies new footnote and endnote objects and their ids in BeginFootnoteRef.
        /// </summary>
        private INotesBroker _notesBroker;
    }

    /// <summary>
    /// Holds the formatting of one nesting level and compares by value, which lets Insert decide
    /// whether a new Run is needed.
    /// </summary>
    internal class TextBuilderRunProps
    {
        public TextBuilderRunProps()
        {
            Clear();
        }

        /// <summary>
        /// Copies every field, so a fresh copy always compares equal to its source.
        /// </summary>
        public TextBuilderRunProps(TextBuilderRunProps prop)
        {
            _flags = prop._flags;
            _fgndRed = prop._fgndRed;
            _fgndGreen = prop._fgndGreen;
            _fgndBlue = prop._fgndBlue;
            _hasFgndColor = prop._hasFgndColor;
            _bgndRed = prop._bgndRed;
            _bgndGreen = prop._bgndGreen;
            _bgndBlue = prop._bgndBlue;
            _hasBgndColor = prop._hasBgndColor;
            _footnoteEndnoteId = prop._footnoteEndnoteId;
        }

        /// <summary>
        /// Sets the note id to -1, the value meaning no note reference.
        /// </summary>
        public void Clear()
        {
            _flags = 0;
            _fgndRed = 0;
            _fgndGreen = 0;
            _fgndBlue = 0;
            _hasFgndColor = false;
            _footnoteEndnoteId = -1;
        }

        /// <summary>
        /// Both operators go through AreEqual, so null on either side is handled before Equals is
        /// called.
        /// </summary>
        public static bool operator ==(TextBuilderRunProps left, TextBuilderRunProps right)
        {
            return TextBuilderRunProps.AreEqual(left, right);
        }

        public static bool operator !=(TextBuilderRunProps left, TextBuilderRunProps right)
        {
            return !(TextBuilderRunProps.AreEqual(left, right));
        }

        public static bool AreEqual(TextBuilderRunProps left, TextBuilderRunProps right)
        {
            // Casting to object makes the null checks use reference comparison instead of
            // recursing into the overloaded operator.
            object leftProp = left;
            object rightProp = right;
            if ((leftProp == null) && (rightProp == null))
            {
                return true;
            }

            if ((leftProp == null) || (rightProp == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Compares all ten fields, including both colors and the note id.
        /// </summary>
        public override bool Equals(object o)
        {
            if (!(o is TextBuilderRunProps))
            {
                return false;
            }

            TextBuilderRunProps me = this;
            TextBuilderRunProps other = (TextBuilderRunProps)o;

            return (me._flags == other._flags &&
                    me._fgndRed == other._fgndRed &&
                    me._fgndGreen == other._fgndGreen &&
                    me._fgndBlue == other._fgndBlue &&
                    me._hasFgndColor == other._hasFgndColor &&
                    me._bgndRed == other._bgndRed &&
                    me._bgndGreen == other._bgndGreen &&
                    me._bgndBlue == other._bgndBlue &&
                    me._hasBgndColor == other._hasBgndColor &&
                    me._footnoteEndnoteId == other._footnoteEndnoteId);
        }

        /// <summary>
        /// The hash covers a subset of the fields Equals compares, so equal objects still produce
        /// equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            string s = this._flags.ToString() + "_" +
                       this._fgndRed.ToString() + "_" +
                       this._fgndGreen.ToString() + "_" +
                       this._fgndBlue.ToString() + "_" +
                       this._hasFgndColor.ToString() + "_" +
                       this._footnoteEndnoteId.ToString();
            return s.GetHashCode();
        }

        /// <summary>
        /// Sets or clears one bit in _flags; Italic, Hidden and Super below follow the same pattern
        /// with their own bits.
        /// </summary>
        public bool Bold
        {
            get { return ((_flags & CharPropFlags.Bold) != 0); }
            set
            {
                if (value)
                {
                    _flags |= CharPropFlags.Bold;
                }
                else
                {
                    _flags &= ~(CharPropFlags.Bold);
                }
            }
        }

        public bool Italic
        {
            get { return ((_flags & CharPropFlags.Italic) != 0); }
            set
            {
                if (value)
                {
                    _flags |= CharPropFlags.Italic;
                }
                else
                {
                    _flags &= ~(CharPropFlags.Italic);
                }
            }
        }

        public bool Hidden
        {
            get { return ((_flags & CharPropFlags.Hidden) != 0); }
            set
            {
                if (value)
                {
                    _flags |= CharPropFlags.Hidden;
                }
                else
                {
                    _flags &= ~(CharPropFlags.Hidden);
                }
            }
        }

        public bool Super
        {
            get { return ((_flags & CharPropFlags.Super) != 0); }
            set
            {
                if (value)
                {
                    _flags |= CharPropFlags.Super;
                }
                else
                {
                    _flags &= ~(CharPropFlags.Super);
                }
            }
        }

        public bool HasFgndColor
        {
            get { return _hasFgndColor; }
        }

        /// <summary>
        /// Setting a color also sets its presence flag; this type has no call that clears it again.
        /// </summary>
        public void SetFgndColor(byte red, byte green, byte blue)
        {
            _fgndRed = red;
            _fgndGreen = green;
            _fgndBlue = blue;
            _hasFgndColor = true;
        }

        public void GetFgndColor(out byte red, out byte green, out byte blue)
        {
            red = _fgndRed;
            green = _fgndGreen;
            blue = _fgndBlue;
        }

        public bool HasBgndColor
        {
            get { return _hasBgndColor; }
        }

        public void SetBgndColor(byte red, byte green, byte blue)
        {
            _bgndRed = red;
            _bgndGreen = green;
            _bgndBlue = blue;
            _hasBgndColor = true;
        }

        public void GetBgndColor(out byte red, out byte green, out byte blue)
        {
            red = _bgndRed;
            green = _bgndGreen;
            blue = _bgndBlue;
        }

        // Note that a footnote/endnote ref is not strictly a property, but we use the
        // TextBuilderRunProps, since they are added as a separate run inside the main
        // text body.
        public bool HasFootnoteRef
        {
            // Footnote and endnote references are flag bits and share one id field.
            get { return ((_flags & CharPropFlags.FootnoteRef) != 0); }
        }

        public bool HasEndnoteRef
        {
            get { return ((_flags & CharPropFlags.EndnoteRef) != 0); }
        }

        /// <summary>
        /// Only ORs in the flag; nothing here clears an endnote flag that is already set.
        /// </summary>
        public void SetFootnoteRef(int id)
        {
            _flags |= CharPropFlags.FootnoteRef;
            _footnoteEndnoteId = id;
        }

        public void SetEndnoteRef(int id)
        {
            _flags |= CharPropFlags.EndnoteRef;
            _footnoteEndnoteId = id;
        }

        public int FootnoteEndnoteId
        {
            get { return _footnoteEndnoteId; }
        }

        /// <summary>
        /// Each member is a distinct power of two so properties combine with bitwise OR in _flags.
        /// </summary>
        [FlagsAttribute]
        private enum CharPropFlags : int
        {
            Bold = 0x01,
            Italic = 0x02,
            Super = 0x04,
            FootnoteRef = 0x08,
            EndnoteRef = 0x10,
            Hidden = 0x20
        }

        /// <summary>
        /// Stores the bold, italic, superscript, hidden and note reference bits; the comparison in
        /// Equals covers all of them at once.
        /// </summary>
        private CharPropFlags _flags;

        // Foreground color
        private byte _fgndRed;
        private byte _fgndGreen;
        private byte _fgndBlue;
        private bool _hasFgndColor;

        // Background color
        private byte _bgndRed;
        private byte _bgndGreen;
        private byte _bgndBlue;
        private bool _hasBgndColor;

        // Used for footnotes/endnotes
        // A value of -1 means the ID has not been set.
        private int _footnoteEndnoteId;
    }
}
