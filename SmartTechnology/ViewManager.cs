using System;
using System.Windows.Forms;
using Zalvazo.Interfaces;
using Zalvazo.ProfileEvents;
using System.Diagnostics;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using System.Drawing;
using System.IO;
using System.Xml;
using SaiNode = Zalvazo.Common.NodeTree;

namespace SmartTechnology
{
    /// <summary>
    /// Singleton for managing SmartTechnology objects
    /// </summary>
    class ViewManager
    {
        /// <summary>
        /// The index of the drop down button (for changing view) on the tool strip
        /// </summary>
        public const int DropDownButtonIndex = 4;

        /// <summary>
        /// The point on the toolstrip to insert view buttons
        /// </summary>
        private const int InsertButtonIndex = 5;

        /// <summary>
        /// The maximum number of views to show when not using the profile button.
        /// </summary>
        private const int MaximumToolStripViewButtons = 1;

        /// <summary>
        /// Filename for the ViewStatus Xml file.
        /// </summary>
        private const string XmlViewsStatusFilename = "ViewsStatus.xml";

        /// <summary>
        /// Instance class for the Singleton
        /// </summary>
        public class Instance
        {
            /// <summary>
            /// Singleton instance
            /// </summary>
            private static readonly object Padlock = new object();
            private static volatile ViewManager m_instance = null;
            public static ViewManager Manager 
            {
                get 
                {
                    if (m_instance == null)
                    {
                        // make sure only one thread is initializing the object
                        lock (Padlock)
                        {
                            // The second check inside the lock stops two threads that both saw
                            // null from each creating a manager. The field is volatile so that the
                            // assigned instance is seen by other threads.
                            if (m_instance == null)
                                m_instance = new ViewManager();
                        }
                    }
                    return m_instance; 
                }
            }
        }

        /// <summary>
        /// Class to represent the view buttons on the toolstrip
        /// </summary>
        private class ToolStripViewButton : ToolStripButton
        {
            private bool m_highlight;
            private Color m_highlightColour = Color.LightBlue;
            private Color m_defaultColour;

            public ToolStripViewButton(int viewIndex)
            {
                ViewIndex = viewIndex;
            }

            /// <summary>
            /// The index of this view in the list 
            /// </summary>
            public int ViewIndex { get; private set; }

            /// <summary>
            /// Toggle the buttons highlight state
            /// </summary>
            public bool Highlight
            {
                set
                {
                    // Restoring the saved colour first means turning the highlight off always
                    // reverts the colour; before the first highlight there is none saved yet. The
                    // colour is only captured on a false-to-true change, so setting true twice
                    // does not overwrite the default with the highlight colour.
                    if (m_highlight)
                        BackColor = m_defaultColour;
                    if (!m_highlight && value)
                    {
                        m_defaultColour = BackColor;
                        BackColor = m_highlightColour;
                    }

                    m_highlight = value;
                }
            }

        }

        /// <summary>
        /// The list of views therefore controllers for this device/interface/seed
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<IProfileView> m_readOnlyViews;

        private ToolStripContainer m_toolStripContainer;
        private ToolStrip m_toolStrip;

        private int m_currentViewIndex = -1;
        private SaiNode.Schema.SD.Profile m_profile;
        private SaiNode.Schema.SD.Controller m_controller;

        private bool m_isSetup = false;
        private bool m_profileButtonState = false;

        private IProfileDevice m_loadedDeviceInstance;
        private Guid m_loadedAlias;

        private bool m_isDirty = false;
        private System.Collections.Generic.Dictionary<Guid, int> m_seedViewStatus = new System.Collections.Generic.Dictionary<Guid, int>();

        private Zalvazo.ProfileEditorControl.MainForm m_parent;
        private bool m_viewsVisible = false;
      
        public ViewManager()
        {
            InitEvents();
        }

        public bool ViewsVisible
        {
            get 
            {
                // Before ViewManagerSetup runs, the toolbar and container are not known, so the
                // property reads false and ignores writes.
                if(!m_isSetup)
                    return false;

                return m_viewsVisible; 
            }
            set 
            {
                if (!m_isSetup)
                    return;

                m_viewsVisible = value;

                if (m_readOnlyViews != null)
                {
                    if (m_readOnlyViews.Count > 0)
                    {
                        // A value of -1 means no view is selected, so only the flag is stored. It
                        // is applied the next time a view is selected through CurrentViewIndex.
                        if (CurrentViewIndex >= 0)
                        {
                            PR("Number of views = " + m_readOnlyViews.Count);
                            PR("Requesting view: " + CurrentViewIndex);

                            m_readOnlyViews[CurrentViewIndex].Visible = m_viewsVisible;

                            if (m_viewsVisible)
                                PR("View now visible");
                            else
                                PR("View now not visible");
                        }
                    }
                }
            }
        }

