/*
 * Persists a WPF window's size, position and state in application settings and reapplies them
 * later. Restore reads the saved values and raises any size below the caller's. It applies them
 * only if the resulting rectangle fits inside a box spanning all monitors, and otherwise uses the
 * caller's values. Windows with ResizeMode.NoResize keep their current size and only get position
 * and state. An instance remembers its window so that RestoreWindowSize and Save can run later
 * without arguments.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace SmartTechnology
{
    class WindowRestore
    {
        /// <summary>
        /// Set by Restore; while null, RestoreWindowSize and Save do nothing.
        /// </summary>
        private System.Windows.Window m_window;
        /// <summary>
        /// Zero means no size recorded, which makes RestoreWindowSize return early.
        /// </summary>
        private double m_width;
        private double m_height;

        public WindowRestore()
        { }

        public WindowRestore(System.Windows.Window window, double width, double height, double left, double top, System.Windows.WindowState defaultState)
        { Restore(window, width, height, left, top, defaultState); }

        public static void RestoreWindowSize(System.Windows.Window window)
		{		
			// Fixed-size windows keep their own size.
			if (window.ResizeMode != ResizeMode.NoResize)
			{
				window.Width = Properties.Settings.Default.width;
				window.Height = Properties.Settings.Default.height;
			}

		}
		
        /// <summary>
        /// Size is stored only for resizable windows, but position and state are always stored
        /// before everything is persisted.
        /// </summary>
        public static void Save(System.Windows.Window window)
		{	if (window.ResizeMode != ResizeMode.NoResize)
			{
				Properties.Settings.Default.width = window.Width;
				Properties.Settings.Default.height = window.Height;
			}
			Properties.Settings.Default.left = window.Left;
			Properties.Settings.Default.top = window.Top;
			// Stored as an int and cast back to WindowState by Restore.
			Properties.Settings.Default.state = (int)window.WindowState;
			Properties.Settings.Default.Save();

		}

        public static void SetWindow(System.Windows.Window window, double setWidth, double setHeight, double setLeft, double setTop, System.Windows.WindowState setState)
		{   window.Width = setWidth;
			window.Height = setHeight;
			window.Left = setLeft; 
			window.Top = setTop;
			window.WindowState = setState;

		}

        /// <summary>
        /// Works only after Restore or Save has recorded a window and a nonzero size.
        /// </summary>
        public void RestoreWindowSize()
        { if (m_width == 0 || m_height == 0)
                return;
            if (m_window == null)
                return;
            m_window.Width = m_width;
            m_window.Height = m_height;
        }

        /// <summary>
        /// restore a window to previous glory
        /// </summary>
        public void Restore(System.Windows.Window window, double width, double height, double left, double top, System.Windows.WindowState defaultState)
		{
				try
				{
					m_window = window;

					double actWidth = width;
					double actHeight = height;
					double actLeft = left;
					double actTop = top;
					System.Windows.WindowState actState = defaultState;


					// The saved values replace the parameters, which remain as the fallback when
					// the saved rectangle doesn't fit.
					actLeft = Properties.Settings.Default.left;
					actTop = Properties.Settings.Default.top;
					actWidth = Properties.Settings.Default.width;
					actHeight = Properties.Settings.Default.height;
					actState = (System.Windows.WindowState)Properties.Settings.Default.state;
					// A window closed while minimized reopens in the caller's state, not hidden.
					if (actState == System.Windows.WindowState.Minimized)
						actState = defaultState;


					// The box's X and Y move to the lowest monitor origin but never above zero.
					// Its width is the sum of all monitor widths and its height is the tallest
					// monitor's. For example, two 1920x1080 screens at X 0 and 1920 give
					// 0,0,3840x1080.
					System.Drawing.Rectangle physicalMonitorEnclosingSize = new System.Drawing.Rectangle(0, 0, 0, 0);

					// Check all existing monitors and sums up their 'physical location' sizes
					foreach (Screen screen in Screen.AllScreens)
					{
						physicalMonitorEnclosingSize.Width += screen.Bounds.Width;
						if (physicalMonitorEnclosingSize.Height < screen.Bounds.Height)
						{
							physicalMonitorEnclosingSize.Height = screen.Bounds.Height;
						}
						if (physicalMonitorEnclosingSize.X > screen.Bounds.X)
						{
							physicalMonitorEnclosingSize.X = screen.Bounds.X;
						}
						if (physicalMonitorEnclosingSize.Y > screen.Bounds.Y)
						{
							physicalMonitorEnclosingSize.Y = screen.Bounds.Y;
						}
					}

					// Saved 300 wide against a default of 400 becomes 400.
					if (actHeight < height)
						actHeight = height;

					if (actWidth < width)
						actWidth = width;

					// Truncated to whole pixels only for the fit test.
					System.Drawing.Rectangle actWindowSize = new System.Drawing.Rectangle((int)(actLeft), (int)actTop, (int)actWidth, (int)actHeight);

					if (window.ResizeMode != ResizeMode.NoResize)
					{
						// Contains requires the whole rectangle inside the box, so a partly
						// off-screen window falls back to all defaults.
						if (physicalMonitorEnclosingSize.Contains(actWindowSize))
							SetWindow(window, actWidth, actHeight, actLeft, actTop, actState);
						else
							SetWindow(window, width, height, left, top, defaultState);
					}
					else
					{

						m_width = window.Width;
						m_height = window.Height;
						// The fit test uses that current size; the stored one is not saved for it.
						actWindowSize.Size = new System.Drawing.Size((int)m_width, (int)m_height);
						// A fixed-size window is never restored maximized.
						if (actState == System.Windows.WindowState.Maximized)
							actState = System.Windows.WindowState.Normal;
						if (physicalMonitorEnclosingSize.Contains(actWindowSize))
							SetWindow(window, m_width, m_height, actLeft, actTop, actState);
						else
							SetWindow(window, m_width, m_height, left, top, actState);
					}
				}
			
				catch (Exception ex)
                {
                    // An exception stops restoring partway and is only written to debug output.
                    System.Diagnostics.Debug.Print("WindowRestore.Restore: " + ex.Message);
                }

        }

        /// <summary>
        /// Records the current size so that a later RestoreWindowSize reapplies it.
        /// </summary>
        public void Save()
        {
            if (m_window == null)
                return;
            Save(m_window);
            m_width = m_window.Width;
            m_height = m_window.Height;
        }
    }

}
