/*
 * Holds a link label beside a 20-pixel picture and re-raises the label's click as LinkClick, with
 * the panel as sender.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ApplicationConfigurationManager
{
    /// <summary>A link with an icon on its left; clicking the link raises LinkClick.</summary>
    public class LinkButton : System.Windows.Forms.Panel
    {
        public event EventHandler LinkClick;

        public LinkButton(string text, Image image)
        {
            LinkLabel link = new LinkLabel { Text = text, Dock = DockStyle.Fill, Padding = new Padding(0, 4, 0, 0) };
            link.LinkColor = link.ActiveLinkColor = link.VisitedLinkColor = SystemColors.HotTrack;
            link.LinkClicked += delegate
            {
                if (LinkClick != null)
                    LinkClick(this, EventArgs.Empty);
            };
            Controls.Add(link);
            // The picture is added after the link, so it docks first and the filled link takes
            // only the width that remains; the 28 extra pixels in Size leave room for it.
            Controls.Add(new PictureBox { Image = image, Dock = DockStyle.Left, Width = 20, SizeMode = PictureBoxSizeMode.CenterImage });
            Size = new Size(TextRenderer.MeasureText(text, link.Font).Width + 28, 24);
        }
    }
}
