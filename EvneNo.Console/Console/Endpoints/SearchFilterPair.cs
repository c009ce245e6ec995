/*
 * Pairs a search id with an endpoint id as a serializable value whose equality and hash depend
 * only on both ids, so instances with the same numbers match as keys.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Endpoints
{
    [GenerateTypeScript("EndpointsClassesAuto", "Endpoints", null, false)]
    [DataContract(Namespace = "http://www.evneno.com")]
    public class SearchFilterPair
    {
        public SearchFilterPair(int searchId, int endpointId)
        {
            SearchId = searchId;
            EndpointId = endpointId;
        }

        [DataMember]
        public int SearchId { get; set; }

        [DataMember]
        public int EndpointId { get; set; }

        public override int GetHashCode()
        {
            // Equal pairs get equal hashes since both ids feed the XOR; for example (3, 5) gives 3
            // ^ 5 = 6.
            return SearchId.GetHashCode() ^ EndpointId.GetHashCode();
        }

        public override bool Equals(object obj) { return Equals(obj as SearchFilterPair); }

        public bool Equals(SearchFilterPair other) {
            // This also returns false when Equals(object) gets a non-pair, because the `as` cast
            // yields null.
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }

            return SearchId == other.SearchId
                && EndpointId == other.EndpointId;
        }
    }
}
