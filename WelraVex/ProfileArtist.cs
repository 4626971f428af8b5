/*
 * Draws the parts of a controller profile page with GDI+: shift headers and descriptions of axes,
 * buttons, hats and shift buttons. Each part has a Measure method that returns the size it needs
 * and a Draw method that lays it out inside a rectangle the caller supplies. A caller sizes the
 * layout with Measure first, then passes the resulting rectangles to Draw. Both methods of a pair
 * use the same fonts, padding and MeasureString helper, so the sizes match. Band, sensitivity and
 * command data come from each control's child nodes, and only the first child of the matching node
 * type is read.
 */
using System;
using System.Drawing;
using Zalvazo.Common.NodeTree;
using Zalvazo.Common.NodeTree.Schema.SD;
using System.Globalization;
using System.Windows.Forms;

namespace WelraVex
{
	/// <summary>
	/// This is the artist that draws many more things.
	/// </summary>
	public sealed class ProfileArtist : IDisposable
	{
		#region Strings

		/// <summary>
		/// Default label texts that the host can replace through the properties below; the mouse
		/// labels are appended directly after a control name, so their leading space is what
		/// separates the two.
		/// </summary>
		private string m_pagenum = "Page ";
		/// <summary>
		/// For example, a hat named "Hat 1" in the Mouse role is labelled "Hat 1 = Mouse".
		/// </summary>
		private string m_mouse = " = Mouse";
		private string m_mousex = " = Mouse X";
		private string m_mousey = " = Mouse Y";
		private string m_docname = "SST Profile: ";

		public string PageNumberString
		{
			get { return m_pagenum; }
			set { m_pagenum = value; }
		}
		public string MouseString
		{
			get { return m_mouse; }
			set { m_mouse = value; }
		}
		public string MouseXString
		{
			get { return m_mousex; }
			set { m_mousex = value; }
		}
		public string MouseYString
		{
			get { return m_mousey; }
			set { m_mousey = value; }
		}
		public string DocumentName
		{
			get { return m_docname; }
			set { m_docname = value; }
		}

		/// <summary>Given an index 0..8, returns a Bitmap containing an image of the hat position with the top pointer pointing in the appropriate direction.</summary>
		public static Image HatImage(uint index)
		{
			// Any index above 8 reaches the default label, which shares case 0, so out-of-range
			// values get the first hat image instead of throwing.
			switch (index)
			{
				default:
				case 0: return Resource.Hat0Image;
				case 1: return Resource.Hat1Image;
				case 2: return Resource.Hat2Image;
				case 3: return Resource.Hat3Image;
				case 4: return Resource.Hat4Image;
				case 5: return Resource.Hat5Image;
				case 6: return Resource.Hat6Image;
				case 7: return Resource.Hat7Image;
				case 8: return Resource.Hat8Image;
			}
		}

		#endregion

		#region Drawing

		/// <summary>
		/// A single shared format object that every DrawString call in this class receives through
		/// the StringFormat property.
		/// </summary>
		StringFormat m_fmt = new StringFormat();
		public StringFormat StringFormat
		{
			get
			{
				// The getter forces both alignments to Near on every read, so a format assigned
				// through the setter is also pinned to the top-left of its rectangle whenever it
				// is used.
				m_fmt.Alignment = StringAlignment.Near;
				m_fmt.LineAlignment = StringAlignment.Near;
				return m_fmt;
			}
			set { m_fmt = value; }
		}

		/// <summary>
		/// Sizes are in points because the Font constructor's default unit is Point; the title and
		/// subtitle fonts are exposed under the device and page names.
		/// </summary>
		Font m_font_title		   = new Font("Tahoma", 24, FontStyle.Bold);
		Font m_font_subtitle		= new Font("Tahoma", 18, FontStyle.Regular);
		Font m_font_shiftname	   = new Font("Arial", 14, FontStyle.Bold);
		Font m_font_controlname	 = new Font("Arial", 12, FontStyle.Regular);
		Font m_font_commandname	 = new Font("Arial", 10, FontStyle.Regular);