        public bool ViewsOnTheToolbar
        {
            get
            {
                if (m_readOnlyViews != null)
                    return MaximumToolStripViewButtons < m_readOnlyViews.Count;
                return false;
            }
        }

        /// <summary>
        /// Index of the current view.
        /// </summary>
        private int CurrentViewIndex
        {
            get { return m_currentViewIndex; }
            set
            {
                // An index outside the range, including -1, clears the selection and hides the old
                // view rather than throwing. This also happens when the collection is empty.
                if(value >= 0 && value < m_readOnlyViews.Count)
                {
                    // Choosing the same view again does nothing and does not mark the status as
                    // dirty.
                    if (value == m_currentViewIndex)
                        return;

                    m_isDirty = true;
                    var dropDownButton = m_toolStrip.Items[DropDownButtonIndex] as ToolStripSplitButton;
                    var dropmenu = dropDownButton.DropDown;
                    ToolStripViewButton button = null;

                    //Set the image on the drop down button
                    m_toolStrip.Items[DropDownButtonIndex].Image = m_readOnlyViews[value].ViewIcon.ToBitmap();

                    //revert the highlighting on the button for the previous view
                    if (m_currentViewIndex != -1)
                    {
                        // The drop-down items are created in view order, so the view index is also
                        // the item index. Items that are not ToolStripViewButton give null and are
                        // skipped.
                        button = dropmenu.Items[m_currentViewIndex] as ToolStripViewButton;
                    }

                    if (button != null)
                        button.Highlight = false;

                    if (value < dropmenu.Items.Count)
                        button = dropmenu.Items[value] as ToolStripViewButton;

                    if (button != null)
                        button.Highlight = true;

                    // The new view is shown before the old one is hidden, so the panel never shows
                    // neither view.
                    m_readOnlyViews[value].Visible = m_viewsVisible;

                    //Focus hack, for swap views
                    var viewControl = m_readOnlyViews[value] as Control;
                    viewControl.Focus();

                    // The old view is hidden only after the new one is visible.
                    if(m_currentViewIndex != -1)
                        m_readOnlyViews[m_currentViewIndex].Visible = false;

                    m_currentViewIndex = value;
                    // The choice is recorded against the current seed so that SeedChanged can
                    // restore it later and SaveViewsStatus can write it out.
                    m_seedViewStatus[Seeds.Instance.CurSeed.Guid] = m_currentViewIndex;
                }
                else
                {
                    if (m_currentViewIndex != -1)
                    {
                        if (m_readOnlyViews.Count > m_currentViewIndex)
                            m_readOnlyViews[m_currentViewIndex].Visible = false;
                    }
                    m_currentViewIndex = -1;
                }
            }
        }

        /// <summary>
        /// Create the necessery additions to the form, the tool bar stuff
        /// </summary>
        public void ViewManagerSetup(Zalvazo.ProfileEditorControl.MainForm parent, ToolStripContainer toolStripContainer,
            ToolStrip toolStrip)
        {
            PR("View manager started");

            m_parent = parent;
            m_toolStripContainer = toolStripContainer;
            m_toolStrip = toolStrip;

            LoadViewsStatus();

            m_controller = Zalvazo.ProfileControl.ProfileParts.Instance.Controller;
            m_profile = Zalvazo.ProfileControl.ProfileParts.Instance.Profile;
           

            m_isSetup = true;    
        }


