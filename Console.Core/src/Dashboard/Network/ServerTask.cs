using System.Collections.Generic;
using System.Xml.Serialization;
using Console.Model;

namespace Console.Core.Dashboard.Network
{
    /// <summary>
    /// One request from a network device; the listener sends it back carrying the result.
    /// </summary>
    public class ServerTask
    {
        /// <summary>
        /// Kept as a number, so a type this version does not know still loads.
        /// </summary>
        [XmlElement("Type")]
        public byte TypeId { get; set; }

        [XmlIgnore]
        public SvrTaskType Type { get { return (SvrTaskType)TypeId; } set { TypeId = (byte)value; } }

        public string Message { get; set; }

        public SvrTaskResult Result { get; set; }

        /// <summary>
        /// The first task of what the device sent; null when it sent none.
        /// </summary>
        public static ServerTask Load(ServerTaskList list)
        {
            if (list == null || list.Tasks == null || list.Tasks.Count == 0)
                return null;
            return list.Tasks[0];
        }

        public void SetResult(SvrTaskResult result)
        {
            Result = result;
        }

        public void AppendResult(SvrTaskResult result)
        {
            Result |= result;
        }

        public bool HasResult(SvrTaskResult result)
        {
            return (Result & result) == result;
        }
    }

    public class ServerTaskList
    {
        [XmlElement("Task")]
        public List<ServerTask> Tasks { get; set; } = new List<ServerTask>();
    }
}