		public Font DeviceNameFont
		{
			get { return m_font_title; }
			set { m_font_title = value; }
		}
		public Brush DeviceNameBrush
		{
			get { return m_brush_title; }
			set { m_brush_title = value; }
		}
		public Font ProfilePageFont
		{
			get { return m_font_subtitle; }
			set { m_font_subtitle = value; }
		}
		public Brush ProfilePageBrush
		{
			get { return m_brush_subtitle; }
			set { m_brush_subtitle = value; }
		}
		public Font ShiftNameFont
		{
			get { return m_font_shiftname; }
			set { m_font_shiftname = value; }
		}
		public Brush ShiftNameBrush
		{
			get { return m_brush_shiftname; }
			set { m_brush_shiftname = value; }
		}
		public Brush HeaderBackgroundBrush
		{
			get { return m_brush_background; }
			set { m_brush_background = value; }
		}
		public Font ControlNameFont
		{
			get { return m_font_controlname; }
			set { m_font_controlname = value; }
		}
		public Brush ControlNameBrush
		{
			get { return m_brush_controlname; }
			set { m_brush_controlname = value; }
		}
		public Brush ControlNameUnassignedBrush
		{
			get { return m_brush_controlunassigned; }
			set { m_brush_controlunassigned = value; }
		}
		public Brush ShiftButtonBackgroundBrush
		{
			get { return m_brush_shiftbackground; }
			set { m_brush_shiftbackground = value; }
		}
		public Font CommandNameFont
		{
			get { return m_font_commandname; }
			set { m_font_commandname = value; }
		}
		public Brush CommandNameBrush
		{
			get { return m_brush_commandname; }
			set { m_brush_commandname = value; }
		}

		/// <summary>
		/// The default brushes and pens are created here and owned by this instance; Dispose
		/// releases whatever the fields reference when it runs.
		/// </summary>
		Brush m_brush_title		 = new SolidBrush(Color.Black);
		Brush m_brush_subtitle	  = new SolidBrush(Color.Black);
		Brush m_brush_shiftname	 = new SolidBrush(Color.White);
		/// <summary>
		/// Gray fill behind the shift name line, with the white shift-name brush drawing the text
		/// on top of it.
		/// </summary>
		Brush m_brush_background	= new SolidBrush(Color.Gray);
		Brush m_brush_controlname   = new SolidBrush(Color.Black);
		Brush m_brush_controlunassigned = new SolidBrush(Color.Gray);
		Brush m_brush_shiftbackground = new SolidBrush(Color.LightGray);
		Brush m_brush_commandname   = new SolidBrush(Color.Black);

		Pen m_pen_header		= new Pen(Color.Black, 1);
		Pen m_pen_divider	   = new Pen(Color.Gray, 1);
		/// <summary>
		/// Thicker than the other pens so the slider marker stands out against the one-unit divider
		/// line it crosses.
		/// </summary>
		Pen m_sliderpen		 = new Pen(Color.Black, 3);

		public Pen HeaderPen
		{
			get { return m_pen_header; }
			set { m_pen_header = value; }
		}
		public Pen DividerPen
		{
			get { return m_pen_divider; }
			set { m_pen_divider = value; }
		}
		public Pen SliderPen
		{
			get { return m_sliderpen; }
			set { m_sliderpen = value; }
		}

		/// <summary>
		/// Padding(4) puts 4 on every side, so Horizontal and Vertical are each 8, and every
		/// Measure method adds that 8 to both dimensions.
		/// </summary>
		Padding m_shiftpadding = new Padding(4);
		public Padding ShiftPadding
		{
			get { return m_shiftpadding; }
			set { m_shiftpadding = value; }
		}

		/// <summary>
		/// A tunable spacing value, defaulting to 4, stored alongside the padding settings.
		/// </summary>
		int m_shiftcommandspacing = 4;
		public int ShiftCommandSpacing
		{
			get { return m_shiftcommandspacing; }
			set { m_shiftcommandspacing = value; }
		}

