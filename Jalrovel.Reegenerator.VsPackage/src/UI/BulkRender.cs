/*
 * Runs the "RgenRenderer" custom tool again over project items the user picks in a two-page
 * wizard. When the form loads, Reload points the checkbox tree at the solution and checks the
 * items selected in the IDE, while the AddNode handler drops nodes that don't qualify. Entering
 * page2 resets the counters and passes the checked items to Wrappers.Solution.AsyncExecuteList,
 * which calls AsyncExecute for each item on a worker thread. AsyncExecute sends row, icon and
 * progress changes back to the UI thread through Invoke. The _thread field ties this together:
 * while it is set, closing and cancelling are refused and only set _cancelling, and
 * QueryWizardState clears it once the thread has stopped.
 */
using System;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using Jalrovel.Reegenerator.Wizards;
using Jalrovel.Reegenerator.Wrappers;
using Microsoft.VisualStudio.Shell.Interop;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using Jalrovel.Reegenerator.VsPackage.Properties;
using System.Runtime.InteropServices;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
	/// <summary>
	/// Two-page wizard: page1 picks project items whose custom tool is "RgenRenderer", page2 reruns
	/// that tool on each one on a worker thread and keeps each item's trace output in its list
	/// row's Tag.
	/// </summary>
	public class BulkRender : System.Windows.Forms.Form
	{
		/// <summary>
		/// Trace listener that appends to a text box and keeps the caret at the end so the newest
		/// output stays in view. Output written on another thread is handed to the box's thread.
		/// </summary>
		public class TextBoxTraceListener : TraceListener
		{
			/// <summary>
			/// Set once in the constructor and never null afterwards; Write uses it to decide which
			/// thread must do the appending.
			/// </summary>
			public readonly TextBox TextBox;
			public TextBoxTraceListener(TextBox textBox)
			{
				if (textBox == null)
				{
					throw new ArgumentNullException("textBox");
				}
				// AppendText with line breaks only reads well in a multiline box, so single-line
				// boxes are switched over.
				if (!textBox.Multiline)
				{
					textBox.Multiline = true;
				}
				TextBox = textBox;
			}
			public override void Write(string message)
			{
				// Invoke blocks the writing thread until the UI thread has run Write with the same
				// message, so lines from the worker appear in the order they were written.
				if (TextBox.InvokeRequired)
				{
					TextBox.Invoke(new Action<string>(Write), message);
					return;
				}
				TextBox.AppendText(message);
				TextBox.Select(TextBox.Text.Length, 0);
				TextBox.ScrollToCaret();
			}
			public override void WriteLine(string message)
			{
				// WriteLine goes through Write, so the thread hand-off and the caret move are
				// handled in one place.
				Write(message + Environment.NewLine);
			}
		}

		/// <summary>
		/// Set from the start of a run until QueryWizardState sees the thread Stopped; close,
		/// cancel, Finish, Previous and log browsing all check it.
		/// </summary>
		private Thread _thread;
		/// <summary>
		/// Both counters are changed only in AsyncExecute, shown by PerformStep and reset to zero
		/// when page2 opens.
		/// </summary>
		private int _successCount;
		private int _failCount;
		/// <summary>
		/// Must be set through the Solution property before the form loads, because Reload reads
		/// _solution.DTE from OnLoad.
		/// </summary>
		private EnvDTE.Solution _solution;

		/// <summary>
		/// Points the tree at the solution hierarchy and checks the nodes currently selected in the
		/// IDE.
		/// </summary>
		private void Reload()
		{
			IntPtr hierPtr = IntPtr.Zero;
			VSITEMSELECTION[] itemSelection = null;

			try
			{
				Cursor = Cursors.WaitCursor;

				_tvProjectItems.VsHierarchy = Wrappers.Solution.GetHierarchy(_solution);
				Wrappers.Solution.GetDTESelectedItems(_solution.DTE, ref hierPtr, ref itemSelection);

				IVsHierarchy parentHierarchy = null;
				if (hierPtr != IntPtr.Zero)
				{
					// A selection entry with a null pHier belongs to the hierarchy returned
					// through hierPtr.
					parentHierarchy = Marshal.GetObjectForIUnknown(hierPtr) as IVsHierarchy;
				}
				foreach (VSITEMSELECTION item in itemSelection)
				{
					IVsHierarchy hier = item.pHier ?? parentHierarchy;
					_tvProjectItems.SetNodeState(hier, item.itemid, CheckState.Checked);
				}
			}
			finally
			{
				// Cleanup errors are swallowed so the tree is still scrolled to its first node.
				try
				{
					if (hierPtr != IntPtr.Zero)
					{
						// The COM references handed back by GetDTESelectedItems are released here
						// whether or not checking the nodes succeeded.
						Marshal.Release(hierPtr);
					}
					if (itemSelection != null)
					{
						foreach (VSITEMSELECTION selectedItem in itemSelection)
						{
							if (selectedItem.pHier != null)
							{
								Marshal.ReleaseComObject(selectedItem.pHier);
							}
						}
					}
					_tvProjectItems.ExpandSelected();
				}
				catch {}
				if (_tvProjectItems.Nodes.Count > 0)
				{
					_tvProjectItems.Nodes[0].EnsureVisible();
				}
				// Restored last whatever happened above; an exception from the outer try still
				// reaches OnLoad after this finally runs.
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Starts true so no run is treated as active until page2 resets it to false.
		/// </summary>
		private bool _cancelling = true;
		public BulkRender()
		{
			// InitializeComponent must run first so that _wizard exists when these handlers are
			// attached; QueryWizardState is wired inside it instead.
			InitializeComponent();
			_wizard.ActivePageIndexChanged += new EventHandler(_wizard_ActivePageIndexChanged);
			_wizard.Cancelling += new CancelEventHandler(_wizard_Cancelling);
		}

		private void _wizard_Cancelling(object sender, CancelEventArgs e)
		{
			// Closing is refused while the worker runs; setting _cancelling makes AsyncExecute
			// return false after the current item, and the wait image shows until that happens.
			if (_thread != null)
			{
				_pbWait.Visible = true;
				e.Cancel = true;
				_cancelling = true;
			}
		}

		/// <summary>
		/// Runs on every page switch, but only entering page2 starts a run; returning to page1
		/// changes nothing here.
		/// </summary>
		private void _wizard_ActivePageIndexChanged(object sender, EventArgs e)
		{
			if (_wizard.ActivePage == page2)
			{
				_lvProjectItems.Items.Clear();
				_txtTrace.Text = null;
				_cancelling = false;
				_progressBar.Value = 0;
				// One progress step per checked node, since PerformStep advances by 1 for each
				// executed item.
				_progressBar.Maximum = _tvProjectItems.CheckedNodes.Count;
				_successCount = _failCount = 0;
				_lblSuccessCount.Text = _lblFailCount.Text = "0";
				TextBoxTraceListener traceLstnr = new TextBoxTraceListener(_txtTrace);
				Trace.Add(traceLstnr);
				try
				{
					List<ProjectItem> items = _tvProjectItems.CheckedNodes;
					// Items are passed through RgenFirst before the worker gets them.
					items = Wrappers.Solution.RgenFirst(items);
					// Keeping the returned thread is what makes the rest of the form treat a run
					// as active.
					_thread = Wrappers.Solution.AsyncExecuteList(items, new Wrappers.Solution.AsyncExecute(AsyncExecute));
				}
				catch (Exception ex)
				{
					// If starting fails, _thread is not assigned, and the message reaches the
					// trace box through the listener that is still registered here.
					Trace.WriteLine(ex.Message);
				}
				finally
				{
					// This listener only catches errors from starting the run; each item adds its
					// own listeners inside AsyncExecute.
					Trace.Remove(traceLstnr);
				}
			}
		}

		/// <summary>
		/// Runs on the worker thread, so every control change goes through Invoke. The return value
		/// tells the caller whether to go on to the next item: false once cancel was asked.
		/// </summary>
		private bool AsyncExecute(object itemToExecute)
		{
			ProjectItem projectItem = (ProjectItem)itemToExecute;
			// Invoke returns object, hence the cast; the row is created before the tool runs so
			// its icon can show the item's state.
			ListViewItem listViewItem = (ListViewItem)_lvProjectItems.Invoke(new AddListItemDelegate(AddListItem), projectItem);
			Invoke(new SetLVItemImageDelegate(SetLVItemImage), listViewItem, "Play16");
			TextBoxTraceListener traceLstnr = new TextBoxTraceListener(_txtTrace);
			Trace.Add(traceLstnr);
			StringBuilder sb = new StringBuilder();
			// Copies this item's trace into a buffer that becomes the row's Tag, so the log can be
			// shown again when the row is selected.
			TextWriterTraceListener stringLstnr = new TextWriterTraceListener(new StringWriter(sb));
			Trace.Add(stringLstnr);
			try
			{
				// Any exception from the tool counts as a failure for this item only; the caller
				// still goes on to the next item unless a cancel was asked.
				projectItem.RunCustomTool();
				Invoke(new SetLVItemImageDelegate(SetLVItemImage), listViewItem, "Success16");
				_successCount++;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
				Invoke(new SetLVItemImageDelegate(SetLVItemImage), listViewItem, "Error16");
				_failCount++;
			}
			finally
			{
				Trace.Remove(traceLstnr);
				Trace.Remove(stringLstnr);
				// The Tag is written after both listeners are removed, so the saved text ends with
				// this item's output.
				listViewItem.Tag = sb.ToString();
			}

			// Counters are read on the UI thread inside PerformStep after both were updated here.
			Invoke(new PerformStepDelegate(PerformStep));

			// Read only after the item has finished, so a cancel never interrupts RunCustomTool
			// midway.
			return !_cancelling;
		}

		private void PerformStep()
		{
			// For example, four checked items give a Maximum of 4, and the bar reaches it after
			// the fourth call.
			_progressBar.PerformStep();
			_lblSuccessCount.Text = _successCount.ToString();
			_lblFailCount.Text = _failCount.ToString();
		}

		private void SetLVItemImage(ListViewItem listViewItem, string image)
		{
			// An index of -1 from GetImageIndex leaves the row without an image.
			listViewItem.ImageIndex = GetImageIndex(image);
		}

		private ListViewItem AddListItem(ProjectItem projectItem)
		{
			ListViewItem listViewItem = new ListViewItem(projectItem.Name);
			listViewItem.SubItems.Add(projectItem.FullPath);
			_lvProjectItems.Items.Add(listViewItem);
			listViewItem.Selected = true;
			listViewItem.EnsureVisible();
			return listViewItem;
		}

		private delegate ListViewItem AddListItemDelegate(ProjectItem projectItem);
		private delegate void SetLVItemImageDelegate(ListViewItem listViewItem, string image);
		private delegate void PerformStepDelegate();

		[Browsable(false)]
		public EnvDTE.Solution Solution
		{
			get { return _solution; }
			set { _solution = value; }
		}

		/// <summary>
		/// Images are loaded on first use. Icons keep their own transparency, while bitmaps use
		/// magenta as the transparent colour. Returns -1 if the resource is neither an icon nor an
		/// image.
		/// </summary>
		private int GetImageIndex(string key)
		{
			// IndexOfKey gives -1 when no image has this key, which triggers loading it from the
			// resources.
			int index = _imageList.Images.IndexOfKey(key);
			if (index == -1)
			{
				// Not loaded, read from resource
				object resource = Resources.ResourceManager.GetObject(key, Resources.Culture);
				Icon icon = resource as Icon;
				if (icon != null)
				{
					_imageList.Images.Add(key, icon);
					// This Add overload returns nothing, so the index is looked up again by key.
					index = _imageList.Images.IndexOfKey(key);
				}
				else
				{
					Image image = resource as Image;
					if (image != null)
					{
						// This overload returns the new index and treats magenta pixels as
						// transparent; the key is attached afterwards so later lookups find the
						// cached image.
						index = _imageList.Images.Add(image, Color.Magenta);
						_imageList.Images.SetKeyName(index, key);
					}
				}
			}
			return index;
		}

		private void _wizard_QueryWizardState(object sender, QueryWizardStateEventArgs e)
		{
			if (_wizard.ActivePage == page1)
			{
				// Next stays disabled until at least one node is checked.
				e.NextEnabled = _tvProjectItems.CheckedNodes.Count > 0;
			}
			// The worker's end is noticed while the wizard queries its state; this clears _thread,
			// which re-enables Finish and Previous and lets the form close.
			if (_thread != null && _thread.ThreadState == System.Threading.ThreadState.Stopped)
			{
				_thread = null;
				_pbWait.Visible = false;
			}
			if (_wizard.ActivePage == page2)
			{
				// For example, both buttons stay off while _thread is set and turn on together
				// once the stopped thread has been noticed.
				e.FinishEnabled = e.PreviousEnabled = _thread == null;
			}
		}

		/// <summary>
		/// Same refusal as in _wizard_Cancelling, here for any attempt to close the form itself.
		/// </summary>
		private void RunCustomTools_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (_thread != null)
			{
				_pbWait.Visible = true;
				e.Cancel = true;
				_cancelling = true;
			}
		}

		private void _lvProjectItems_SelectedIndexChanged(object sender, EventArgs e)
		{
			// While the run is active the trace box shows live output, so saved logs are not
			// swapped in.
			if (_thread != null || _lvProjectItems.SelectedItems.Count <= 0)
			{
				return;
			}
			ListViewItem item = _lvProjectItems.SelectedItems[0];
			// The Tag holds the log text saved by AsyncExecute; a row with no Tag shows an empty
			// box.
			_txtTrace.Text = item.Tag == null ? String.Empty : item.Tag.ToString();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Runs after base.OnLoad, so the Load event has fired before the tree is filled.
			Reload();
		}

		private void _tvProjectItems_AddNode(object sender, HierarchyExplorer.CancelAddNodeArgs cancelAddNodeArgs)
		{
			// Only item nodes carry a ProjectItem in Tag; every other node falls through to the
			// child-count rule below.
			ProjectItem projectItem = cancelAddNodeArgs.TreeNode.Tag as ProjectItem;
			if (projectItem != null)
			{
				try
				{
					// Items are kept only when their custom tool is "RgenRenderer"; if reading
					// CustomTool throws, the item is handled like a folder instead.
					cancelAddNodeArgs.Cancel = projectItem.CustomTool != "RgenRenderer";
					return;
				}
				catch
				{
				}
			}
			// A folder or project node is kept only when it has children that were kept.
			cancelAddNodeArgs.Cancel =
				cancelAddNodeArgs.TreeNode.Nodes.Count <= 0;
		}

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;
		private Wizard _wizard;
		private Page page2;
		private System.Windows.Forms.SplitContainer _splitter;
		private System.Windows.Forms.ListView _lvProjectItems;
		private System.Windows.Forms.ColumnHeader chItemName;
		private System.Windows.Forms.ColumnHeader chPath;
		private System.Windows.Forms.TextBox _txtTrace;
		private Page page1;
		private Header _headerPage1;
		private System.Windows.Forms.Label _lblTitlePage1;
		private HierarchyCheckBoxExplorer _tvProjectItems;
		private System.Windows.Forms.RichTextBox _rtbPage1;
		private System.Windows.Forms.ImageList _imageList;
		private Header _headerPage2;
		private System.Windows.Forms.Label _lblTitlePage2;
		private System.Windows.Forms.PictureBox _pbWait;
        private System.Windows.Forms.RichTextBox _rtbPage2;
		private System.Windows.Forms.Panel _pnlProgress;
		private System.Windows.Forms.ProgressBar _progressBar;
		private System.Windows.Forms.PictureBox _pbSuccess;
		private System.Windows.Forms.Label _lblSuccessCount;
		private System.Windows.Forms.PictureBox _pbFail;
		private System.Windows.Forms.Label _lblFailCount;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BulkRender));
            this._wizard = new Jalrovel.Reegenerator.Wizards.Wizard();
            this.page1 = new Jalrovel.Reegenerator.Wizards.Page();
            this._rtbPage1 = new System.Windows.Forms.RichTextBox();
            this._tvProjectItems = new Jalrovel.Reegenerator.VsPackage.UI.HierarchyCheckBoxExplorer();
            this._imageList = new System.Windows.Forms.ImageList(this.components);
            this._lblTitlePage1 = new System.Windows.Forms.Label();
            this._headerPage1 = new Jalrovel.Reegenerator.Wizards.Header();
            this.page2 = new Jalrovel.Reegenerator.Wizards.Page();
            this._pnlProgress = new System.Windows.Forms.Panel();
            this._progressBar = new System.Windows.Forms.ProgressBar();
            this._pbSuccess = new System.Windows.Forms.PictureBox();
            this._lblSuccessCount = new System.Windows.Forms.Label();
            this._pbFail = new System.Windows.Forms.PictureBox();
            this._lblFailCount = new System.Windows.Forms.Label();
            this._rtbPage2 = new System.Windows.Forms.RichTextBox();
            this._pbWait = new System.Windows.Forms.PictureBox();
            this._lblTitlePage2 = new System.Windows.Forms.Label();
            this._headerPage2 = new Jalrovel.Reegenerator.Wizards.Header();
            this._splitter = new System.Windows.Forms.SplitContainer();
            this._lvProjectItems = new System.Windows.Forms.ListView();
            this.chItemName = new System.Windows.Forms.ColumnHeader();
            this.chPath = new System.Windows.Forms.ColumnHeader();
            this._txtTrace = new System.Windows.Forms.TextBox();
            this._wizard.SuspendLayout();
            this.page1.SuspendLayout();
            this.page2.SuspendLayout();
            this._pnlProgress.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbSuccess)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._pbFail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._pbWait)).BeginInit();
            this._splitter.Panel1.SuspendLayout();
            this._splitter.Panel2.SuspendLayout();
            this._splitter.SuspendLayout();
            this.SuspendLayout();
            // 
            // _wizard
            // 
            this._wizard.ActivePage = this.page1;
            this._wizard.ActivePageIndex = 0;
            this._wizard.Controls.Add(this.page1);
            this._wizard.Controls.Add(this.page2);
            this._wizard.Dock = System.Windows.Forms.DockStyle.Fill;
            this._wizard.Location = new System.Drawing.Point(0, 0);
            this._wizard.Name = "_wizard";
            this._wizard.Pages.Add(this.page1);
            this._wizard.Pages.Add(this.page2);
            this._wizard.SetFormButtonDefaults = true;
            this._wizard.Size = new System.Drawing.Size(792, 566);
            this._wizard.TabIndex = 5;
            this._wizard.QueryWizardState += new Jalrovel.Reegenerator.Wizards.QueryWizardStateHandler(this._wizard_QueryWizardState);
            // 
            // page1
            // 
            this.page1.Controls.Add(this._rtbPage1);
            this.page1.Controls.Add(this._tvProjectItems);
            this.page1.Controls.Add(this._lblTitlePage1);
            this.page1.Controls.Add(this._headerPage1);
            this.page1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.page1.Location = new System.Drawing.Point(0, 0);
            this.page1.Name = "page1";
            this.page1.Size = new System.Drawing.Size(792, 517);
            this.page1.TabIndex = 2;
            // 
            // _rtbPage1
            // 
            this._rtbPage1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._rtbPage1.BackColor = System.Drawing.SystemColors.Control;
            this._rtbPage1.Location = new System.Drawing.Point(4, 462);
            this._rtbPage1.Name = "_rtbPage1";
            this._rtbPage1.ReadOnly = true;
            this._rtbPage1.Size = new System.Drawing.Size(785, 52);
            this._rtbPage1.TabIndex = 32;
            this._rtbPage1.TabStop = false;
            this._rtbPage1.Text = "Select the project items to be refreshed. Each selected project items has the Cu" +
                "stom Tool property set to a custom tool. The wizard will run that custom tool.";
            // 
            // _tvProjectItems
            // 
            this._tvProjectItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._tvProjectItems.ImageIndex = 0;
            this._tvProjectItems.ImageList = this._imageList;
            this._tvProjectItems.Location = new System.Drawing.Point(4, 99);
            this._tvProjectItems.Name = "_tvProjectItems";
            this._tvProjectItems.SelectedImageIndex = 0;
            this._tvProjectItems.Size = new System.Drawing.Size(785, 357);
            this._tvProjectItems.TabIndex = 28;
            this._tvProjectItems.AddNode += new Jalrovel.Reegenerator.VsPackage.UI.HierarchyExplorer.CancelAddNodeHandler(this._tvProjectItems_AddNode);
            // 
            // _imageList
            // 
            this._imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this._imageList.ImageSize = new System.Drawing.Size(16, 16);
            this._imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // _lblTitlePage1
            // 
            this._lblTitlePage1.AutoSize = true;
            this._lblTitlePage1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblTitlePage1.Location = new System.Drawing.Point(12, 83);
            this._lblTitlePage1.Name = "_lblTitlePage1";
            this._lblTitlePage1.Size = new System.Drawing.Size(380, 13);
            this._lblTitlePage1.TabIndex = 27;
            this._lblTitlePage1.Text = "What project items attached to custom tools should be refreshed?";
            // 
            // _headerPage1
            // 
            this._headerPage1.BackColor = System.Drawing.SystemColors.Window;
            this._headerPage1.Description = "Project Items Selection";
            this._headerPage1.Dock = System.Windows.Forms.DockStyle.Top;
            this._headerPage1.Image = global::Jalrovel.Reegenerator.VsPackage.Properties.Resources.Renderer48;
            this._headerPage1.Location = new System.Drawing.Point(0, 0);
            this._headerPage1.Name = "_headerPage1";
            this._headerPage1.Size = new System.Drawing.Size(792, 58);
            this._headerPage1.TabIndex = 0;
            // 
            // page2
            // 
            this.page2.Controls.Add(this._pnlProgress);
            this.page2.Controls.Add(this._rtbPage2);
            this.page2.Controls.Add(this._pbWait);
            this.page2.Controls.Add(this._lblTitlePage2);
            this.page2.Controls.Add(this._headerPage2);
            this.page2.Controls.Add(this._splitter);
            this.page2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.page2.Location = new System.Drawing.Point(0, 0);
            this.page2.Name = "page2";
            this.page2.Size = new System.Drawing.Size(606, 449);
            this.page2.TabIndex = 1;
            // 
            // _pnlProgress
            // 
            this._pnlProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._pnlProgress.Controls.Add(this._progressBar);
            this._pnlProgress.Controls.Add(this._pbSuccess);
            this._pnlProgress.Controls.Add(this._lblSuccessCount);
            this._pnlProgress.Controls.Add(this._pbFail);
            this._pnlProgress.Controls.Add(this._lblFailCount);
            this._pnlProgress.Location = new System.Drawing.Point(3, 362);
            this._pnlProgress.Name = "_pnlProgress";
            this._pnlProgress.Size = new System.Drawing.Size(600, 30);
            this._pnlProgress.TabIndex = 51;
            // 
            // _progressBar
            // 
            this._progressBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this._progressBar.Location = new System.Drawing.Point(0, 0);
            this._progressBar.Name = "_progressBar";
            this._progressBar.Size = new System.Drawing.Size(538, 30);
            this._progressBar.Step = 1;
            this._progressBar.TabIndex = 46;
            // 
            // _pbSuccess
            // 
            this._pbSuccess.Dock = System.Windows.Forms.DockStyle.Right;
            this._pbSuccess.Image = global::Jalrovel.Reegenerator.VsPackage.Properties.Resources.Success16;
            this._pbSuccess.Location = new System.Drawing.Point(538, 0);
            this._pbSuccess.Name = "_pbSuccess";
            this._pbSuccess.Padding = new System.Windows.Forms.Padding(2);
            this._pbSuccess.Size = new System.Drawing.Size(16, 30);
            this._pbSuccess.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this._pbSuccess.TabIndex = 47;
            this._pbSuccess.TabStop = false;
            // 
            // _lblSuccessCount
            // 
            this._lblSuccessCount.AutoSize = true;
            this._lblSuccessCount.Dock = System.Windows.Forms.DockStyle.Right;
            this._lblSuccessCount.Location = new System.Drawing.Point(554, 0);
            this._lblSuccessCount.Name = "_lblSuccessCount";
            this._lblSuccessCount.Padding = new System.Windows.Forms.Padding(1, 8, 1, 8);
            this._lblSuccessCount.Size = new System.Drawing.Size(15, 29);
            this._lblSuccessCount.TabIndex = 49;
            this._lblSuccessCount.Text = "0";
            this._lblSuccessCount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _pbFail
            // 
            this._pbFail.Dock = System.Windows.Forms.DockStyle.Right;
            this._pbFail.Image = global::Jalrovel.Reegenerator.VsPackage.Properties.Resources.Error16;
            this._pbFail.Location = new System.Drawing.Point(569, 0);
            this._pbFail.Name = "_pbFail";
            this._pbFail.Padding = new System.Windows.Forms.Padding(2);
            this._pbFail.Size = new System.Drawing.Size(16, 30);
            this._pbFail.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this._pbFail.TabIndex = 48;
            this._pbFail.TabStop = false;
            // 
            // _lblFailCount
            // 
            this._lblFailCount.AutoSize = true;
            this._lblFailCount.Dock = System.Windows.Forms.DockStyle.Right;
            this._lblFailCount.Location = new System.Drawing.Point(585, 0);
            this._lblFailCount.Name = "_lblFailCount";
            this._lblFailCount.Padding = new System.Windows.Forms.Padding(1, 8, 1, 8);
            this._lblFailCount.Size = new System.Drawing.Size(15, 29);
            this._lblFailCount.TabIndex = 50;
            this._lblFailCount.Text = "0";
            this._lblFailCount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _rtbPage2
            // 
            this._rtbPage2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._rtbPage2.BackColor = System.Drawing.SystemColors.Control;
            this._rtbPage2.Location = new System.Drawing.Point(3, 395);
            this._rtbPage2.Name = "_rtbPage2";
            this._rtbPage2.ReadOnly = true;
            this._rtbPage2.Size = new System.Drawing.Size(600, 51);
            this._rtbPage2.TabIndex = 36;
            this._rtbPage2.TabStop = false;
            this._rtbPage2.Text = "Shows the progress on the custom tool exection on project items selected in the p" +
                "revious step.";
            // 
            // _pbWait
            // 
            this._pbWait.Image = ((System.Drawing.Image)(resources.GetObject("_pbWait.Image")));
            this._pbWait.Location = new System.Drawing.Point(558, 84);
            this._pbWait.Name = "_pbWait";
            this._pbWait.Size = new System.Drawing.Size(45, 11);
            this._pbWait.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this._pbWait.TabIndex = 3;
            this._pbWait.TabStop = false;
            this._pbWait.Visible = false;
            // 
            // _lblTitlePage2
            // 
            this._lblTitlePage2.AutoSize = true;
            this._lblTitlePage2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblTitlePage2.Location = new System.Drawing.Point(12, 82);
            this._lblTitlePage2.Name = "_lblTitlePage2";
            this._lblTitlePage2.Size = new System.Drawing.Size(184, 13);
            this._lblTitlePage2.TabIndex = 34;
            this._lblTitlePage2.Text = "Custom tool execution progress";
            // 
            // _headerPage2
            // 
            this._headerPage2.BackColor = System.Drawing.SystemColors.Window;
            this._headerPage2.Description = "Custom Tool Execution Progress";
            this._headerPage2.Dock = System.Windows.Forms.DockStyle.Top;
            this._headerPage2.Image = global::Jalrovel.Reegenerator.VsPackage.Properties.Resources.Renderer48;
            this._headerPage2.Location = new System.Drawing.Point(0, 0);
            this._headerPage2.Name = "_headerPage2";
            this._headerPage2.Size = new System.Drawing.Size(606, 58);
            this._headerPage2.TabIndex = 6;
            // 
            // _splitter
            // 
            this._splitter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._splitter.Location = new System.Drawing.Point(3, 98);
            this._splitter.Name = "_splitter";
            this._splitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // _splitter.Panel1
            // 
            this._splitter.Panel1.Controls.Add(this._lvProjectItems);
            // 
            // _splitter.Panel2
            // 
            this._splitter.Panel2.Controls.Add(this._txtTrace);
            this._splitter.Size = new System.Drawing.Size(600, 262);
            this._splitter.SplitterDistance = 96;
            this._splitter.TabIndex = 5;
            // 
            // _lvProjectItems
            // 
            this._lvProjectItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chItemName,
            this.chPath});
            this._lvProjectItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this._lvProjectItems.FullRowSelect = true;
            this._lvProjectItems.HideSelection = false;
            this._lvProjectItems.Location = new System.Drawing.Point(0, 0);
            this._lvProjectItems.MultiSelect = false;
            this._lvProjectItems.Name = "_lvProjectItems";
            this._lvProjectItems.Size = new System.Drawing.Size(600, 96);
            this._lvProjectItems.SmallImageList = this._imageList;
            this._lvProjectItems.TabIndex = 0;
            this._lvProjectItems.UseCompatibleStateImageBehavior = false;
            this._lvProjectItems.View = System.Windows.Forms.View.Details;
            this._lvProjectItems.SelectedIndexChanged += new System.EventHandler(this._lvProjectItems_SelectedIndexChanged);
            // 
            // chItemName
            // 
            this.chItemName.Text = "Name";
            this.chItemName.Width = 177;
            // 
            // chPath
            // 
            this.chPath.Text = "Path";
            this.chPath.Width = 397;
            // 
            // _txtTrace
            // 
            this._txtTrace.BackColor = System.Drawing.SystemColors.Window;
            this._txtTrace.Dock = System.Windows.Forms.DockStyle.Fill;
            this._txtTrace.Location = new System.Drawing.Point(0, 0);
            this._txtTrace.Multiline = true;
            this._txtTrace.Name = "_txtTrace";
            this._txtTrace.ReadOnly = true;
            this._txtTrace.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._txtTrace.Size = new System.Drawing.Size(600, 162);
            this._txtTrace.TabIndex = 0;
            // 
            // BulkRender
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(792, 566);
            this.Controls.Add(this._wizard);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "BulkRender";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Reegenerating...";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RunCustomTools_FormClosing);
            this._wizard.ResumeLayout(false);
            this.page1.ResumeLayout(false);
            this.page1.PerformLayout();
            this.page2.ResumeLayout(false);
            this.page2.PerformLayout();
            this._pnlProgress.ResumeLayout(false);
            this._pnlProgress.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbSuccess)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._pbFail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._pbWait)).EndInit();
            this._splitter.Panel1.ResumeLayout(false);
            this._splitter.Panel2.ResumeLayout(false);
            this._splitter.Panel2.PerformLayout();
            this._splitter.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion
	}
}
