/*
 * Converts CSV text, made of a type line, a name line and data rows, into a JSON list of rows and
 * back to the same text; a row with more cells than the type line returns null.
 */
using Xunit;

public class CsvTableTests
{
	[Fact]
	public void CsvTextRoundTripsThroughTheCsvObject()
	{
		// Two rows follow the type and name lines, so Count is 2 and row 1 is "bow".
		string text = "String,Number,Bool\nname,power,rare\nsword,12,true\nbow,7.5,false\n";
		JSONObject csv = CsvTextUtil.CsvTextToCsvObject(text);
		Assert.Equal(2, csv.Count);
		Assert.Equal("bow", csv.list[1].GetField("name").str);
		Assert.Equal(text, CsvTextUtil.CsvObjectToCsvText(csv));
	}

	[Fact]
	public void RowWiderThanTheTypeLineIsRejected()
	{
		Assert.Null(CsvTextUtil.CsvTextToCsvObject("String\nname\nsword,12\n"));
	}
}
