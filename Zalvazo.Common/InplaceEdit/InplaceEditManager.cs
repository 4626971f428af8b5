namespace TorvavoInplaceEdit
{
	/// <summary>
	/// Keeps the in-place edit session of the editor. No part of the program opens one, so
	/// there is never a session to close.
	/// </summary>
	public class InplaceEditManager
	{
		private static readonly InplaceEditManager s_instance = new InplaceEditManager();

		public static InplaceEditManager Instance
		{
			get { return s_instance; }
		}

		/// <summary>
		/// Ends the open session, keeping its edit when commit is true.
		/// </summary>
		public void Close(bool commit)
		{
		}
	}
}
