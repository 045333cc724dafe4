using System.Collections.Generic;

namespace SoldeVex.ERP.Data.Contract.Core
{
    /// <summary>
    /// Outcome of an operation: success, its message and the messages of each record.
    /// </summary>
    public class SolreraResult
    {
        public SolreraResult()
        {
            message = new SolreraMessage();
        }

        public bool success { get; set; }

        public SolreraMessage message { get; set; }

        public List<SolreraMessage> messages { get; set; }
    }

    /// <summary>
    /// Outcome of an operation that returns rows.
    /// </summary>
    public class SolreraResult<T>
    {
        public bool success { get; set; }

        public List<T> data { get; set; }
    }

    public class SolreraMessage
    {
        public string id { get; set; }

        public string type { get; set; }

        public string package { get; set; }

        public string text { get; set; }

        public long sequence { get; set; }
    }
}
