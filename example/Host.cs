// The host's part for one page request, done here in place of SharePoint (see README): it sets the
// part's properties, puts it on a page inside a zone, connects its providers, runs the request and
// shows the editor parts, as SharePoint would.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using SimpleChartWebpart;

namespace SimpleChartHost
{
    public static class Host
    {
        public static void Main(string[] args)
        {
            Console.Write(Run(args));
        }

        /// <summary>
        /// Serves one page request with a SimpleChart on it and returns the page's HTML, the editor
        /// parts' HTML and the parameters offered to the filter provider. Arguments: Name=Value
        /// sets a property, ?QUERY is the query string, --post FORM makes a postback, --field VALUE
        /// connects a field provider; a caller may hand in its own field provider instead.
        /// </summary>
        public static string Run(string[] args, FieldProvider field = null)
        {
            SimpleChart part = new SimpleChart();
            part.ID = "SimpleChart1";
            string query = "";
            string form = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--post")
                {
                    form = args[++i];
                }
                else if (args[i] == "--field")
                {
                    field = new FieldProvider(args[++i]);
                }
                else if (args[i].StartsWith("?"))
                {
                    query = args[i].Substring(1);
                }
                else
                {
                    int pos = args[i].IndexOf("=");
                    PropertyDescriptor property = TypeDescriptor.GetProperties(part)[args[i].Substring(0, pos)];
                    property.SetValue(part, property.Converter.ConvertFromInvariantString(args[i].Substring(pos + 1)));
                }
            }

            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            StringWriter output = new StringWriter();
            HttpContext context = new HttpContext(new HostRequest(query, form, output));
            HttpContext.Current = context;
            FilterProvider filter = new FilterProvider();
            new HostPage(part, filter, field).ProcessRequest(context);
            context.Response.Flush();

            object editorParts = part.GetType().GetMethod("CreateEditorParts").Invoke(part, null);
            HtmlTextWriter writer = new HtmlTextWriter(output);
            foreach (EditorPart editor in (EditorPartCollection)editorParts)
            {
                output.WriteLine();
                editor.RenderControl(writer);
            }
            output.WriteLine();
            foreach (ConsumerParameter parameter in filter.Parameters)
            {
                output.WriteLine("filter parameter: " + parameter.Name + " (" + parameter.Capabilities + ")");
            }
            return output.ToString();
        }

        /* the page: the part in a zone inside the form, connected after Load as WebPartManager does */
        private class HostPage : Page
        {
            private SimpleChart _Part;
            private FilterProvider _Filter;
            private FieldProvider _Field;

            public HostPage(SimpleChart part, FilterProvider filter, FieldProvider field)
            {
                _Part = part;
                _Filter = filter;
                _Field = field;
                this.EnableEventValidation = false;
            }

            protected override void OnInit(EventArgs e)
            {
                HtmlForm form = new HtmlForm();
                form.ID = "form1";
                Zone zone = new Zone();
                zone.Controls.Add(_Part);
                form.Controls.Add(zone);
                this.Controls.Add(form);
                base.OnInit(e);
            }

            protected override void OnLoadComplete(EventArgs e)
            {
                base.OnLoadComplete(e);
                if (_Field != null)
                {
                    _Part.SetConnectionInterface(_Field);
                }
                _Part.SetConsumerFilterConnection(_Filter);
            }
        }

        /* the zone writes the part's outer tag itself and renders the part's contents */
        private class Zone : Control
        {
            protected override void Render(HtmlTextWriter writer)
            {
                foreach (WebPart part in this.Controls)
                {
                    writer.Write("<div id=\"" + part.ClientID + "\" class=\"" + part.CssClass + "\">");
                    typeof(System.Web.UI.WebControls.WebControl).GetMethod("RenderContents", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(part, new object[] { writer });
                    writer.Write("</div>");
                }
            }
        }

        /* a request for the page; with a form it is a postback */
        private class HostRequest : SimpleWorkerRequest
        {
            private byte[] _Body;

            public HostRequest(string query, string form, TextWriter output)
                : base("default.aspx", query, output)
            {
                if (form != null)
                {
                    // A browser posts the form's hidden __EVENTTARGET too, and the page takes a
                    // post without it (or __VIEWSTATE) for a first request.
                    _Body = Encoding.UTF8.GetBytes("__EVENTTARGET=&" + form);
                }
            }

            public override string GetHttpVerbName()
            {
                return _Body == null ? "GET" : "POST";
            }

            public override string GetKnownRequestHeader(int index)
            {
                if (_Body != null && index == HeaderContentType)
                {
                    return "application/x-www-form-urlencoded";
                }
                if (_Body != null && index == HeaderContentLength)
                {
                    return _Body.Length.ToString();
                }
                return base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return _Body;
            }
        }
    }

    /* a filter-values provider: keeps the parameters a consumer asks for */
    public class FilterProvider : IFilterValues
    {
        public ReadOnlyCollection<ConsumerParameter> Parameters { get; private set; }

        public void SetConsumerParameters(ReadOnlyCollection<ConsumerParameter> parameters)
        {
            this.Parameters = parameters;
        }
    }

    /* a field provider: hands its value to the consumer */
    public class FieldProvider : IWebPartField
    {
        private object _Value;

        public FieldProvider(object value)
        {
            _Value = value;
        }

        public PropertyDescriptor Schema
        {
            get { return null; }
        }

        public void GetFieldValue(FieldCallback callback)
        {
            callback(_Value);
        }
    }
}