        /// <summary>
        /// Changes the views, swapping and adding new where needed
        /// </summary>
        /// <param name="deviceInstance"></param>
        /// <param name="alias"></param>
        public void SeedChanged(IProfileDevice deviceInstance, Guid alias)
        {
            // Nothing is rebuilt until ViewManagerSetup or a NewProfileData event has supplied
            // both the profile and the controller.
            if (m_controller == null || m_profile == null)
                return;

            if (deviceInstance == null)
                return;

            //Save this value for if we keep the same device in a seed change
            //early to stop selection to show the wrong click state in the buttons.
            int previousViewIndex = m_currentViewIndex;

            //Close all existing views
            bool found = false;
            Control foundControl = null;
            // A reselect happens only when the same device object is passed again. In that case
            // the old index is restored below instead of the saved per-seed view.
            bool reselect = (deviceInstance == m_loadedDeviceInstance);

            if (m_readOnlyViews != null && m_readOnlyViews.Count > 0)
            {
                if (m_readOnlyViews.Count > m_currentViewIndex && m_currentViewIndex >= 0)
                {
                    // The visible view of the outgoing set stays on the panel until the new views
                    // are added. This keeps the content area from showing empty in between, and
                    // the control is removed after the new views are in place.
                    foundControl = m_readOnlyViews[m_currentViewIndex] as Control;
                }
                found = true;
                foreach (IProfileView view in m_readOnlyViews)
                {
                    view.Close();
                }

                if (m_readOnlyViews.Count > MaximumToolStripViewButtons)
                {
                    if (MaximumToolStripViewButtons >= m_readOnlyViews.Count)
                        foreach (IProfileView v in m_readOnlyViews)
                            m_toolStrip.Items.RemoveAt(InsertButtonIndex);
                    else
                        m_toolStrip.Items[DropDownButtonIndex].Visible = false;
                }

                m_readOnlyViews = null;

                m_currentViewIndex = -1;
            }

            //Remove controls left on the content panel that are not the one we are supposed to keep
            for (int index = 0; index < m_toolStripContainer.ContentPanel.Controls.Count; index++)
            {
                if (foundControl != null)
                {
                    if (m_toolStripContainer.ContentPanel.Controls[index].Equals(foundControl))
                    { 
                        continue; 
                    }
                }

                m_toolStripContainer.ContentPanel.Controls.RemoveAt(index);
                // Setting the index to -1 makes the loop's increment restart the scan at 0 after
                // every removal, so the loop ends only when the one remaining control is the kept
                // view or the panel is empty.
                index = -1;
            }

            //Create new views
            m_readOnlyViews = deviceInstance.Views(alias.ToString());
            // If the device gives no views, the event broadcasts below are skipped, and
            // m_loadedDeviceInstance keeps its old value.
            if (m_readOnlyViews == null)
                return;

            PR("SeedChanged: Controller DLL has given us: " + m_readOnlyViews.Count + " views");

            //initialise the views
            for (int i = 0; i < m_readOnlyViews.Count; i++)
            {
                // Each view starts hidden and is sized to fill the content panel. Only the view
                // chosen through CurrentViewIndex is made visible.
                m_readOnlyViews[i].Visible = false;
                m_readOnlyViews[i].InitData(m_profile, m_controller);
                m_readOnlyViews[i].Size = m_toolStripContainer.ContentPanel.Size;
                m_toolStripContainer.ContentPanel.Controls.Add(m_readOnlyViews[i] as Control);
            }

            if (m_readOnlyViews.Count > MaximumToolStripViewButtons)
            {
                if (MaximumToolStripViewButtons >= m_readOnlyViews.Count)
                    InsertViewButtons();
                else
                    ViewDropDown();
            }

            // The value saved earlier may fall outside the new view list. The CurrentViewIndex
            // setter then turns it into -1 and hides the view.
            if (reselect)
                CurrentViewIndex = previousViewIndex;
            else if (m_readOnlyViews.Count > 0)
            {
                if (m_seedViewStatus.ContainsKey(Seeds.Instance.CurSeed.Guid))
                {
                    int lastView = m_seedViewStatus[Seeds.Instance.CurSeed.Guid];
                    // A stored index can be stale if the device now offers fewer views, so it is
                    // only used when it falls within the current list. Otherwise the first view is
                    // shown.
                    if (lastView < m_readOnlyViews.Count && lastView >= 0)
                    {
                        CurrentViewIndex = lastView;
                    }
                    else
                    {
                        CurrentViewIndex = 0;
                    }
                }
                else
                {
                    CurrentViewIndex = 0;
                }
            }

            if (found)
            {
                //Remove the last control after there are new ones
                if (m_toolStripContainer.ContentPanel.Controls.Count > 0)
                {
                    //nasty solution to delay the changes of view
                    m_toolStripContainer.ContentPanel.Controls[0].Visible = false;
                    // The kept old control was on the panel before the new views were added, so it
                    // sits at position 0 and is the one removed here. Hiding it first keeps it
                    // from being drawn again as it leaves.
                    m_toolStripContainer.ContentPanel.Controls.RemoveAt(0);
                }
            }

            //Broadcast the current button activated state here, after the update is complete
            //because we are not always sure that the condition in SendProfileButtonPressed (in the main form)
            //is going to be true, therefore no notificcation will occur.
            EventsInstance.Events.ProfileButtonActivatedChanged.Broadcast(new ProfileButtonActivatedChanged(m_profileButtonState));

            // View switching is enabled only when there is more than one view to cycle through.
            EventsInstance.Events.ViewButtonActivatedChanged.Broadcast(new ViewButtonActivatedChanged(
               m_readOnlyViews.Count > 1));

            m_loadedDeviceInstance = deviceInstance;
            m_loadedAlias = alias;

        }

