/*
 * Holds one batch from an async query session: rows, session status and an error message,
 * serializable by binary and data-contract serializers.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace DALRALIA.DB
{
    [Serializable()]
    [DataContract()]
    public class AsyncQueryResultData 
    {
        [DataMember()]
        public String Message { get; set; }

        [DataMember]
        public AsyncQueryStatus Status { get; set; }

        [DataMember()]
        public DataSet Result { get; set; }

        public AsyncQueryResultData() { }

        
    }
}
