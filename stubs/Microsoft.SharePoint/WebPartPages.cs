// Stand-in for SharePoint, the host, which can't be had here: only the filter connection types
// that SimpleChart and a connected filter-values provider use.
using System.Collections.ObjectModel;

namespace Microsoft.SharePoint.WebPartPages
{
    /* what a filter-values provider offers a consumer web part */
    public interface IFilterValues
    {
        void SetConsumerParameters(ReadOnlyCollection<ConsumerParameter> parameters);
    }

    /* a parameter that a consumer asks a filter provider for */
    public class ConsumerParameter
    {
        private readonly string _Name;
        private readonly ConsumerParameterCapabilities _Capabilities;

        public ConsumerParameter(string name, ConsumerParameterCapabilities capabilities)
        {
            _Name = name;
            _Capabilities = capabilities;
        }

        public string Name
        {
            get { return _Name; }
        }

        public ConsumerParameterCapabilities Capabilities
        {
            get { return _Capabilities; }
        }
    }

    [System.Flags]
    public enum ConsumerParameterCapabilities
    {
        SupportsSingleValue = 1,
        SupportsMultipleValues = 2,
        SupportsAllValue = 4
    }
}
