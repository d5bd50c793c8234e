using System;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;

namespace SimpleChartWebpart
{
    public class SimpleChart : System.Web.UI.WebControls.WebParts.WebPart
    {
        // Define Custom Properties

        protected string _SiteName = "";
        [WebDescription("Enter the name of the site")]
        [Personalizable]
        [WebBrowsable(true)]
        [WebDisplayName("Site Name")]
        public string SiteName
        {
            get { return _SiteName; }
            set { _SiteName = value; }
        }
        protected string _ListName = "";
        [WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("List Name")]
        [WebDescription("Enter the name of the list")]
        public string ListName
        {
            get { return _ListName; }
            set { _ListName = value; }
        }
        protected string _ViewName = "";
        [WebDescription("Enter the name of the List View (optional)")]
        [WebDisplayName("View Name")]
        [Personalizable]
        [WebBrowsable(true)]
        public string ViewName
        {
            get { return _ViewName; }
            set { _ViewName = value; }
        }
        protected string _DataField = "";
        [WebBrowsable(true)]
        [WebDisplayName("Data List Column Name")]
        [WebDescription("Enter the name of the list column containing the chart data values to be mapped")]
        [Personalizable]
        public string DataField
        {
            get { return _DataField; }
            set { _DataField = value; }
        }
        protected string _LabelField = "";
        [WebBrowsable(true)]
        [Personalizable]
        [WebDescription("Enter the name of the list column containing the chart labels")]
        [WebDisplayName("Label List Column Name")]
        public string LabelField
        {
            get { return _LabelField; }
            set { _LabelField = value; }
        }
        /// <summary>
        /// _ChartType has no initializer, so a new web part starts with Pie, the enum member with
        /// value 0.
        /// </summary>
        protected ChartTypes _ChartType;
        public enum ChartTypes
        {
            Pie,
            Pie3D,
            Line,
            VerticalBar,
            HorizontalBar,
            VerticalStackedBar,
            HorizontalStackedBar,
            CombinedBarLine
        }
        [WebDisplayName("Chart Type")]
        [WebDescription("Select a chart type")]
        [WebBrowsable(true)]
        [Personalizable]
        public ChartTypes ChartType
        {
            get { return _ChartType; }
            set { _ChartType = value; }
        }
        protected string _ChartTitle = "";
        [WebBrowsable(true)]
        [WebDescription("Enter the title of chart")]
        [Personalizable]
        [WebDisplayName("Chart Title")]
        public string ChartTitle
        {
            get { return _ChartTitle; }
            set { _ChartTitle = value; }
        }
        /// <summary>
        /// Together with _ChartHeight this gives a 320 by 240 pixel chart until the user sets other
        /// sizes.
        /// </summary>
        protected int _ChartWidth = 320;
        [WebDisplayName("Chart width (px)")]
        [WebDescription("Enter the Chart width in pixels")]
        [Personalizable]
        [WebBrowsable(true)]
        public int ChartWidth
        {
            get { return _ChartWidth; }
            set { _ChartWidth = value; }
        }
        protected int _ChartHeight = 240;
        [Personalizable]
        [WebDisplayName("Chart height (px)")]
        [WebDescription("Enter the Chart height in pixels")]
        [WebBrowsable(true)]
        public int ChartHeight
        {
            get { return _ChartHeight; }
            set { _ChartHeight = value; }
        }
        protected string _ChartColor = "";
        [WebDescription("Chart color (Hex RGB)")]
        [WebDisplayName("Chart Color")]
        [Personalizable]
        [WebBrowsable(true)]
        public string ChartColor
        {
            get { return _ChartColor; }
            set { _ChartColor = value; }
        }
        /// <summary>
        /// Colors are kept as six hex digits with no leading '#', as the default "FFFFFF" (white)
        /// shows.
        /// </summary>
        protected string _BGColor = "FFFFFF";
        [WebBrowsable(true)]
        [WebDescription("Chart background color (Hex RGB)")]
        [Personalizable]
        [WebDisplayName("Chart Background Color")]
        public string BGColor
        {
            get { return _BGColor; }
            set { _BGColor = value; }
        }
        /// <summary>
        /// With no initializer the legend position starts as horizontal_top, the member with value
        /// 0.
        /// </summary>
        protected LegendPositions _ChartLegend;
        public enum LegendPositions
        {
            horizontal_top,
            horizontal_bottom,
            vertical_top,
            vertical_bottom,
            vertical_left,
            vertical_right,
            none
        }
        [Personalizable]
        [WebDisplayName("Chart Legend Position")]
        [WebDescription("Select the position of the chart legend")]
        [WebBrowsable(true)]
        public LegendPositions ChartLegend
        {
            get { return _ChartLegend; }
            set { _ChartLegend = value; }
        }
        protected string _AxisLabels = "";
        [WebDisplayName("Chart Axis Labels")]
        [WebDescription("optional axis labels for the X and Y axis (bar and line charts only)")]
        [Personalizable]
        [WebBrowsable(true)]
        public string AxisLabels
        {
            get { return _AxisLabels; }
            set { _AxisLabels = value; }
        }
        protected bool _CenterChart;
        [Personalizable]
        [WebDisplayName("Center Chart")]
        [WebDescription("Horizontally center the chart in the available space")]
        [WebBrowsable(true)]
        public bool CenterChart
        {
            get { return _CenterChart; }
            set { _CenterChart = value; }
        }
        protected string _ExtraParameters = "";
        [WebDescription("append optional extra custom Google Chart parameters")]
        [WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("Extra Google Chart Parameters")]
        public string ExtraParameters
        {
            get { return _ExtraParameters; }
            set { _ExtraParameters = value; }
        }
        /// <summary>
        /// Entries are separated by ';' and may carry markers that CreateChildControls strips: a
        /// leading '¬' (new line), '$' (connection) or '@' (dropdown), then trailing '!', '^' or
        /// '¬', a comparison, '=preset' and ':width'. '/reset=' and '/style=' tails may follow the
        /// last entry.
        /// </summary>
        protected string _SearchFilter = "";
        [WebBrowsable(true)]
        [WebDisplayName("Search Filter(s)")]
        [WebDescription("Enter the List column name(s) for interactive searching")]
        [Personalizable]
        public string SearchFilter
        {
            get { return _SearchFilter; }
            set { _SearchFilter = value; }
        }
        protected string _Footer = "";
        [WebDisplayName("Footer")]
        [WebBrowsable(true)]
        [Personalizable]
        [WebDescription("optionally display a custom footer text below the chart")]
        public string Footer
        {
            get { return _Footer; }
            set { _Footer = value; }
        }
        /// <summary>
        /// Holds key=value pairs separated by '|', for example "labelskip=2|trace=1";
        /// CreateChildControls reads them into the private fields below.
        /// </summary>
        protected string _Options = "";
        [WebBrowsable(true)]
        [WebDescription("Enter additional web part options as needed")]
        [Personalizable]
        [WebDisplayName("Options")]
        public string Options
        {
            get { return _Options; }
            set { _Options = value; }
        }