		Padding m_controlpadding = new Padding(4);
		public Padding ControlPadding
		{
			get { return m_controlpadding; }
			set { m_controlpadding = value; }
		}

		/// <summary>
		/// An empty or null string is measured as "1", so an empty label still reserves one line of
		/// height and the stacked lines below it stay aligned.
		/// </summary>
		private static SizeF MeasureString(Graphics g, string val, Font font)
		{
			if (string.IsNullOrEmpty(val)) return g.MeasureString("1", font);
			return g.MeasureString(val, font);
		}

		/// <summary>
		/// Builds one band line from the previous band's upper value and this band's value; for
		/// example, 0, 50 and "Fire" give "0% - 50% = Fire" with the digits in the current culture.
		/// </summary>
		private static string FormatAxisBand(uint min, uint max, string cmd)
		{
			return min.ToString(System.Globalization.CultureInfo.CurrentCulture) + "% - " + max.ToString(System.Globalization.CultureInfo.CurrentCulture) + "% = " + cmd;
		}

		/// <summary>
		/// With eight directions, positions 0 to 8 pass; with four, only 0, 1, 3, 5 and 7 are
		/// drawn, so the hat images for the other four positions are skipped.
		/// </summary>
		private static bool DrawThisBand(uint value, bool way8)
		{
		if (way8)
				return value >= 0 && value < 9;
		else
				return value == 0 || value == 1 || value == 3 || value == 5 || value == 7;
		}

		/// <summary>
		/// Draws a horizontal divider across the middle of rect and a short vertical marker whose
		/// position is proportional to value.
		/// </summary>
		private void DrawSlider(Graphics g, RectangleF rect, uint value, uint min, uint max)
		{
		float y = (rect.Top + rect.Bottom) / 2;
		g.DrawLine(DividerPen, rect.Left, y, rect.Right, y);

		// The marker is trimmed by a quarter of the height at the top and at the bottom, so it
		// covers the middle half of the rectangle.
		float inset = rect.Height / 4;

		// The value is scaled by the width over (max - min); with min 0, max 30, a width of 60 and
		// a value of 15, x sits at Left + 30.
		float x = rect.Left + ((rect.Width * value) / (max - min));
		g.DrawLine(SliderPen, x, rect.Top + inset, x, rect.Bottom - inset);
		}
		#endregion

		#region Shift Distillation

		/// <summary>
		/// Used by the shift distiller, the calculates the size occupied by the distilled shift header at 
		/// the given graphics context.
		/// </summary>
		internal SizeF MeasureShiftHeader(Graphics g, string name, string cmd, string fallback)
		{
			// Measures the three stacked lines of the header: the shift name, the command, and the
			// fallback text.
			SizeF namesize = MeasureString(g, name, ShiftNameFont);
			SizeF commandsize = MeasureString(g, cmd, CommandNameFont);
			SizeF fallbacksize = MeasureString(g, fallback, CommandNameFont);

			// Width of the fallback line includes the fallback image drawn to its right; the image
			// width is counted even when the fallback text is empty.
			float w = Math.Max(namesize.Width, Math.Max(commandsize.Width, fallbacksize.Width + Resource.FallbackImage.Size.Width)) + ShiftPadding.Horizontal;
			// Height is the three line heights added together, with no extra room for the image,
			// so the image must fit within the fallback line.
			float h = namesize.Height + commandsize.Height + fallbacksize.Height + ShiftPadding.Vertical;

			return new SizeF(w, h);
		}

