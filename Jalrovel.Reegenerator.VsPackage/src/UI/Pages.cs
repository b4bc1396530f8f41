/*
 * Keeps a list of wizard pages in which each page belongs to at most one Pages, tracked through
 * the page's Pages link. Every add or insert checks the page, raises a cancelable before-add
 * event, stores the page, sets the link and then raises an after-add event. Every removal raises a
 * cancelable before-remove event, drops the page, clears the link and then raises an after-remove
 * event. The bulk methods route each page through these single-page methods, so every page raises
 * its own events. The members hide rather than override List<Page>'s, so only calls made through a
 * Pages-typed reference get these checks and events.
 */
using System;
using System.Collections.Generic;
using Properties = Jalrovel.Reegenerator.VsPackage.Properties;

namespace Jalrovel.Reegenerator.Wizards
{
    public class Pages : List<Page>
    {
        /// <summary>
        /// The owning wizard, set once at construction and never null.
        /// </summary>
        public readonly Wizard Wizard;
        public Pages(Wizard wizard)
        {
            if (wizard == null)
            {
                throw new ArgumentNullException("wizard");
            }
            this.Wizard = wizard;
        }
        public event BeforeAddPageHandler OnBeforeAddPage;
        /// <summary>
        /// Returns true only when a handler asked to cancel. With no subscribers nothing is ever
        /// cancelled.
        /// </summary>
        private bool InvokeBeforeAddPage(Page page)
        {
            if (OnBeforeAddPage == null)
            {
                return false;
            }
            // A new args object for each call, so Cancel starts false and reflects only this
            // call's handlers.
            CancelPageEventArgs cancelPageEventArgs = new CancelPageEventArgs(page);
            OnBeforeAddPage(this, cancelPageEventArgs);
            return cancelPageEventArgs.Cancel;
        }
        public event AfterAddPageHandler OnAfterAddPage;
        private void InvokeAfterAddPage(Page page)
        {
            if (this.OnAfterAddPage == null)
            {
                return;
            }
            this.OnAfterAddPage(this, new PageEventArgs(page));
        }
        public event BeforeRemovePageHandler OnBeforeRemovePage;
        private bool InvokeBeforeRemovePage(Page page)
        {
            if (OnBeforeRemovePage == null)
            {
                return false;
            }
            CancelPageEventArgs cancelPageEventArgs = new CancelPageEventArgs(page);
            OnBeforeRemovePage(this, cancelPageEventArgs);
            return cancelPageEventArgs.Cancel;
        }
        public event AfterRemovePageHandler OnAfterRemovePage;
        private void InvokeAfterRemovePage(Page page)
        {
            if (this.OnAfterRemovePage == null)
            {
                return;
            }
            this.OnAfterRemovePage(this, new PageEventArgs(page));
        }
        /// <summary>
        /// The link is set after the page is stored and before the after-add event, so after-add
        /// handlers already see the page owned by this list.
        /// </summary>
        public new void Add(Page page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }
            // A page already in this list fails here; the ownership check below only catches pages
            // owned by a different Pages.
            if (IndexOf(page) != -1)
            {
                throw new ArgumentOutOfRangeException("page", Properties.Resources.ErrorPageAlreadyInPages);
            }
            if (page.Pages != null)
            {
                throw new ArgumentException(Properties.Resources.ErrorPageBelongsToOtherPages, "page");
            }
            // A cancelled add returns without an exception and leaves both the list and the page
            // unchanged.
            if (InvokeBeforeAddPage(page))
            {
                return;
            }
            base.Add(page);
            page.Pages = this;
            InvokeAfterAddPage(page);
        }
        /// <summary>
        /// If one page fails its checks, the pages before it stay added and the pages after it are
        /// never tried.
        /// </summary>
        public new void AddRange(IEnumerable<Page> pages)
        {
            if (pages == null)
            {
                throw new ArgumentNullException("pages");
            }
            foreach (Page current in pages)
            {
                Add(current);
            }
        }
        public new void Remove(Page page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }
            // A page not listed here is left alone, even when another Pages owns it.
            if (IndexOf(page) == -1)
            {
                return;
            }
            if (InvokeBeforeRemovePage(page))
            {
                return;
            }
            base.Remove(page);
            // Clearing the link lets the page be added to this or another Pages later without
            // failing the ownership check.
            page.Pages = null;
            InvokeAfterRemovePage(page);
        }
        public new void RemoveAt(int index)
        {
            // The indexer throws for an index outside 0 to Count - 1 before any event is raised.
            Remove(this[index]);
        }
        public new void RemoveRange(int index, int count)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            // Removes at the same index each time because later pages shift down. For example,
            // index 1 and count 2 on A, B, C, D removes B and then C. An index past the end throws
            // from the indexer after the earlier removals have already happened.
            while (count-- > 0)
            {
                RemoveAt(index);
            }
        }
        public new int RemoveAll(Predicate<Page> match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }
            int removedCount = 0;
            // Works on a snapshot array, so removing pages does not disturb the enumeration. The
            // count is the number of pages the predicate matched.
            foreach (Page current in this.ToArray())
            {
                if (match(current))
                {
                    Remove(current);
                    removedCount++;
                }
            }
            return removedCount;
        }
        public new void Clear()
        {
            // Each page goes through Remove, so each removal raises its own events, and a page
            // whose removal is cancelled stays in the list.
            foreach (Page current in this.ToArray())
            {
                Remove(current);
            }
        }
        /// <summary>
        /// Runs the same checks and event order as Add. An out-of-range index is rejected only by
        /// base.Insert, after the before-add handlers have already run.
        /// </summary>
        public new void Insert(int index, Page page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }
            if (IndexOf(page) != -1)
            {
                throw new ArgumentException("Page is already contained in this instance.", "page");
            }
            if (page.Pages != null)
            {
                throw new ArgumentException("Page belongs to another Pages instance.", "page");
            }
            if (InvokeBeforeAddPage(page))
            {
                return;
            }
            base.Insert(index, page);
            page.Pages = this;
            InvokeAfterAddPage(page);
        }
        public new void InsertRange(int index, IEnumerable<Page> pages)
        {
            if (pages == null)
            {
                throw new ArgumentNullException("pages");
            }
            foreach (Page current in pages)
            {
                // The index moves on past each inserted page, keeping the pages in their given
                // order: A and B inserted at 1 end up at 1 and 2. A cancelled page takes no place.
                Insert(index, current);
                if (current.Pages == this)
                {
                    index++;
                }
            }
        }
    }
}
