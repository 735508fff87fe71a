/*
 * Checks Value clamping, the ValueChanged count and the key steps, reaching the protected
 * OnKeyDown through a subclass.
 */
using System.Windows.Forms;
using PritaNix.Controls;
using Xunit;

namespace Tests
{
	public class KnobControlTests
	{
		class PressableKnob : KnobControl
		{
			public void Press(Keys key)
			{
				OnKeyDown(new KeyEventArgs(key));
			}
		}

		[Fact]
		public void ValueStaysInRangeAndChangesRaiseValueChangedOnce()
		{
			PressableKnob knob = new PressableKnob();
			// Maximum is set before Minimum so the range is never reversed along the way.
			knob.Maximum = 500;
			knob.Minimum = 0;
			knob.SmallChange = 5;
			knob.LargeChange = 50;
			int changes = 0;
			knob.ValueChanged += delegate(object sender) { changes++; Assert.Same(knob, sender); };

			knob.Value = 250;
			knob.Value = 250;
			Assert.Equal(1, changes);
			knob.Value = 900;
			Assert.Equal(500, knob.Value);
			knob.Value = -3;
			Assert.Equal(0, knob.Value);
			Assert.Equal(3, changes);

			knob.Press(Keys.Up);
			Assert.Equal(5, knob.Value);
			knob.Press(Keys.PageUp);
			Assert.Equal(55, knob.Value);
			knob.Press(Keys.Left);
			Assert.Equal(50, knob.Value);
			knob.Press(Keys.Down);
			// 45 - 50 is clamped to 0.
			knob.Press(Keys.PageDown);
			Assert.Equal(0, knob.Value);
		}
	}
}