		/// <summary>
		/// Used by the shift distiller, this method does the actual drawing of the shift header.
		/// </summary>
		internal void DrawShiftHeader(Graphics g, RectangleF rect, string name, string cmd, string fallback)
		{
			// Measures again with the same helper and fonts as MeasureShiftHeader, so the
			// positions here agree with the size the caller reserved.
			SizeF namesize = MeasureString(g, name, ShiftNameFont);
			SizeF commandsize = MeasureString(g, cmd, CommandNameFont);
			SizeF fallbacksize = MeasureString(g, fallback, CommandNameFont);

			// Draw the header background.
			RectangleF drawrect = new RectangleF(rect.Left, rect.Top, rect.Width, namesize.Height);
			// Only the name line gets the background fill; the command and fallback lines sit on
			// whatever is behind the header.
			g.FillRectangle(HeaderBackgroundBrush, drawrect);

			// Draw the title line.
			g.DrawString(name, ShiftNameFont, ShiftNameBrush, drawrect, StringFormat);

			// Draw the command.
			drawrect = new RectangleF(rect.Right - commandsize.Width, rect.Top + namesize.Height, commandsize.Width, commandsize.Height);
			// The command is right-aligned by placing its rectangle so that it ends at rect.Right.
			g.DrawString(cmd, CommandNameFont, CommandNameBrush, drawrect, StringFormat);

			#region Draw the fallback
			// The fallback text is right-aligned against the left edge of the image slot, and that
			// slot is kept even when no image follows.
			drawrect = new RectangleF(rect.Right - fallbacksize.Width - Resource.FallbackImage.Size.Width, rect.Top + namesize.Height + commandsize.Height,	fallbacksize.Width, fallbacksize.Height);
			g.DrawString(fallback, CommandNameFont, CommandNameBrush, drawrect, StringFormat);

			// Image od fallback
			if (!string.IsNullOrEmpty(fallback))
			{
				// The image takes the last image-width of the header, on the same line as the
				// fallback text.
				drawrect = new RectangleF(
					rect.Right - Resource.FallbackImage.Size.Width,
					rect.Top + (int)namesize.Height + commandsize.Height, 
					Resource.FallbackImage.Size.Width, Resource.FallbackImage.Size.Height);
				g.DrawImage(Resource.FallbackImage, drawrect);
			}
			#endregion

			// Draw the rectangle around the header.
			g.DrawRectangle(HeaderPen, rect.Left, rect.Top, rect.Width, rect.Height);
		}

		#endregion

		#region Artist-like functions

		/// <summary>
		/// Returns the padded size of an axis entry: the name line plus one line per band, or per
		/// direction, or one slider line, depending on the role.
		/// </summary>
		internal SizeF MeasureControlAxis(Graphics g, string name, ControlAxis axis, ProfileHelper helper)
		{
			SizeF minsize = MeasureString(g, name, ControlNameFont);

			switch (axis.RoleType)
			{
				// Band lines are stacked under the name, so the width is the widest line and the
				// height grows by one line per Band.
				case PersistRole.EnumRoleType.Banded:
				{
					foreach (Base node in axis)
					{
						Bands bands = node as Bands;
						if (bands != null)
						{
							// The first band starts from 0%, and each later band starts where the
							// previous one ended; for example, values 30 and 100 give "0% - 30%"
							// and "30% - 100%".
							uint previous = 0;
							foreach (Base child in bands)
							{
								Band band = child as Band;
								if (band != null)
								{
									string bandname = FormatAxisBand(previous, band.Value, helper.GetCommandName(band.Command));
									SizeF bandsize = MeasureString(g, bandname, CommandNameFont);
									minsize.Width = Math.Max(minsize.Width, bandsize.Width);
									minsize.Height += bandsize.Height; // add band height
									previous = band.Value;
								}
							}
							// Only the first Bands child is measured; any later Bands nodes are
							// ignored, which matches what DrawControlAxis draws.
							break;
						}
					}
				}
				break;
				case PersistRole.EnumRoleType.ProgrammableAbsolute:
				{
					// Without a Directional node DrawControlAxis draws the name with " (0)".
					minsize = g.MeasureString(name + " (0)", ControlNameFont);
					foreach (Base node in axis)
					{
						Directional axiscontroller = node as Directional;
						if (axiscontroller != null)
						{
							// With a Directional node, the name line shows its sensitivity in
							// parentheses and two command lines for up and down follow below it.
							minsize = g.MeasureString(name + " (" + axiscontroller.Sensitivity.ToString(System.Globalization.CultureInfo.CurrentCulture) + ")", ControlNameFont);
							SizeF upsize = MeasureDirectionalAxis(g, " = " + helper.GetCommandName(axiscontroller.Up), Resource.IncrementImage);
							SizeF downsize = MeasureDirectionalAxis(g, " = " + helper.GetCommandName(axiscontroller.Down), Resource.DecrementImage);
							minsize.Width = Math.Max(Math.Max(minsize.Width, downsize.Width), upsize.Width);
							minsize.Height += upsize.Height + downsize.Height;
							break;
						}
					}
				}
				break;
				case PersistRole.EnumRoleType.MouseX:
				{
					// The height is doubled so that the slider drawn by DrawControlAxis gets a
					// line as tall as the label.
					minsize = g.MeasureString(name + MouseXString, ControlNameFont);
					minsize.Height *= 2;
				}
				break;
				case PersistRole.EnumRoleType.MouseY:
				{
					minsize = g.MeasureString(name + MouseYString, ControlNameFont);
					minsize.Height *= 2;
				}
				break;
			}
			// The padding is added once around the whole content here, and the Draw methods do not
			// add it again, so the caller's rectangle carries it.
			return new SizeF(minsize.Width + ControlPadding.Horizontal, minsize.Height + ControlPadding.Vertical);
		}

