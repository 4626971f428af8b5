using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Drawing.Printing;

using Zalvazo.Common.NodeTree.Schema.SD;

namespace WelraVex
{
	// This class is all about drawing a table, with controls as the columns, and shifts as the rows
	// The math on printing this table is all held within this class

	class GridPage
	{
		/// <summary>
		/// Height of the shift header row, the tallest header measured across all shifts, capped at
		/// one unit less than the clip height.
		/// </summary>
		private float m_headerheight = 0;

		private int m_startshift = 0;	// the shift we start drawing at (which can over multiple pages)
		private int m_startcontrol = 0;	// the control we start drawing at (which can over multiple pages)
		/// <summary>
		/// Only set when a column runs out of vertical room. Every column on a page stops at the
		/// same control because row heights are shared.
		/// </summary>
		private int m_nextstartcontrol = 0;	// the control we start the next page at, or if all the controls fit, is zero
		
		private bool m_firsttime = true;		    // true only the first time DrawPage is called per document
		/// <summary>
		/// Keyed by shift Guid. Each width is the widest of that shift's header and all of its
		/// cells, capped at one unit less than the clip width.
		/// </summary>
		private Dictionary<Guid, float> m_widths;			// shift - width map map
		/// <summary>
		/// Keyed by control Hid. Each height is the tallest cell for that control across all
		/// shifts, so rows line up between columns.
		/// </summary>
		private Dictionary<uint, float> m_heights;			// control - height map
		
		internal GridPage()
		{
			m_widths = new Dictionary<Guid, float>();
			m_heights = new Dictionary<uint, float>();
		}

		internal void ResetDocument()
		{
			// called once before printing a document
			m_firsttime = true;
			m_widths.Clear();
			m_heights.Clear();
			m_headerheight = 0;
			m_startshift = 0;
			m_startcontrol = 0;
			m_nextstartcontrol = 0;
		}

		/// <summary>
		/// Draws one page of the grid and returns true when another page is needed. State carries
		/// from one call to the next, so ResetDocument must run before each print or preview.
		/// </summary>
		internal bool DrawPage(Graphics g, ProfileArtist artist, ProfileHelper helper, RectangleF pagerect)
		{
			// this is the public function used by the wrapper
			// the wrapper calls the artist to draw the header, and this area is subtracted from the totall pagerect that is passed in to this function
			// the remaining part of the pagerect (which is passed in to this function) is where the grid resides

			// just called once per document, to cacl the widths and heights, before printing
			if (m_firsttime)
			{
				m_firsttime = false;
				// Sizes are measured with the first page's Graphics and then reused for every
				// page, so all pages share column widths and row heights.
				CalculateGrid(g, artist, helper);
			}

			// draw the grid
			// when we return true we are send to this function again, and an new page is inserted
			return DrawGrid(g, artist, helper, pagerect);
		}

		/// <summary>
		/// Shifts are taken in the outer loop so that each shift's width entry exists before
		/// CalculateControlSize reads it with the indexer.
		/// </summary>
		private void CalculateGrid(Graphics g, ProfileArtist artist, ProfileHelper helper)
		{
			// this calclates the size of the columns and cells
			// this function is called once, on the first pass before anything is printed
			// it is resposible for storing the column widhts and cell heights in this page wrapper
			// subsequent passes use the stored widths and height to draw each page

			System.Drawing.RectangleF clientrect = g.VisibleClipBounds;

            m_widths.Clear();                   // dictionary of widths, shift guid = key, float width = value
            m_heights.Clear();                  // dictionary of heights, control hid = key, float width = value

			// iterate though all the shifts
			// take the tallest shift name, as they may be different heights depending on the story
			// and also create a dictionry or col widths, based on the max(shift, each control)

			for (int shiftindex = 0; shiftindex < helper.NumberOfShifts; shiftindex++)
			{
				Shift shift = helper.Shift(shiftindex);
				CalculateShiftSize(g, shift, artist, helper, clientrect);

				for (int controlindex = 0; controlindex < helper.NumberOfControls; controlindex++)
				{
					NodeControl ctrl = helper.Control(controlindex);
					CalculateControlSize(g, ctrl, artist, helper, shift, clientrect);
				}
			}
		}
		private void CalculateShiftSize(Graphics g, Shift shift, ProfileArtist artist, ProfileHelper helper, RectangleF clientrect)
		{
			string commandname = helper.GetShiftCommandName(shift);
			string fallbackname = ProfileHelper.GetFallbackName(shift);

			SizeF size = artist.MeasureShiftHeader(g, shift.Name, commandname, fallbackname);

			// The cap keeps a single header from being taller than the clip area. Without it, no
			// page could ever hold it.
			m_headerheight = Math.Min(Math.Max(m_headerheight, size.Height), clientrect.Height - 1);
			m_widths[shift.Guid] = Math.Min(size.Width, clientrect.Width - 1);
		}


