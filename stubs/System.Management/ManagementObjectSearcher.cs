// Stand-in for WMI (System.Management) off Windows: a "SELECT * FROM <class>" query.
namespace System.Management
{
    /// <summary>
    /// Runs a query of the form "SELECT * FROM &lt;class&gt;".
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly string _query;

        /// <summary>
        /// Creates a searcher for a query.
        /// </summary>
        /// <param name="queryString">The query.</param>
        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        /// <summary>
        /// Runs the query.
        /// </summary>
        /// <returns>The instances of the class queried.</returns>
        public ManagementObjectCollection Get()
        {
            const string From = " FROM ";
            int from = _query.IndexOf(From, StringComparison.OrdinalIgnoreCase);
            return new ManagementClass(_query.Substring(from + From.Length).Trim()).GetInstances();
        }
    }
}
