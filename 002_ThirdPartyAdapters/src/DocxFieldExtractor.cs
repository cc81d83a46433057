using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;

namespace MeldeRa
{
    /// <summary>
    /// This class serves as tool to extract the form fields from an OOXML documents. A document is
    /// segmented by row/table/cell/row as well.
    /// </summary>
    public class DocxFieldExtractor : DocxReader
    {
        /// <summary>
        /// This enumeration stands the prototype of all of the special codes that gives the structure to a document.
        /// </summary>
        public enum CharCode
        {
            /// <summary>
            /// Codes 1 to 6 are appended as single characters that mark table, cell and row bounds
            /// in ExtractedFields. BeginField and EndField enclose field text in both the input and
            /// the output.
            /// </summary>
            StartTable = 1, EndTable,
            StartCell, EndCell,
            StartRow, EndRow,

            BeginField = 0xAB, EndField = 0xBB
        }

        bool m_bInField;
        /// <summary>
        /// Holds only 0 or 1. It is 1 after an unpaired BeginField, while the next character
        /// decides whether a field starts.
        /// </summary>
        int m_nOpenChevCnt;
        StringBuilder m_extractedFields;

        /// <summary>
        /// This is the default constructor of the class where it initializes all of its members.
        /// </summary>
        public DocxFieldExtractor()
        {
            m_extractedFields = new StringBuilder();

            m_bInField = false;
            m_nOpenChevCnt = 0;
        }

        /// <summary>
        /// It reads the next portion of the file and returns the value in the member, ExtractedFields.
        /// </summary>
        /// <returns>true if the value has been extracted. Otherwise false to indicate no more data are read.</returns>
        public override bool Read()
        {
            m_extractedFields.Clear();

            // Cleared for each portion, so an unclosed field or a pending BeginField from the
            // previous read does not carry over.
            m_bInField = false;
            m_nOpenChevCnt = 0;

            return base.Read();
        }

        /// <summary>
        /// It holds the extracted output fields.
        /// </summary>
        public string ExtractedFields
        {
            get { return m_extractedFields.ToString(); }
        }

        // an Eventual marker (InField=0xAB, OutField=0xBB)

        /// <summary>
        /// It scans the content in a paragraph and then extracts the form fields.
        /// </summary>
        /// <param name="ch">defines the input of a paragraph.</param>
        /// <returns>true as default. Otherwise false to indicate if any error, encountered</returns>
        protected override bool OnChar(char ch)
        {
            // Characters outside a field are dropped. Only field text, with its markers, reaches
            // the output.
            if (!m_bInField)
            {
                if (ch == (char)CharCode.BeginField)
                {
                    // A second BeginField cancels the first, so a doubled BeginField starts no
                    // field and appends nothing.
                    m_nOpenChevCnt = m_nOpenChevCnt == 0 ? 1 : 0;
                }
                else if (m_nOpenChevCnt == 1)  // m_bInField= false
                {
                    // BeginField then 'x' opens a field and appends both characters. BeginField
                    // then EndField appends the empty pair and stays outside any field.
                    m_bInField = ch != (char)CharCode.EndField; // in field prefix, unless the field is empty
                    m_nOpenChevCnt = 0;                        // reset open chevron cnt;
                    m_extractedFields.Append((char)CharCode.BeginField);
                    m_extractedFields.Append(ch);    
                }
            }
            else
            {
                m_extractedFields.Append(ch);
                if (ch == (char)CharCode.EndField)
                {
                    m_bInField = false;
                }
            }

            return true;
        }

        /// <summary>
        /// It adds start-of-table.
        /// </summary>
        /// <returns>true as a default.</returns>
        protected override bool OnBeginTable()
        {
            // Structure codes are appended even while inside a field.
            m_extractedFields.Append((char)CharCode.StartTable);
            return true;
        }

        /// <summary>
        /// It adds end-of-table.
        /// </summary>
        /// <returns>true as a default.</returns>
        protected override bool OnEndTable()
        {
            m_extractedFields.Append((char)CharCode.EndTable);
            return true;
        }

        /// <summary>
        /// It adds start-of-cell.
        /// </summary>
        /// <returns>true as a default.</returns>
        protected override bool OnBeginCell()
        {
            m_extractedFields.Append((char)CharCode.StartCell);
            return true;
        }

        /// <summary>
        /// It adds end-of-cell.
        /// </summary>
        /// <returns>true as a default.</returns>
        protected override bool OnEndCell()
        {
            m_extractedFields.Append((char)CharCode.EndCell);
            return true;
        }

        /// <summary>
        /// It adds start-of-row.
        /// </summary>
        /// <returns>true as a default.</returns>
        protected override bool OnBeginRow()
        {
            m_extractedFields.Append((char)CharCode.StartRow);
            return true;
        }

        /// <summary>
        /// It adds end-of-row.
        /// </summary>
        /// <returns>true as a default.</returns>
        protected override bool OnEndRow()
        {
            m_extractedFields.Append((char)CharCode.EndRow);
            return true;
        }
    }
}