		/// <summary>
		/// The name text uses the unassigned brush when isassigned is false; band and command lines
		/// always use the command brush.
		/// </summary>
		internal void DrawControlAxis(bool isassigned, Graphics g, RectangleF rect, string name, ControlAxis axis, ProfileHelper helper)
		{
			SizeF minsize = MeasureString(g, name, ControlNameFont);

			switch (axis.RoleType)
			{
				case PersistRole.EnumRoleType.Banded:
				{
					g.DrawString(name, ControlNameFont, isassigned ? ControlNameBrush : ControlNameUnassignedBrush, rect, StringFormat);

					foreach (Base node in axis)
					{
						Bands bands = node as Bands;
						if (bands != null)
						{
							uint previous = 0;
							// Band lines start below a single name line, because the name is
							// measured without a suffix and in the same font as the suffixed name.
							float offset = rect.Top + minsize.Height;
							foreach (Base child in bands)
							{
								Band band = child as Band;
								if (band != null)
								{
									string bandname = FormatAxisBand(previous, band.Value, helper.GetCommandName(band.Command));
									SizeF bandsize = MeasureString(g, bandname, CommandNameFont);
									RectangleF bandrect = new RectangleF(rect.Left, offset, rect.Width, bandsize.Height);
									g.DrawString(bandname, CommandNameFont, CommandNameBrush, bandrect, StringFormat);
									previous = band.Value;
									offset += bandsize.Height;
								}
							}
							break;
						}
					}
				}
				break;
				case PersistRole.EnumRoleType.ProgrammableAbsolute:
				{
					bool anyaxis = false;
					foreach (Base node in axis)
					{
						Directional axiscontroller = node as Directional;
						if (axiscontroller != null)
						{
							anyaxis = true;
							g.DrawString(name + " (" + axiscontroller.Sensitivity.ToString(System.Globalization.CultureInfo.CurrentCulture) + ")", ControlNameFont, isassigned ? ControlNameBrush : ControlNameUnassignedBrush, rect, StringFormat);
							// Each DrawDirectionalCommand call returns the height it used, so the
							// down line is placed directly under the up line.
							float offset = rect.Top + minsize.Height;
							offset += DrawDirectionalCommand(g, rect, offset, Resource.IncrementImage, " = " + helper.GetCommandName(axiscontroller.Up));
							offset += DrawDirectionalCommand(g, rect, offset, Resource.DecrementImage, " = " + helper.GetCommandName(axiscontroller.Down));
							break;
						}
					}

					// If no Directional child exists, the label falls back to showing "(0)", which
					// matches the size reserved by MeasureControlAxis; the method returns
					// immediately.
					if (!anyaxis)
					{
						g.DrawString(name + " (0)", ControlNameFont, isassigned ? ControlNameBrush : ControlNameUnassignedBrush, rect, StringFormat);
						return;
					}
				}
				break;
				case PersistRole.EnumRoleType.MouseX:
				{
					RectangleF namerect = new RectangleF(rect.Left, rect.Top, rect.Width, minsize.Height);
					g.DrawString(name + MouseXString, ControlNameFont, isassigned ? ControlNameBrush : ControlNameUnassignedBrush, namerect, StringFormat);

					foreach (Base node in axis)
					{
						MouseX mousex = node as MouseX;
						if (mousex != null)
						{
							// The slider is half the width and centred: for a width of 200, it
							// runs from Left + 50 to Left + 150, under the label line.
							float narrowing = rect.Width/2;
							namerect = new RectangleF(rect.Left + narrowing/2, rect.Top + minsize.Height, rect.Width - narrowing, rect.Height - minsize.Height);
							// Sensitivity is drawn on a fixed 0 to 30 scale; the rectangle's
							// height is whatever is left below the label.
							DrawSlider(g, namerect, mousex.Sensitivity, 0, 30);
							break;
						}
					}
				}
				break;
				case PersistRole.EnumRoleType.MouseY:
				{
					RectangleF namerect = new RectangleF(rect.Left, rect.Top, rect.Width, minsize.Height);
					g.DrawString(name + MouseYString, ControlNameFont, isassigned ? ControlNameBrush : ControlNameUnassignedBrush, namerect, StringFormat);

					foreach (Base node in axis)
					{
						MouseY mousey = node as MouseY;
						if (mousey != null)
						{
							float narrowing = rect.Width/2;
							namerect = new RectangleF(rect.Left + narrowing/2, rect.Top + minsize.Height, rect.Width - narrowing, rect.Height - minsize.Height);
							DrawSlider(g, namerect, mousey.Sensitivity, 0, 30);
							break;
						}
					}
				}
				break;
				default:
				{
					g.DrawString(name, ControlNameFont, isassigned ? ControlNameBrush : ControlNameUnassignedBrush, rect, StringFormat);
				}
				break;
			}
		}

