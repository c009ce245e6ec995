using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.Console.Policies
{
    /// <summary>
    /// Serializable base item carrying only the id; the id is left out of XML serialization.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class PolicyBaseListItem
    {
        #region Data Members

        [DataMember]
        [XmlIgnore]
        public long Id
        {
            get;
            set;
        }

        #endregion
    }
}
