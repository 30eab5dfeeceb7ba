// Namespaces the client files name (using) whose classes they do not use.
namespace GUISDK.UserControls { }