        // Declare Custom Properties

        private System.Web.UI.WebControls.TextBox[] tbox = new System.Web.UI.WebControls.TextBox[20];
        private System.Web.UI.WebControls.DropDownList[] combo = new System.Web.UI.WebControls.DropDownList[20];
        /// <summary>
        /// Gets one empty ArrayList per filter entry, added in the same order as the entries, so
        /// its index matches the filter position.
        /// </summary>
        private System.Collections.ArrayList comboValues = new System.Collections.ArrayList();

        /// <summary>
        /// lit collects HTML and script that RenderContents writes after the child controls; dmp
        /// collects trace lines that appear only when trace is on.
        /// </summary>
        private string lit = "";
        private string dmp = "";
        private string searchFilter = "";
        private bool trace = false;

        private string yTickStep = "";
        private string refreshButton = "";
        private string suppressLabels = "";
        private string cssStyle = "";
        private string labelFormat = "N2";

        /// <summary>
        /// These five arrays come from splitting the same string, so they have equal length and
        /// index x refers to the same filter entry in each.
        /// </summary>
        private string[] sFilter;
        private string[] sPreset;
        private string[] sSorted;
        private string[] sCompar;
        private string[] sNoBlnk;
        private string[] filterConnectionValues = new string[9];
        private string[] filterConnectionColumn = new string[9];

