using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRa
{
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

        /// <summary>
        /// CompareNodes orders markers on different level types by these values alone, so
        /// reordering the members changes the sort order.
        /// </summary>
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
        /// <summary>
        /// Stays true until the level has left its bounding node. AtEnd and Validate read it
        /// together with AtBoundingNode.
        /// </summary>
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
            // A new level sits on the part's root element with both start flags set. Its level
            // type stays NoLevelType until Level is assigned.
            m_node = part.RootElement;
            m_bAtStart = true;
            m_bAtNodeStart = true;
        }


        internal MkrLevel(MkrLevel level)
        {
            Duplicate(level);
        }


        /// <summary>
        /// Copies every field except m_owner. A level made by the copy constructor therefore has no
        /// owner: it notifies nobody, and Validate returns false until Owner is set.
        /// </summary>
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
            // Passes when the level has left its start, or when it is at its start and m_node is
            // itself a bounding node.
            if (!consistent)
                return false;

            //  The node must be a member of the part of the level.

            OpenXmlElement current = m_node;
            // Climbs from m_node to its first bounding ancestor, counting m_node itself. Reaching
            // null means the node hangs under no bounding node of this level.
            for (; current != null && !AtBoundingNode(current); current = current.Parent) ;
            if (current == null)
                return false;

            return true;
        }


        //  Return whether the given level type has text parts.
        internal static bool IsTextLevel(LevelType type)
        {
            // NoLevelType and SectProp both report false.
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

                // Moving onto a non-bounding node only tells the owner that the start has been
                // left. This level's own m_bAtStart is not changed here.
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
                // The same bounding node reads as start or as end depending on m_bAtStart.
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


        /// <summary>
        /// Override point. The base clears m_bAtNodeStart and tells the owner.
        /// </summary>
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
            // Snaps to the nearest bounding node, counting the current one, before the flags are
            // set.
            OpenXmlElement current = Node;
            for (; current != null && !AtBoundingNode(current); current = current.Parent) ;
            Node = current;

            // Start sets both flags and End clears both. Only End informs the owner.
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
            // this is never null inside an instance method, so a null argument yields false.
            // m_owner takes no part in the comparison.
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
            // BuildIdentString dereferences m_part and m_node, so hashing a level with either one
            // null throws NullReferenceException.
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
            // Static list of element types that can bound a level. The walks themselves use the
            // per-instance AtBoundingNode.
            return (node is Document ||
                    node is Header ||
                    node is Footer ||
                    node is Comment ||
                    node is Footnote ||
                    node is Endnote ||
                    node is SectionProperties);
        }

        /// <summary>
        /// Subclasses override this. The base treats no node as a ghost.
        /// </summary>
        internal virtual bool IsGhostNode(OpenXmlElement node)
        {
            return false;
        }


        /// <summary>
        /// True only when m_node is set and neither it nor any ancestor passes AtBoundingNode. A
        /// null m_node counts as not orphaned.
        /// </summary>
        internal bool IsOrphanedNode()
        {
            if (m_node == null) return false;
            OpenXmlElement current = m_node;
            for (; current != null && !this.AtBoundingNode(current); current = current.Parent) ;
            return current == null;
        }


        public static int CompareNodes(MkrLevel left, MkrLevel right)
        {
            // Different level types compare by enum value alone, whatever their nodes. A MainDoc
            // marker (1) precedes a HdrFtr marker (3).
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
                // On the same node, the start position precedes the end position.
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
            // Nodes in different trees compare as equal (0).
            if (commonParent == null)
            {
                return 0;
            }

            return CompareNodes(left, right, commonParent);
        }


        /// <summary>
        /// Pre-order walk from the common ancestor: whichever marker's node is reached first
        /// precedes. When one node contains the other, the container precedes while at its start
        /// and follows once at its end.
        /// </summary>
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


        /// <summary>
        /// Full recursive search of root's subtree. root itself does not count as its own
        /// descendant.
        /// </summary>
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


        /// <summary>
        /// True when root is child itself or one of its ancestors.
        /// </summary>
        private static bool IsRoot(OpenXmlElement root, OpenXmlElement child)
        {
            OpenXmlElement current = child;
            for (; current != null && current != root; current = current.Parent) ;
            return (current != null);
        }


	    /// <summary>
	    /// Climbs both chains one step at a time. It returns the first element that is an
	    /// ancestor-or-self of the other node, which is the lowest common ancestor. Returns null
	    /// when the nodes share no tree.
	    /// </summary>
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
