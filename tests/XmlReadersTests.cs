/*
 * Feeds literal XML to XmlEvents and XmlStats, enumerates the records and checks that each
 * element's text lands in the matching MotionEvent or MotionStats field. Text that is not a number
 * becomes int.MinValue in an int field, and an empty or self-closing element leaves the fields
 * after it in place.
 */
using System.Collections.Generic;
using PritaNix.Motion;
using Xunit;

namespace Tests
{
	public class XmlReadersTests
	{
		[Fact]
		public void EventsAndStatsAreReadIntoTheirFieldsAndABadNumberIsMinValue()
		{
			// The second event's camera is 'x', not a number, and a newline sits between the two
			// events.
			string events = "<events>"
				+ "<event><camera>1</camera><file>a.jpg</file><frame>7</frame><type>2</type><textleft>Cam</textleft><timestamp>20240101</timestamp></event>\n"
				+ "<event><camera>x</camera><file>b.jpg</file><frame>8</frame><type>1</type><textleft>Door</textleft><timestamp>20240102</timestamp></event>"
				+ "</events>";
			List<MotionEvent> read = new List<MotionEvent>();
			foreach (MotionEvent e in new XmlEvents(events)) read.Add(e);
			Assert.Equal(2, read.Count);
			Assert.Equal(new object[] { 1, "a.jpg", 7, 2, "Cam", "20240101" },
				new object[] { read[0].Camera, read[0].Filename, read[0].Frame, read[0].Type, read[0].TextLeft, read[0].TimeStamp });
			Assert.Equal(int.MinValue, read[1].Camera);
			// ToString joins TextLeft and TimeStamp with a comma and a space.
			Assert.Equal("Door, 20240102", read[1].ToString());

			// An empty field is read as empty, and the fields after it stay in place.
			string empty = "<events>"
				+ "<event><camera>1</camera><file>a.jpg</file><frame>7</frame><type>2</type><textleft>Cam</textleft><timestamp>1</timestamp></event>"
				+ "<event><camera>2</camera><file>b.jpg</file><frame>8</frame><type>1</type><textleft></textleft><timestamp>2</timestamp></event>"
				+ "<event><camera>3</camera><file/><frame>9</frame><type>1</type><textleft>Gate</textleft><timestamp>3</timestamp></event>"
				+ "</events>";
			read.Clear();
			foreach (MotionEvent e in new XmlEvents(empty)) read.Add(e);
			Assert.Equal(3, read.Count);
			Assert.Equal(new object[] { 2, "", "2" }, new object[] { read[1].Camera, read[1].TextLeft, read[1].TimeStamp });
			// The self-closing file element reads as an empty string, and the frame after it is
			// still 9.
			Assert.Equal(new object[] { 3, "", 9, "3" }, new object[] { read[2].Camera, read[2].Filename, read[2].Frame, read[2].TimeStamp });

			// Each entry is read as totals, interval, camera.
			string stats = "<stats><stat><totals>15</totals><interval>60</interval><camera>2</camera></stat>"
				+ "<stat><totals>many</totals><interval>30</interval><camera>3</camera></stat></stats>";
			List<MotionStats> counted = new List<MotionStats>();
			foreach (MotionStats s in new XmlStats(stats)) counted.Add(s);
			Assert.Equal(2, counted.Count);
			// Expected values are listed as camera, interval, totals, the reverse of their order
			// in the XML.
			Assert.Equal(new[] { 2, 60, 15 }, new[] { counted[0].Camera, counted[0].Interval, counted[0].Totals });
			// 'many' gives int.MinValue, while the camera after it still reads as 3.
			Assert.Equal(int.MinValue, counted[1].Totals);
			Assert.Equal(3, counted[1].Camera);

			counted.Clear();
			foreach (MotionStats s in new XmlStats(stats.Replace("<interval>60</interval>", "<interval/>"))) counted.Add(s);
			// An empty interval becomes int.MinValue, unlike empty string fields, which read as
			// empty.
			Assert.Equal(new[] { 2, int.MinValue, 15 }, new[] { counted[0].Camera, counted[0].Interval, counted[0].Totals });
			Assert.Equal(3, counted[1].Camera);
		}
	}
}