        private string header = "";
        private string customCaml = "";
        private string filterID = "";
        private string numberFormat = "N0";
        private string percentFormat = "F0";
        private string subType = "";
        /// <summary>
        /// Starts true; the "ssl" option sets it to true only for the value "1", and any other
        /// value makes it false.
        /// </summary>
        private bool https = true;
        private bool extendedEncoding;
        private bool sandbox = false;
        private int cacheDuration = 0;
        private int labelSkip = 0;
        private bool isDisabled = false;
        /// <summary>
        /// Default chart service address; the AEGC_ChartURL app setting, then the "provider"
        /// option, then a "goo" query parameter can each replace it, in that order.
        /// </summary>
        private string chartURL = "https://image-charts.com";
        private int cascadedFilters = 0;

        /// <summary>
        /// The map has 64 characters, so two characters can express 64 * 64 = 4096 levels, 0 to
        /// 4095.
        /// </summary>
        private static string EXTENDED_MAP = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-.";
        private static int EXTENDED_MAP_LENGTH = EXTENDED_MAP.Length;

        // Connections

        private string myConnField = "";
        private List<IFilterValues> filterProviders = new List<IFilterValues>();
        private int nbrFilterConnections = 0;
        /// <summary>
        /// Static, so all instances in the same application domain share one counter; it feeds the
        /// filter element IDs.
        /// </summary>
        private static int AEChartInstanceCounter = 0;
        private bool hasInteractiveFilters = false;
        private System.Web.UI.WebControls.WebParts.IWebPartField myProvider = null;

        /// <summary>
        /// Callback handed to IWebPartField.GetFieldValue; it keeps the provider's value as a
        /// string in myConnField.
        /// </summary>
        private void ReceiveField(Object objField)
        {
            if (trace)
            {
                dmp += "<li>ReceiveField";
            }
            // A null or DBNull value is ignored, so myConnField keeps its earlier value; any other
            // value is cast to string and must be a string.
            if (null != objField && !(objField is System.DBNull))
            {
                this.myConnField = (string)objField;

                if (trace)
                {
                    dmp += "|Value=" + this.myConnField + "<br>";
                }
            }
        }
        /* get field connection from other web parts */
        [ConnectionConsumer("Field")]
        public void SetConnectionInterface(IWebPartField provider)
        {
            // Stores the provider, then asks for its value with ReceiveField as the callback.
            this.myProvider = provider;

            if (trace)
            {
                dmp += "<li><b>SetConnectionInterface</b>";
            }

            provider.GetFieldValue(new FieldCallback(ReceiveField));
        }
        /* get filter connections from other web parts */
        [ConnectionConsumer("Filter Values", "AESimpleChartFilterValuesProvider", AllowsMultipleConnections = true)]
        public void SetConsumerFilterConnection(IFilterValues filterProvider)
        {
            // Unlike most trace lines this one is appended whether or not trace is on; dmp is only
            // written out when trace is on.
            dmp += "<li><b>Set Consumer Filter Connection</b>";

            filterProviders.Add(filterProvider);

            if (null != filterProvider)
            {
                List<ConsumerParameter> capabilities = new List<ConsumerParameter>();
                // Get list of available parameters including different connections
                // Only filter entries starting with "$" are offered to the provider, under the
                // name that follows the "$".
                string[] filters = this._SearchFilter.Split(';');
                for (int x = 0; x < filters.Length; x++)
                {
                    if (filters[x].StartsWith("$"))
                    {
                        dmp += "<br>Setting:" + filters[x];
                        // Each parameter accepts a single value, several values or the "all"
                        // value; for "$Region;@Status" only one parameter, "Region", is offered.
                        capabilities.Add(new ConsumerParameter(filters[x].Substring(1), (ConsumerParameterCapabilities.SupportsSingleValue | ConsumerParameterCapabilities.SupportsMultipleValues | ConsumerParameterCapabilities.SupportsAllValue)));
                    }
                }
                ReadOnlyCollection<ConsumerParameter> parameters = new ReadOnlyCollection<ConsumerParameter>(capabilities);
                filterProvider.SetConsumerParameters(parameters);
            }
        }
        /* create editor form */
        public override EditorPartCollection CreateEditorParts()
        {
            // Returns one editor part whose ID is built from this part's ID, so several charts on
            // one page get distinct editor IDs.
            ArrayList arrayList = new ArrayList();
            MyEditor editor = new MyEditor();
            editor.ID = this.ID + "_editorPart";
            arrayList.Add(editor);
            return new EditorPartCollection(arrayList);
        }

