/*
 * Simple data-contract holders: Pair keeps two typed values, and NameValuePair keeps a name with a
 * typed value. NameStringValuePair and NameIntValuePair fix that value's type to string or int.
 */
using System.Runtime.Serialization;

namespace EvneNo
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class Pair<T1, T2>
    {
        public Pair() { }

        /// <summary>
        /// When second is left out it takes the default of T2, such as 0 for int or null for a
        /// class.
        /// </summary>
        public Pair(T1 first, T2 second = default(T2))
        {
            First = first;
            Second = second;
        }

        [DataMember]
        public T1 First { get; set; }

        [DataMember]
        public T2 Second { get; set; }

        /// <summary>
        /// String concatenation turns a null part into empty text, so a Pair of null and 5 prints
        /// ", 5".
        /// </summary>
        public override string ToString() => First + ", " + Second;
    }

    [DataContract(Namespace = "http://www.evneno.com")]
    public class NameValuePair<T>
    {
        public NameValuePair() { }

        public NameValuePair(string name, T value)
        {
            Name = name;
            Value = value;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public T Value { get; set; }

        /// <summary>
        /// A null Name or Value prints as empty text, so a name a with a null value gives "a=".
        /// </summary>
        public override string ToString() => Name + "=" + Value;
    }

    [DataContract(Namespace = "http://www.evneno.com")]
    public class NameStringValuePair : NameValuePair<string>
    {
        public NameStringValuePair() { }

        public NameStringValuePair(string name, string value) : base(name, value) { }
    }

    [DataContract(Namespace = "http://www.evneno.com")]
    public class NameIntValuePair : NameValuePair<int>
    {
        public NameIntValuePair() { }

        public NameIntValuePair(string name, int value) : base(name, value) { }
    }
}