        public void SaveViewsStatus()
        {
            // The file is written only after a view change has marked the status as dirty. The
            // flag is cleared before writing, so a failed write is not retried until the next
            // change.
            if (!m_isDirty)
                return;
            m_isDirty = false;
            var path = Zalvazo.Folders.Profile + "\\" + XmlViewsStatusFilename;

            XmlTextWriter xmlTextWriter = null;
            try
            {
                xmlTextWriter = new XmlTextWriter(path, null);
                xmlTextWriter.Formatting = Formatting.Indented;
                xmlTextWriter.Indentation = 4;
                xmlTextWriter.Namespaces = false;

                xmlTextWriter.WriteStartDocument();

                xmlTextWriter.WriteStartElement("ViewStatus");

                foreach (var kvp in m_seedViewStatus)
                {
                    xmlTextWriter.WriteStartElement("Seed");
                    xmlTextWriter.WriteStartAttribute("View");
                    xmlTextWriter.WriteValue(kvp.Value);
                    xmlTextWriter.WriteEndAttribute();
                    // Each entry is written as <Seed View="n">guid</Seed>. LoadViewsStatus reads
                    // the guid from the first child node and the index from the first attribute,
                    // so this layout has to stay as it is.
                    xmlTextWriter.WriteString(kvp.Key.ToString());
                    xmlTextWriter.WriteEndElement();
                }

                xmlTextWriter.WriteEndElement();

                xmlTextWriter.Flush();
            }
            catch (Exception e)
            {
                PR("SaveViewsStatus:" + e.ToString());
            }
            finally
            {
                if (xmlTextWriter != null)
                    xmlTextWriter.Close();
            }
        }

        /// <summary>
        /// Show the next view that we have.
        /// In the future maybe we can have a more user friendly 
        /// system for pressing buttons and showing views to an axis
        /// </summary>
        public void Event_ShowNextView(NoArgs args)
        {
            // No views are loaded before the first seed, or when the device gave none.
            if (m_readOnlyViews == null)
                return;

            int toIndex = CurrentViewIndex; 
            int viewCount = m_readOnlyViews.Count;
            toIndex++;            

            // Moving past the last view wraps round to the first. With no views selected (-1),
            // this moves to view 0. For example, with 3 views, index 2 goes to 0.
            if (toIndex >= viewCount)
                    toIndex = 0;
            
            CurrentViewIndex = toIndex;

        }

        /// <summary>
        /// Try and print to the debug output if we need to.
        /// </summary>
        /// <param name="msg"></param>
        private static void PR(string msg)
        {
            Debug.Print("ViewManager: " + msg);
        }

        private void LoadViewsStatus()
        {
            var path = Zalvazo.Folders.Profile + "\\" + XmlViewsStatusFilename;
            if (!File.Exists(path))
                return;

            // The map is cleared only when the file exists, so a missing file keeps whatever
            // entries are already in memory.
            m_seedViewStatus.Clear();

            var doc = new System.Xml.XmlDocument();
            // With no resolver set, external DTDs and entities referenced in the file are not
            // fetched while it loads.
            doc.XmlResolver = null;
            try
            {
               
                doc.Load(path);
                var seeds = doc.GetElementsByTagName("Seed");
                // A malformed entry stops reading at that point. Entries read before it stay in
                // the map, and a duplicate guid also ends the loop because Add throws.
                try
                {
                    for (int i = 0; i < seeds.Count; i++)
                    {
                        
                        var guid = new Guid(seeds[i].ChildNodes[0].Value);
                        int view = Int32.Parse(seeds[i].Attributes[0].Value);
                        m_seedViewStatus.Add(guid, view);
                    }

                }
                catch (Exception e) { PR(e.ToString()); }

            }
            catch (Exception e) { PR(e.ToString()); }
        }

        private void InitEvents()
        {
            ProfileEventsClass Events = (ProfileEventsClass)(EventsInstance.Events);
            Events.NewProfileData.Register(Event_NewProfileData);
            Events.ProfileButtonActivatedChanged.Register(Event_ProfileButtonStateTracker);
            Events.Command_ViewPressedFirstHandler(Event_ShowNextView);
            Events.SetViewByIdFirstHandler(Event_SetViewById);
            Events.LanguageChanged.Register(Event_LanguagedChanged);
        }

