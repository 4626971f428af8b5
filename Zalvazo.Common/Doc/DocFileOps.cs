using System.Windows.Forms;

namespace TorvavoDoc
{
	/// <summary>
	/// The file commands of a document: each asks to save a dirty document first, and the
	/// document's callbacks are run around the file work.
	/// </summary>
	public static class DocFileOps
	{
		/// <summary>
		/// False when the user cancels or the save fails.
		/// </summary>
		public static bool Close(IDocFileOpsParams doc)
		{
			if (QuerySaveDirtyDoc(doc) == false)
				return false;
			doc.OnClosingDoc();
			return true;
		}

		public static bool New(IDocFileOpsParams doc)
		{
			if (Close(doc) == false)
				return false;
			doc.Doc.File.New();
			doc.OnNewDoc();
			return true;
		}

		public static bool Open(IDocFileOpsParams doc)
		{
			if (QuerySaveDirtyDoc(doc) == false)
				return false;
			using (OpenFileDialog ofd = new OpenFileDialog())
			{
				doc.FileDialogSettings.BeforeShowFileOpenDialog(ofd);
				if (ofd.ShowDialog() != DialogResult.OK)
					return false;
				doc.FileDialogSettings.AfterShowFileOpenDialog(ofd);
				if (doc.Doc.File.Open(ofd.FileName) == false)
					return doc.FileOpenFailed();
			}
			doc.OnNewDoc();
			return true;
		}

		/// <summary>
		/// An untitled document is saved through Save As.
		/// </summary>
		public static bool Save(IDocFileOpsParams doc)
		{
			if (doc.Doc.Title.HasTitle == false)
				return SaveAs(doc);
			return SaveTo(doc, doc.Doc.Title.Path);
		}

		public static bool SaveAs(IDocFileOpsParams doc)
		{
			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				doc.FileDialogSettings.BeforeShowFileSaveDialog(sfd);
				if (sfd.ShowDialog() != DialogResult.OK)
					return false;
				doc.FileDialogSettings.AfterShowFileSaveDialog(sfd);
				return SaveTo(doc, sfd.FileName);
			}
		}

		private static bool SaveTo(IDocFileOpsParams doc, string path)
		{
			doc.OnSavingDoc(path);
			if (doc.Doc.File.Save(path) == false)
				return doc.FileSaveFailed();
			return true;
		}

		private static bool QuerySaveDirtyDoc(IDocFileOpsParams doc)
		{
			if (doc.Doc.Title.IsDirty == false)
				return true;
			switch (doc.PromptWantSaveDirtyDoc())
			{
				case DialogResult.Yes:
					return Save(doc);
				case DialogResult.No:
					return true;
				default:
					return false;
			}
		}
	}
}
