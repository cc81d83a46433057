/*
 * Holds integer fields named as depths for forced character styles, plus a zoom amount and a web
 * link string, in a value type with public fields; Clear resets all thirteen.
 */
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
    public struct SDotCmdCharProps
    {
        /// <summary>
        /// Needed before first use if m_webLink must be non-null, since a default struct value
        /// leaves that string null.
        /// </summary>
        public void Clear()
        {
            m_forcedCapsDepth = 0;
            m_forcedBoldDepth = 0;
            m_forcedHiddenDepth = 0;
            m_forcedItalicsDepth = 0;
            m_forcedSmallCapsDepth = 0;
            m_forcedUnderlineDepth = 0;
            m_forcedStrikeDepth = 0;
            m_forcedLeadingCapsDepth = 0;
            m_forcedTitleCapsDepth = 0;
            m_forcedZoomDepth = 0;
            m_forcedZoom = 0;
            m_forcedWebLinkDepth = 0;
            m_webLink = "";
        }

        public int m_forcedCapsDepth;
        public int m_forcedBoldDepth;
        public int m_forcedHiddenDepth;
        public int m_forcedItalicsDepth;
        public int m_forcedSmallCapsDepth;
        public int m_forcedUnderlineDepth;
        public int m_forcedStrikeDepth;
        public int m_forcedLeadingCapsDepth;
        public int m_forcedTitleCapsDepth;
        public int m_forcedZoomDepth;
        public int m_forcedZoom;
        public int m_forcedWebLinkDepth;
        public string m_webLink;
    }
}
