// Studio namespaces that some files import but whose types this version does not use.
namespace EVDENIX.GUI
{
}

namespace EVDENIX.Notification
{
}

namespace EVDENIX.AnalyticsService
{
}