        /* Process Parameters and Create optional interactive filters */
        protected override void CreateChildControls()
        {
            // A query string AEdisabled=1 or a title ending in "/disabled" skips all control
            // creation, and RenderContents returns early for the same flag.
            this.isDisabled = this.Page.Request.QueryString["AEdisabled"] == "1" || this.Title.EndsWith("/disabled");

            if (this.isDisabled)
            {
                return;
            }

            // Create Controls here
            dmp += "<li><b>CreateChildControls</b>";

            base.CreateChildControls();

            // Interlocked.Increment keeps concurrent requests from getting the same number; modulo
            // 1000 wraps the ID, so instance 1001 gets "AEChartFilter1".
            int instanceNumber = System.Threading.Interlocked.Increment(ref AEChartInstanceCounter);
            this.filterID = "AEChartFilter" + (instanceNumber % 1000);

            bool labelCompare = false;
            string cssClass = "";

            // A non-empty AEGC_ChartURL app setting replaces the default address, but a later
            // "provider" option still overrides it.
            string localProvider = System.Configuration.ConfigurationSettings.AppSettings["AEGC_ChartURL"];

            if (!string.IsNullOrEmpty(localProvider))
            {
                this.chartURL = localProvider;
            }

            // Process Options

            string[] options = _Options.Split('|');
            foreach (string s in options)
            {
                string option = s;
                string optionValue = "";

                int equalsPos = option.IndexOf("=");

                // Only a '=' after at least one character splits the piece; a piece with no '=' or
                // a leading '=' keeps its whole text as the key with an empty value.
                if (equalsPos > 0)
                {
                    optionValue = option.Substring(equalsPos + 1);
                    option = option.Substring(0, equalsPos);
                }
                switch (option.ToLower())
                {
                    case "ytickstep": // size of tick steps on y-axis
                        yTickStep = optionValue;
                        break;
                    case "labels": // suppres labels on chart, e.g. for pie charts
                        suppressLabels = optionValue;
                        break;
                    case "labelskip":
                        // int.Parse throws FormatException on a non-numeric value, so labelskip,
                        // cache and cascadedfilters must be whole numbers.
                        this.labelSkip = int.Parse(optionValue);
                        break;
                    case "cache":
                        this.cacheDuration = int.Parse(optionValue);
                        break;
                    case "cascadedfilters":
                        this.cascadedFilters = int.Parse(optionValue);
                        break;
                    case "subtype":
                        subType = optionValue;
                        break;
                    case "labelcompare":
                        // labelCompare becomes true only for the value "0"; when true, the
                        // comparison sign is left out of every filter label.
                        labelCompare = optionValue == "0";
                        break;
                    case "labelformat":
                        labelFormat = optionValue;
                        break;
                    case "header":
                        header = optionValue;
                        break;
                    case "wpclass":
                        cssClass = optionValue;
                        break;
                    case "caml": // optional caml definition for filter items
                        customCaml = optionValue;
                        break;
                    case "numberformat":
                        this.numberFormat = optionValue;
                        break;
                    case "percentformat":
                        this.percentFormat = optionValue;
                        break;
                    case "trace":
                        // Options earlier in the string are parsed before trace is set, so their
                        // trace is gated only by later checks.
                        this.trace = optionValue == "1";
                        break;
                    case "ssl":
                        this.https = optionValue == "1";
                        break;
                    case "provider":
                        this.chartURL = optionValue;
                        break;
                    case "css":
                        this.cssStyle = optionValue;
                        break;
                }
                dmp += "<li>Option " + option + "=" + optionValue;
            }

            // Any "goo" query parameter, whatever its value, switches to a fixed public chart
            // address and wins over the app setting and the provider option.
            if (System.Web.HttpContext.Current.Request.QueryString["goo"] != null)
            {
                this.chartURL = "http://chart.googleapis.com";
            }

            // Detected from the application domain's friendly name containing "Sandbox".
            this.sandbox = System.AppDomain.CurrentDomain.FriendlyName.Contains("Sandbox");

            if (this.trace)
            {
                dmp += "<li>Sandbox=" + this.sandbox;
                dmp += "<li>Postback=" + this.Page.IsPostBack;
            }

            // Set default CSS class (used for wp header)

            if (!string.IsNullOrEmpty(cssClass))
            {
                this.CssClass = cssClass;
            }
            else
            {
                this.CssClass = "AEGC AEWebpart";
            }

            // Check search filter

            searchFilter = _SearchFilter;

            if (!string.IsNullOrEmpty(searchFilter))
            {
                string searchFilterStyle = "background-color:#ececec; width:100%; line-height:22px; padding-left:0px; padding-top:3px; padding-bottom:3px; padding-right:0px; margin-top:5px; margin-bottom:2px";

                // '/style=' is 7 characters, so everything after it becomes the row's inline
                // style. Because it is cut first, a '/reset=' text must come before '/style=', or
                // it ends up inside the style.
                if (searchFilter.Contains("/style="))
                {
                    int searchFilterStylePos = searchFilter.IndexOf("/style=");
                    searchFilterStyle = searchFilter.Substring(searchFilterStylePos + 7);
                    searchFilter = searchFilter.Substring(0, searchFilterStylePos);
                }

                // The text after '/reset=' becomes the refresh button caption, for example
                // "A;B/reset=Go" gives a button labelled "Go" and filters "A;B".
                if (searchFilter.Contains("/reset="))
                {
                    int searchFilterResetPos = searchFilter.IndexOf("/reset=");
                    this.refreshButton = searchFilter.Substring(searchFilterResetPos + 7);
                    searchFilter = searchFilter.Substring(0, searchFilterResetPos);
                }

                // Filters

                this.Controls.Add(new LiteralControl("<p class=AEChartFilter id=" + this.filterID + " style='" + searchFilterStyle + "'>&nbsp;"));

                // Five separate Split calls give five independent arrays of the same length; each
                // is then overwritten per entry with its own parsed value.
                this.sFilter = searchFilter.Split(';');
                this.sPreset = searchFilter.Split(';');

                this.sSorted = searchFilter.Split(';');
                this.sCompar = searchFilter.Split(';');
                this.sNoBlnk = searchFilter.Split(';');

                for (int x = 0; x < sFilter.Length; x++)
                {
                    string s = sFilter[x];

                    int flen = 0;
                    string preset = "";
                    bool infront = false;       // filter on new line

                    // A ':' suffix is taken as a width only when the text after the first ':'
                    // parses as an integer; for "Status^=Open:10" the width is 10 and
                    // "Status^=Open" remains.
                    if (s.Contains(":"))
                    {
                        int pos = s.IndexOf(":");
                        string txt = s.Substring(pos + 1);

                        if (int.TryParse(txt, out flen))
                        {
                            s = s.Substring(0, pos);
                        }
                    }

                    // A leading '¬' puts this filter on a new line; a trailing '¬' is checked
                    // later and means descending sort.
                    if (s.StartsWith("¬"))          // start on new line
                    {
                        infront = true;
                        s = s.Substring(1);
                    }

                    // An '=' that is not part of '>=', '<=' or '==' separates the column from a
                    // preset value; for "Status^=Open" the preset is "Open" and "Status^" remains.
                    if (s.Contains("=") && !s.Contains(">=") && !s.Contains("<=") && !s.Contains("=="))
                    {
                        int pos = s.IndexOf("=");

                        preset = s.Substring(pos + 1);
                        s = s.Substring(0, pos);

                        // Date tokens use today's date, so "{year}-{month}" on 5 March gives
                        // "<year>-3"; month and day have no leading zero.
                        if (preset.Contains("{year}"))
                        {
                            preset = preset.Replace("{year}", DateTime.Today.Year.ToString());
                        }
                        if (preset.Contains("{month}"))
                        {
                            preset = preset.Replace("{month}", DateTime.Today.Month.ToString());
                        }
                        if (preset.Contains("{monthname}"))
                        {
                            preset = preset.Replace("{monthname}", DateTime.Today.ToString("MMMM", System.Globalization.CultureInfo.CurrentCulture));
                        }
                        if (preset.Contains("{day}"))
                        {
                            preset = preset.Replace("{day}", DateTime.Today.Day.ToString());
                        }
                    }

                    // Trailing spaces are trimmed before the suffix checks so that "Name ^" still
                    // ends with '^'.
                    s = s.TrimEnd();

                    // Markers are stripped from the end in a fixed order: '!' first, then '^' or
                    // '¬', then a comparison, so "Amount>=^!" yields no-blank "1", sort "1" and
                    // comparison ">=".
                    sNoBlnk[x] = "0";
                    if (s.EndsWith("!"))
                    {
                        sNoBlnk[x] = "1";
                        s = s.Substring(0, s.Length - 1);
                    }

                    sSorted[x] = "0";
                    if (s.EndsWith("^"))
                    {
                        sSorted[x] = "1";                 // sort filter ascending
                        s = s.Substring(0, s.Length - 1);
                    }
                    else if (s.EndsWith("¬"))
                    {
                        sSorted[x] = "2";               // sort filter descending
                        s = s.Substring(0, s.Length - 1);
                    }

                    sCompar[x] = "";
                    string comparisonSign = ":";
                    // These checks run in sequence on the shrinking string; "Amount>=" does not
                    // end with '>' so only the '>=' branch fires, and "Amount==" maps to a label
                    // sign of " =".
                    if (s.EndsWith(">"))
                    {
                        sCompar[x] = ">";
                        s = s.Substring(0, s.Length - 1);
                        comparisonSign = " >";
                    }
                    if (s.EndsWith("<"))
                    {
                        sCompar[x] = "<";
                        s = s.Substring(0, s.Length - 1);
                        comparisonSign = " <";
                    }
                    if (s.EndsWith(">="))
                    {
                        sCompar[x] = ">=";
                        s = s.Substring(0, s.Length - 2);
                        comparisonSign = " >=";
                    }
                    if (s.EndsWith("<="))
                    {
                        sCompar[x] = "<=";
                        s = s.Substring(0, s.Length - 2);
                        comparisonSign = " <=";
                    }
                    if (s.EndsWith("=="))
                    {
                        sCompar[x] = "==";
                        s = s.Substring(0, s.Length - 2);
                        comparisonSign = " =";
                    }
                    if (trace)
                    {
                        dmp += "<li>creating filter:" + s;
                    }

                    sFilter[x] = s;
                    sPreset[x] = preset;

                    // A line break label starts a new row, and later filters on the same row are
                    // separated by two non-breaking spaces.
                    System.Web.UI.WebControls.Label lbl = new System.Web.UI.WebControls.Label();

                    if (infront)
                    {
                        lbl.Text = "<br>&nbsp;";
                    }
                    else if (x > 0)
                    {
                        lbl.Text += "&nbsp;&nbsp;";
                    }

                    string lbl_text = s;

                    // The '@' is removed only from the label text; sFilter keeps it, and the
                    // control type check below relies on it.
                    if (s.StartsWith("@"))
                    {
                        lbl_text = lbl_text.Substring(1);
                    }
                    if (labelCompare)
                    {
                        comparisonSign = "";
                    }
                    lbl.Text += lbl_text + comparisonSign + "&nbsp;";

                    lbl.CssClass = "AEChartFilterLabel";
                    // When the row style begins with "color:", the text up to the first ';' colors
                    // the labels, so "color:#336699; width:100%" gives #336699.
                    if (searchFilterStyle.StartsWith("color:"))
                    {
                        string searchFilterLabelStyle = searchFilterStyle.Substring(6);
                        if (searchFilterLabelStyle.Contains(";"))
                        {
                            int stylePos = searchFilterLabelStyle.IndexOf(";");
                            searchFilterLabelStyle = searchFilterLabelStyle.Substring(0, stylePos).Trim();
                        }

                        if (this.trace)
                        {
                            dmp += "<li>Label Color=" + searchFilterLabelStyle;
                        }

                        lbl.ForeColor = System.Drawing.ColorTranslator.FromHtml(searchFilterLabelStyle);
                    }
                    this.Controls.Add(lbl);

                    comboValues.Add(new ArrayList());

                    // Update DropDown Box Values ( $: connector, @: dropdown, default is textbox )
                    if (s.StartsWith("$"))
                    {
                        if (null != this.myConnField)
                        {
                            lbl.Text = "";
                        }
                    }
                    else if (s.StartsWith("@"))
                    {
                        // The ID is built from the filter position, so it stays the same across
                        // postbacks and view state can restore the selection; AutoPostBack posts
                        // as soon as the choice changes.
                        combo[x] = new System.Web.UI.WebControls.DropDownList();
                        combo[x].ID = "AEcombo" + x;
                        combo[x].AutoPostBack = true;
                        combo[x].CssClass = "ms-input AEGCDropdown";
                        if (flen > 0)
                        {
                            combo[x].Width = flen;
                        }
                        combo[x].EnableViewState = true;

                        // Presets apply only on the first load, so after a postback the user's
                        // choice from view state is kept.
                        if (preset != "" && !this.Page.IsPostBack)
                        {
                            combo[x].SelectedValue = preset;
                            if (this.trace)
                            {
                                dmp += "<li>Filter Preset=" + preset;
                            }
                        }

                        this.Controls.Add(combo[x]);

                        this.hasInteractiveFilters = true;
                    }
                    else
                    {
                        // Any entry without '$' or '@' becomes a 12-column textbox, widened to the
                        // ':' width when one was given.
                        tbox[x] = new System.Web.UI.WebControls.TextBox();
                        tbox[x].AutoPostBack = true;
                        tbox[x].CssClass = "ms-input";
                        tbox[x].Columns = 12;
                        if (flen > 0)
                        {
                            tbox[x].Columns = flen;
                        }
                        if (preset != "" && !this.Page.IsPostBack)
                        {
                            tbox[x].Text = preset;
                        }
                        this.Controls.Add(tbox[x]);

                        this.hasInteractiveFilters = true;
                    }
                }

                // Add refresh button if defined
                if (!string.IsNullOrEmpty(refreshButton))
                {
                    this.Controls.Add(new LiteralControl("&nbsp;<input class='UserButton AEGCButton' type='button' onclick='refreshAEGCpage()' value='" + this.refreshButton + "' />"));
                }
                this.Controls.Add(new LiteralControl("</p>"));
            }
        }

