/*
 * Shared enumerations and option structures for document markup handling: character property
 * flags, break kinds, condensing options and a summary of condensable content.
 */
using System;


using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
    /// <summary>
    /// Each value is a distinct power of two, so properties combine with bitwise OR. For example,
    /// CP_BOLD | CP_ITALICS = 0x000A.
    /// </summary>
    [Flags]
    public enum CharProp
    {
        CP_CAPS = 0x0001,
        CP_BOLD = 0x0002,
        CP_HIDDEN = 0x0004,
        CP_ITALICS = 0x0008,
        CP_SMALL_CAPS = 0x0010,
        CP_UNDERLINE = 0x0020,
        CP_STRIKE = 0x0040,
        CP_LCAPS = 0x0080,
        CP_TCAPS = 0x0100
    }

    public enum BreakType
    {
        ParagraphMark = 0,
        LineBreak
    };

    /// <summary>
    /// Each flag selects one item to strip, or the accepting of changes. All flags default to
    /// false.
    /// </summary>
    public struct CondenserOptions
    {
        public bool removeRsids;
        public bool removeTitle;
        public bool removeSubject;
        public bool removeAuthor;
        public bool removeManager;
        public bool removeCompany;
        public bool removeCategory;
        public bool removeKeywords;
        public bool removeHLinkBase;
        public bool removeCreationTime;
        public bool removeRevisionTime;
        public bool removeLastPrintTime;
        public bool removeVersion;
        public bool removeInternalVersion;
        public bool removeTotalEditingTime;
        public bool removePageCount;
        public bool removeLineCount;
        public bool removeParaCount;
        public bool removeWordCount;
        public bool removeCharCount;
        public bool removeNonSpaceCharCount;
        public bool removeId;
        public bool acceptChanges;
        public bool removeChangeTracking;
        public bool removeComments;
        public bool removeUserProps;
        public bool removeHtmlInfo;
        public bool removeUnusedHdrFtr;

        public bool removeProofing;

        // this flag is used to disable the go back bookmark insertion. This
        // bookmark is used by TorroRel viewer at loading time.
        public bool removeGoBackBkmk;

        public bool removeLastRenderedBreaks;
    }

    /// <summary>
    /// Records which kinds of condensable content a document holds.
    /// </summary>
    public struct CondensableContent
    {
        public bool hasRsids;
        public bool hasDocProps;
        public bool hasTrackedChanges;
        public bool hasComments;
        public bool hasGoBackBkmk;
        public bool hasProofErrors;
        public bool hasHtmlCodes;
        public bool hasUnusedHeadersAndFooters;
    }
}