        #region Views
        /// <summary>
        /// Insert a button for each view on the toolstrip
        /// </summary>
        private void InsertViewButtons()
        {
            //hide the drop down button
            m_toolStrip.Items[DropDownButtonIndex].Visible = false;

            //Insert new view buttons
            for (var index = m_readOnlyViews.Count - 1; index >= 0; index--)
            {
                m_toolStrip.Items.Insert(InsertButtonIndex, PrepareButton(index));
            }
        }

        /// <summary>
        /// Add the new view buttons back to the drop down.
        /// </summary>
        private void ViewDropDown()
        {
            var viewDropDown = m_toolStrip.Items[DropDownButtonIndex] as ToolStripSplitButton;
            // A fresh drop-down is built on each rebuild, so the item positions always match the
            // indexes of the current views.
            var dropDownMenuStrip = new ToolStripDropDown();
            dropDownMenuStrip.Renderer = new Zalvazo.ProfileEditorControl.ProfileToolStripRenderer();
            
            for (int i = 0; i < m_readOnlyViews.Count; i++)
            {
                var toolButton = PrepareButton(i);
                toolButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;

                dropDownMenuStrip.Items.Add(toolButton);
            }

            viewDropDown.DropDown = dropDownMenuStrip;
            viewDropDown.Visible = true;
            viewDropDown.ForeColor = System.Drawing.Color.Black;
        }

        /// <summary>
        /// Prepare a button for insertion into the toolstrip.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private ToolStripViewButton PrepareButton(int index)
        {
            var toolButton = new ToolStripViewButton(index);
            toolButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            var iconBmp = m_readOnlyViews[index].ViewIcon.ToBitmap();
            // The icon is converted through an HBITMAP with transparent as the background colour.
            // Blue is then treated as transparent when the button is drawn.
            toolButton.Image = Image.FromHbitmap(iconBmp.GetHbitmap(Color.Transparent));
            toolButton.ImageTransparentColor = Color.Blue;
            toolButton.Text = m_readOnlyViews[index].ViewName;
            toolButton.Click += new EventHandler(Event_ViewButton_Clicked);
            toolButton.BackColor = System.Drawing.SystemColors.Window;
            return toolButton;
        }
        #endregion

        #region Events
        /// <summary>
        /// If we had a view selected make sure we update the translations
        /// also reset the information so we redraw the views
        /// </summary>
        /// <param name="e"></param>
        private void Event_LanguagedChanged(NoArgs e)
        {
            // The index is checked before the collection is used, so no view is invalidated when
            // nothing is selected.
            if (m_currentViewIndex >= 0)
            {
                if (m_readOnlyViews != null)
                {
                    m_readOnlyViews[m_currentViewIndex].Invalidate();
                }
            }
            // The views are rebuilt for the same device and alias so they pick up the new
            // language. Because the device is unchanged, the current view is kept.
            SeedChanged(m_loadedDeviceInstance, m_loadedAlias);
        }
        /// <summary>
        /// Get the state of if we are pressing the profile button on not.
        /// This will change if we should allow the show hide functionality.
        /// </summary>
        /// <param name="args"></param>
        private void Event_ProfileButtonStateTracker(ProfileButtonActivatedChanged args)
        {
            m_profileButtonState = args.Activated;
        }

        /// <summary>
        /// Requests a change for the view, if a view has this Id.
        /// </summary>
        /// <param name="args"></param>
        private void Event_SetViewById(SetViewByIdArgs args)
        {
            if (m_readOnlyViews == null)
                return;

            for (int i = 0; i < m_readOnlyViews.Count; ++i)
            {
                IProfileView view = m_readOnlyViews[i];
                if(view == null)
                    continue;
                // The match uses an ordinal, case-sensitive comparison. The first view with an
                // equal Id wins, and an unknown Id leaves the current view unchanged.
                if (0 == string.Compare(view.Id , args.Id))
                {
                    CurrentViewIndex = i;
                    return;
                }
            }

        }

        /// <summary>
        /// Event for when the profile or controller has changed, register for this event when you need to
        /// get the latest information about profile/controller.
        /// </summary>
        /// <param name="args"></param>
        private void Event_NewProfileData(NewProfileDataArgs args)
        {
            m_controller = args.Controller;
            m_profile = args.Profile;
        }

        /// <summary>
        /// Event for when a view button has been clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Event_ViewButton_Clicked(object sender, EventArgs e)
        {
            var toolButton = sender as ToolStripViewButton;
            if (toolButton == null)
                return;

            // ViewIndex was fixed when the button was created, so it refers to the view list that
            // was current at that time.
            CurrentViewIndex = toolButton.ViewIndex;

        }


        #endregion
    }
}