		/// <summary>
		/// Width covers the image and the text beside it; the height is the text height alone, as
		/// in DrawDirectionalCommand.
		/// </summary>
		internal SizeF MeasureDirectionalAxis(Graphics g, string cmd, Image image)
		{
			SizeF csize = MeasureString(g, cmd, CommandNameFont);
			csize.Width += image.Size.Width;
			return csize;
		}

		/// <summary>
		/// Draws the image at the left edge with a one-unit inset, puts the text after it, and
		/// returns the text height so the caller can stack the next line.
		/// </summary>
		internal float DrawDirectionalCommand(Graphics g, RectangleF rect, float top, Image image, string name)
		{
			SizeF csize = MeasureString(g, name, CommandNameFont);

			RectangleF drawrect = new RectangleF(rect.Left + 1, top, image.Size.Width, image.Size.Height);
			g.DrawImage(image, drawrect);

			// Rest of the available space.
			drawrect = new RectangleF(rect.Left + image.Size.Width, top, rect.Width - image.Size.Width, csize.Height);
			g.DrawString(name, CommandNameFont, CommandNameBrush, drawrect, StringFormat);

			return csize.Height;
		}

		/// <summary>
		/// A button is just its label plus padding; DrawControlButton writes the label into the
		/// rectangle with no extra layout.
		/// </summary>
		internal SizeF MeasureControlButton(Graphics g, string value)
		{
			SizeF textsize = MeasureString(g, value, ControlNameFont);
			return new SizeF(textsize.Width + ControlPadding.Horizontal, textsize.Height + ControlPadding.Vertical);
		}

		internal void DrawControlButton(bool isassigned, Graphics g, RectangleF rect, string value)
		{
			g.DrawString(value, ControlNameFont, isassigned ? ControlNameBrush : ControlNameUnassignedBrush, rect, StringFormat);
		}

