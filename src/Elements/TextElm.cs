/*
 * Draws a multi-line text note with no posts. Its look comes from a font size and from flag bits
 * for centring, monospace, bold and border. The text is split into lines at each newline, and the
 * font is rebuilt from size and flags whenever either changes. The bounding box depends on font
 * metrics, which only arrive from the graphics context during draw; draw caches them and reruns
 * UpdatePoints, so the box and widest-line width stay unset until the first draw. Text is escaped
 * when saved and unescaped when loaded, so spaces and newlines survive the token stream.
 */
using System;
using System.Linq;
using CrossGraphics;

namespace Circuit.Elements
{
    /// <summary>
    /// Displays a text label on the circuit diagram
    /// </summary>
    public class TextElm : CircuitElm
    {
        private string text;
		/// <summary>
		/// Text split at each newline; a trailing newline yields an empty last line.
		/// </summary>
		private string[] lines;
		/// <summary>
		/// Loaded sizes below MinFontSize are raised to it. Edited sizes are clamped to
		/// MinFontSize..MaxFontSize.
		/// </summary>
		private int size;
		private Font _font;
		private IFontMetrics _fm = null;
		/// <summary>
		/// Bit values tested in the element flags; FLAG_BAR is not read anywhere here.
		/// </summary>
		private const int FLAG_CENTER = 1;
		private const int FLAG_BAR = 2;
		private const int FLAG_MONOSPACE = 4;
		private const int FLAG_BORDER = 8;
		private const int FLAG_BOLD = 16;
		private const int MaxFontSize = 100;
		private const int MinFontSize = 5;
		/// <summary>
		/// Pixel width of the widest line under the cached metrics, used for both the box and
		/// centring.
		/// </summary>
		private int maxw;
		/// <summary>
		/// Extra pixels between consecutive lines, used by both the bounds and the drawing loop.
		/// </summary>
		private int lineSpace = 8;

		public TextElm(CirSim sim, int xa, int ya, int xb, int yb, int f, StringTokenizer st) : base (sim, xa, ya, xb, yb, f) {
		    CanBeNamed = false;
			// Size defaults to 20 when absent, and the default text is two lines.
			size = Math.Max(MinFontSize, st.NextInt(20));
			text = Uri.UnescapeDataString(st.NextToken("Text\nLabel"));
			split();
			UpdateFont();
		}
		
        
        public override string DescriptionText { get { return "Provides a place leave notes on the circuit."; } }

		/// <summary>Gets the text content</summary>
        public string Text { get { return text ?? ""; } }
		
		private void UpdateFont()
		{
			// Picks one of four fonts from the monospace and bold flags.
			_font = !IsFlagSet(FLAG_MONOSPACE)
				? (!IsFlagSet(FLAG_BOLD) 
					? Font.SystemFontOfSize(size)
					: Font.BoldSystemFontOfSize(size))
					: (!IsFlagSet(FLAG_BOLD) 
				    	? Font.UserFixedPitchFontOfSize(size)
						: Font.BoldUserFixedPitchFontOfSize(size));
		}

		private void split() 
		{
			lines = text.Split('\n');
		}

		public override string dump()
		{
			return base.dump() + " " + DV(size) + " " + Uri.EscapeDataString(text);
		}

		public override int GetTypeId()
		{
			return 120;
		}

		public override void UpdatePoints() 
		{
			base.UpdatePoints();

			// calculate length of text.  That's why we have to do setPoints here rather than in the
			// constructor, since we need text.length()
			if (_fm != null)
			{
				maxw = -1;
				int i;
				for (i = 0; i != lines.Length; i++) 
				{
					int w = FontMetricsEx.StringWidth(_fm, lines[i]);
					if (w > maxw)
						maxw = w;
				}
				int cx = x;
				int cy = y;
				int x0 = cx - 8;
				int y0 = cy - 8;
				int x1 = cx + maxw + 8;
				// The box pads 8 on each side. With two lines, font height 20 and lineSpace 8: y1
				// = y + 40 + 8 + 8 = y + 56, and y0 = y - 8, giving a box 64 tall.
				int y1 = cy + (_fm.Height * lines.Length) + (lineSpace * (lines.Length - 1)) + 8;
				setBbox(x0, y0, x1, y1);
			}
		}
        
