// Stand-in for the Crownwood.Magic user interface library, which is not to be had here: only
// the members frmMain uses, built on the TabControl, TabPage, MenuStrip and ToolStripMenuItem
// that Windows Forms already has.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.Magic.Common
{
	public enum Direction { Horizontal }

	public enum VisualStyle { IDE }
}

namespace Crownwood.Magic.Menus
{
	public enum Animation { System }

	/// <summary>
	/// The menu bar; MenuCommands holds the top commands.
	/// </summary>
	public class MenuControl : MenuStrip
	{
		private Animation animateStyle;
		private int animateTime;
		private Crownwood.Magic.Common.Direction direction;
		private Color highlightTextColor;
		private Crownwood.Magic.Common.VisualStyle style;

		public Animation AnimateStyle
		{
			get { return animateStyle; }
			set { animateStyle = value; }
		}

		public int AnimateTime
		{
			get { return animateTime; }
			set { animateTime = value; }
		}

		public Crownwood.Magic.Common.Direction Direction
		{
			get { return direction; }
			set { direction = value; }
		}

		public Color HighlightTextColor
		{
			get { return highlightTextColor; }
			set { highlightTextColor = value; }
		}

		public Crownwood.Magic.Common.VisualStyle Style
		{
			get { return style; }
			set { style = value; }
		}

		public ToolStripItemCollection MenuCommands
		{
			get { return this.Items; }
		}
	}

	/// <summary>
	/// A menu item; MenuCommands holds its sub-commands and Click is the item's click.
	/// </summary>
	public class MenuCommand : ToolStripMenuItem
	{
		public string Description
		{
			get { return this.ToolTipText; }
			set { this.ToolTipText = value; }
		}

		public ToolStripItemCollection MenuCommands
		{
			get { return this.DropDownItems; }
		}
	}
}

namespace Crownwood.Magic.Controls
{
	public class TabControl : System.Windows.Forms.TabControl
	{
		private bool idePixelArea;
		private bool idePixelBorder;
		private bool multilineFullWidth;

		public bool IDEPixelArea
		{
			get { return idePixelArea; }
			set { idePixelArea = value; }
		}

		public bool IDEPixelBorder
		{
			get { return idePixelBorder; }
			set { idePixelBorder = value; }
		}

		public bool MultilineFullWidth
		{
			get { return multilineFullWidth; }
			set { multilineFullWidth = value; }
		}
	}

	/// <summary>
	/// A tab page; Title is the tab's text and Selected whether its tab control shows it.
	/// </summary>
	public class TabPage : System.Windows.Forms.TabPage
	{
		public string Title
		{
			get { return this.Text; }
			set { this.Text = value; }
		}

		public bool Selected
		{
			get { return this.Parent is System.Windows.Forms.TabControl && ((System.Windows.Forms.TabControl)this.Parent).SelectedTab == this; }
			set
			{
				if ( value && this.Parent is System.Windows.Forms.TabControl )
					((System.Windows.Forms.TabControl)this.Parent).SelectedTab = this;
			}
		}
	}
}
