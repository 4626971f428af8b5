using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TorvavoNode = Zalvazo.Common.NodeTree;
using SD = Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.ProfileEditorControl
{
	public class ProfileDoc : TorvavoDoc.IDocFileOpsParams, TorvavoDoc.IFileDialogSettings
	{
		private Zalvazo.File.SDFile m_profile;
		private TorvavoDoc.Doc m_doc;
		private string m_lastFolder;
		private string m_commandLineProfile = string.Empty;



		public ProfileDoc()
		{
			m_profile = new Zalvazo.File.SDFile();
			m_doc = new TorvavoDoc.Doc(m_profile);
		}

		public TorvavoDoc.IDoc Doc
		{
			get { return m_doc; }
		}

		public TorvavoDoc.IFileDialogSettings FileDialogSettings
		{
			get { return this; }
		}
		public SD.Controller CurrentController
		{
			get { return Zalvazo.ProfileControl.ProfileParts.Instance.Controller; }
			set { Zalvazo.ProfileControl.ProfileParts.Instance.Controller = value; }
		}

		public SD.Profile CurrentProfile
		{
			get { return m_profile.Root as SD.Profile; }
		}

		public SD.ShiftList ShiftList
		{
			get { return CurrentController.FindChildRecursive(SD.ShiftList.StaticTag) as SD.ShiftList; }
		}

		public SD.CommandList CommandList
		{
			get { return CurrentController.FindChildRecursive(SD.CommandList.StaticTag) as SD.CommandList; }
		}

		public string CommandLineProfile
		{
			get { return m_commandLineProfile; }
		}
		public bool IsProfileLoaded
		{
			// A document counts as loaded if it has a title or has unsaved changes.
			get { return (m_doc.HasTitle || m_doc.IsDirty); }
		}

		public bool IsDirty
		{
			get { return m_doc.IsDirty; }
		}

		private static string Untitled
		{
			get { return Pr0fileEditorForms.Localize.Untitled; }
		}

		private static string AppName
		{
			get { return Pr0fileEditorForms.Localize.ProfileEditor; }
		}

		public class Instance
		{
			static readonly object Padlock = new object();
			static volatile ProfileDoc m_instance = null;

			/// <summary>
			/// Lazy singleton using double-checked locking. The volatile field keeps other threads
			/// from seeing a half-built instance.
			/// </summary>
			public static ProfileDoc Profile
			{
				get
				{
					if (m_instance == null)
					{
						lock (Padlock)
						{
							if (m_instance == null)
								m_instance = new ProfileDoc();
						}
					}
					return m_instance;
				}
			}
		}

		private static string ExtensionFilters
		{
			get
			{
				StringBuilder filter = new StringBuilder();
				string profilesDescription = Pr0fileEditorForms.Localize.Profiles;
				string allFilesDescription = Pr0fileEditorForms.Localize.AllFiles;
				// Falls back to fixed English labels when the localized text is missing or empty.
				filter.AppendFormat(
					"{0}|*.pr0|{1}|*.*",
					string.IsNullOrEmpty(profilesDescription) ? "Profiles" : profilesDescription,
					string.IsNullOrEmpty(allFilesDescription) ? "All Files" : allFilesDescription);
				return filter.ToString();
			}
		}

		public void SetDirty()
		{
			m_doc.Dirty();
		}

		public void SetInitialDirectory(string folder)
		{
			if (string.IsNullOrEmpty(folder))
				return;

			m_lastFolder = folder;
			// The folder is created if it does not exist. Empty or null input leaves the last
			// folder unchanged.
			Directory.CreateDirectory(m_lastFolder);
		}

		/// <summary>
		/// Sets the dirty flag and processes any node updates
		/// </summary>
		/// <param name="args"></param>
		public void DataChangeHandler(Zalvazo.CustomArgs.ControlDataChangeArgs args)
		{
			object data = args.Data;
			bool flagDirty = true;

			//	The current profile will always be the last profile set (for multiple instances).
			//	Do not set the dirty flag if the control issued the event and has been instructed to
			//	not set the save flag in the node.  This is to allow immediate updates
			//	of the control that are not a change to the profile, ie, wheel throw speed
			//	was set with the joystick connected that gave the speed information (fasten
			//	seat belt!).

			if (m_profile != null)
			{
				TorvavoNode.Base dataAsNode = data as TorvavoNode.Base;
				if (dataAsNode != null)
				{
					flagDirty = dataAsNode.UpSaveFlag(true);
				}
			}
			if (flagDirty)
				m_doc.Dirty();

			// The fallback chain is refreshed after every change, dirty or not.
			SD.ShiftList.UpdateFallbacks(ShiftList);
		}

		/// <summary>
		/// Before adding a shift, we want to update the template indexes
		/// so they don't change during the add operations or after.
		/// </summary>
		/// <param name="args"></param>
		public void ShiftStateAddedHandler(Zalvazo.CustomArgs.ShiftStateAddedArgs args)
		{
			// true forces a full re-index of all shifts even if indexing was already done.
			UpdateTemplateIndexes(true);
		}

		/// <summary>
		/// If a shift is deleted then the inheritance order may have changed
		/// so we need to update the fallback chain.
		/// </summary>
		public void ShiftStateDeletedHandler(Zalvazo.CustomArgs.ShiftStateDeletedArgs args)
		{
			SD.ShiftList.UpdateFallbacks(ShiftList);
		}

		/// <summary>
		/// We need to augment the Profile because this can be called after the device is registered.
		/// We need to make sure all the nodes that may be added are present in the profile we
		/// received as a reference.
		/// </summary>
		public void CurrentSeedChanged(Zalvazo.CustomArgs.SeedChangedArgs args)
		{
			Zalvazo.DeviceSeeds.Seed seed = args.Seed;

			// want to close an editing session before showing a new set of controls
			TorvavoInplaceEdit.InplaceEditManager.Instance.Close(true);

			// With no root this does nothing. The root is set by CreateEmptyProfile in OnNewDoc
			// before this is called from there.
			if (m_profile.Root != null)
			{
				if (seed == null)
					return;

				// The order matters. Nodes must exist before template indexes are built, and the
				// fallback chain and axis bands are handled after the index pass.
				SD.Profile profile = AsProfile(m_profile.Root);
				CurrentController = seed.AddTo(profile);
				AddMissingNodes(profile, CurrentController, seed);
				// Passing false means indexing runs only when the control list has no indexed
				// controls yet.
				UpdateTemplateIndexes(false);
				SD.ShiftList.UpdateFallbacks(ShiftList);
				AddMissingAxisBands(CurrentController);

				Zalvazo.ProfileControl.ProfileParts.Instance.Profile = CurrentProfile;
				Zalvazo.ProfileEvents.EventsInstance.Events.NewProfileData.Broadcast(
							new Zalvazo.CustomArgs.NewProfileDataArgs(CurrentProfile, CurrentController));

			}
		}

		public void OnLoadForm(object sender, EventArgs e)
		{
			string commandLineFileName = Zalvazo.ProfileEvents.STCommandLineArgs.FileName;
			// A valid existing file among the unrecognised arguments overrides the named file
			// argument. When several are valid, the last one wins.
			foreach (string fname in Zalvazo.ProfileEvents.STCommandLineArgs.UnknownArguments)
			{
				if (String.IsNullOrEmpty(fname) == false && System.IO.File.Exists(fname) == true)
					commandLineFileName = fname;
			}
			if (String.IsNullOrEmpty(commandLineFileName) == false && System.IO.File.Exists(commandLineFileName) == true)
			{
				m_commandLineProfile = commandLineFileName;
				m_doc.File.Open(commandLineFileName);
			}
			else
			{
				m_doc.File.New();
			}

			// OnNewDoc runs after both open and new, so the controller and seed nodes are always
			// attached at startup.
			OnNewDoc();
		}


		public void Print(Control parent)
		{
			WelraVex.Pr0filePrinter printer = new WelraVex.Pr0filePrinter();

			printer.Artist.PageNumberString = Pr0fileEditorForms.Localize.PrintPageNumberString;
			printer.Artist.MouseString = Pr0fileEditorForms.Localize.PrintMouseString;
			printer.Artist.MouseXString = Pr0fileEditorForms.Localize.PrintMouseXString;
			printer.Artist.MouseYString = Pr0fileEditorForms.Localize.PrintMouseYString;
			printer.Artist.DocumentName = Pr0fileEditorForms.Localize.PrintDocumentName;
			if (printer.SetProfileData(m_profile.Root, CurrentController.Guid))
				printer.Print(parent);
		}

		public void PrintPreview(Control parent)
		{
			WelraVex.Pr0filePrinter printer = new WelraVex.Pr0filePrinter();

			printer.Artist.PageNumberString = Pr0fileEditorForms.Localize.PrintPageNumberString;
			printer.Artist.MouseString = Pr0fileEditorForms.Localize.PrintMouseString;
			printer.Artist.MouseXString = Pr0fileEditorForms.Localize.PrintMouseXString;
			printer.Artist.MouseYString = Pr0fileEditorForms.Localize.PrintMouseYString;
			printer.Artist.DocumentName = Pr0fileEditorForms.Localize.PrintDocumentName;
			if (printer.SetProfileData(m_profile.Root, CurrentController.Guid))
				printer.PrintPreview(parent);
		}

		public bool FileOpenFailed()
		{
			Zalvazo.MessageBox.RtlAwareMessageBox.MessageBoxOK(Pr0fileEditorForms.Localize.FileOpenFailed, string.Empty);
			return false;
		}

		public bool FileSaveFailed()
		{
			Zalvazo.MessageBox.RtlAwareMessageBox.MessageBoxOK(Pr0fileEditorForms.Localize.FileSaveFailed, string.Empty);
			return false;
		}

		public void OnClosingDoc()
		{
		}

		/// <summary>
		/// An empty root is replaced by a new untitled profile before the current seed is applied.
		/// </summary>
		public void OnNewDoc()
		{
			SD.Profile profile = AsProfile(m_profile.Root);
			if (profile == null)
				profile = CreateEmptyProfile();

			Zalvazo.ProfileControl.ProfileParts.Instance.Profile = CurrentProfile;
			CurrentSeedChanged( new Zalvazo.CustomArgs.SeedChangedArgs( Zalvazo.DeviceSeeds.Seeds.Instance.CurSeed) );
		}

		public void OnSavingDoc(string path)
		{
			// save the correct CommandList rid
			Zalvazo.DeviceSeeds.Seeds.Instance.EnsureControllerMarkedAsSave(m_profile.Root);

			// sync up the CommandList to the Assigned seed.Commands in extreme need
			Zalvazo.DeviceSeeds.Seeds.Instance.EnsureAssignedSeedCommandsAreSavedToCommandList(m_profile.Root);

			SD.Profile profile = m_profile.Root as SD.Profile;
			profile.Name = String.IsNullOrEmpty(path) ? String.Empty : Path.GetFileNameWithoutExtension(path);
		}

		public DialogResult PromptWantSaveDirtyDoc()
		{
			// An untitled document shows the localized "Untitled" in the prompt instead of a path.
			string title = m_doc.HasTitle ? m_doc.Path : Untitled;
			string queryString = Pr0fileEditorForms.Localize.DoUWant2SaveChanges2;
			StringBuilder message = new StringBuilder();
			message.AppendFormat(queryString, title);
            return Zalvazo.MessageBox.RtlAwareMessageBox.ShowMessage(message.ToString(), AppName, MessageBoxButtons.YesNoCancel);
		}

		public void BeforeShowFileOpenDialog(OpenFileDialog ofd)
		{
			ofd.InitialDirectory = String.IsNullOrEmpty(m_lastFolder) ? m_doc.Path : m_lastFolder;
			ofd.Filter = ExtensionFilters;
		}

		public void AfterShowFileOpenDialog(OpenFileDialog ofd)
		{
			m_lastFolder = Path.GetDirectoryName(ofd.FileName);
		}

		public void BeforeShowFileSaveDialog(SaveFileDialog sfd)
		{
			// An untitled document gets the placeholder name, and the filter stays at its default.
			bool isUntitled = !m_doc.HasTitle;
			sfd.FileName = isUntitled ? Untitled : m_doc.Path;
			sfd.InitialDirectory = String.IsNullOrEmpty(m_lastFolder) ? m_doc.Path : m_lastFolder;
			sfd.DefaultExt = ".pr0";
			sfd.Filter = ExtensionFilters;

			if (isUntitled == false)
			{
				string ext = Path.GetExtension(m_doc.Path);
				// A titled file without the .pr0 extension preselects the "All Files" filter,
				// which is index 2 because the filter index counts from 1.
				if (ext != "." + sfd.DefaultExt)
					sfd.FilterIndex = 2;
			}
		}

		public void AfterShowFileSaveDialog(SaveFileDialog sfd)
		{
			m_lastFolder = Path.GetDirectoryName(sfd.FileName);
		}

		/// <summary>
		/// Makes the assignment list mirror the control list's order and nesting by Hid. Matching
		/// assignments are detached and then re-attached in control-list order, recursing into
		/// their children. Controls with no matching assignment get a non-saved clone. Assignments
		/// whose Hid matches no control stay detached and are dropped from the list.
		/// </summary>
		private static void EnsureCorrectOrderedCopyOf(TorvavoNode.Base controllistNode,
														TorvavoNode.Base assignmentListNode)
		{
			List<SD.NodeControl> nodeList = new List<SD.NodeControl>();

			// find all the assignments and remove them
			foreach (TorvavoNode.Base chld in assignmentListNode)
			{
				SD.NodeControl nc = chld as SD.NodeControl;
				if (nc != null)
					nodeList.Add(nc);
			}

			// Detaching happens before re-adding, so re-parenting appends nodes in control-list
			// order and does not keep their old positions.
			nodeList.ForEach(delegate(SD.NodeControl c)
			{
				c.Parent = null;
			});

			foreach (TorvavoNode.Base chld in controllistNode)
			{
				SD.NodeControl cCopy = chld as SD.NodeControl;
				if (cCopy != null)
				{
					// find an assignment with the same hid as the copy
					SD.NodeControl a = nodeList.Find(c => c.Hid == cCopy.Hid);
					if (a == null)
					{
						cCopy.CloneNoSave(assignmentListNode);
					}
					else
					{
						// recursively assign the members in order
						a.Parent = assignmentListNode;
						// The name is cleared on every re-attached assignment.
						a.Name = null;
						EnsureCorrectOrderedCopyOf(cCopy, a);
					}
				}
			}
		}

		private static SD.Profile AsProfile(TorvavoNode.Base root)
		{
			return root as SD.Profile;
		}

		/// <summary>
		/// Creates any missing lists as nodes marked not to save, so they exist for editing but are
		/// written out only when something sets their save flag.
		/// </summary>
		private static void AddMissingNodes(SD.Profile profile, SD.Controller controller, Zalvazo.DeviceSeeds.Seed seed)
		{
			SD.CommandList commandList = profile.FindChild(SD.CommandList.StaticTag) as SD.CommandList;
			if (commandList == null)
			{
				commandList = SD.CommandList.CreateNode(profile);
				commandList.Save = false;
			}

			SD.BlastList bl = profile.FindChild(SD.BlastList.StaticTag) as SD.BlastList;
			if (bl == null)
			{
				bl = SD.BlastList.CreateNode(profile);
				bl.Save = false;
			}

			SD.ControlList c = controller.FindChild(SD.ControlList.StaticTag) as SD.ControlList;
			if (null == c)
			{
				c = SD.ControlList.CreateNode(controller);
				c.Save = false;
			}
			// sync up with the device's controllist which is the most up to date
			SD.ControlList seedControlList = seed.Controller.FindChildRecursive(SD.ControlList.StaticTag) as SD.ControlList;
			if (seedControlList != null && c != null)
			{
				// Only inject a controllist from the seed when the profile is opened by an
				// older editor without a controllist.  If we already have one, only use the
				// seed controllist to update if the child count does not match.
				if (seedControlList.NChildren != c.NChildren)
				{
					SD.ControlList seedList = seedControlList.CloneEnsureSave(null) as SD.ControlList;
					seedList.InsertBefore(c);
					c.Parent = null;
					c.Save = false;
					c = seedList;
				}
			}

			SD.ShiftList sl = controller.FindChild(SD.ShiftList.StaticTag) as SD.ShiftList;
			if (null == sl)
			{
				sl = SD.ShiftList.CreateNode(controller);
				sl.Save = false;
			}

			foreach (TorvavoNode.Base chld in sl)
			{
				SD.Shift s = chld as SD.Shift;

				if (s != null)
				{
					SD.SelectionSet ss = s.FindChild(SD.SelectionSet.StaticTag) as SD.SelectionSet;
					if (null == ss)
					{
						ss = SD.SelectionSet.CreateNode(s);
						ss.Save = false;
					}

					SD.AssignmentList a = s.FindChild(SD.AssignmentList.StaticTag) as SD.AssignmentList;
					if (null == a)
					{
						a = SD.AssignmentList.CreateNode(s);
						a.Save = false;
					}

					EnsureCorrectOrderedCopyOf(c, a);

					AddHatBands(c, a);

					AddSensitivityNodes(a);
				}
			}

			// Add the not saved node with a default shift
			{
				TorvavoNode.NotSavedNode notSave = sl.FindChild(TorvavoNode.NotSavedNode.StaticTag) as TorvavoNode.NotSavedNode;
				if (notSave == null)
				{
					notSave = new TorvavoNode.NotSavedNode(sl);
				}

				SD.Shift s = notSave.FindChild(SD.Shift.StaticTag) as SD.Shift;
				if (null == s)
				{
					s = SD.Shift.CreateNode(notSave);
					s.Guid = System.Guid.NewGuid();
					// The default shift falls back to itself, ending its own fallback chain.
					s.Fallback = s.Guid;
					s.Save = false;
				}

				SD.SelectionSet ss = s.FindChild(SD.SelectionSet.StaticTag) as SD.SelectionSet;
				if (null == ss)
				{
					ss = SD.SelectionSet.CreateNode(s);
					ss.Save = false;
				}

				SD.AssignmentList a = s.FindChild(SD.AssignmentList.StaticTag) as SD.AssignmentList;
				if (null == a)
				{
					// Unlike the other created nodes, this assignment list does not have Save set
					// to false here.
					a = SD.AssignmentList.CreateNode(s);
				}

				EnsureCorrectOrderedCopyOf(c, a);

				AddHatBands(c, a);

				AddSensitivityNodes(a);
			}
		}

		/// <summary>
		/// Mouse X and Y axes always get a sensitivity child, and it is saved even if newly
		/// created.
		/// </summary>
		private static void AddSensitivityNodes(SD.AssignmentList assignmentList)
		{
			foreach (TorvavoNode.Base chld in assignmentList)
			{
				SD.ControlAxis a = chld as SD.ControlAxis;
				if (a != null)
				{
					if (a.RoleType == SD.PersistRole.EnumRoleType.MouseX)
					{
						SD.MouseX mx = a.FindChild(SD.MouseX.StaticTag) as SD.MouseX;
						if (null == mx)
						{
							mx = SD.MouseX.CreateNode(a);
							mx.Save = true;
						}
					}

					if (a.RoleType == SD.PersistRole.EnumRoleType.MouseY)
					{
						SD.MouseY my = a.FindChild(SD.MouseY.StaticTag) as SD.MouseY;
						if (null == my)
						{
							my = SD.MouseY.CreateNode(a);
							my.Save = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Only hats that also appear in the control list get their bands completed.
		/// </summary>
		private static void AddHatBands(SD.ControlList controllist,SD.AssignmentList assignmentList)
		{
			foreach (TorvavoNode.Base x in assignmentList)
			{
				SD.ControlHat h = x as SD.ControlHat;
				if (h != null)
				{
					uint hid = h.Hid;
					SD.ControlHat c = SD.ControlProgrammable.FindProgrammableControl(hid,controllist) as SD.ControlHat;
					if (c != null)
					{
						SD.Bands bands = h.FindChild(SD.Bands.StaticTag) as SD.Bands;
						if (bands == null)
						{
							bands = SD.Bands.CreateNode(h);
							bands.Save = false;
						}

						// Need 9 bands, 0-7 plus 0 degree direction.
						// Profiles created with the 2008 editor and earlier may only have 8 bands
						if (bands.NChildren < 9)
						{
							// Detaches every existing band first so that the full set can be
							// re-added in sorted order below.
							List<SD.Band> movelist = new List<SD.Band>();
							bands.ForEach( b =>
							{
								SD.Band tmpb = b as SD.Band;
								if (tmpb != null)
								{
									movelist.Add(tmpb);
								}
							});
							movelist.ForEach(b => b.Parent = null);
							// Appends the missing bands up to 9. Each new band takes the lowest
							// value from 0 to 8 not yet used. Example: existing values 0..7 give
							// one new band with value 8. Existing values 0,2 give new bands
							// 1,3,4,5,6,7,8.
							for (uint i = (uint)bands.NChildren, n = 9; i < n; ++i)
							{
								SD.Band bn = SD.Band.CreateNode(null);
								bn.Save = false;
								bn.Value = n;
								uint value;
								for (value = 0; value < n; ++value)
								{
									SD.Band bfind = movelist.Find(b => b.Value == value);
									if (bfind == null)
									{
										bn.Value = value;
										movelist.Add(bn);
										break;
									}
								}
								bn.CommandNode = null;
							}
							// Sorts by value and then re-parents, so the children of bands end up
							// in ascending value order. Values are at most 8, so the unsigned
							// difference cast to int stays a small signed number.
							movelist.Sort( (lhs, rhs) => (int)(lhs.Value - rhs.Value));
							movelist.ForEach(b => b.Parent = bands);
						}
					}
				}
			}
		}

		/// <summary>
		/// Any profiles that have missing sensitivity for an axis control will
		/// get the default values added.
		/// </summary>
		/// <param name="controller"></param>
		private static void AddMissingAxisBands(SD.Controller controller)
		{
			SD.ShiftList shiftList = controller.FindChild(SD.ShiftList.StaticTag) as SD.ShiftList;
			if (shiftList != null)
			{
				foreach (TorvavoNode.Base chld in shiftList)
				{
					SD.Shift shift = chld as SD.Shift;
					if (shift != null)
					{
						foreach (TorvavoNode.Base c in shift.Controls)
						{
							SD.ControlAxis a = c as SD.ControlAxis;
							if (a != null && a.RoleType == SD.PersistRole.EnumRoleType.RawAnalog)
							{
								SD.Bands b = a.FindChild(SD.Bands.StaticTag) as SD.Bands;
								if (b == null)
								{
									b = SD.Bands.CreateNode(a);
								}
								b.Save = true;

								if (b.HasChildren == false)
								{
									SD.Band band = SD.Band.CreateNode(b);
									band.Value = 100;
									band.Save = true;
								}
							}
						}
					}
				}
			}
		}
		

		/// <summary>
		/// We remove the old template index and assign a new index which is
		/// used to index into the current control list.  
		/// The template indexes need to be updated since shifts can be
		/// inserted in a profile file at a different place than the
		/// order they were added in a 'blank' profile.  The template
		/// indexes can appear out of order when loaded from disk.
		/// The shift list can also contain nodes that aren't in the controllist.
		/// For example, a profile could be created in Programmer (compound usages)
		/// and contain nodes in the controllist that aren't in the Operator controllist.
		/// </summary>
		/// 
		/// <param name="shiftAdded">Means we've already done a template update, we shouldn't have.</param>
		private void UpdateTemplateIndexes(bool shiftAdded)
		{
			SD.ControlList controlList = CurrentController.FindChildRecursive(SD.ControlList.StaticTag) as SD.ControlList;
			SD.ShiftList shiftList = ShiftList;
			if (controlList == null)
			{
				PR("No control list for this device");
				return;
			}
			if (controlList.Controls.Count > 0 && !shiftAdded)
			{
				PR("UpdateTemplateIndexes: Indexing has already been done");
				return; // indexing has already been done
			}
			
			SD.NodeControl t;//template
			SD.NodeControl c;//inherited
			SD.Shift s;
			int tindex = 0;
			int uindex = 0;

			if (shiftAdded)
			{
				foreach (TorvavoNode.Base shiftchld in shiftList)
				{
					s = shiftchld as SD.Shift;
					if (s != null)
					{
						s.Controls.Clear();
					}
				}
			}

			// tindex carries the running flat index across controls. It takes the value returned
			// for the last shift processed, so every shift is assumed to consume the same number
			// of slots per control.
			for (int cIndex = 0; cIndex < controlList.NChildren; cIndex++)
			{
				t = controlList.GetChild(cIndex) as SD.NodeControl;
				if (t != null)
				{
					foreach (TorvavoNode.Base shiftchld in shiftList)
					{
						s = shiftchld as SD.Shift;
						if (s != null)
						{
							c = s.GetChildControl(cIndex);
							uindex = AssignIndexesAndTemplates(controlList, s, t, c, tindex);
						}
					}
					tindex = uindex;
				}
			}
		}

		/// <summary>
		/// Walks template and control depth-first in parallel. It inserts each control at the flat
		/// index given and records the template once at that same index. The return value is the
		/// next free index. A null control stops descent, so that subtree adds no slots.
		/// </summary>
		private int AssignIndexesAndTemplates(SD.ControlList controlList, SD.Shift shift, SD.NodeControl template, SD.NodeControl control, int index)
		{
			if (control != null)
			{
				control.Template = template;
				shift.Controls.Insert(index, control);
				if (controlList.Controls.Contains(template) == false)
				{
					PR("NodeControl - " + index + ") 0x" + template.Hid.ToString("x") + " : " + template.Name + " - " + template.ToString());
					template.Index = index;
					controlList.Controls.Insert(index, template);
				}
				index++;
				if (template.HasChildren)
				{
					for (int x = 0; x < template.NChildren; ++x)
					{
						// A child template with no matching control child still recurses, but it
						// adds nothing because control is null there.
						SD.NodeControl t = template.GetChild(x) as SD.NodeControl;
						SD.NodeControl c = control.GetChild(x) as SD.NodeControl;
						if (t != null)
						{
							index = AssignIndexesAndTemplates(controlList, shift, t, c, index);
						}
					}
				}
			}
			return index;
		}


		private SD.Profile CreateEmptyProfile()
		{
			SD.Profile profile = new SD.Profile(null);
			profile.Name = Untitled;
			profile.Version = 3;
			profile.Save = true;
			m_profile.Root = profile;
			return profile;
		}

		private void PR(string msg)
		{
		}
	}

	public class ProfileDocEventArgs : EventArgs
	{
		private SD.Profile m_profile;
		private SD.Controller m_controller;

		public ProfileDocEventArgs(SD.Profile profile, SD.Controller controller)
		{
			m_profile = profile;
			m_controller = controller;
		}

		public SD.Profile Profile
		{
			get { return m_profile; }
		}


		public SD.Controller Controller
		{
			get { return m_controller; }
		}
	}
}