        protected override void  draw(IGraphics g)
        {
			g.SetFont(_font);
			IFontMetrics fm = g.GetFontMetrics();
			// Metrics are compared by reference; a different metrics object means the bounds are
			// recomputed before the background is filled.
			if (fm != _fm)
			{
				_fm = fm;
				UpdatePoints();
			}
			
			int i;
			int cy = y;

			int x0 = x - 8;
			int y0 = y - 8;
			int x1 = x + maxw + 8;
			int y1 = y + (fm.Height * lines.Length) + (lineSpace * (lines.Length - 1)) + 8;
			if (!Selected)
			{
				g.SetColor(Circuit.Theme.TextBackgroundColor);
				g.FillRect(x0, y0, x1 - x0, y1 - y0);
			}

			g.SetColor(!Selected
				? Circuit.Theme.ElementTextColor
				: Circuit.Theme.SelectTextColor);
			if (IsFlagSet(FLAG_BORDER))
			{
				g.DrawRoundedRect(x0, y0, x1 - x0, y1 - y0, 5, 2);
			}
			
			for (i = 0; i != lines.Length; i++) 
			{
				string s = lines[i];
				int xff = x;
				if (IsFlagSet(FLAG_CENTER)) 
				{
					// For example, maxw 100 and a 60-pixel line shift that line right by 20.
					xff += (maxw - FontMetricsEx.StringWidth(fm, s)) / 2;
				}
				g.DrawString(s, xff, cy);
				// Each line advances by font height plus lineSpace, the same spacing the bounds
				// assume.
				cy += fm.Height + lineSpace;
			}
        }
        
        #region EditElm
        public override EditInfo getEditInfo(int n)
        {
            if (n == 0)
            {
                EditInfo ei = new EditInfo("Text");
                ei.textf = new TextField(text);
                ei.textf.IsMultiline = true;
                return ei;
            }
            if (n == 1)
            {
                EditInfo ei = new EditInfo("Size", size, MinFontSize, MaxFontSize, 1);
                ei.IsIntegral = true;
                return ei;
            }
            if (n == 2)
            {
                return new EditInfo("Monospace", IsFlagSet(FLAG_MONOSPACE));
            }
            if (n == 3)
            {
                return new EditInfo("Bold", IsFlagSet(FLAG_BOLD));
            }
            if (n == 4)
            {
                return new EditInfo("Center", IsFlagSet(FLAG_CENTER));
            }
            if (n == 5)
            {
                return new EditInfo("Draw Border", IsFlagSet(FLAG_BORDER));
            }
            return null;
        }
        
        public override void setEditValue(int n, EditInfo ei)
        {
            if (n == 0)
            {
                text = ei.textf.Text;
                split();
                UpdatePoints();
            }
            if (n == 1)
            {
                // Clamps to 5..100, the same range the edit field offers, then rebuilds font and
                // bounds. UpdatePoints still measures with the previously cached metrics until the
                // next draw picks up new ones.
                size = Math.Min(Math.Max((int) ei.Value, MinFontSize), MaxFontSize);
                UpdateFont();
                UpdatePoints();
            }
            if (n == 2)
            {
                SetFlag(FLAG_MONOSPACE, ei.checkbox.Checked);
                UpdateFont();
                UpdatePoints();
            }
            if (n == 3)
            {
                SetFlag(FLAG_BOLD, ei.checkbox.Checked);
                UpdateFont();
                UpdatePoints();
            }
            if (n == 4)
            {
                // Centring and border affect drawing only, so neither rebuilds the font or the
                // bounds.
                SetFlag(FLAG_CENTER, ei.checkbox.Checked);
            }
            if (n == 5)
            {
                SetFlag(FLAG_BORDER, ei.checkbox.Checked);
            }
        }
        #endregion

		public override bool isCenteredText() { return IsFlagSet(FLAG_CENTER); }
        
        public override void getInfo(string[] arr)
        {
            // The status text shows all lines joined by spaces.
            arr[0] = String.Join(" ", lines);
        }
        
        public override int getPostCount()
        {
            // No posts, so the label never joins a circuit node.
            return 0;
        }
    }
}
