/*
 * Hosts the pages of its Pages list as child controls, shows one page at a time, and offers
 * Previous, Next, Finish and Cancel buttons. UpdateUI sets the button states. It runs after every
 * activation, add, remove, button click and timer tick. At run time it raises QueryWizardState so
 * the host can enable buttons and choose the next page. Next pushes the current index onto a
 * history stack before moving, and Previous pops that index, so going back follows the path
 * actually taken. In design mode the buttons step by position instead, and Finish and Cancel raise
 * cancelable events and then close the containing form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Jalrovel.Reegenerator.Wizards
{
    [ToolboxItem(true), Designer(typeof(WizardDesigner)), DefaultEvent("QueryWizardState")]
    public partial class Wizard : UserControl
    {
        /// <summary>
        /// Names the enabled navigation button that lies under a screen point. WizardDesigner uses
        /// it to let clicks on these buttons through at design time.
        /// </summary>
        public enum EHitTest
        {
            None,
            Previous,
            Next
        }

        /// <summary>
        /// When true, which is the default, OnLoad makes Finish the form's AcceptButton and Cancel
        /// its CancelButton, outside design mode only.
        /// </summary>
        public bool SetFormButtonDefaults
        {
            get
            {
                return this._setFormButtonDefaults;
            }
            set
            {
                this._setFormButtonDefaults = value;
            }
        }

        /// <summary>
        /// Raised by UpdateUI only outside design mode, including on every timer tick, so handlers
        /// should be quick and free of side effects.
        /// </summary>
        [Browsable(true), EditorBrowsable(EditorBrowsableState.Always)]
        public event QueryWizardStateHandler QueryWizardState;

        /// <summary>
        /// Indices of pages left through Next. If NextPage jumps from page 0 to page 3, Previous
        /// returns to page 0 rather than to page 2.
        /// </summary>
        private Stack<int> _pageHistory;

        private bool _setFormButtonDefaults;

        private Pages _pages;

        /// <summary>
        /// Starts at -1, which means no page is active, until a valid index is activated.
        /// </summary>
        private int _activePageIndex;

        /// <summary>
        /// Set by the latest run-time UpdateUI. btnNext_Click reads it right after its own UpdateUI
        /// call, so the value is current.
        /// </summary>
        private int _nextPageIndex;

        [Category("Behavior"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Pages Pages
        {
            get
            {
                return this._pages;
            }
        }

        public Page ActivePage
        {
            get
            {
                Page result;
                if (!this.IsIndexValid(this._activePageIndex))
                {
                    result = null;
                }
                else
                {
                    result = this._pages[this._activePageIndex];
                }
                return result;
            }
            set
            {
                // A page that is not in Pages gives -1, which ActivatePage ignores, so the current
                // page stays active.
                this.ActivePageIndex = this._pages.IndexOf(value);
            }
        }

        public event EventHandler ActivePageIndexChanged;

        public int ActivePageIndex
        {
            get
            {
                return this._activePageIndex;
            }
            set
            {
                int previousActivePageIndex = this._activePageIndex;
                this.ActivatePage(value);
                // The change event fires only when the index really changed, so setting the same
                // index or an invalid one raises nothing.
                if (this._activePageIndex != previousActivePageIndex && this.ActivePageIndexChanged != null)
                {
                    this.ActivePageIndexChanged(this, EventArgs.Empty);
                }
            }
        }

        private QueryWizardStateEventArgs InvokeWizardState()
        {
            // A new args object each time, so with no handler the defaults apply: Finish off, Next
            // and Previous allowed, and the page after the current one.
            QueryWizardStateEventArgs queryWizardStateEventArgs = new QueryWizardStateEventArgs();
            if (this.QueryWizardState != null)
            {
                this.QueryWizardState(this, queryWizardStateEventArgs);
            }
            return queryWizardStateEventArgs;
        }

        public Wizard()
        {
            this.InitializeComponent();
            this._pages = new Pages(this);
            this._setFormButtonDefaults = true;
            this._activePageIndex = -1;
            // A Page taken out of Controls directly is also dropped from Pages. When the removal
            // started in Pages, the page is already gone from the list and Remove returns at once.
            base.ControlRemoved += new ControlEventHandler(this.Wizard_ControlRemoved);
            this._pages.OnAfterAddPage += new AfterAddPageHandler(this._pages_OnAfterAddPage);
            this._pages.OnBeforeRemovePage += new BeforeRemovePageHandler(this._pages_OnBeforeRemovePage);
            this._pages.OnAfterRemovePage += new AfterRemovePageHandler(this._pages_OnAfterRemovePage);
            this._pageHistory = new Stack<int>();
        }

        private void Wizard_ControlRemoved(object sender, ControlEventArgs e)
        {
            Page page = e.Control as Page;
            if (null != page)
            {
                this.Pages.Remove(page);
            }
            this.UpdateUI();
        }

        private void _pages_OnAfterAddPage(object sender, PageEventArgs e)
        {
            base.Controls.Add(e.Page);
            if (base.DesignMode)
            {
                // In the designer a newly added page becomes active so it can be edited at once.
                this.ActivePage = e.Page;
            }
            this.UpdateUI();
        }

        private void _pages_OnBeforeRemovePage(object sender, CancelPageEventArgs e)
        {
            // Before the active page is removed, the wizard moves off it: forward if it can,
            // otherwise back. Removing another page leaves the wizard where it is.
            if (e.Page != this.ActivePage)
            {
                return;
            }
            if (this.btnNext.Enabled)
            {
                // Calls the click handlers directly; each runs UpdateUI again and does nothing if
                // its button is disabled. If neither button is enabled, the page is removed while
                // the index stays as it was.
                this.btnNext_Click(this, new EventArgs());
                return;
            }
            if (this.btnPrevious.Enabled)
            {
                this.btnPrevious_Click(this, new EventArgs());
            }
        }

        private void _pages_OnAfterRemovePage(object sender, PageEventArgs e)
        {
            // Removing the control raises ControlRemoved, which finds the page already gone from
            // Pages.
            base.Controls.Remove(e.Page);
            this.UpdateUI();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // With no pages the index stays -1 and every navigation button ends up disabled.
            this.ActivatePage(0);
            if (!base.DesignMode && this._setFormButtonDefaults)
            {
                // Expects the wizard to sit on a Form when not in design mode.
                Form form = base.FindForm();
                form.AcceptButton = this.btnFinish;
                form.CancelButton = this.btnCancel;
            }
        }

        private bool IsIndexValid(int pageIndex)
        {
            return pageIndex >= 0 && pageIndex < this._pages.Count;
        }

        /// <summary>
        /// The old page is hidden only if the new index is valid, so an invalid index keeps the
        /// current page shown, and UpdateUI still runs.
        /// </summary>
        private void ActivatePage(int pageIndex)
        {
            Page activePage = this.ActivePage;
            if (null != activePage && this.IsIndexValid(pageIndex))
            {
                activePage.Visible = false;
            }
            if (this.IsIndexValid(pageIndex))
            {
                this._activePageIndex = pageIndex;
                activePage = this.ActivePage;
                activePage.Visible = true;
                activePage.Dock = DockStyle.Fill;
                // Bringing the Fill-docked page to the front makes it dock last, so it takes the
                // space left above the bottom-docked button panel.
                activePage.BringToFront();
            }
            this.UpdateUI();
        }

        /// <summary>
        /// Next target example: with page 2 of 4 active and NextPage null, the target is 3, which
        /// is valid, so Next is enabled. From page 3 the target is 4, which is invalid, so Next is
        /// disabled. A NextPage that is not in Pages gives -1, which also disables Next.
        /// </summary>
        private void UpdateUI()
        {
            if (base.DesignMode)
            {
                this.btnPrevious.Enabled = (this._activePageIndex > 0);
                this.btnNext.Enabled = (this.IsIndexValid(this._activePageIndex) && this.IsIndexValid(this._activePageIndex + 1));
                return;
            }
            QueryWizardStateEventArgs queryWizardStateEventArgs = this.InvokeWizardState();
            // Previous needs both saved history and the handler's consent.
            this.btnPrevious.Enabled = (this._pageHistory.Count > 0 && queryWizardStateEventArgs.PreviousEnabled);
            if (!this.IsIndexValid(this._activePageIndex) || !queryWizardStateEventArgs.NextEnabled)
            {
                this.btnNext.Enabled = false;
            }
            else
            {
                this._nextPageIndex = ((null == queryWizardStateEventArgs.NextPage) ? (this._activePageIndex + 1) : this.Pages.IndexOf(queryWizardStateEventArgs.NextPage));
                this.btnNext.Enabled = this.IsIndexValid(this._nextPageIndex);
            }
            // Finish depends on the handler alone; with no handler it stays disabled.
            this.btnFinish.Enabled = queryWizardStateEventArgs.FinishEnabled;
        }

        public event CancelEventHandler Cancelling;

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.UpdateUI();
            if (!this.btnCancel.Enabled)
            {
                return;
            }
            // A Cancelling handler that sets Cancel keeps the wizard open.
            if (this.Cancelling != null)
            {
                CancelEventArgs cancelEventArgs = new CancelEventArgs(false);
                this.Cancelling(this, cancelEventArgs);
                if (cancelEventArgs.Cancel)
                {
                    return;
                }
            }
            this.btnCancel.DialogResult = DialogResult.Cancel;
            base.FindForm().Close();
        }

        public event CancelEventHandler Finish;

        private void btnFinish_Click(object sender, EventArgs e)
        {
            // UpdateUI runs first so the check uses the handler's current answer rather than the
            // state from the last timer tick.
            this.UpdateUI();
            if (!this.btnFinish.Enabled)
            {
                return;
            }
            if (this.Finish != null)
            {
                CancelEventArgs cancelEventArgs = new CancelEventArgs(false);
                this.Finish(this, cancelEventArgs);
                if (cancelEventArgs.Cancel)
                {
                    return;
                }
            }
            // The form closes with OK unless a Finish handler set Cancel.
            base.FindForm().DialogResult = DialogResult.OK;
            base.FindForm().Close();
        }

        private void btnPrevious_Click(object sender, EventArgs e)
        {
            this.UpdateUI();
            if (!this.btnPrevious.Enabled)
            {
                return;
            }
            if (base.DesignMode)
            {
                this.ActivePageIndex--;
                return;
            }
            // Pop cannot run on an empty stack here, because Previous is enabled only when the
            // history holds at least one index.
            this.ActivePageIndex = this._pageHistory.Pop();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            this.UpdateUI();
            if (!this.btnNext.Enabled)
            {
                return;
            }
            if (base.DesignMode)
            {
                this.ActivePageIndex++;
                return;
            }
            // The current index is pushed before moving so that Previous can return here. Because
            // Next was enabled, the UpdateUI call above has just set _nextPageIndex.
            this._pageHistory.Push(this.ActivePageIndex);
            this.ActivePageIndex = this._nextPageIndex;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Polling keeps the buttons in step with handler answers that change without telling
            // the wizard.
            this.UpdateUI();
        }

        internal Wizard.EHitTest GetHitTest(Point point)
        {
            // The point is in screen coordinates, because PointToClient converts it. Disabled
            // buttons never count as hits, and Next is tested before Previous.
            if (this.TestButtonHit(this.btnNext, point))
            {
                return Wizard.EHitTest.Next;
            }
            if (this.TestButtonHit(this.btnPrevious, point))
            {
                return Wizard.EHitTest.Previous;
            }
            return Wizard.EHitTest.None;
        }

        private bool TestButtonHit(Button button, Point point)
        {
            return button.Enabled && button.ClientRectangle.Contains(button.PointToClient(point));
        }
    }
}
