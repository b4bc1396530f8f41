/*
 * Gives the wizard its design-time behaviour. It accepts only pages as children and passes clicks
 * on an enabled Next or Previous button to the control, so pages can be flipped in the designer.
 * It offers Add, Insert and Remove Page verbs. Each verb opens a designer transaction, announces
 * that Pages is changing, makes the change, announces that the change is done and then commits, so
 * the host records the change for undo and for serialization.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms.Design;

namespace Jalrovel.Reegenerator.Wizards
{
    internal class WizardDesigner : ParentControlDesigner
    {
        private Wizard Control
        {
            get { return (Wizard)base.Control; }
        }
        /// <summary>
        /// Only Page controls may be placed inside the wizard; the designer refuses every other
        /// control.
        /// </summary>
        public override bool CanParent(System.Windows.Forms.Control control)
        {
            return control is Page;
        }
        public override bool CanParent(ControlDesigner controlDesigner)
        {
            return controlDesigner is PageDesigner;
        }
        protected override bool GetHitTest(Point point)
        {
            // Returning true hands the mouse to the control, which happens only over an enabled
            // navigation button; clicks elsewhere select or drag as usual.
            return (Wizard.EHitTest.None != this.Control.GetHitTest(point));
        }
        public override DesignerVerbCollection Verbs
        {
            get
            {
                // A new collection is built each time the property is read.
                DesignerVerbCollection col = new DesignerVerbCollection();
                col.Add(new DesignerVerb("Add Page", new EventHandler(this.OnAddPage)));
                col.Add(new DesignerVerb("Insert Page", new EventHandler(this.OnInsertPage)));
                col.Add(new DesignerVerb("Remove Page", new EventHandler(this.OnRemovePage)));
                return col;
            }
        }
        private void OnAddPage(object sender, EventArgs e)
        {
            IDesignerHost designerHost = (IDesignerHost)base.GetService(typeof(IDesignerHost));
            DesignerTransaction designerTransaction = this.CreateDesignerTransaction(designerHost, "Add Page");
            // CreateComponent sites the page in the designer container so it is serialized.
            // Pages.Add then places it in Controls and, in design mode, makes it active.
            Page page = (Page)designerHost.CreateComponent(typeof(Page));
            this.Control.Pages.Add(page);
            this.CommitDesignerTransaction(designerTransaction);
        }
        private void OnRemovePage(object sender, EventArgs e)
        {
            // Without an active page there is nothing to remove, and no transaction is opened.
            if (null == this.Control.ActivePage)
            {
                return;
            }
            DesignerTransaction designerTransaction = this.CreateDesignerTransaction("Remove Page");
            // The page is read before Remove runs. The removed page is the one active when the
            // verb ran, even though removal first moves to another page; the designer host then
            // destroys it, so it is no longer sited or serialized.
            Page page = this.Control.ActivePage;
            this.Control.Pages.Remove(page);
            ((IDesignerHost)base.GetService(typeof(IDesignerHost))).DestroyComponent(page);
            this.CommitDesignerTransaction(designerTransaction);
        }
        private void OnInsertPage(object sender, EventArgs e)
        {
            IDesignerHost designerHost = (IDesignerHost)base.GetService(typeof(IDesignerHost));
            DesignerTransaction designerTransaction = this.CreateDesignerTransaction(designerHost, "Insert Page");
            Page page = (Page)designerHost.CreateComponent(typeof(Page));
            // The new page takes the active page's index, which moves the old active page one
            // place later, and the add handler makes the new page active.
            this.Control.Pages.Insert(this.Control.ActivePageIndex, page);
            this.CommitDesignerTransaction(designerTransaction);
        }
        private DesignerTransaction CreateDesignerTransaction(string name)
        {
            IDesignerHost designerHost = (IDesignerHost)base.GetService(typeof(IDesignerHost));
            // Looks up the designer host and opens the transaction with the overload that takes
            // the host.
            return this.CreateDesignerTransaction(designerHost, name);
        }
        /// <summary>
        /// Opens the verb's transaction and tells the change service that Pages is about to change, so that undo
        /// and serialization take in the change; <see cref="CommitDesignerTransaction"/> tells it the change is done.
        /// </summary>
        private DesignerTransaction CreateDesignerTransaction(IDesignerHost designerHost, string name)
        {
            IComponentChangeService componentChangeService = (IComponentChangeService)base.GetService(typeof(IComponentChangeService));
            DesignerTransaction designerTransaction = designerHost.CreateTransaction(name);
            componentChangeService.OnComponentChanging(this.Control, TypeDescriptor.GetProperties(this.Control)["Pages"]);
            return designerTransaction;
        }
        private void CommitDesignerTransaction(DesignerTransaction designerTransaction)
        {
            IComponentChangeService componentChangeService = (IComponentChangeService)base.GetService(typeof(IComponentChangeService));
            // The changed notice goes out before Commit so the change lies inside the transaction;
            // the old and new values are passed as null.
            componentChangeService.OnComponentChanged(this.Control, TypeDescriptor.GetProperties(this.Control)["Pages"], null, null);
            designerTransaction.Commit();
        }
    }
}
