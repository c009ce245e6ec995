// AppControlAbs names this namespace; none of its types are used.
namespace DataAccess
{
}
