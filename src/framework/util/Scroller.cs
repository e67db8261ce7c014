/*
 * Keeps the paging state for a list of MODEL items: the start offset, page size, total row count
 * and the current page's items. The navigation methods only move startPos by rowCount. The caller
 * must supply AllRowCount and RetList for hasNext and the page contents to mean anything.
 */
using System.Collections.Generic;

namespace JalvaTor.Framework.util
{
    [System.Serializable]
    public class Scroller<MODEL>
    {
        private int startPos = 0;

        /// <summary>
        /// Starts at -1 and is only stored and returned here.
        /// </summary>
        private int selectPos = -1;

        private int rowCount = 0;

        private int allRowCount;

        private bool getAllRowCount = true;

        private IList<MODEL> retList;

        public Scroller()
        { }

        /// <summary>
        /// The parameterless constructor leaves rowCount at 0, and with that value next and prev do
        /// not move the window.
        /// </summary>
        public Scroller(int rowCount)
        {
            this.rowCount = rowCount;
        }

        public int StartPos
        {
            get
            {
                // prev can leave the field negative, so the getter clamps it on read and writes
                // the 0 back.
                if (startPos < 0) startPos = 0;
                return startPos;
            }
            set
            {
                startPos = value;
            }
        }

        public int SelectPos
        {
            get
            {
                return selectPos;
            }
            set
            {
                selectPos = value;
            }
        }

        public int RowCount
        {
            get
            {
                return rowCount;
            }
            set
            {
                rowCount = value;
            }
        }

        public int AllRowCount
        {
            get
            {
                return allRowCount;
            }
            set
            {
                allRowCount = value;
            }
        }

        public bool GetAllRowCount
        {
            get
            {
                return getAllRowCount;
            }
            set
            {
                getAllRowCount = value;
            }
        }

        public IList<MODEL> RetList
        {
            get
            {
                return retList;
            }
            set
            {
                retList = value;
            }
        }

        public void first()
        {
            startPos = 0;
        }

        public void last()
        {
            // int.MaxValue acts as an end marker; nothing here reduces it to the start of the
            // final page.
            startPos = int.MaxValue;
        }

        public void next()
        {
            // The sum is widened to long so it cannot overflow: after last(), next() keeps
            // int.MaxValue instead of wrapping negative.
            startPos = (int)System.Math.Min((long)startPos + rowCount, int.MaxValue);
        }

        public void prev()
        {
            // This can go negative, for example a start of 5 with a rowCount of 20 gives -15;
            // StartPos then reads 0 and hasPrev returns false.
            startPos -= rowCount;
        }

        public bool hasNext()
        {
            // This compares the raw field. With allRowCount 45 and rowCount 20, starts of 0 and 20
            // return true, but a start of 40 returns false.
            return startPos < allRowCount - rowCount;
        }

        public bool hasPrev()
        {
            return startPos > 0;
        }
    }
}
