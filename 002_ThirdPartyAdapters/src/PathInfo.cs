/*
 * Splits a path string into file name, extension and path without extension. Both '/' and '\' are
 * accepted as separators, whichever comes last. A dot counts only when it lies after that
 * separator.
 */
using System;

namespace MeldeRa
{
    //
    // lightweight helper for extracting parts of a path string.
    //
    internal class PathInfo
    {
        string _path;

        public PathInfo(string path)
        {
            _path = path;
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string Extension
        {
            get
            {
                // Returns the text from the last dot on, including the dot. For example,
                // "dir/a.b.txt" gives ".txt", while "a.d/file" gives "".
                int nDotPos = _path.LastIndexOf('.');
                if (nDotPos == -1 || nDotPos < LastDirDelimiterPos())
                    return "";

                return _path.Remove(0, nDotPos);
            }
        }

        public string Name
        {
            get
            {
                int nLastDirDelimPos = _path.LastIndexOf('/');
                int nLastDirDelimPos2 = _path.LastIndexOf('\\');
                if (nLastDirDelimPos < nLastDirDelimPos2)
                    nLastDirDelimPos = nLastDirDelimPos2;

                // With no separator the whole string is the name. Otherwise the name starts just
                // after the last separator.
                int nOfst = nLastDirDelimPos == -1 ? 0 : nLastDirDelimPos + 1;

                return _path.Substring(nOfst);
            }
        }

        public string GetPathWithoutExtension()
        {
            int nDotPos = _path.LastIndexOf('.');
            if (nDotPos == -1 || nDotPos < LastDirDelimiterPos())
                return _path;

            // Cuts the string at the extension's dot. For example, "dir/a.txt" becomes "dir/a".
            return _path.Remove(nDotPos);
        }

        /// <summary>
        /// The greater of the last '/' and last '\' index, or -1 when neither occurs.
        /// </summary>
        int LastDirDelimiterPos()
        {
            int nLastDirDelimPos = _path.LastIndexOf('/');
            int nLastDirDelimPos2 = _path.LastIndexOf('\\');
            if (nLastDirDelimPos < nLastDirDelimPos2)
                nLastDirDelimPos = nLastDirDelimPos2;

            return nLastDirDelimPos;
        }
    }
}
