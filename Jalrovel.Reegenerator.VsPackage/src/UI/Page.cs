/*
 * Wizard page control that belongs to a Pages collection; assigning the collection reparents the
 * page into that collection's Wizard, and assigning null detaches it. PageDesigner allows
 * design-time parenting only under WizardDesigner hosts, and ToolboxItem(false) keeps the page off
 * the toolbox.
 */
namespace Jalrovel.Reegenerator.Wizards
{
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;
	using System.Drawing;

	[Designer(typeof(PageDesigner)), ToolboxItem(false)]
	public class Page : UserControl
	{
		#region Class fields.
		private Pages _pages;
		private System.ComponentModel.IContainer components;
		#endregion

		#region Constructors.
		public Page()
		{
			InitializeComponent();
		}
		#endregion

		#region Properties.

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Pages Pages
		{
			get
			{
				return _pages;
			}

			// The setter is internal, so only code in this assembly assigns membership, and each
			// assignment reparents the control as a side effect.
			internal set
			{
				_pages = value;
				// Parent follows the collection's Wizard; a null collection removes the page from
				// any parent.
				this.Parent = (value == null ? null : _pages.Wizard);
			}
		}
		
		#endregion


		#region Designer, standard .Net code.
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // Page
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "Page";
            this.Size = new System.Drawing.Size(265, 150);
            this.ResumeLayout(false);
		}
		#endregion
		#endregion
	}

	public class PageDesigner : ParentControlDesigner
	{
		public override bool CanBeParentedTo(System.ComponentModel.Design.IDesigner parentDesigner)
		{
            // Returning false for any other designer keeps a Page from being placed on ordinary
            // containers at design time.
            return (parentDesigner is WizardDesigner);
		}
	}
}