		private void CalculateControlSize(Graphics g, NodeControl ctrl, ProfileArtist artist, ProfileHelper helper, Shift shift, RectangleF clientrect)
		{
			// this calculates and updates the column widths given the control name size
			// note the control lables (along the top of the page) are not rotated
			SizeF size = new SizeF();
			if (helper.IsShiftButton(ctrl.Hid))
			{
				size = artist.MeasureControlShiftButton(g, ctrl.Name);
			}
			else
			{
				NodeControl assignment = helper.GetAssignment(shift, ctrl.Hid);
				if (assignment == null)
				{
					SizeF refsize = g.MeasureString(ctrl.Name, artist.ControlNameFont);
					size = new SizeF(refsize.Width + artist.ControlPadding.Horizontal, refsize.Height + artist.ControlPadding.Vertical);
				}
				else
				{
					ControlAxis axis = assignment as ControlAxis;
					ControlButton button = assignment as ControlButton;
					ControlHat hat = assignment as ControlHat;
					if (axis != null)
					{
						size = artist.MeasureControlAxis(g, ctrl.Name, axis, helper);

					}
					else if (button != null)
					{
						bool isassigned;
						size = artist.MeasureControlButton(g, GetButtonString(ctrl.Name, button, helper, out isassigned));
					}
					else if (hat != null)
					{
						bool is8way = false;
						ControlHat hatcontrol = ctrl as ControlHat;
						if (hatcontrol != null)
						{
							// A hat whose Way is 8 or 9 is measured as 8-way. Every other value is
							// measured as the other layout.
							is8way = (hatcontrol.Way == 9) || (hatcontrol.Way == 8);
						}
						size = artist.MeasureControlHat(g, ctrl.Name, is8way, hat, helper);

					}
				}
			}

			{
				// calc the tallest control
				float height;
				if (m_heights.TryGetValue(ctrl.Hid, out height))
				{
					// Capping at height minus one keeps a row from being taller than the clip
					// area. The grid below the header is shorter still, so DrawGrid lets a row
					// that no page holds overflow the page it starts.
					m_heights[ctrl.Hid] = Math.Min(Math.Max(size.Height, height), clientrect.Height - 1);
				}
				else
				{
					// The first measurement is stored without the cap. The cap only takes effect
					// once a second shift updates this control.
					m_heights[ctrl.Hid] = size.Height;
				}
			}
			{
				// calc the widest column
				float width = Math.Max(m_widths[shift.Guid], size.Width);
				// Capping the width this way lets at least one column fit, as long as pagerect is
				// not narrower than the clip bounds.
				width = Math.Min(width, clientrect.Width - 1);
				m_widths[shift.Guid] = width;
			}
		}


		/// <summary>
		/// Pages go across the shifts first, then down the controls. For example, 10 shifts where 4
		/// fit per page and rows that need two pages print as shifts 0-3, 4-7, 8-9 over the first
		/// rows, then the same column groups again over the remaining rows.
		/// </summary>
		private bool DrawGrid(Graphics g, ProfileArtist artist, ProfileHelper helper, RectangleF pagerect)
		{
			// this code assumes all the margins for the graph have been calculated, so no panic needed
			// here on block, it will be splat on the document but there might be overspill onto multiple pages

			bool morepagesrequired = false;

			// calc the actual width of the widest cell, and by printing this value we can center the page
			// note that we cannot 'tally' up what we print as this might spill over into multiple pages
			float totalwidth = 0;
			// Only measures how many columns fit, so the block that fits can be centered
			// horizontally. For example, 300 of 500 wide gives leftpos = Left + 100.
			for (int shiftindex = m_startshift; shiftindex < helper.NumberOfShifts; shiftindex++)
			{
				Shift shift = helper.Shift(shiftindex);
				float shiftwidth = m_widths[shift.Guid];
				if (totalwidth + shiftwidth > pagerect.Width)
				{
                    // oversize
                    break;
                }
				totalwidth += shiftwidth;
			}
			// Zero means not even the first remaining column fits. The exception stops paging
			// instead of returning true forever.
			if (totalwidth == 0)
			{
                // dont bother throwing an internal error, the wrapper already cacluted if this thing will fit...
				throw new PageWontFitException();
			}

			// calc where we should start
			float leftpos = pagerect.Left + (pagerect.Width - totalwidth) / 2;

			// iterate thought the shifts, printing all the shift headers
			for (int shiftindex = m_startshift; shiftindex < helper.NumberOfShifts; shiftindex++)
			{
				Shift shift = helper.Shift(shiftindex);
				float shiftwidth = m_widths[shift.Guid];

				if (leftpos + shiftwidth > pagerect.Right)
				{
					// go to the next page
					m_startshift = shiftindex;
					// The remaining shifts go to the next page. m_startcontrol stays the same, so
					// they print the same band of rows.
					return true;
				}

                // draw the column heading
                RectangleF shiftheaderrect = new RectangleF(leftpos, pagerect.Top, shiftwidth, m_headerheight);
                DrawShiftHeader(g, shiftheaderrect, shift, helper, artist);

                // draw the column (contols)
                float toppos = pagerect.Top + m_headerheight + 1;
                for (int controlindex = m_startcontrol; controlindex < helper.NumberOfControls; controlindex++)
                {
                    NodeControl ctrl = helper.Control(controlindex);
                    float controlheight = m_heights[ctrl.Hid];

                    // A cell that would cross the bottom edge is not clipped. It starts the next
                    // page instead, unless it is the page's first row, which no page could hold.
                    if (toppos + controlheight > pagerect.Bottom && controlindex > m_startcontrol)
                    {
                        // dont draw the last cell - save it for next page
                        m_nextstartcontrol = controlindex;
                        morepagesrequired = true;
                        break;
                    }

                    RectangleF ctrlrect = new RectangleF(leftpos, toppos, shiftwidth, controlheight);
                    DrawControlAssignment(g, ctrlrect, ctrl, shift, helper, artist);
                    toppos += controlheight;
                }

                leftpos += shiftwidth;
			}

			// if we get here - more pages are required
			if (morepagesrequired)
			{
				// The last column group is done, so the next page starts again at the first shift
				// with the next band of rows.
				m_startshift = 0;
				m_startcontrol = m_nextstartcontrol;
			}

			return morepagesrequired;
		}


