// Stands in for Lextm.SharpSnmpLib.Mib (not served): the shapes of a loaded MIB that the trap's variables
// look their types up in. No MIB compiler here: a host that has one supplies a registry; without one
// (SnmpHelper.Mib null) every value goes out as an octet string.
namespace Lextm.SharpSnmpLib.Mib
{
    public abstract class ObjectRegistryBase
    {
        public abstract IObjectTree Tree { get; }

        /// <summary>The numeric identifier of a textual one (MODULE::name), or null.</summary>
        public abstract uint[] Translate(string textual);
    }

    public interface IObjectTree
    {
        SearchResult Search(uint[] id);
    }

    public interface IEntity
    {
    }

    public interface IDefinition
    {
        IEntity Entity { get; }
    }

    public sealed class SearchResult
    {
        private readonly uint[] remaining;

        public SearchResult(IDefinition definition, uint[] remaining)
        {
            Definition = definition;
            this.remaining = remaining ?? new uint[0];
        }

        public IDefinition Definition { get; }

        public uint[] GetRemaining() => remaining;
    }

    public interface ITypeAssignment
    {
    }

    public sealed class ObjectTypeMacro : IEntity
    {
        public ObjectTypeMacro(ITypeAssignment syntax) { Syntax = syntax; }

        public ITypeAssignment Syntax { get; }
    }

    public sealed class IntegerType : ITypeAssignment
    {
    }

    public sealed class OctetStringType : ITypeAssignment
    {
    }
}
