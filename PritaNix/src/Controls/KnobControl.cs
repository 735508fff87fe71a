/*
 * A Windows Forms dial that holds an integer Value clamped to Minimum..Maximum and raises
 * ValueChanged only when the value really changes. Values map linearly to angles on a 270-degree
 * arc: OnPaint uses this to place the scale ticks and the pointer, and TurnTo uses it in reverse
 * to turn a mouse point into a value rounded to Step. Left-button presses and drags, and the arrow
 * and page keys, all go through the Value setter, so clamping and the change event apply to every
 * input.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PritaNix.Controls
{
	/// <summary>
	/// A round knob whose pointer turns clockwise through 270 degrees, from bottom left at Minimum
	/// to bottom right at Maximum. The mouse turns it in Step steps; the arrow keys move it by
	/// SmallChange and Page Up/Down by LargeChange.
	/// </summary>
	public class KnobControl : UserControl
	{
		/// <summary>
		/// Screen y grows downward, so angles run clockwise from the positive x axis. That puts 135
		/// degrees at bottom left and 135 + 270 = 405, that is 45, at bottom right.
		/// </summary>
		private const double StartAngle = 135;
		private const double Sweep = 270;

		private int minimum = 0;
		private int maximum = 100;
		private int knobValue = 0;
		private int smallChange = 1;
		private int largeChange = 10;
		private int step = 1;
		private bool showSmallScale = false;
		private bool showLargeScale = true;

		public event ValueChangedEventHandler ValueChanged;

		public KnobControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
		}

		/// <summary>
		/// Reassigning Value re-clamps the current value to the new bound, which may raise
		/// ValueChanged.
		/// </summary>
		public int Minimum { get { return minimum; } set { minimum = value; Value = knobValue; Invalidate(); } }
		public int Maximum { get { return maximum; } set { maximum = value; Value = knobValue; Invalidate(); } }
		public int SmallChange { get { return smallChange; } set { smallChange = value; Invalidate(); } }
		public int LargeChange { get { return largeChange; } set { largeChange = value; Invalidate(); } }
		public int Step { get { return step; } set { step = value; } }
		public bool ShowSmallScale { get { return showSmallScale; } set { showSmallScale = value; Invalidate(); } }
		public bool ShowLargeScale { get { return showLargeScale; } set { showLargeScale = value; Invalidate(); } }

		/// <summary>
		/// Held within Minimum..Maximum; ValueChanged is raised only when the value really changes.
		/// </summary>
		public int Value
		{
			get { return knobValue; }
			set
			{
				// If Minimum exceeds Maximum, Minimum wins because it is applied last.
				int newValue = Math.Max(minimum, Math.Min(maximum, value));
				if (newValue != knobValue)
				{
					knobValue = newValue;
					Invalidate();
					if (ValueChanged != null) ValueChanged(this);
				}
			}
		}

		private double AngleOf(int v)
		{
			// Maps the value's fraction of the range onto the arc, in radians. With 0..100, v = 50
			// gives share 0.5 and 135 + 135 = 270 degrees, straight up. An empty or reversed range
			// puts every value at the start.
			double share = maximum > minimum ? (double)(v - minimum) / (maximum - minimum) : 0;
			return (StartAngle + Sweep * share) * Math.PI / 180;
		}

		private PointF PointAt(double angle, float radius)
		{
			return new PointF(Width / 2f + radius * (float)Math.Cos(angle), Height / 2f + radius * (float)Math.Sin(angle));
		}

		private void DrawScale(Graphics g, int change, float inner, float outer)
		{
			// Ticks start at minimum and step by change, so Maximum gets a tick only if it lies on
			// a step: 0..100 by 30 gives 0, 30, 60 and 90. A change of zero or less draws no ticks
			// instead of looping forever.
			for (int v = minimum; change > 0 && v <= maximum; v += change)
				g.DrawLine(SystemPens.ControlDarkDark, PointAt(AngleOf(v), inner), PointAt(AngleOf(v), outer));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			// The radius sits one pixel inside half the smaller side so the outer ticks are not
			// clipped. The knob face takes three quarters of that radius, and the ticks run from
			// just outside it.
			float outer = Math.Min(Width, Height) / 2f - 1;
			float knob = outer * 0.75f;
			if (showSmallScale) DrawScale(g, smallChange, knob + 1, outer * 0.9f);
			if (showLargeScale) DrawScale(g, largeChange, knob + 1, outer);
			RectangleF round = new RectangleF(Width / 2f - knob, Height / 2f - knob, knob * 2, knob * 2);
			g.FillEllipse(SystemBrushes.Control, round);
			g.DrawEllipse(SystemPens.ControlDark, round);
			using (Pen pointer = new Pen(ForeColor, 2))
			{
				g.DrawLine(pointer, PointAt(AngleOf(knobValue), knob * 0.2f), PointAt(AngleOf(knobValue), knob * 0.9f));
			}
		}

		/// <summary>
		/// Sets the value from the angle of the mouse around the centre, in Step steps; a point in
		/// the gap at the bottom goes to the nearer end.
		/// </summary>
		private void TurnTo(Point p)
		{
			// Atan2 gives -180..180 degrees clockwise from the right; the next line wraps this
			// into 0..360 measured from the start. Mouse straight up: -90 - 135 = -225, which
			// wraps to 135, half the sweep.
			double angle = Math.Atan2(p.Y - Height / 2.0, p.X - Width / 2.0) * 180 / Math.PI;
			double share = ((angle - StartAngle) % 360 + 360) % 360;
			// Points in the 90-degree gap split at its middle, 315: 300 goes to the maximum end,
			// and 330 wraps to the minimum end.
			if (share > Sweep) share = share > (Sweep + 360) / 2 ? 0 : Sweep;
			double v = (maximum - minimum) * share / Sweep;
			int steps = step > 0 ? step : 1;
			// Rounds to the nearest multiple of step above minimum, treating a step of 0 or less
			// as 1. For 0..100 with step 10, share 100 gives 37.0, which rounds to 40. The Value
			// setter clamps any result that rounds past Maximum.
			Value = minimum + (int)Math.Round(v / steps) * steps;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Taking focus lets the keys handled below reach this control after a click.
			Focus();
			if (e.Button == MouseButtons.Left) TurnTo(e.Location);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.Left) TurnTo(e.Location);
		}

		/// <summary>
		/// Reports arrow and page keys as input keys, so the form does not use them to move focus
		/// and they reach OnKeyDown.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.PageUp:
				case Keys.PageDown:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			switch (e.KeyCode)
			{
				case Keys.Up:
				case Keys.Right:
					// Key steps are not rounded to Step; the Value setter still clamps them.
					Value = knobValue + smallChange;
					break;
				case Keys.Down:
				case Keys.Left:
					Value = knobValue - smallChange;
					break;
				case Keys.PageUp:
					Value = knobValue + largeChange;
					break;
				case Keys.PageDown:
					Value = knobValue - largeChange;
					break;
			}
		}
	}
}