		/// <summary>
		/// For Banded hats, only positions accepted by DrawThisBand add a line, so a four-way hat
		/// reserves fewer lines than an eight-way hat.
		/// </summary>
		internal SizeF MeasureControlHat(Graphics g, string name, bool way8, ControlHat hat, ProfileHelper helper)
		{
			SizeF namemin = MeasureString(g, name, ControlNameFont);

			switch (hat.RoleType)
			{
				case PersistRole.EnumRoleType.Banded:
				{
					foreach (Base node in hat)
					{
						Bands bands = node as Bands;
						if (bands != null)
						{
							foreach (Base child in bands)
							{
								Band band = child as Band;
								if (band != null && DrawThisBand(band.Value, way8))
								{
									SizeF cmdmin = MeasureString(g, "= " + helper.GetCommandName(band.Command), CommandNameFont);
									// Each band line is as wide as its hat image plus the "=
									// command" text, and the widest line or the name sets the
									// width.
									namemin.Width = Math.Max(namemin.Width, cmdmin.Width + HatImage(band.Value).Size.Width);
									namemin.Height += cmdmin.Height;
								}
							}
							break;
						}
					}
				}
				break;
				case PersistRole.EnumRoleType.Mouse:
				{
					namemin = MeasureString(g, name + MouseString, ControlNameFont);
					// The height is doubled for the row of sliders drawn beneath the name in
					// DrawControlHat.
					namemin.Height *= 2;
				}
				break;
			}
			return new SizeF(namemin.Width + ControlPadding.Horizontal, namemin.Height + ControlPadding.Vertical);
		}

		internal void DrawControlHat(bool isassigned, Graphics g, RectangleF rect, string name, bool way8, ControlHat hat, ProfileHelper helper)
		{
			SizeF namemin = MeasureString(g, name, ControlNameFont);

			switch (hat.RoleType)
			{
				case PersistRole.EnumRoleType.Banded:
				{
					// Name
					g.DrawString(name, ControlNameFont, isassigned ? ControlNameBrush : ControlNameUnassignedBrush, rect, StringFormat);

					foreach (Base node in hat)
					{
						Bands bands = node as Bands;
						if (bands != null)
						{
							// Lines advance by the command text height, not the image height,
							// matching the height reserved by MeasureControlHat.
							float top = rect.Top + namemin.Height;
							foreach (Base child in bands)
							{
								Band band = child as Band;
								if (band != null && DrawThisBand(band.Value, way8))
								{
									Image hatimage = HatImage(band.Value);
									string hatcommand = "= " + helper.GetCommandName(band.Command);
									SizeF cmdmin = MeasureString(g, hatcommand, CommandNameFont);

									// Each line starts with the hat image showing the direction;
									// the command text fills the rest of the width.
									RectangleF hatrect = new RectangleF(rect.Left + 1, top, hatimage.Size.Width, hatimage.Size.Height);
									g.DrawImage(hatimage, hatrect);

									// Rest of the available space.
									RectangleF cmdrect = new RectangleF(rect.Left + hatimage.Size.Width, top, rect.Width - hatimage.Size.Width, cmdmin.Height);
									g.DrawString(hatcommand, CommandNameFont, CommandNameBrush, cmdrect, StringFormat);
									top += cmdmin.Height;
								}
							}
							break;
						}
					}
				}
				break;
				case PersistRole.EnumRoleType.Mouse:
				{
					// just name, we'll draw the mouse value at the bottom.
					RectangleF namerect = new RectangleF(rect.Left, rect.Top, rect.Width, namemin.Height);
					// The label is drawn into the full rect, but its height matches namemin, so
					// the sliders placed below namemin.Height do not overlap it.
					g.DrawString(name + MouseString, ControlNameFont, isassigned ? ControlNameBrush : ControlNameUnassignedBrush, rect, StringFormat);

					foreach (Base node in hat)
					{
						Mouse mouse = node as Mouse;
						if (mouse != null)
						{
							// Two quarter-width sliders sit side by side, for X and then for Y;
							// for a width of 160, they cover 20 to 60 and 100 to 140 from the
							// left.
							float narrowing = rect.Width/4;
							namerect = new RectangleF(rect.Left + narrowing/2, rect.Top + namemin.Height, rect.Width/2 - narrowing, rect.Height - namemin.Height);
							DrawSlider(g, namerect, mouse.XSensitivity, 0, 30);

							// The Y slider starts at (Width + narrowing) / 2, which mirrors the X
							// slider about the centre of the rectangle.
							namerect = new RectangleF(rect.Left + (rect.Width + narrowing)/2, rect.Top + namemin.Height, rect.Width/2 - narrowing, rect.Height - namemin.Height);
							DrawSlider(g, namerect, mouse.YSensitivity, 0, 30);
							break;
						}
					}
				}
				break;
				default:
				{
					g.DrawString(name, ControlNameFont, isassigned ? ControlNameBrush : ControlNameUnassignedBrush, rect, StringFormat);
				}
				break;
			}  
		}