        /* render filters, scripts and styles */
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (this.isDisabled)
            {
                return;
            }

            if (trace)
            {
                dmp += "<li><b>Render</b>";
            }

            // Makes sure the filter controls exist before they are rendered, even when
            // CreateChildControls has not run yet.
            this.EnsureChildControls();
            this.RenderChildren(writer);

            // generate javascript
            
            if (!string.IsNullOrEmpty(this.refreshButton))
            {
                lit += "<script type='text/javascript'>";
                lit += "function refreshAEGCpage() {\n";
                lit += "  u = location.href;";
                lit += "  location.href = u;";
                lit += "}\n";
                lit += "</script>";
            }

            // Only dropdowns and textboxes set hasInteractiveFilters, so a row of only '$'
            // entries, or no search filter at all, is hidden by an ID rule.
            if (!this.hasInteractiveFilters)
            {
                this.cssStyle += " #" + this.filterID + " {display: none}";
            }

            if (!string.IsNullOrEmpty(this.cssStyle))
            {
                writer.Write("<style>" + this.cssStyle + "</style>");
            }
            writer.Write(lit);

            if (trace)
            {
                writer.Write("<div style='margin-top:30px'><ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em'>" + dmp + "</ul></div>");
            }
        }

        /// <summary>
        /// Encodes a comma-separated series of numbers as a string of two characters per value,
        /// drawn from EXTENDED_MAP. maxVal is the divisor for every value, so 0 gives infinite or
        /// NaN results, and NaN is written as "__" like a negative value.
        /// </summary>
        protected string extendedEncode(string ValSerieStr, double maxVal)
        {
            string ret = "";

            if (trace)
            {
                dmp += "<li>ValSerieStr=" + ValSerieStr + ", maxVal=" + maxVal + ", EXTENDED_MAP_LENGTH=" + EXTENDED_MAP_LENGTH;
            }

            string[] ValSerie = ValSerieStr.Split(',');

            double scaledVal = 0;

            for (int i = 0; i < ValSerie.Length; i++)
            {
                // Scales each value against maxVal into 0 to 4095; with maxVal 100 the value 50
                // gives floor(4096 * 50 / 100) = 2048. Values are parsed with the invariant
                // culture, so the decimal separator must be '.'.
                scaledVal = Math.Floor(EXTENDED_MAP_LENGTH * EXTENDED_MAP_LENGTH * Convert.ToDouble(ValSerie[i], CultureInfo.InvariantCulture) / maxVal);

                // A scaled value above 4095, such as 100 of 100 giving 4096, is written as "..".
                if (scaledVal > (EXTENDED_MAP_LENGTH * EXTENDED_MAP_LENGTH) - 1)
                {
                    ret += "..";
                }
                else if (scaledVal < 0 || double.IsNaN(scaledVal))
                {
                    ret += "__";
                }
                else
                {
                    // The quotient picks the first character and the remainder the second; 2048
                    // gives quotient 32 and remainder 0, that is "gA".
                    double quotient = Math.Floor(scaledVal / EXTENDED_MAP_LENGTH);
                    double remainder = scaledVal - EXTENDED_MAP_LENGTH * quotient;
                    ret += EXTENDED_MAP.Substring((int)quotient, 1) + EXTENDED_MAP.Substring((int)remainder, 1);
                }
            }
            return ret;
        }
    }

    /* provide editing facility */
    public class MyEditor : EditorPart
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Writes a fixed caption with a link, then a version label and a details link opening
            // in a new window.
            writer.Write("AE Google Chart Web Part<br>&copy; 2019 <a href='http://www.chartvendor.example/sharepoint' title='Chart Vendor Sharepoint Homepage'>CHART VENDOR LTD</a>");
            writer.Write("<br><span style='color:gray'>Version 2.0.1</span>");
            writer.Write("&nbsp;&nbsp;<a href='http://www.chartvendor.example/apps/page.asp?Q=5749' target=_blank>(Details..)</a>");
        }
        /// <summary>
        /// Returns true, which reports the edit as applied without reading any editor input.
        /// </summary>
        public override bool ApplyChanges()
        {
            return true;
        }
        public override void SyncChanges()
        {
            
        }
    }
}
