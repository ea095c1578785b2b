// Stand-in for the Carpa framework: namespaces the product imports without using a member of them.
namespace Carpa.Web { }
namespace Carpa.Web.Executor { }