		static private void DrawShiftHeader(Graphics g, RectangleF rect, Shift shift, ProfileHelper helper, ProfileArtist artist)
		{
			string commandname = helper.GetShiftCommandName(shift);
			string fallbackname = ProfileHelper.GetFallbackName(shift);
            artist.DrawShiftHeader(g, rect, shift.Name, commandname, fallbackname);
		}

		static private void DrawControlAssignment(Graphics g, RectangleF rect, NodeControl control, Shift shift, ProfileHelper helper, ProfileArtist artist)
		{
			if (helper.IsShiftButton(control.Hid))
			{
				// the LEFT SHIFT and RIGHT SHIFT buttons are special - 
				// these can only be assigned to shifts, so it does not make any sense to print encoders or other info

				artist.DrawControlShiftButton(g, rect, control.Name);
				// The border is drawn after the content, so it stays on top of anything the artist
				// fills in.
				g.DrawRectangle(artist.DividerPen, rect.Left, rect.Top, rect.Width, rect.Height);
			}
			else
			{

				// draw header grid box
				g.DrawRectangle(artist.DividerPen, rect.Left, rect.Top, rect.Width, rect.Height);

				NodeControl assignment = helper.GetAssignment(shift, control.Hid);
				if (assignment == null)
				{
					g.DrawString(control.Name, artist.ControlNameFont, artist.ControlNameUnassignedBrush, rect);
				}
				else
				{

					ControlAxis axis = assignment as ControlAxis;
					ControlButton button = assignment as ControlButton;
					ControlHat hat = assignment as ControlHat;
					if (axis != null)
					{
						bool isassigned = axis.RoleType != PersistRole.EnumRoleType.None;
						artist.DrawControlAxis(isassigned, g, rect, control.Name, axis, helper);
					}
					else if (button != null)
					{
						bool isassigned = button.RoleType != PersistRole.EnumRoleType.None;
						// The isassigned set just above is replaced by GetButtonString's own
						// result.
						string pname = GetButtonString(control.Name, button, helper, out isassigned);
						artist.DrawControlButton(isassigned, g, rect, pname);
					}
					else if (hat != null)
					{
						bool isassigned = true;
						bool is8way = false;
						ControlHat hatcontrol = control as ControlHat;
						if (hatcontrol != null)
						{
							is8way = (hatcontrol.Way == 9) || (hatcontrol.Way == 8);
						}
						artist.DrawControlHat(isassigned, g, rect, control.Name, is8way, hat, helper);
					}
				}
			}
		}



        /// <summary>
        /// Only CommandList buttons get a " = command" suffix. isassigned is true only when band 1
        /// exists and its command name is not empty.
        /// </summary>
        static private string GetButtonString(string btnname, ControlButton btn, ProfileHelper helper, out bool isassigned)
        {
            isassigned = false;
            if (btn.RoleType == PersistRole.EnumRoleType.CommandList)
            {
                string cmdname = string.Empty;
                Band cmdband = ProfileHelper.GetBand(btn, 1);
                if (cmdband != null)
                {
                    cmdname = helper.GetCommandName(cmdband.Command);
                    isassigned = !string.IsNullOrEmpty(cmdname);
                }
			    return btnname + " = " + cmdname;
            }
            else
            {  
			    return btnname;
            }
		}
	}
}
