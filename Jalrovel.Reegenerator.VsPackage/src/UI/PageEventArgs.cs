/*
 * Event arguments that carry a page, which is never null. The cancelable form starts with Cancel
 * false, and Pages reads it after every handler has run.
 */
using System;

namespace Jalrovel.Reegenerator.Wizards
{
    public class PageEventArgs : EventArgs
    {
        public readonly Page Page;
        public PageEventArgs(Page page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }
            this.Page = page;
        }
    }
    public class CancelPageEventArgs : PageEventArgs
    {
        public bool Cancel;
        public CancelPageEventArgs(Page page) : base(page)
        {
            Cancel = false;
        }
    }
}
