/*
 * Computes the layout of a page-number bar with three blocks: a left block starting at page 1, a
 * middle window holding the current page, and a right block ending at the last page, plus flags
 * for the gaps between them. The constructor does all the work and stores the block sizes, the
 * current page's position in the window and the window's last page; the getters only read these.
 * Near either end the window shifts and the neighbouring block is resized so no gap shows where
 * pages would join. reset and forward walk a cursor across the blocks, skipping the gaps.
 */
using System;

namespace JalvaTor.Framework.util
{
    public class PagerStrategy
    {
        private int pageCurrent;
        private int pageTotal;

        private bool leftSeparator = true;
        private bool rightSeparator = true;

        /// <summary>
        /// Last page number in the middle window; getFirstNumberPageInMiddle subtracts the window
        /// size from it.
        /// </summary>
        private int pageEndOfMiddle;
        private int foundRightSize;
        private int foundLeftSize;
        private int foundMiddleSize;
        private int foundMiddlePosition;

        private int actual;

        public PagerStrategy(int page, int totalPages, int leftSize, int rightSize, int middleSize)
        {

            // When the window can hold every page, all pages go in the middle and both side blocks
            // and separators are dropped.
            if (middleSize >= totalPages)
            {
                pageTotal = totalPages;
                pageCurrent = page;
                pageEndOfMiddle = totalPages;
                foundLeftSize = 0;
                foundRightSize = 0;
                foundMiddleSize = totalPages;
                foundMiddlePosition = page;
                rightSeparator = false;
                leftSeparator = false;
                return;
            }

            // Position of the current page in the window, counted from 1: the centre rounded up,
            // or the page number itself when that is smaller, or the last slot when the window has
            // one page or the current page is the last.
            int foundCurrentPosition = middleSize;
            if (middleSize > 1 && page != totalPages)
            {
                foundCurrentPosition = (int)Math.Ceiling(middleSize / 2f);
                if (foundCurrentPosition > page || totalPages == middleSize)
                {
                    foundCurrentPosition = page;
                }
            }

            // With 20 pages, left 2, right 2, window 5 and page 10: position 3, window 8..12,
            // neither branch below applies, both separators stay and pageEndOfMiddle ends as 12.
            int startNumberPageInMiddle = page - foundCurrentPosition + 1;
            int forwardPages = middleSize - foundCurrentPosition;
            int lastNumberPageInMiddle = page + forwardPages;

            pageTotal = totalPages;
            pageCurrent = page;
            foundLeftSize = leftSize;
            foundRightSize = rightSize;
            foundMiddleSize = middleSize;
            foundMiddlePosition = foundCurrentPosition;

            // Window reaching the right block: the right separator goes and the right block
            // shrinks to the pages past the window; with page 16 in the same setup the position
            // becomes 2, the window 15..19 and the right block holds page 20 alone.
            if (lastNumberPageInMiddle >= totalPages - rightSize)
            {
                rightSeparator = false;
                if (middleSize > 1 && page != 1)
                {
                    foundMiddlePosition = 2;
                    forwardPages = middleSize - 2;
                }
                if (page == totalPages)
                {
                    foundRightSize = 0;
                    foundMiddlePosition = foundMiddleSize;
                    forwardPages = 0;
                }
                else foundRightSize = totalPages - (page + forwardPages);
                leftSeparator = leftSize + middleSize + foundRightSize < totalPages;
                if (!leftSeparator)
                {
                    // With no left gap, the left block takes every page the middle and right
                    // blocks leave.
                    foundLeftSize = totalPages - foundRightSize - middleSize;
                }
            }
            else if (startNumberPageInMiddle <= leftSize + 1)
            {
                // Window reaching the left block: with page 3 in the same setup the page fits its
                // own slot, so the left block is empty, the window is 1..5 and the right separator
                // stays.
                leftSeparator = false;
                if (middleSize > 1)
                {
                    foundMiddlePosition = middleSize - 1;
                    forwardPages = 1;
                }
                if (page <= foundMiddlePosition)
                {
                    foundMiddlePosition = page;
                    foundLeftSize = 0;
                    forwardPages = middleSize - page;
                }
                else foundLeftSize = page - foundMiddlePosition;
                rightSeparator = foundLeftSize + middleSize + rightSize < totalPages;
                if (!rightSeparator)
                {
                    foundRightSize = totalPages - foundLeftSize - middleSize;
                }
            }
            // Uses the forward count as adjusted by whichever branch ran above.
            pageEndOfMiddle = page + forwardPages;
        }

        public bool hasNext()
        {
            return pageCurrent < pageTotal;
        }

        public bool hasPrevious()
        {
            return pageCurrent > 1;
        }

        public bool hasLeftSeparator()
        {
            return leftSeparator;
        }

        public bool hasRightSeparator()
        {
            return rightSeparator;
        }

        public int getLeftSize()
        {
            return foundLeftSize;
        }

        public int getRightSize()
        {
            return foundRightSize;
        }

        public int getMiddleSize()
        {
            return foundMiddleSize;
        }

        public int getFirstNumberPageInMiddle()
        {
            // One less than the first page in the window: 12 - 5 = 7 for window 8..12.
            return pageEndOfMiddle - foundMiddleSize;
        }

        public int getFirstNumberPageInRight()
        {
            // Likewise one less than the first right-block page: 20 - 2 = 18 when the right block
            // holds pages 19 and 20.
            return pageTotal - foundRightSize;
        }

        public int getCurrentPositionInMiddle()
        {
            return foundMiddlePosition;
        }

        public void reset()
        {
            actual = 1;
        }

        public void forward()
        {
            // After reset, each call advances the cursor: from the last left-block page it jumps
            // to the window's first page, from the window's last page to the right block's first
            // page, and otherwise steps by one until pageTotal.
            if (actual == foundLeftSize)
            {
                actual = pageCurrent - foundMiddlePosition + 1;
            }
            else if (actual == pageEndOfMiddle)
            {
                actual = pageTotal - foundRightSize + 1;
            }
            else if (actual < pageTotal)
            {
                actual++;
            }
        }

        private int getActual()
        {
            return actual;
        }

        private int getPageCurrent()
        {
            return pageCurrent;
        }

        public int getPageTotal()
        {
            return pageTotal;
        }
    }
}
