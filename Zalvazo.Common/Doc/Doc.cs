using System.Windows.Forms;
using Zalvazo.File;

namespace TorvavoDoc
{
	public interface IDoc
	{
		IDocTitle Title { get; }
		IDocFile File { get; }
	}

	public interface IDocTitle
	{
		bool HasTitle { get; }
		string Path { get; set; }
		bool IsDirty { get; }
	}

	public interface IDocFile
	{
		void New();
		bool Open(string path);
		bool Save(string path);
	}

	/// <summary>
	/// The callbacks DocFileOps runs a document through.
	/// </summary>
	public interface IDocFileOpsParams
	{
		IDoc Doc { get; }
		IFileDialogSettings FileDialogSettings { get; }
		bool FileOpenFailed();
		bool FileSaveFailed();
		void OnClosingDoc();
		void OnNewDoc();
		void OnSavingDoc(string path);
		DialogResult PromptWantSaveDirtyDoc();
	}

	public interface IFileDialogSettings
	{
		void BeforeShowFileOpenDialog(OpenFileDialog ofd);
		void AfterShowFileOpenDialog(OpenFileDialog ofd);
		void BeforeShowFileSaveDialog(SaveFileDialog sfd);
		void AfterShowFileSaveDialog(SaveFileDialog sfd);
	}

	/// <summary>
	/// A document over a profile file: its path (the title) and its dirty flag.
	/// </summary>
	public class Doc : IDoc, IDocTitle, IDocFile
	{
		private readonly SDFile m_file;
		private bool m_dirty;

		public Doc(SDFile file)
		{
			m_file = file;
		}

		public IDocTitle Title
		{
			get { return this; }
		}

		public IDocFile File
		{
			get { return this; }
		}

		public string Path { get; set; }

		public bool HasTitle
		{
			get { return string.IsNullOrEmpty(Path) == false; }
		}

		public bool IsDirty
		{
			get { return m_dirty; }
		}

		public void Dirty()
		{
			m_dirty = true;
		}

		public void New()
		{
			m_file.Root = null;
			Path = null;
			m_dirty = false;
		}

		public bool Open(string path)
		{
			if (m_file.Open(path) == false)
				return false;
			Path = path;
			m_dirty = false;
			return true;
		}

		public bool Save(string path)
		{
			if (m_file.Save(path) == false)
				return false;
			Path = path;
			m_dirty = false;
			return true;
		}
	}
}
