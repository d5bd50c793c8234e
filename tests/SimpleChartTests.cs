/*
 * Tests each SimpleChart feature by calling Host.Run with the same kinds of arguments the command
 * line takes: property settings, a query string, a posted form and a connected field. Each test
 * then checks fragments of the page HTML, the editor part HTML and the filter parameters that come
 * back. The last tests call extendedEncode directly through a small subclass.
 */
using System;
using SimpleChartHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleChartWebpart.Tests
{
    /* each feature through the example's host, as SharePoint would join it, then the rules they rest on */
    public class SimpleChartTests
    {
        [Fact]
        public void FilterBarRendersLabelsDropDownTextBoxAndReset()
        {
            // In this test an @ entry gets a drop-down named SimpleChart1$AEcombo0, a plain entry
            // gets a text box, and a $ entry gets no control of its own, while /reset adds a Reset
            // button that calls refreshAEGCpage.
            string html = Host.Run(new[] { "SearchFilter=@Region;Name;$Conn/reset=Reset" });
            Assert.Contains("<span class=\"AEChartFilterLabel\">Region:&nbsp;</span><select name=\"SimpleChart1$AEcombo0\"", html);
            Assert.Contains("Name:&nbsp;</span><input type=\"text\"", html);
            Assert.Contains("<span class=\"AEChartFilterLabel\"></span>&nbsp;<input class='UserButton AEGCButton' type='button' onclick='refreshAEGCpage()' value='Reset' />", html);
            Assert.Contains("function refreshAEGCpage()", html);
        }

        [Fact]
        public void OptionsSetTraceStyleClassAndLabels()
        {
            // Options holds key=value pairs separated by pipes; with trace=1 the page also lists
            // each option it read, and this test expects the unrecognised key to appear in that
            // list.
            string html = Host.Run(new[] { "SearchFilter=Max<", "Options=trace=1|css=.x{}|wpclass=MyClass|labelcompare=0|labelskip=2|cache=5|cascadedfilters=1|unknown=3" });
            Assert.Contains("<div id=\"SimpleChart1\" class=\"MyClass\">", html);
            Assert.Contains("<style>.x{}</style>", html);
            Assert.Contains(">Max&nbsp;</span>", html);
            Assert.Contains("<li>Option unknown=3", html);
        }

        [Theory]
        [InlineData("?AEdisabled=1")]
        [InlineData("Title=Sales/disabled")]
        public void PartTurnedOffRendersNothing(string off)
        {
            // Both ways of turning the part off are expected to leave only the div that Zone
            // writes around the part, with the class left empty.
            string html = Host.Run(new[] { "SearchFilter=Name", "Options=trace=1", off });
            Assert.Contains("<div id=\"SimpleChart1\" class=\"\"></div>", html);
        }

        [Fact]
        public void PostbackKeepsPostedValue()
        {
            // The posted name SimpleChart1$ctl01 targets the text box, so the posted Alice is
            // expected to win over the preset Bob.
            string html = Host.Run(new[] { "SearchFilter=Name=Bob", "Options=trace=1", "--post", "SimpleChart1$ctl01=Alice" });
            Assert.Contains("value=\"Alice\"", html);
            Assert.Contains("<li>Postback=True", html);
        }

        [Fact]
        public void FieldConnectionValueReachesPart()
        {
            string html = Host.Run(new[] { "SearchFilter=Name", "Options=trace=1", "--post", "SimpleChart1$ctl01=x", "--field", "North" });
            Assert.Contains("<li>ReceiveField|Value=North<br>", html);
        }

        [Fact]
        public void FilterConnectionOffersDollarEntries()
        {
            // Filter parameters are printed after the editor parts, so the output ends with them.
            // The test expects only the $ entries, in their original order, each with all three
            // capability flags.
            string html = Host.Run(new[] { "SearchFilter=$Conn;Name;$Year" });
            string all = " (SupportsSingleValue, SupportsMultipleValues, SupportsAllValue)" + Environment.NewLine;
            Assert.EndsWith("</div>" + Environment.NewLine + "filter parameter: Conn" + all + "filter parameter: Year" + all, html);
        }

        [Fact]
        public void EditorPartRendersVersion()
        {
            string html = Host.Run(new[] { "SearchFilter=Name" });
            Assert.Contains("<div id=\"SimpleChart1_editorPart\">", html);
            Assert.Contains("Version 2.0.1", html);
        }

        [Fact]
        public void ExtendedEncodeWritesTwoCharactersAValue()
        {
            // With a maximum of 100, the value 50 is expected to encode as gA and 0 as AA.
            Assert.Equal("gAAA", new Encoder().Encode("50,0", 100));
        }

        /* the rules the features rest on */

        [Fact]
        public void FilterEntryMarkers()
        {
            string html = Host.Run(new[] { "SearchFilter=Amount>=;¬Date={year}:5;@Region^!;@Area¬;Code==;Max<", "Options=trace=1" });
            Assert.Contains(">Amount >=&nbsp;</span>", html);
            // The expected year comes from today's date, so this assertion keeps passing as the
            // year changes.
            Assert.Contains("><br>&nbsp;Date:&nbsp;</span><input type=\"text\" value=\"" + DateTime.Today.Year + "\" size=\"5\"", html);
            Assert.Contains("<li>creating filter:@Region<", html);
            Assert.Contains("<li>creating filter:@Area<", html);
            Assert.Contains(">&nbsp;&nbsp;Code =&nbsp;</span>", html);
            Assert.Contains(">&nbsp;&nbsp;Max <&nbsp;</span>", html);
        }

        [Fact]
        public void BarStyleColoursLabelsAndBarWithoutControlsIsHidden()
        {
            string html = Host.Run(new[] { "SearchFilter=Name/reset=Go/style=color:#ff0000; font-weight:bold" });
            Assert.Contains("style='color:#ff0000; font-weight:bold'>", html);
            Assert.Contains("<span class=\"AEChartFilterLabel\" style=\"color:Red;\">Name:", html);
            Assert.Contains("value='Go'", html);
            Assert.DoesNotContain("{display: none}", html);

            // A bar made only of a $ entry has no visible control, so the test expects a style
            // that hides it.
            html = Host.Run(new[] { "SearchFilter=$Conn" });
            Assert.Contains("{display: none}</style>", html);
        }

        [Fact]
        public void OptionWithoutValueIsEmptyAndMalformedNumberFails()
        {
            string html = Host.Run(new[] { "SearchFilter=Name", "Options=trace=1|wpclass" });
            // A bare wpclass with no = gives an empty value, and the part keeps its default class.
            Assert.Contains("<div id=\"SimpleChart1\" class=\"AEGC AEWebpart\">", html);
            Assert.Contains("<li>Option wpclass=<", html);

            // The FormatException may reach the test wrapped by the page or by the reflection
            // call, so the test checks the innermost exception.
            Exception e = Assert.ThrowsAny<Exception>(() => Host.Run(new[] { "SearchFilter=Name", "Options=labelskip=x" }));
            Assert.IsType<FormatException>(e.GetBaseException());
        }

        [Fact]
        public void PostbackDoesNotApplyPresetAgain()
        {
            // The posted field x is unrelated to the text box, so this shows the preset Bob is
            // skipped on any postback.
            string html = Host.Run(new[] { "SearchFilter=Name=Bob", "--post", "x=1" });
            Assert.DoesNotContain("value=\"Bob\"", html);
        }

        [Fact]
        public void NullOrDBNullFieldValueIsNotTaken()
        {
            foreach (object value in new object[] { null, DBNull.Value })
            {
                string html = Host.Run(new[] { "SearchFilter=Name", "Options=trace=1", "--post", "SimpleChart1$ctl01=x" }, new FieldProvider(value));
                Assert.Contains("<li>ReceiveField<li>", html);
            }
        }

        [Fact]
        public void NullFilterProviderIsAccepted()
        {
            new SimpleChart().SetConsumerFilterConnection(null);
        }

        [Fact]
        public void ExtendedEncodeMarksValuesOutOfRange()
        {
            // The value 100 at maximum 100 is expected as .., a negative value as __, and a
            // maximum of 0 makes even 0 encode as __.
            Assert.Equal("..__", new Encoder().Encode("100,-1", 100));
            Assert.Equal("____", new Encoder().Encode("0,0", 0));
        }

        /// <summary>
        /// Wraps extendedEncode so a test can call it on a new part without running a page.
        /// </summary>
        private class Encoder : SimpleChart
        {
            public string Encode(string series, double max)
            {
                return extendedEncode(series, max);
            }
        }
    }
}
