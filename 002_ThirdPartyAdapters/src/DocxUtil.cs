using System;
using System.Collections.Generic;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Win32;
using System.IO;
using System.Xml.Linq;

namespace MeldeRa
{
    public class DocxUtil
    {
        private static bool _isDocxValidationEnabled;

        static DocxUtil()
        {
            object value = Registry.GetValue("HKEY_CURRENT_USER\\Software\\EvmeDex\\EvmeDex\\Internal", "Is DOCX Validation Enabled", false);
            if (value is bool)
            {
                _isDocxValidationEnabled = (bool)value;
            }
            else if (value is string)
            {
                string str = (string)value;

                if (string.Compare(str, "true", StringComparison.InvariantCultureIgnoreCase) == 0)
                    _isDocxValidationEnabled = true;
                else
                    _isDocxValidationEnabled = false;
            }
            else
            {
                _isDocxValidationEnabled = false;
            }
        }

        //	The XML spec defines 4 characters as white space which will be eaten if
        //	they occur as the beginning or end of a text element.

        public static bool IsXml_S(char ch)
        {
            return (ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n');
        }

        public static void SetNodeText(Text node, string s)
        {
            node.Text = s;

            //  If a string begins or ends with XML whitespace characters (in the doc, not in Unicode),
            //  then we need to set the node to preserve its spaces.

            if (s.Length > 0)
            {
                if (IsXml_S(s[0]) || IsXml_S(s[s.Length - 1]))
                {
                    node.SetAttribute(new OpenXmlAttribute("xml", "space", "http://www.w3.org/XML/1998/namespace", "preserve"));
                }
            }
        }

        public static bool IsDocxValidationEnabled()
        {
            return _isDocxValidationEnabled;
        }

        //-----------------------------------------------------------------------------
        //  EvmeDex manipulates OpenXml at the leaf node level of the OpenXml tree, so
        //  the position manager needs to find the next leaf node in the tree at which to
        //  start processing for hot directives, bookmark fills, etc.  When dealing with
        //  an element, the leaf node that is found will be the next leaf node that
        //  is NOT a decendant of the element node.

        public static bool FindNextLeaf(ref OpenXmlElement leaf)
        {
            OpenXmlElement next = leaf.NextSibling();
            if (next == null)
            {
                for (OpenXmlElement parent = leaf.Parent; parent != null; parent = parent.Parent)
                {
                    next = parent.NextSibling();
                    if (next != null)
                        break;
                }
            }

            //  Now that we've found the next element, let's drill down to its leaf node.

            if (next != null)
            {
                for (OpenXmlElement firstChild = next.FirstChild; firstChild != null; firstChild = firstChild.FirstChild)
                {
                    next = firstChild;
                }
            }

            leaf = next;
            return leaf != null;
        }


        public static bool FindLastInsPos(DocxFormProcMkr mkr, OpenXmlElement root)
        {
            //  We are looking for the last leaf node within the document that can
            //  accept inserted values.  At the moment, the only possible candidates
            //  for this are Paragraph, Run, and Text elements.  Once we've found the
            //  leaf node that meets the profile, we create a position marker pointing
            //  to just afterthe last character in the Text node, if there is one.

            int textOffset = 0;
            OpenXmlElement node = FindLastInsNode(root, ref textOffset);
            if (node == null)
                return false;

            int txtOffset = 0;
            if (node is Text)
            {
                Text txtNode = (Text)node;
                txtOffset = txtNode.Text.Length;
            }

            mkr.Reset();
            TextMkrLevel txtLevel = mkr.TopLevel as TextMkrLevel;
            txtLevel.Node = node;
            txtLevel.SetTxtOffset(textOffset - txtOffset, txtOffset, false);

            return true;
        }


        public static OpenXmlElement FindLastInsNode(OpenXmlElement root, ref int offset)
        {

            OpenXmlElement node = null;

            //  Loop through the node's child looking for possible ins nodes.
            //  If no descendant ins node is found, and the node itself is an
            //  ins node, set it to be the result node.

            for (OpenXmlElement childNode = root.FirstChild; childNode != null; childNode = childNode.NextSibling())
            {
                OpenXmlElement desc = FindLastInsNode(childNode, ref offset);
                if (desc != null) node = desc;
            }

            if (node == null && IsInsNode(root))
            {
                node = root;
                if (root is Text)
                {
                    Text txtNode = (Text)root;
                    offset += txtNode.Text.Length;
                }
            }

            return node;
        }


        public static bool IsInsNode(OpenXmlElement node)
        {
            return ((node is Paragraph) || (node is Run) || (node is Text));
        }



        /// <summary>
        /// A position was found in a document that would be to be used to 
        /// insert content, but nothing is at the position.  An element like
        /// a Run is needed so that its properties may be managed.  Create 
        /// the necessary nodes.
        /// </summary>

        public static void CreateInsertPos(DocxFormProcMkr pos)
        {
            OpenXmlElement node = pos.TopLevel.Node;

            Run newRun = null;
            OpenXmlElement previousRunTextNode = null;

            if (node is Run)
            {
                newRun = (Run)node;
            }
            else if (CanNodeHaveRunChildren(node.Parent))
            {
                OpenXmlElement firstRunCandidate = node;
                while (firstRunCandidate != null && !(firstRunCandidate is Run))
                {
                    firstRunCandidate = firstRunCandidate.PreviousSibling();
                }

                if (firstRunCandidate != null)
                {
                    Run candidateRun = (Run)firstRunCandidate;
                    newRun = (Run)candidateRun.CloneNode(false);
                    if (candidateRun.RunProperties != null)
                    {
                        newRun.RunProperties = (RunProperties)candidateRun.RunProperties.CloneNode(true);
                    }
                }
                else
                {
                    newRun = new Run();
                }

                if (newRun.RunProperties == null)
                {
                    newRun.RunProperties = new RunProperties();
                }

                if (newRun != null)
                {
                    node.InsertAfterSelf(newRun);
                }
            }
            else if (CanNodeHaveRunChildren(node))
            {
                newRun = new Run();
                node.AppendChild(newRun);
            }
            else if (node.Parent is Run)
            {
                newRun = (Run)node.Parent;
                previousRunTextNode = node;
            }

            Text newText = null;
            TextMkrLevel txtLevel = (TextMkrLevel)pos.TopLevel;
            if (newRun != null && txtLevel != null)
            {
                newText = new Text();
                if (previousRunTextNode != null)
                {
                    newRun.InsertAfter(newText, previousRunTextNode);
                }
                else
                {
                    newRun.AppendChild(newText);
                }

                txtLevel.Node = newText;
                txtLevel.SetTxtOffset(txtLevel.NodeTxtOffset + txtLevel.TxtOffset, 0, true);
            }
        }


        private static bool CanNodeHaveRunChildren(OpenXmlElement node)
        {
            if (node == null) return false;
            return (node is Paragraph ||
                    node is Hyperlink ||
                    node is CustomXmlElement ||
                    node is Deleted ||
                    node is SimpleField ||
                    node is InsertedRun ||
                    node is RubyContent ||
                    node is RubyBase ||
                    node is SdtContentBlock);
        }

        private static bool HasAttribute(System.Xml.Linq.XElement element, string name, string value)
        {
            if (element.HasAttributes)
            {
                foreach (XAttribute attr in element.Attributes())
                {
                    if (attr.Name.LocalName == name && attr.Value == value) return true;
                }
            }

            return false;
        }

        public static bool RemoveEndingEmptyDocxPara(ref string flatXml)
        {
            try
            {
                // load flatxml 
                System.IO.StringReader sr = new System.IO.StringReader(flatXml);
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                settings.XmlResolver = null;
                XDocument xdoc;
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(sr, settings))
                {
                    xdoc = System.Xml.Linq.XDocument.Load(reader);
                }

                // get package element
                XElement package = xdoc.Root;
                if (package.Name.LocalName != "package") return false;

                // get document.xml part
                XElement part = (XElement)package.FirstNode;
                while (part != null && !HasAttribute(part, "name", "/word/document.xml"))
                {
                    part = (XElement)part.NextNode;
                }
                if (part == null) return false;

                // get xmlData element
                XElement xmlData = (XElement)part.FirstNode;
                if (xmlData == null) return false;

                // get document element
                XElement document = (XElement)xmlData.FirstNode;
                if (document == null) return false;

                // get body element
                XElement body = (XElement)document.FirstNode;
                if (body == null) return false;

                // get the last p element in the body
                XElement pElement = (XElement)body.LastNode;
                while (pElement != null && pElement.Name.LocalName != "p")
                {
                    pElement = (XElement)pElement.PreviousNode;
                }
                if (pElement == null) return false;

                // check if p element is empty
                XElement child = (XElement)pElement.FirstNode;
                while (child != null)
                {
                    if (child.Name.LocalName == "r") return false;
                    child = (XElement)child.NextNode;
                }
                if (child != null) return false;

                // remove para
                pElement.Remove();

                // save the flatxml
                System.Text.StringBuilder sb = new StringBuilder();
                System.IO.StringWriter sw = new System.IO.StringWriter(sb);
                xdoc.Save(sw);
                flatXml = sb.ToString();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }


    //=============================================================================

    class RunFormatInfo
    {
        private SDotCmdCharProps m_props;
        private CharProp m_propSetFlags;

        private bool m_isZoomSet;

        //-------------------------------------------------------------------------
        //  Constructors

        internal RunFormatInfo()
        {
            m_props = new SDotCmdCharProps();
            m_props.Clear();
            m_propSetFlags = (CharProp)0;
            m_isZoomSet = false;
        }


        internal void Duplicate(RunFormatInfo info)
        {
            m_props = info.m_props;
        }


        //-------------------------------------------------------------------------
        //  API Methods

        //  Return newly initiated state.
        //  TRUE if this forcing began the state.

        internal bool BeginCharProp(CharProp prop)
        {
            m_propSetFlags |= prop;

            switch (prop)
            {
                case CharProp.CP_CAPS:
                    return m_props.m_forcedCapsDepth++ == 0;
                case CharProp.CP_BOLD:
                    return m_props.m_forcedBoldDepth++ == 0;
                case CharProp.CP_HIDDEN:
                    return m_props.m_forcedHiddenDepth++ == 0;
                case CharProp.CP_ITALICS:
                    return m_props.m_forcedItalicsDepth++ == 0;
                case CharProp.CP_SMALL_CAPS:
                    return m_props.m_forcedSmallCapsDepth++ == 0;
                case CharProp.CP_UNDERLINE:
                    return m_props.m_forcedUnderlineDepth++ == 0;
                case CharProp.CP_STRIKE:
                    return m_props.m_forcedStrikeDepth++ == 0;
                case CharProp.CP_LCAPS:
                    return m_props.m_forcedLeadingCapsDepth++ == 0;
                case CharProp.CP_TCAPS:
                    return m_props.m_forcedTitleCapsDepth++ == 0;
            }

            return false;
        }


        //  Return whether a forced char prop is set or not.

        internal bool IsForcedCharPropOn(CharProp prop)
        {
            if ((m_propSetFlags & prop) == 0)
            {
                return false;
            }

            switch (prop)
            {
                case CharProp.CP_CAPS:
                    return m_props.m_forcedCapsDepth > 0;
                case CharProp.CP_BOLD:
                    return m_props.m_forcedBoldDepth > 0;
                case CharProp.CP_HIDDEN:
                    return m_props.m_forcedHiddenDepth > 0;
                case CharProp.CP_ITALICS:
                    return m_props.m_forcedItalicsDepth > 0;
                case CharProp.CP_SMALL_CAPS:
                    return m_props.m_forcedSmallCapsDepth > 0;
                case CharProp.CP_UNDERLINE:
                    return m_props.m_forcedUnderlineDepth > 0;
                case CharProp.CP_STRIKE:
                    return m_props.m_forcedStrikeDepth > 0;
                case CharProp.CP_LCAPS:
                    return m_props.m_forcedLeadingCapsDepth > 0;
                case CharProp.CP_TCAPS:
                    return m_props.m_forcedTitleCapsDepth > 0;
            }

            return false;
        }


        //  Return whether changes have been effected or not.

        internal bool EndCharProp(CharProp prop)
        {
            m_propSetFlags |= prop;

            switch (prop)
            {
                case CharProp.CP_CAPS:
                    return --m_props.m_forcedCapsDepth == 0;
                case CharProp.CP_BOLD:
                    return --m_props.m_forcedBoldDepth == 0;
                case CharProp.CP_HIDDEN:
                    return --m_props.m_forcedHiddenDepth == 0;
                case CharProp.CP_ITALICS:
                    return --m_props.m_forcedItalicsDepth == 0;
                case CharProp.CP_SMALL_CAPS:
                    return --m_props.m_forcedSmallCapsDepth == 0;
                case CharProp.CP_UNDERLINE:
                    return --m_props.m_forcedUnderlineDepth == 0;
                case CharProp.CP_STRIKE:
                    return --m_props.m_forcedStrikeDepth == 0;
                case CharProp.CP_LCAPS:
                    return --m_props.m_forcedLeadingCapsDepth == 0;
                case CharProp.CP_TCAPS:
                    return --m_props.m_forcedTitleCapsDepth == 0;
            }

            return false;
        }


        internal void ClearCharProp(CharProp prop)
        {
            m_propSetFlags &= ~prop;
        }


        internal bool IsCharPropSet(CharProp prop)
        {
            return (m_propSetFlags & prop) == prop;
        }


        //	API for CP_ZOOM

        internal bool BeginFontZoom(int percent)
        {
            m_isZoomSet = true;
            if (m_props.m_forcedZoomDepth++ == 0)
            {
                m_props.m_forcedZoom = percent;
                return true;
            }
            return false;
        }


        internal bool EndFontZoom()
        {
            if (m_props.m_forcedZoomDepth <= 0)
            {
                return false;
            }

            m_isZoomSet = true;
            return --m_props.m_forcedZoomDepth == 0;
        }


        internal bool IsFontZoomed()
        {
            return (m_props.m_forcedZoomDepth > 0 && m_props.m_forcedZoom != 0);
        }


        // Return the current font zoom. Returns 0 if not zooming.

        internal int GetFontZoom()
        {
            if (m_props.m_forcedZoomDepth <= 0)
            {
                return 0;
            }
            return m_props.m_forcedZoom;
        }


        // Returns whether the last call to manage the char props was in
        // response to a CP_ZOOM manipulation.

        internal bool IsZoomSet()
        {
            return m_isZoomSet;
        }


        internal void ClearZoomSet()
        {
            m_isZoomSet = false;
        }
    }

    //=============================================================================

    class DocxPreProcessor
    {
        public bool ProcessFile(DocxFile file)
        {
            PreProcessDoc(file.Doc);
            return _modified;
        }

        private void PreProcessDoc(WordprocessingDocument doc)
        {
            _modified = false;

            PreProcessPart(doc.MainDocumentPart);
        }

        private void PreProcessPart(OpenXmlPart part)
        {
            if (part is MainDocumentPart
                || part is HeaderPart
                || part is FooterPart
                || part is FootnotesPart
                || part is EndnotesPart)
            {
                OpenXmlElement root = part.RootElement;
                if (root != null)
                {
                    if (PreProcessElement(root))
                    {
                        string innerXml = root.InnerXml;
                        root.RemoveAllChildren();
                        root.InnerXml = innerXml;
                    }
                }
            }
            foreach (IdPartPair partPair in part.Parts)
            {
                PreProcessPart(partPair.OpenXmlPart);
            }
        }

        private bool PreProcessElement(OpenXmlElement node)
        {
            if (node == null) return false;

            bool modified = false;
            OpenXmlElement child = node.FirstChild;

            // Remove smart tags.

            while (child != null)
            {
                if (child is OpenXmlUnknownElement && child.LocalName == "smartTag")
                {
                    child = RemoveNode(child);
                    modified = true;
                    continue;
                }

                if (child != null)
                {
                    if (child is OpenXmlUnknownElement && child.LocalName == "smartTagPr")
                    {
                        OpenXmlElement sibling = child;
                        child = child.NextSibling();
                        sibling.Remove();
                        modified = _modified = true;
                        if (child == null) break;
                    }
                }

                if (PreProcessElement(child)) modified = true;
                child = child.NextSibling();
            }

            return modified;
        }


        private OpenXmlElement RemoveNode(OpenXmlElement node)
        {
            _modified = true;
            OpenXmlElement firstChild = node.FirstChild;
            if (firstChild != null)
            {
                OpenXmlElement prevNode = node;
                do
                {
                    firstChild.Remove();
                    prevNode.InsertAfterSelf(firstChild);
                    prevNode = firstChild;
                    firstChild = node.FirstChild;
                } while (firstChild != null);
            }

            OpenXmlElement next = node.NextSibling();
            node.Remove();
            return next;
        }

        bool _modified;
    }

    //=============================================================================

    /// <summary>
    /// Track the position for stepping through OpenXml documents like the DOCX document that is used
    /// to drive a Join.  Like other position markers, it is constructed of a stack of short location markers.
    /// Unlike the others, these short markers mark nodes, not character offsets.
    /// 
    /// A second element of this particular position marker is the ability to step to a node relative to the 
    /// position.
    /// </summary>
    public abstract class MkrLevel
    {

        public enum LevelType
        {
            NoLevelType = 0,
            MainDoc,
            SectProp,
            HdrFtr,
            Comment,
            Footnote,
            Endnote
        }


        internal enum Boundary
        {
            Start,  // The beginning of data
            End,    // The end of data
        }


        protected OpenXmlPart m_part;
        protected LevelType m_levelType;
        protected OpenXmlElement m_node;
        protected bool m_bAtStart;

        //  This is true if the position is just at the beginning of this node.
        //  Is false if this node was just passed through its nodeStart to either its
        //  nodeEnd or one of its child's nodeStart.

        protected bool m_bAtNodeStart;


        DocxFormProcMkr m_owner;

        internal abstract MkrLevel CreateCopy();

        //  Return true if this node is a bounding node for its level, i.e.
        //  not of those nodes whose boundaries determine those of the 
        //  level.
        internal abstract bool AtBoundingNode(OpenXmlElement node);

        //  Return the first parent node of the argument node that is a
        //  bounding node for this level type.
        internal abstract OpenXmlElement GetBoundingNode();


        //  Constructors

        internal MkrLevel(OpenXmlPart part)
        {
            m_part = part;
            m_levelType = LevelType.NoLevelType;
            m_node = part.RootElement;
            m_bAtStart = true;
            m_bAtNodeStart = true;
        }


        internal MkrLevel(MkrLevel level)
        {
            Duplicate(level);
        }


        public void Duplicate(MkrLevel level)
        {
            m_part = level.m_part;
            m_levelType = level.m_levelType;
            m_node = level.m_node;
            m_bAtStart = level.m_bAtStart;
            m_bAtNodeStart = level.m_bAtNodeStart;
        }


        internal virtual bool Validate()
        {
            if (m_owner == null)
                return false;

            //  The level must have a valid part.
            if (m_part == null)
                return false;

            //  The level must have a valid node.
            if (m_node == null)
                return false;

            //  The node can't be a bounding node if the level still
            //  considers itself at its start.

            bool consistent = (!m_bAtStart || m_bAtStart == AtBoundingNode(m_node));
            if (!consistent)
                return false;

            //  The node must be a member of the part of the level.

            OpenXmlElement current = m_node;
            for (; current != null && !AtBoundingNode(current); current = current.Parent) ;
            if (current == null)
                return false;

            return true;
        }


        //  Return whether the given level type has text parts.
        internal static bool IsTextLevel(LevelType type)
        {
            switch (type)
            {
                case LevelType.MainDoc:
                case LevelType.HdrFtr:
                case LevelType.Comment:
                case LevelType.Footnote:
                case LevelType.Endnote:
                    return true;
                case LevelType.SectProp:
                    return false;
            }
            return false;
        }


        //  Return whether the level has text parts;
        internal bool IsTextLevel()
        {
            return IsTextLevel(m_levelType);
        }


        //  Getters and Setters

        internal OpenXmlPart Part
        {
            get
            {
                return m_part;
            }
            set
            {
                m_part = value;
            }
        }

        internal LevelType Level
        {
            get
            {
                return m_levelType;
            }
            set
            { 
                m_levelType = value; 
            }
        }

        public OpenXmlElement Node
        {
            get
            {
                return m_node;
            }
            set
            {
                m_node = value;

                if (!AtBoundingNode(m_node) && m_owner != null)
                    m_owner.MovePastStart();
            }
        }

        internal bool AtStart
        {
            get
            {
                return m_bAtStart;
            }
        }

        public bool AtEnd
        {
            //  A few things have to happend at once for this level to tell the
            //  DocxFormProcMkr that it is m_bAtEnd.  
            //  if it is not at the end of data, then at its m_node, AtBoundingNode(m_node) 
            //  should return false.
            //  Likewise, if the DocxFormProcMkr officially determined from
            //  NextDirective() that it is at its end, then none of this should
            //  be met, so m_bAtStart should be false.

            get
            {
                return (!m_bAtStart && AtBoundingNode(m_node));
            }
        }



        public bool AtNodeStart
        {
            get
            {
                return m_bAtNodeStart;
            }
            set
            {
                m_bAtNodeStart = value;
            }
        }


        public virtual void SetPosToNodeEnd()
        {
            m_bAtNodeStart = false;
            //  This is just to validate automatically.
            if (m_owner != null)
                m_owner.MovePastStart();
        }


        public DocxFormProcMkr Owner
        {
            get
            {
                return m_owner;
            }
            set
            {
                m_owner = value;
            }
        }


        // Called from the node setter and wherever.  
        //  This is a hook for the top-level marker so that it can record
        //  that it has actually been processed.
        internal void MovePastStart()
        {
            m_bAtStart = false;
            if (m_owner != null)
                m_owner.MovePastStart();
        }



        // Called from DocxFormProcMkr::SetToBoundary to move this marker to a boundary.

        internal virtual void SetToBoundary(Boundary boundary)
        {
            OpenXmlElement current = Node;
            for (; current != null && !AtBoundingNode(current); current = current.Parent) ;
            Node = current;

            m_bAtStart = (boundary == Boundary.Start);
            m_bAtNodeStart = m_bAtStart;

            if (boundary == Boundary.End && m_owner != null)
                m_owner.MovePastStart();
        }


        //  Move the level to its node's start.

        internal void SetPosToStart()
        {
            SetToBoundary(Boundary.Start);
        }


        // Set this position to the end of its node.  This can only be called
        // from a level explicitly from within EvmeDex when it is known that
        // the DocxFormProcMkr is not going to move the level.

        internal void SetPosToEnd()
        {
            SetToBoundary(Boundary.End);
            if (m_owner != null)
                m_owner.MovePastStart();
        }


        //  Override the standard Equals method to make a logical choice when 
        //  comparing MkrLevels.

        public override bool Equals(object obj)
        {
            if (obj == null)
                return this == null;
            if (!(obj is MkrLevel))
                return false;
            MkrLevel cmpMkr = (MkrLevel)obj;
            if (m_levelType != cmpMkr.m_levelType) return false;
            if (m_node == null && cmpMkr.m_node != null) return false;
            if (m_node != null && !m_node.Equals(cmpMkr.m_node)) return false;
            if (m_part == null && cmpMkr.m_part != null) return false;
            if (m_part != null && !m_part.Equals(cmpMkr.m_part)) return false;
            if (m_bAtStart != cmpMkr.m_bAtStart) return false;
            if (m_bAtNodeStart != cmpMkr.m_bAtNodeStart) return false;

            return true;
        }

        //  Like Equals, a change here may break the integrity of the class when
        //  used as a key in a hash map.

        public override int GetHashCode()
        {
            if (this == null) return 0;
            string hashString = this.BuildIdentString();

            return hashString.GetHashCode();
        }

        public string BuildIdentString()
        {
            return (m_bAtNodeStart.ToString() +
                m_part.ToString() +
                m_levelType.ToString() +
                m_node.ToString() +
                m_bAtStart.ToString());
        }


        internal static bool IsBoundingNode(OpenXmlElement node)
        {
            return (node is Document ||
                    node is Header ||
                    node is Footer ||
                    node is Comment ||
                    node is Footnote ||
                    node is Endnote ||
                    node is SectionProperties);
        }

        internal virtual bool IsGhostNode(OpenXmlElement node)
        {
            return false;
        }


        internal bool IsOrphanedNode()
        {
            if (m_node == null) return false;
            OpenXmlElement current = m_node;
            for (; current != null && !this.AtBoundingNode(current); current = current.Parent) ;
            return current == null;
        }


        public static int CompareNodes(MkrLevel left, MkrLevel right)
        {
            if (left.Level != right.Level)
            {
                if (left.Level >= right.Level)
                {
                    return 1;
                }
                return -1;
            }

            if (left.Node == right.Node)
            {
                if (left.AtNodeStart != right.AtNodeStart)
                {
                    if (!left.AtNodeStart)
                    {
                        return 1;
                    }
                    return -1;
                }

                return 0;
            }

            OpenXmlElement commonParent = FindCommonParent(left.Node, right.Node);
            if (commonParent == null)
            {
                return 0;
            }

            return CompareNodes(left, right, commonParent);
        }


        private static int CompareNodes(MkrLevel left, MkrLevel right, OpenXmlElement root)
        {
            if (left.Node == root && left.Node != right.Node)
            {
                if (IsDescendant(root, right.Node))
                {
                    return (!left.AtNodeStart) ? 1 : -1;
                }

                return -1;
            }

            if (right.Node == root)
            {
                if (IsDescendant(root, left.Node))
                {
                    return !right.AtNodeStart ? -1 : 1;
                }

                return 1;
            }

            for (OpenXmlElement childNode = root.FirstChild; childNode != null; childNode = childNode.NextSibling())
            {
                int cmpDepth = CompareNodes(left, right, childNode);
                if (cmpDepth != 0)
                {
                    return cmpDepth;
                }
            }


            return 0;
        }


        private static bool IsDescendant(OpenXmlElement root, OpenXmlElement descendant)
        {
            for (OpenXmlElement childNode = root.FirstChild; childNode != null; childNode = childNode.NextSibling())
            {
                if (childNode == descendant)
                {
                    return true;
                }
                else
                {
                    if (IsDescendant(childNode, descendant))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        private static bool IsRoot(OpenXmlElement root, OpenXmlElement child)
        {
            OpenXmlElement current = child;
            for (; current != null && current != root; current = current.Parent) ;
            return (current != null);
        }


	    private static OpenXmlElement FindCommonParent(OpenXmlElement node1, OpenXmlElement node2)
	    {
		    for (OpenXmlElement curr1 = node1, curr2 = node2; curr1 != null && curr2 != null; curr1 = curr1.Parent, curr2 = curr2.Parent)
		    {
			    if (IsRoot(curr1, node2))
			    {
				    return curr1;
			    }
			    if (IsRoot(curr2, node1))
			    {
				    return curr2;
			    }
		    }

		    return null;
        }

    }
}