		/// <summary>
		/// The size covers the name, the " = " suffix and the shift image that follows it on the
		/// same line.
		/// </summary>
		internal SizeF MeasureControlShiftButton(Graphics g, string name)
		{
			SizeF textsize = MeasureString(g, name + " = ", ControlNameFont);
			return new SizeF(textsize.Width + Resource.ShiftImage.Size.Width + ControlPadding.Horizontal, textsize.Height + ControlPadding.Vertical);
		}

		internal void DrawControlShiftButton(Graphics g, RectangleF rect, string name)
		{
			// The whole rectangle is filled first, so the text and the image are drawn on top of
			// the shift-button background.
			g.FillRectangle(ShiftButtonBackgroundBrush, rect);

			SizeF textsize = MeasureString(g, name + " = ", ControlNameFont);

			RectangleF namerect = new RectangleF(rect.Left, rect.Top, textsize.Width, textsize.Height);
			g.DrawString(name + " = ", ControlNameFont, ControlNameBrush, namerect, StringFormat);

			// The image is placed immediately after the measured text, at the same top position,
			// and is not clipped to rect.
			RectangleF imagerect = new RectangleF(rect.Left + textsize.Width, rect.Top, Resource.ShiftImage.Size.Width, Resource.ShiftImage.Size.Height);
			g.DrawImage(Resource.ShiftImage, imagerect);
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// All the fonts, brushes, pens and the string format the fields currently reference are
		/// disposed, including ones the host put in through the setters. Afterwards nothing here
		/// may be used for drawing.
		/// </summary>
		public void Dispose()
		{
			// Brushes, then pens, then fonts are disposed, each only when the field is not null,
			// so a null assigned through a setter is skipped.
			if (m_brush_background != null) m_brush_background.Dispose();
			if (m_brush_commandname != null) m_brush_commandname.Dispose();
			if (m_brush_controlname != null) m_brush_controlname.Dispose();
			if (m_brush_controlunassigned != null) m_brush_controlunassigned.Dispose();
			if (m_brush_shiftbackground != null) m_brush_shiftbackground.Dispose();
			if (m_brush_shiftname != null) m_brush_shiftname.Dispose();
			if (m_brush_subtitle != null) m_brush_subtitle.Dispose();
			if (m_brush_title != null) m_brush_title.Dispose();

			if (m_pen_divider != null) m_pen_divider.Dispose();
			if (m_pen_header != null) m_pen_header.Dispose();
			if (m_sliderpen != null) m_sliderpen.Dispose();

			if (m_font_commandname != null) m_font_commandname.Dispose();
			if (m_font_controlname != null) m_font_controlname.Dispose();
			if (m_font_shiftname != null) m_font_shiftname.Dispose();
			if (m_font_subtitle != null) m_font_subtitle.Dispose();
			if (m_font_title != null) m_font_title.Dispose();

			// This is the same object that the StringFormat property hands out, so any caller
			// holding that reference can no longer use it either.
			if (m_fmt != null) m_fmt.Dispose();
		}

		#endregion
	}
}
