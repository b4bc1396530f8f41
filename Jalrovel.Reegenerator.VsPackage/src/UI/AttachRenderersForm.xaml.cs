/*
 * Dialog that checks its AttachRenderersModel and saves it when Attach is clicked, closing with
 * DialogResult true only after Save succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalrovel.Reegenerator.VsPackage.UI {
	/// <summary>
	/// Interaction logic for AttachRenderersForm.xaml
	/// </summary>
	internal partial class AttachRenderersForm : WpfFormBase {

		public AttachRenderersModel Model { get; private set; }


		internal AttachRenderersForm(AttachRenderersModel model) {
			this.Model = model;
			InitializeComponent();
		}


		/// <summary>
		/// Minimize is turned off once the window has loaded.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			DisableMinimize();
		}



		private void Attach_Click(object sender, RoutedEventArgs e) {

			if (!Model.IsValid) {
				MessageBox.Show(this, Model.ValidationMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
				return;
			}

			// The finally block puts the cursor back even when Save throws; the early return then
			// leaves the dialog open for another try.
			Cursor oldCursor = Cursor;
			try {
				Cursor = Cursors.Wait;
				Model.Save();
			} catch (Exception ex) {
				MessageBox.Show(this, ex.Message, "Reegenerator", MessageBoxButton.OK, MessageBoxImage.Stop);
				return;
			} finally {
				Cursor = oldCursor;
			}

			DialogResult = true;
			Close();
		}


	}



}
