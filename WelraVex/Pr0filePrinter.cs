using System;
using System.Linq;

using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using Zalvazo.Common.NodeTree.Schema.SD;
using TorvavoNode = Zalvazo.Common.NodeTree;
using Pr0file = Zalvazo.File.SDFile;

namespace WelraVex
{
    // this file contains the wrapper around the the Pr0filePrinter 
	// it prints a whole grid of shifts and their assignments

	public sealed class Pr0filePrinter : IDisposable
	{
        PrintDocument m_document = new PrintDocument();
		PrinterSettings m_settings = new PrinterSettings();
		/// <summary>
		/// Margins are in hundredths of an inch: 0.5 in left and right, 0.4 in top and bottom.
		/// </summary>
		Margins m_margin = new Margins(50, 50, 40, 40);
		int m_pagenumber = 1;

		bool m_gridmode = true;
		ProfileArtist m_artist = new ProfileArtist();
		ProfileHelper m_profilehelper = new ProfileHelper();

		// helper classes
		GridPage m_gridpage = new GridPage();


		public Pr0filePrinter()
		{

            m_document.PrintPage += new PrintPageEventHandler(OnPrintPage);
            m_document.DefaultPageSettings.Margins = m_margin;
			m_settings.DefaultPageSettings.Margins = m_margin;
			m_settings.DefaultPageSettings.Landscape = true;
			m_document.DefaultPageSettings.Landscape = true;

		}


		// properties

		public ProfileArtist Artist
		{
			get { return m_artist; }
		}
		public bool GridMode
		{
			get { return m_gridmode; }
			set
			{
				m_gridmode = value;
				m_gridmode = true;

			}
		}


		// all this is public called by the client - must be kept constant
		public bool SetProfileData(string filename, Guid balias)
		{
			bool dataset = false;
			Pr0file file = new Pr0file();
			if (file.Open(filename) && file.Root != null)
			{
				dataset = SetProfileData(file.Root, balias);
			}
			return dataset;
		}


		public bool SetProfileData(TorvavoNode.Base root, Guid balias)
		{
			// must call this before we can print anything
			// only pass in if the device is valid

		    if (root != null && m_profilehelper.SetData(root, balias))
			{
				m_document.DocumentName = m_artist.DocumentName + m_profilehelper.ProfileName;
				m_document.PrinterSettings = m_settings;
				return m_profilehelper.IsValid;
			}
			return false;

		}

		public bool PrinterSettings(Control parent)
		{
			using (PrintDialog printer = new PrintDialog())
			{
				printer.AllowCurrentPage = false;
				printer.AllowPrintToFile = false;
				printer.AllowSelection = false;
				printer.AllowSomePages = false;
				printer.PrintToFile = false;
				printer.ShowHelp = true;
				printer.ShowNetwork = true;

				if (printer.ShowDialog(parent) == DialogResult.OK)
				{
					m_settings = printer.PrinterSettings;
					m_document.PrinterSettings = m_settings;
					// Taking the page settings from the dialog replaces the landscape setting and
					// margins set in the constructor.
					m_document.DefaultPageSettings = m_settings.DefaultPageSettings;
					m_margin = m_document.DefaultPageSettings.Margins;

					return true;
				}
			}
			return false;
		}

		public bool PrintPreview(Control parent)
		{
			if (m_profilehelper.IsValid)
			{
				// Must run before each print or preview. Otherwise page numbers and GridPage's
				// paging position would carry over from the previous run.
				ResetDocument();
				using (PrintPreviewDialog dialog = new PrintPreviewDialog())
				{
					dialog.Document = m_document;
					dialog.ShowDialog(parent);
				}
				
				return true;
			}
			return false;
		}

		public bool Print(Control parent)
		{
			if (m_profilehelper.IsValid)
			{
				// the documnet calls OnPrintPage
				ResetDocument();
				m_document.Print();
								
				return true;
			}
			return false;
		}

		void ResetDocument()
		{
			// prepares the document from scratch, data should already be set		
			m_pagenumber = 1;
			m_gridpage.ResetDocument();
		}

		// delegate called for each page
		private void OnPrintPage(Object sender, PrintPageEventArgs e)
		{

			// This is an event handler that is called each time a new page is going to be printed

			// e.Graphics does not support translation form (0,0) natively - we must offset everying by the -Hard margin

			RectangleF pagerect = e.MarginBounds;

			// When printing, MarginBounds is measured from the paper edge, but Graphics starts at
			// the printable origin, so the hard margin is subtracted. Preview draws from the paper
			// edge, so no offset is applied there.
			if (!m_document.PrintController.IsPreview)
			{
				pagerect.Offset(-e.PageSettings.HardMarginX, -e.PageSettings.HardMarginY);
			}

			// draw the device nmae, profile name, and page number
			int height = DrawPageHeader(e.Graphics, pagerect, m_profilehelper.DeviceName, m_profilehelper.ProfileName, Artist.PageNumberString + PageNumber.ToString(System.Globalization.CultureInfo.CurrentCulture));

			if (GridMode)
			{
				// Returning true makes the PrintDocument raise PrintPage again for the next page.
				e.HasMorePages = DrawGridPage(e.Graphics, pagerect, height);
			}

			m_pagenumber++;
		}

		internal int PageNumber
		{
			get { return m_pagenumber; }
		}

		int DrawPageHeader(Graphics g, RectangleF pagerect, string title, string sub1, string sub2)
		{

			SizeF size = g.MeasureString(title, m_artist.DeviceNameFont);
			RectangleF recttext = new RectangleF(pagerect.Left + (pagerect.Width - size.Width) / 2, pagerect.Top, size.Width, size.Height);
			g.DrawString(title, m_artist.DeviceNameFont, m_artist.DeviceNameBrush, recttext);
			float posy = recttext.Bottom;
			float height = recttext.Height;


			size = g.MeasureString(sub1, m_artist.ProfilePageFont);
			recttext = new RectangleF(pagerect.Left, posy, size.Width, size.Height);
			g.DrawString(sub1, m_artist.ProfilePageFont, m_artist.ProfilePageBrush, recttext);


			size = g.MeasureString(sub2, m_artist.ProfilePageFont);
			recttext = new RectangleF(pagerect.Right - size.Width, posy, size.Width, size.Height);
			g.DrawString(sub2, m_artist.ProfilePageFont, m_artist.ProfilePageBrush, recttext);

			// Combines the device name height with the height of the page-number line, truncated
			// to whole units. The profile name line is assumed to be no taller than that line.
			return (int)(height + recttext.Height);
		}
		bool DrawGridPage(Graphics g, RectangleF pagerect, int height)
		{
			// The grid gets whatever space is left below the page header.
			RectangleF rect = new RectangleF(pagerect.Left, pagerect.Top + height, pagerect.Width, pagerect.Height - height);
			return m_gridpage.DrawPage(g, m_artist, m_profilehelper, rect);
		}

		public void Dispose()
		{
			if (m_document != null)
			{
				m_document.Dispose();
			}
			if (m_artist != null)
			{
				m_artist.Dispose();
			}

		}
	}
}
