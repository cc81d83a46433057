/*
 * Stores an integer font size with a flag telling whether it was set; Duplicate copies both,
 * IncreasePercent scales only the size, and CompareTo orders two instances by size alone.
 */
using System;

namespace MeldeRa
{
    public class DocxFontSize
    {
        public DocxFontSize Duplicate()
        {
            DocxFontSize fsize = new DocxFontSize();
            fsize._isSet = _isSet;
            fsize._size = _size;

            return fsize;
        }

        public bool IsSet
        {
            get { return _isSet; }
            set { _isSet = value; }
        }
        public int Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public void IncreasePercent(int percent)
        {
            // Multiplying first keeps precision: 12 raised 50 percent gives 12*150/100 = 18, while
            // remainders are truncated.
            _size = _size * (100 + percent) / 100;
        }

        public static int CompareTo(DocxFontSize left, DocxFontSize right)
        {
            return left.Equals(right) || left.Size == right.Size ? 0 :
                   left.Size >= right.Size ? 1 : -1;
        }

        private bool _isSet = false;
        private int _size = 0;
    }

}
